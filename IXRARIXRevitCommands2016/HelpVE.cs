/*
 * Opens a help PDF for a toolbar command. OpenHelp writes the command's journal entry, then asks
 * the Windows shell to open the copy under the engine folder, or the web copy when that file is
 * absent. Execute passes the toolbar help file, and ModelGuidance calls OpenHelp with its own
 * command and file name.
 */
using System;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// Opens the toolbar's help, from the engine folder or else the web copy, as the About
    /// dialog's Help button does.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Automatic)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class HelpVE : IExternalCommand
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll", ExactSpelling = false, EntryPoint = "ShellExecute")]
        static extern IntPtr ShellExecute(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Writes the command's journal entry and opens help\RevitPlugin\fileName.
        /// </summary>
        internal static Result OpenHelp(ExternalCommandData revit, string command, string fileName)
        {
            var dataMap = Logging.GetJournalData(revit);

            // Emptied first, so the map holds nothing from before when this command's entry is
            // added.
            dataMap.Clear();
            Logging.WriteToJournalFile(ref dataMap, "IXRARIX Toolbar0", command);

            // The engine location is joined with no separator, so it has to end in one: a location
            // of C:\VE\ and VEToolbar.pdf give C:\VE\help\RevitPlugin\VEToolbar.pdf.
            string helpfile = projectInfo.GetVELocation() + "help\\RevitPlugin\\" + fileName;
            if (!File.Exists(helpfile))
            {
                helpfile = "http://www.vendor.example/downloads/help/RevitPlugin/" + fileName;
            }
            // Show mode 1 is SW_SHOWNORMAL, and the handle ShellExecute returns is not read.
            ShellExecute(0, "open", helpfile, "", "", 1);

            return applicationInfo.GetApplicationSuccessOrCancelReturnCode(revit.Application);
        }

        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            return OpenHelp(revit, "HelpVE", "VEToolbar.pdf");
        }
    }
}
