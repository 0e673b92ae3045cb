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
		/// Stores s1 as the key and s2 as the value in the command's journal data map.
		/// </summary>
		public static void WriteToJournalFile( ref StringStringMap dataMap, string s1, string s2 )
		{
			dataMap.Insert( s1, s2 );
		}
	}
}
