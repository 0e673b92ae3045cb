/*
 * Writes the command's journal entry, asks the Windows shell to open the product's website
 * address, and returns the application's success-or-cancel code.
 */
using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// Opens the IXRARIX website, the same page as the About dialog's link.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Automatic)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class IESVECOM : IExternalCommand
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll", ExactSpelling = false, EntryPoint = "ShellExecute")]
        static extern IntPtr ShellExecute(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            var dataMap = Logging.GetJournalData(revit);

            // Emptied first, so the entry written below is the only one the map holds.
            dataMap.Clear();
            Logging.WriteToJournalFile(ref dataMap, "IXRARIX Toolbar0", "IESVECOM");
            ShellExecute(0, "open", "www.vendor.example", "", "", 1);

            return applicationInfo.GetApplicationSuccessOrCancelReturnCode(revit.Application);
        }
    }
}
