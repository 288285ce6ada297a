using System.Threading;

namespace Fentato.Engine
{
    public static class ThreadExtensions
    {
        /// <summary>
        /// Xbox 360 only, where it pins a thread to hardware threads; on other platforms the
        /// operating system places threads, so this does nothing.
        /// </summary>
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
        }
    }
}
