/*
 * Starts ve.exe from the engine folder through the Windows shell after writing the command's
 * journal entry. InitProjectNames has to succeed before m_fullVEProjectName is read. The project
 * path is passed only when that file exists, so a model with no VE project yet starts the program
 * with no arguments.
 */
using System;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// Launches the Virtual Environment (ve.exe in the engine folder), opening the model's VE
    /// project when one has been made.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Automatic)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class LaunchVE : IExternalCommand
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll", ExactSpelling = false, EntryPoint = "ShellExecute")]
        static extern IntPtr ShellExecute(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            var dataMap = Logging.GetJournalData(revit);

            dataMap.Clear();
            Logging.WriteToJournalFile(ref dataMap, "IXRARIX Toolbar0", "LaunchVE");

            string project = "";
            if (projectInfo.InitProjectNames(revit.Application) && File.Exists(projectInfo.m_fullVEProjectName))
            {
                // Quoted so that a path containing spaces reaches ve.exe as one argument.
                project = "\"" + projectInfo.m_fullVEProjectName + "\"";
            }
            // As with the help files, the engine location has to end in a separator for this
            // executable path to be right.
            ShellExecute(0, "open", projectInfo.GetVELocation() + "ve.exe", project, "", 1);

            return applicationInfo.GetApplicationSuccessOrCancelReturnCode(revit.Application);
        }
    }
}
