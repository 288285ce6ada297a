namespace Fentato.Engine {
    /// <summary>
    /// Stand-in for diagnostic tracing; all output is discarded.
    /// </summary>
    public class Trace {
        /// <summary>
        /// Every method here has an empty body, so calls produce no output anywhere.
        /// </summary>
        public static void Write(object msg) {
        }

        public static void Write(string msg) {
        }

        public static void WriteLine(object msg) {
        }

        public static void WriteLine(string msg) {
        }

        public static void WriteLine(string format, params object[] args) {
        }
    }
}
