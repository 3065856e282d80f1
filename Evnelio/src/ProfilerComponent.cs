namespace Evnelio {
    using Microsoft.Xna.Framework;


    /// <summary>
    /// This GameComponent tracks Profiler time data once per second.
    /// </summary>
    internal class ProfilerComponent : GameComponent {
        //Total elapsed time, in seconds
        double totalTime = 0.0;


        public ProfilerComponent(Game game) : base(game) { }



        public override void Update(GameTime gameTime) {
            totalTime += gameTime.ElapsedGameTime.TotalSeconds;

            //every second
            if (totalTime >= 1.0) {
                // Every profiler records its total for the window just ended and is set back to
                // zero.
                foreach (Profiler profiler in Profiler.AllProfilers) {
                    profiler.Print(totalTime);
                }

                // Whole reset, so any time beyond one second is dropped, not carried over.
                totalTime = 0.0;
            }
        }
    }
}
