/*
 * Revit command that shows the toolkit form for a VE project loaded by an earlier import. It runs
 * only when ModXControl is alive and m_projectLoaded is set. It refreshes the project names and
 * asks about unsaved changes. When the .mit file is older than the model it also warns, then
 * unloads all views and shows the form. Without a loaded project it fails, pointing to import
 * model or set model properties depending on API version.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit.SDK.IXRARIX.Toolbar
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Automatic)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class Toolkit : IExternalCommand
    {
        UIApplication m_app;
        public static int REGDB_E_CLASSNOTREG = -2147221164;

        [System.Runtime.InteropServices.DllImport("shell32.dll", ExactSpelling = false, EntryPoint = "ShellExecute")]
        static extern IntPtr ShellExecute(int hwnd, string lpOperation,string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", ExactSpelling = false, EntryPoint = "GetCurrentProcessId")]
        static extern UInt32 GetCurrentProcessId();

        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            var dataMap = Logging.GetJournalData(revit);

            dataMap.Clear();
            Logging.WriteToJournalFile(ref dataMap, "IXRARIX Toolbar0", "Toolkit");
            m_app = revit.Application;

            // A new model path clears m_projectLoaded, so the toolkit refuses to run until that
            // model is imported. An unsaved model returns false and leaves the previous names in
            // place.
            projectInfo.InitProjectNames(m_app);

            if (projectInfo.CheckSaveDocument(m_app))
            {
                if (ModXControl.IsAlive() && ModXControl.m_projectLoaded)
                {
                    Environment.SetEnvironmentVariable("TOOLBAR", "TRUE");
                    Environment.SetEnvironmentVariable("TOOLBAR_PID", GetCurrentProcessId().ToString());
                    // With no .mit at the derived path, the path is rebuilt with the listed
                    // special characters replaced by underscores before its date is read.
                    if (!System.IO.File.Exists(projectInfo.m_fullVEProjectName))
                    {
                        projectInfo.ReplaceSpecialCharactersInVEProject();
                    }
                    DateTime mitdt = System.IO.File.GetLastWriteTime(projectInfo.m_fullVEProjectName);
                    DateTime thdt = System.IO.File.GetLastWriteTime(projectInfo.m_fullRevitProjectName);
                    DialogResult dr = DialogResult.Yes;
                    // A .mit written before the model's last save may not match it. Yes proceeds
                    // anyway; No leaves the form unshown and still returns the success-or-cancel
                    // code.
                    if (mitdt < thdt)
                    {
                        if (applicationInfo.GetAPIVersion(m_app) > applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2009)
                        {
                            dr = MessageBox.Show("The current Revit model has changes that will not be reflected in the toolkit " +
                                "calculations.\n\nPress Yes: Continue toolkit calculations with a potentially outdated model.\n" +
                                                               "Press No: use import model from the toolbar to update the model properties", "IXRARIX Toolkit Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        }
                        else
                        {
                            dr = MessageBox.Show("The current Revit model has changes that will not be reflected in the toolkit " +
                                "calculations.\n\nPress Yes: Continue toolkit calculations with a potentially outdated model.\n" +
                                                               "Press No: Use set model properties from the toolbar to update this models properties", "IXRARIX Toolkit Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        }
                    }

                    if (dr == DialogResult.Yes)
                    {
                        // Views are unloaded before the form opens, and the toolbar variables stay
                        // set until ShowForm returns.
                        ModXControl.DoVECalcs(ModxCalcType.UNLOAD_ALL_VIEWS);
                        ModXControl.ShowForm(ref dataMap);
                    }
                    Environment.SetEnvironmentVariable("TOOLBAR", "FALSE");
                    Environment.SetEnvironmentVariable("TOOLBAR_PID", "");
                }
                else
                {
                    if (applicationInfo.GetAPIVersion(m_app) > applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2009)
                    {
                        message = "Please import model prior to running the toolkits";                        
                    }
                    else
                    {
                        message = "Please set model properties prior to running the toolkits";
                    }
                    return Result.Failed;
                }
            }

            return applicationInfo.GetApplicationSuccessOrCancelReturnCode(revit.Application);
        }
    }
}
