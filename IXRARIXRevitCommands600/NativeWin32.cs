/////////////////////////////////////////////////////////////////////////////
// @doc INTERNAL
// @module NativeWin32.cs | The user32 window calls that RevitWnd makes
//

using System.Text;
using System.Runtime.InteropServices;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// The relationship asked of GetWindow, with Windows' values.
    /// </summary>
    enum GetWindowCommands
    {
        GW_HWNDNEXT = 2,
        GW_CHILD = 5
    }

    /// <summary>
    /// Window handles are passed as ints, as RevitWnd keeps them.
    /// </summary>
    class NativeWin32
    {
        [DllImport("user32.dll")]
        public static extern int GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern int GetWindow(int hWnd, int uCmd);

        [DllImport("user32.dll")]
        public static extern int IsWindowVisible(int hWnd);

        [DllImport("user32.dll")]
        public static extern int GetParent(int hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(int hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern int GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(int hWnd);
    }
}
