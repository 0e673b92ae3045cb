using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// Opens the model guidance, from the engine folder or else the web copy.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Automatic)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class ModelGuidance : IExternalCommand
    {
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            return HelpVE.OpenHelp(revit, "ModelGuidance", "ModelGuidance.pdf");
        }
    }
}
