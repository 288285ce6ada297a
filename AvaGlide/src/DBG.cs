/*
 * Trace accepts a format string and arguments, and its body is empty.
 */
using System.Diagnostics;


namespace AvaGlide
{
    static class DBG
    {
        internal static void Trace(string format, params object[] args)
        {
        }
    }
}
