using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// VE-Ware: imports the model as SetProperties does, then runs the engine's total energy and
    /// carbon calculations on it.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Automatic)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class QuickEnergy : IExternalCommand
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll", ExactSpelling = false, EntryPoint = "GetCurrentProcessId")]
        static extern UInt32 GetCurrentProcessId();

        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            Result result = new SetProperties().Execute(revit, ref message, elements);
            // The import's own result and message stand when it left no model in the engine.
            if (result == Result.Failed || !ModXControl.m_projectLoaded)
            {
                return result;
            }
            var dataMap = Logging.GetJournalData(revit);
            Logging.WriteToJournalFile(ref dataMap, "IXRARIX Toolbar1", "QuickEnergy");

            Environment.SetEnvironmentVariable("TOOLBAR", "TRUE");
            Environment.SetEnvironmentVariable("TOOLBAR_PID", GetCurrentProcessId().ToString());
            ModXControl.DoVECalcs(ModxCalcType.DOVECALCS_QUICKENERGYCALCS);
            Environment.SetEnvironmentVariable("TOOLBAR", "FALSE");
            Environment.SetEnvironmentVariable("TOOLBAR_PID", "");

            return applicationInfo.GetApplicationSuccessOrCancelReturnCode(revit.Application);
        }
    }
}
