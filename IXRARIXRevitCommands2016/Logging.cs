using System.Collections.Generic;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit.SDK.IXRARIX.Toolbar
{
    internal class Logging
    {
        public static IDictionary<string, string> GetJournalData(ExternalCommandData revit)
        {
            return revit.JournalData;
        }

        /// <summary>
        /// Add throws if key is already in dataMap, so each journal entry name can be written
        /// only once per command run.
        /// </summary>
        public static void WriteToJournalFile(ref IDictionary<string, string> dataMap, string key, string value)
        {
            dataMap.Add(key, value);
        }
    }
}
