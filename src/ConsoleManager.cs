using System.Runtime.InteropServices;

namespace WebGateTool
{
    /// <summary>
    /// A WinExe starts without a console, so Console output would go nowhere until one is opened.
    /// </summary>
    internal static class ConsoleManager
    {
        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();

        public static void Show()
        {
            AllocConsole();
        }
    }
}
