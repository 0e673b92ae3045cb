/*
 * Writes the command's journal entry and shows the About dialog modally for the Revit application.
 * It returns the application's success-or-cancel code once the dialog closes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// Settings and information: shows the About dialog for the application.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Automatic)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class ShowAboutIXRARIXToolbar : IExternalCommand
    {
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            var dataMap = Logging.GetJournalData(revit);

            dataMap.Clear();
            Logging.WriteToJournalFile(ref dataMap, "IXRARIX Toolbar0", "ShowAboutIXRARIXToolbar");
            // The using block disposes the dialog when ShowDialog returns, and also when it
            // throws.
            using (AboutIXRARIXToolbar about = new AboutIXRARIXToolbar(revit.Application))
            {
                about.ShowDialog();
            }

            return applicationInfo.GetApplicationSuccessOrCancelReturnCode(revit.Application);
        }
    }
}
