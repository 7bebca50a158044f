// Stand-in for the maker's Dial root library: starting an external process.
using System.Diagnostics;

namespace Dial
{
    public static class Processing
    {
        public static void StartProcess(string fileName, ProcessWindowStyle windowStyle, string arguments, bool waitForExit)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                WindowStyle = windowStyle,
                UseShellExecute = false
            };
            using (var process = Process.Start(startInfo))
            {
                if (waitForExit && process != null)
                    process.WaitForExit();
            }
        }
    }
}
