/*
 * Registers a Revit add-in that, at startup, ends a leftover helper process from a native install
 * and then builds one ribbon panel of push buttons. The constructor fills m_ribbonList with panel
 * and button descriptions. OnStartup runs KillIESoopProcess first and then CreateRibbonBar, which
 * turns those descriptions into Revit panels and buttons. Each button carries a condition delegate
 * that is evaluated once, when the buttons are created, so a button whose file or locale check
 * fails is left off. Several checks build a path from the install folder returned by a native
 * library and either give up quietly or show the exception when that library or its entry point
 * cannot be loaded.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using Autodesk.Revit;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using Microsoft.Win32;
#endregion

namespace Revit.SDK.IXRARIX.Ribbonbar
{
    /// <summary>
    /// All button descriptions are built in the constructor, so they already exist when Revit calls
    /// OnStartup on the same instance.
    /// </summary>
    class CreateRibbonbar : IExternalApplication
    {
        #region Fields
        /// <summary>
        /// Panels to create, each with its buttons. See the nested RibbonDetails class.
        /// </summary>
        public List<RibbonDetails> m_ribbonList;
        #endregion

        #region Methods

        /// <summary>
        /// Construction function of CreateRibbonbar class.
        /// </summary>
        public CreateRibbonbar()
        {
            // One panel with nine buttons, added to the panel in the order they are listed here.
            m_ribbonList = new List<RibbonDetails>();

            RibbonDetails panel = new RibbonDetails();
            m_ribbonList.Add(panel);

            panel.panelName = "BrareZo";
            panel.items = new List<RibbonButtonType>();

            // Arguments run tooltip, command class name, text, name, large image, small image and
            // display condition. Text comes before name here, the reverse of the order
            // AddPushButton takes them in CreateRibbonBar.
            RibbonButtonType button = new RibbonButtonType(1, "Export gbXML from Revit if necessary and import it to IESVE, setting construction properties of the rooms etc.", "Revit.SDK.IXRARIX.Toolbar.SetProperties", "Import\nModel", "Import\nModel", "SMP.gif", "SMP.gif", AlwaysInclude);
            panel.items.Add(button);

            button = new RibbonButtonType(1, "Perform a Total Energy and Carbon analysis on Model", "Revit.SDK.IXRARIX.Toolbar.QuickEnergy", "VE-Ware", "VE-Ware", "VEWare.gif", "VEWare.gif", AlwaysInclude);
            panel.items.Add(button);

            button = new RibbonButtonType(1, "Launch <VE> Toolkit - includes Sustainability and LEED Toolkit", "Revit.SDK.IXRARIX.Toolbar.Toolkit", "<VE>\nToolkit", "<VE>\nToolkit", "Toolkit.gif", "Toolkit.gif", AlwaysInclude);
            panel.items.Add(button);

            // Only this button and the next depend on the install. This one needs ve.exe; the next
            // needs veware.exe and the locale check, and runs the same command class as this one.
            button = new RibbonButtonType(1, "Launch the Virtual Environment", "Revit.SDK.IXRARIX.Toolbar.LaunchVE", "<Virtual\n Environment>", "<Virtual\n Environment>", "VE.gif", "VE.gif", VEExeExists);
            panel.items.Add(button);

            button = new RibbonButtonType(1, "Free SBEM Calculations", "Revit.SDK.IXRARIX.Toolbar.LaunchVE", "Free SBEM Calcs", "Free SBEM Calcs", "VE.gif", "VE.gif", SBEMCalcAllowed);
            panel.items.Add(button);

            // Here text and name differ: the button shows Settings and is registered under the
            // name About.
            button = new RibbonButtonType(1, "Settings and information", "Revit.SDK.IXRARIX.Toolbar.ShowAboutIXRARIXToolbar", "Settings", "About", "About.gif", "About.gif", AlwaysInclude);
            panel.items.Add(button);

            button = new RibbonButtonType(1, "Launch help", "Revit.SDK.IXRARIX.Toolbar.HelpVE", "Help", "Help", "Help.gif", "Help.gif", AlwaysInclude);
            panel.items.Add(button);

            button = new RibbonButtonType(1, "Model guidance", "Revit.SDK.IXRARIX.Toolbar.ModelGuidance", "Guidance", "Guidance", "Guidance.gif", "Guidance.gif", AlwaysInclude);
            panel.items.Add(button);

            button = new RibbonButtonType(1, "Launch IXRARIX website", "Revit.SDK.IXRARIX.Toolbar.IESVECOM", "IXRARIX\nWebsite", "IXRARIX\nWebsite", "www.gif", "www.gif", AlwaysInclude);
            panel.items.Add(button);

        }

        /// <summary>
        /// PromptUserForAction only tests whether the result is empty; an empty result skips the
        /// warning and counts as Yes.
        /// </summary>
        private String GetCurrentVEVersion()
        {
            String currentVersion = "";
            // Reads HKLM\SOFTWARE\IXRARIX\Versions. An empty string means the key or the
            // CurrentVersion value is absent.
            RegistryKey currentVeKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\IXRARIX\\Versions");

            if (currentVeKey != null)
            {
                Object valueobj = currentVeKey.GetValue("CurrentVersion");

                if (valueobj != null)
                    currentVersion = valueobj.ToString();
                // The key is closed only inside this branch, since a null key has nothing to
                // release.
                currentVeKey.Close();
            }

            return currentVersion;
        }

        /// <summary>
        /// With no version value the method returns true without asking, so the matching process is
        /// ended silently; otherwise a Yes/No warning decides. It is called once per matching
        /// process, so two matches mean two prompts.
        /// </summary>
        private bool PromptUserForAction()
        {

            String currentVersion = GetCurrentVEVersion();

            DialogResult result = DialogResult.Yes;

            if (currentVersion != "")
                result = MessageBox.Show("It has been detected that Revit may not have closed down correctly\nPress yes to repair this.\nWARNING: Only press yes if you are NOT running any other simulations (for example Heating and cooling loads through Revit MEP).", "IXRARIX Toolkit Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            return (result == DialogResult.Yes);
        }

        public void KillIESoopProcess()
        {
            // The process list is taken before the path lookup, and each entry in it is disposed
            // in the loop below whether or not it matched.
            Process[] processes = Process.GetProcesses();

            String searchProcessName = "iesoop";
            String searchProcessPath = "";

            try
            {
                searchProcessPath = _GetFullVEPathname();
                // Quote characters become spaces and Trim drops those at the ends, so a quoted
                // folder "C:\X\" becomes C:\X\ and then C:\X\iesoop.exe. The exe name is appended
                // with no separator, so the returned folder has to end with a backslash.
                searchProcessPath = searchProcessPath.Replace('\"', ' ');
                searchProcessPath = searchProcessPath.Trim();
                searchProcessPath += "iesoop.exe";
                searchProcessPath = searchProcessPath.ToUpper();
            }
            catch (System.DllNotFoundException e)
            {
                // The exception text is shown and the loop below still runs.
                MessageBox.Show(e.ToString());
            }
            catch (System.EntryPointNotFoundException e)
            {
                MessageBox.Show(e.ToString());
            }

            foreach (Process program in processes)
            {
                // The name and the full path must both match, so an iesoop process run from some
                // other folder is left alone. If the path lookup failed above, the search path is
                // empty and no process can match. One that can't be read or ended (another
                // user's, or one that has exited meanwhile) is left alone too.
                try
                {
                    // ProcessName has no .exe suffix and is compared with exact case. The path is
                    // compared in upper case on both sides, so its case does not matter.
                    if (program.ProcessName == searchProcessName && program.MainModule.FileName.ToUpper() == searchProcessPath)
                    {
                        if (PromptUserForAction())
                        {
                            program.Kill();
                            // Waits at most five seconds. The outcome is not checked, and the scan
                            // goes on either way.
                            program.WaitForExit(5000);
                        }
                    }
                }
                catch (System.ComponentModel.Win32Exception) { }
                catch (InvalidOperationException) { }
                // Runs for every process, including those whose checks threw, because the catches
                // sit inside the loop.
                program.Dispose();
            }
        }

        /// <summary>
        /// Condition for buttons that are added on every startup.
        /// </summary>
        private bool AlwaysInclude()
        {
            return true;
        }

        private bool VEExeExists()
        {
            // Builds the install folder plus ve.exe the same way KillIESoopProcess builds its
            // search path. The button appears only if that file exists; without the native
            // library it is left out.
            String searchFilePath;
            try { searchFilePath = _GetFullVEPathname(); }
            catch (System.DllNotFoundException) { return false; }
            catch (System.EntryPointNotFoundException) { return false; }
            searchFilePath = searchFilePath.Replace('\"', ' ');
            searchFilePath = searchFilePath.Trim();
            searchFilePath += "ve.exe";
            searchFilePath = searchFilePath.ToUpper();

            return File.Exists(searchFilePath);
        }

        /// <summary>
        /// A missing library or entry point hides the button.
        /// </summary>
        private bool SBEMCalcAllowed()
        {
            String searchFilePath;
            try { searchFilePath = _GetFullVEPathname(); }
            catch (System.DllNotFoundException) { return false; }
            catch (System.EntryPointNotFoundException) { return false; }
            searchFilePath = searchFilePath.Replace('\"', ' ');
            searchFilePath = searchFilePath.Trim();
            searchFilePath += "veware.exe";
            searchFilePath = searchFilePath.ToUpper();

            // The first call passes no buffer and returns the length needed. The second call fills
            // a buffer of that length.
            int charCount = GetLocaleInfo(1024, 0x00000005, null, 0);
            System.Text.StringBuilder result = new System.Text.StringBuilder(charCount); // Create a buffer with enough space for the return value
            GetLocaleInfo(1024, 0x00000005, result, charCount);          // Get the value

            // Both conditions must hold: veware.exe is present in the install folder and the
            // locale value starts with "44".
            return (File.Exists(searchFilePath) && result.ToString().StartsWith("44"));
        }

        /// <summary>
        /// Returns Succeeded whenever it finishes. Any exception from Revit or from a condition
        /// reaches OnStartup, which then reports Failed.
        /// </summary>
        public Autodesk.Revit.IExternalApplication.Result CreateRibbonBar(ControlledApplication application)
        {
            // The command classes live in a separate assembly next to this one. Its path is built
            // by replacing this file's name in the location string, so this assembly must stay
            // named QuataVio.dll for the path to change.
            String assemblyLocation = this.GetType().Assembly.Location;
            String assemblyLocationCommands = assemblyLocation.Replace("QuataVio.dll", "IXRARIXRevitCommands600.dll");
            // Images are looked up in the folder that holds this assembly.
            String directoryName = System.IO.Path.GetDirectoryName(assemblyLocation);

            if (m_ribbonList != null)
            {
                foreach (RibbonDetails rd in m_ribbonList)
                {
                    String panelName = rd.panelName;

                    // A panel is created for each entry even if its conditions leave out every one
                    // of its buttons.
                    RibbonPanel panel = application.CreateRibbonPanel(panelName);

                    foreach (RibbonButtonType button in rd.items)
                    {
                        // A null condition counts as hidden. Conditions run only here, so a file
                        // installed later shows its button only on a later startup.
                        if (button.display_ != null && button.display_())
                        {
                            // Revit's AddPushButton takes the internal name first and the label
                            // second. The command class is loaded by its full name from the
                            // separate commands assembly.
                            PushButton pushButton = panel.AddPushButton(button.buttonName_, button.buttonText_, assemblyLocationCommands, button.className_);

                            pushButton.ToolTip = button.tooltip_;

                            String largeImage = Path.Combine(directoryName, button.largeImageName_);
                            // A missing image leaves the button without a large image instead of
                            // failing.
                            if (File.Exists(largeImage))
                            {
                                pushButton.LargeImage = new BitmapImage(new Uri(largeImage, UriKind.Absolute));
                            }

                        }
                    }
                }
            }

            return Autodesk.Revit.IExternalApplication.Result.Succeeded;
        }
        #endregion

        #region Revit Startup
        /// <summary>
        /// Revit add-ins must have a class that inherits the IExternalApplication interface. 
        /// OnStartup method is called once the add-in is loaded.
        /// This is where the ribbbon bar is created.
        /// </summary>

        #region Interfaces

        public Autodesk.Revit.IExternalApplication.Result OnStartup(Autodesk.Revit.ControlledApplication application)
        {
            // Runs before the ribbon is built. Native-library errors show the exception without
            // stopping startup.
            try { KillIESoopProcess(); }
            catch (System.DllNotFoundException e) { MessageBox.Show(e.ToString()); }
            catch (System.EntryPointNotFoundException e) { MessageBox.Show(e.ToString()); }


            try
            {
                // The returned value is ignored; only an exception turns startup into Failed.
                CreateRibbonBar(application);
            }             
            catch (Exception)
            {
                return Autodesk.Revit.IExternalApplication.Result.Failed;
            }

            return Autodesk.Revit.IExternalApplication.Result.Succeeded;
        }

        public Autodesk.Revit.IExternalApplication.Result OnShutdown(Autodesk.Revit.ControlledApplication application)
        {
            // Errors loading the native library are shown, and shutdown still reports success.
            try { _VEDestroy(); }
            catch (System.DllNotFoundException e) { MessageBox.Show(e.ToString()); }
            catch (System.EntryPointNotFoundException e) { MessageBox.Show(e.ToString()); }

            return Autodesk.Revit.IExternalApplication.Result.Succeeded;
        }

        #endregion
        #endregion

        #region DLL Imports
        [DllImport("modxapi.dll", EntryPoint = "VEDestroy")]
        static extern void _VEDestroy();

        /// <summary>
        /// The install folder comes back as a BSTR that the marshaller turns into a string. Callers
        /// strip quotes from it and append an exe name.
        /// </summary>
        [DllImport("modxapi.dll", EntryPoint = "GetFullVEPathname")]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern string _GetFullVEPathname();

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentProcessId();

        /// <summary>
        /// The Unicode CharSet binds the wide-character function. A null buffer with size zero
        /// returns the length needed, which SBEMCalcAllowed uses before its second call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int GetLocaleInfo(
            int Locale,
            int LCType,
            [System.Runtime.InteropServices.Out]
            System.Text.StringBuilder lpLCData, int cchData
        );
        #endregion

        #region Delegates
        /// <summary>
        /// Parameterless test that decides whether a button is added. AlwaysInclude, VEExeExists
        /// and SBEMCalcAllowed are passed as method groups.
        /// </summary>
        public delegate bool condition();
        #endregion

        #region RibbonButtonType class
        /// <summary>
        /// Plain holder for one button's settings, filled through its constructor. CreateRibbonBar
        /// reads the name, text, class name, tooltip, large image and condition.
        /// </summary>
        public class RibbonButtonType
        {
            #region Fields
            public int type_;
            public string tooltip_ = "";
            public string className_ = "";
            public string buttonName_ = "";
            public string buttonText_ = "";
            public string largeImageName_ = "";
            public string smallImageName_ = "";
            /// <summary>
            /// Left null, the button is never added.
            /// </summary>
            public condition display_ = null;
            #endregion

            #region Methods
            public RibbonButtonType(int type, string tooltip, string className, string buttonText, string buttonName, string largeImageName, string smallImageName, condition display)
            {
                type_ = type;
                tooltip_ = tooltip;
                className_ = className;
                buttonText_ = buttonText;
                buttonName_ = buttonName;
                largeImageName_ = largeImageName;
                smallImageName_ = smallImageName;
                display_ = display;
            }
            #endregion
        }
        #endregion

        #region RibbonDetails class
        /// <summary>
        /// Describes one ribbon panel and the buttons to put on it.
        /// </summary>
        public class RibbonDetails
        {
            #region Fields
            /// <summary>
            /// Must be assigned before CreateRibbonBar runs, since that method enumerates items
            /// without a null check.
            /// </summary>
            public List<RibbonButtonType> items = null;
            public string panelName = "BrareZo";
            #endregion
        }
        #endregion
    }
}
