/////////////////////////////////////////////////////////////////////////////
// @doc INTERNAL
// @module RevitWnd.cs | Locates Revit windows and sends keystrokes to them
// 

using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// Window handles are kept as ints, where 0 means not found. Call Init before GetSaveAs, and
    /// GetSaveAs before GetRevitYN, because each search uses the handle found by the previous step
    /// as its parent.
    /// </summary>
    class RevitWnd
    {
        public int m_revitParentWnd;
        private int m_revitSaveAsWnd;
        private int m_revitChildWnd;

        // @mfunc GetCurrentProcessId | Revit::SDK::Toolbar::RevitWnd | RevitWnd | GetCurrentProcessId | Gets the ID of the current process
        // @rdesc the process id.
        // @parm 
        // @comm
        // @xref
        [DllImport("kernel32.dll")]
        extern static uint GetCurrentProcessId();

        // @mfunc GetWindowThreadProcessId | Revit::SDK::Toolbar::RevitWnd | RevitWnd | GetWindowThreadProcessId | Retrieves the identifier of the thread that created the specified window and, optionally, the identifier of the process that created the window.
        // @rdesc The return value is the identifier of the thread that created the window.
        // @parm
        // @comm
        // @xref
            [DllImport("user32.dll",SetLastError=true)]
        extern static uint GetWindowThreadProcessId(uint hWnd,out uint lpdwProcessId);

        // @mfunc GetChildWnd | Revit::SDK::Toolbar::RevitWnd | RevitWnd | GetChildWnd | Gets the specification child window
        // @rdesc true for success, false otherwise.
        // @parm
        // @comm
        // @xref
        private bool GetChildWnd(
            string name,
            int parent,
            ref int child)
        {
            int desktop = NativeWin32.GetDesktopWindow();
            // Dialogs are top-level windows, so the search walks the desktop's children. It
            // matches them through GetParent, which returns the owner for owned popups.
            int wnd = NativeWin32.GetWindow(desktop, (int)GetWindowCommands.GW_CHILD);

            int count = 0;
            while (wnd != 0)
            {
                if (NativeWin32.IsWindowVisible(wnd) != 0 &&
                    NativeWin32.GetParent(wnd) == parent)
                {
                    StringBuilder sb = new StringBuilder(1024);
                    NativeWin32.GetWindowText(wnd, sb, sb.Capacity);
                    string caption = sb.ToString();
                    // An empty name matches every window that has a caption. Untitled windows
                    // never match.
                    if (caption.Length > 0 && caption.StartsWith(name))
                    {
                        child = wnd;
                        // Every match overwrites child. With several matches, child holds the last
                        // one even though the method returns false.
                        ++count;
                    }
                }
                wnd = NativeWin32.GetWindow(wnd, (int)GetWindowCommands.GW_HWNDNEXT);
            }

            // Success requires exactly one match. With none, child keeps its previous value.
            return count == 1;
        }

        // @mfunc GetMainWnd | Revit::SDK::Toolbar::RevitWnd | RevitWnd | GetMainWnd | gets the main window
        // @rdesc true for success, false otherwise.
        // @parm
        // @comm
        // @xref
        private bool GetMainWnd(string projectName)
        {
            // The host's main window is recognized only among windows of this same process.
            uint currentId = GetCurrentProcessId();

            int desktop = NativeWin32.GetDesktopWindow();
            int wnd = NativeWin32.GetWindow(desktop, (int)GetWindowCommands.GW_CHILD);

            bool found = false;
            while (wnd != 0)
            {
                if (NativeWin32.IsWindowVisible(wnd) != 0)
                {
                    uint wndProcessId;
                    GetWindowThreadProcessId((uint)wnd, out wndProcessId);
                    if (wndProcessId == currentId)
                    {
                        StringBuilder sb = new StringBuilder(1024);
                        NativeWin32.GetWindowText(wnd, sb, sb.Capacity);
                        string caption = sb.ToString();
                        if (caption.Contains("Revit Architecture 2008") 
                                    || caption.Contains("Revit MEP 2008"))
                        {
                            // The last matching window in Z-order wins. With no match, the
                            // previous handle stays.
                            m_revitParentWnd = wnd;
                            found = true;
                        }
                    }
                    
                }
                wnd = NativeWin32.GetWindow(wnd, (int)GetWindowCommands.GW_HWNDNEXT);
            }

            return found;
        }

        // @mfunc SendKeysTo | Revit::SDK::Toolbar::RevitWnd | RevitWnd | SendKeysTo | Sends keystrokes to the given window, then restores the previous foreground window
        // @rdesc true if the window exists, false otherwise.
        // @parm
        // @comm
        // @xref
        bool SendKeysTo(int wnd, string keys)
        {
            if (wnd != 0)
            {
                int prevWnd = NativeWin32.GetForegroundWindow();
                // SendKeys types into the foreground window, so the target is raised first. The
                // previous foreground window is restored once SendWait has returned.
                NativeWin32.SetForegroundWindow(wnd);
                SendKeys.SendWait(keys);
                NativeWin32.SetForegroundWindow(prevWnd);
                return true;
            }
            return false;
        }

        // @mfunc GetSaveAs | Revit::SDK::Toolbar::RevitWnd | RevitWnd | GetSaveAs | Gets the window containing the save as dialog
        // @rdesc true for success, false otherwise.
        // @parm
        // @comm
        // @xref
        public bool GetSaveAs(string dlgTitle)
        {
            // Needs Init to have found the main window, whose handle is the parent searched under.
            return GetChildWnd(dlgTitle, m_revitParentWnd, ref m_revitSaveAsWnd);
        }

        // @mfunc GetRevitYN() Revit::SDK::Toolbar::RevitWnd | RevitWnd | GetRevitYN | Gets the window containing the revit yes/no dialog
        // @rdesc true for success, false otherwise.
        // @parm
        // @comm
        // @xref
        public bool GetRevitYN(string dlgTitle)
        {
            // Needs a prior successful GetSaveAs, whose handle is the parent searched under.
            return GetChildWnd(dlgTitle, m_revitSaveAsWnd, ref m_revitChildWnd);
        }

        // @mfunc SendToSaveAs | Revit::SDK::Toolbar::RevitWnd | RevitWnd | SendToSaveAs | Sends keystrokes to the save as dialog
        // @rdesc true if the window exists, false otherwise.
        // @parm
        // @comm
        // @xref
        public bool SendToSaveAs(string keys)
        {
            return SendKeysTo(m_revitSaveAsWnd, keys);
        }

        // @mfunc SendToMain | Revit::SDK::Toolbar::RevitWnd | RevitWnd | SendToMain | Sends keystrokes to the main window
        // @rdesc true if the window exists, false otherwise.
        // @parm
        // @comm
        // @xref
        public bool SendToMain(string keys)
        {
            return SendKeysTo(m_revitParentWnd, keys);
        }

        // @mfunc SendToRevitYN | Revit::SDK::Toolbar::RevitWnd | RevitWnd | SendToRevitYN | Sends keystrokes to the yes/no dialog
        // @rdesc true if the window exists, false otherwise.
        // @parm
        // @comm
        // @xref
        public bool SendToRevitYN(string keys)
        {
            return SendKeysTo(m_revitChildWnd, keys);
        }

        // @mfunc Init | Revit::SDK::Toolbar::RevitWnd | RevitWnd | Init | Gets the main revit window
        // @rdesc true for success, false otherwise.
        // @parm 
        // @comm
        // @xref
        public bool Init(string projectName)
        {
            return GetMainWnd(projectName);
        }

        // @mfunc RevitWnd | Revit::SDK::Toolbar::RevitWnd | RevitWnd | RevitWnd | constructor
        // @rdesc void
        // @parm 
        // @comm
        // @xref
        public RevitWnd()
        {
            m_revitParentWnd = 0;
        }
    }
}
