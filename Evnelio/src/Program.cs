/*
 * Entry point: creates the game, runs it, and disposes of it when Run returns.
 */
namespace Evnelio
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (EvnelioGame game = new EvnelioGame())
            {
                game.Run();
            }
        }
    }
}
