// Stand-in for the Xbox 360 runtime's Thread.SetProcessorAffinity (pins a thread to a hardware
// thread). A PC's scheduler places threads itself, so it does nothing.
namespace System.Threading
{
    /// <summary>
    /// Xbox-only Thread members.
    /// </summary>
    public static class ThreadExtensions
    {
        /// <summary>
        /// Asks for the thread to run on the given hardware threads; ignored on a PC.
        /// </summary>
        public static void SetProcessorAffinity(this Thread _thread, params int[] _processors)
        {
        }
    }
}
