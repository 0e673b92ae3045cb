using System.Windows.Forms;

using Autodesk.Revit.UI;
using Autodesk.Revit.Collections;

namespace Revit.SDK.IXRARIX.Toolbar
{
    class Logging
    {
		public static StringStringMap GetJournalData( ExternalCommandData revit )
		{
			return revit.Data;
		}

		/// <summary>
		/// Stores the key and value in the command's journal data map.
		/// </summary>
		public static void WriteToJournalFile( ref StringStringMap dataMap, string key, string value )
		{
			dataMap.Insert( key, value );
		}
	}
}
