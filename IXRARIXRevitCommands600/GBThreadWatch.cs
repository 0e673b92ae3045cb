using System;
using System.Threading;
using System.IO;

namespace Revit.SDK.IXRARIX.Toolbar
{
	internal class GBThreadWatch
	{
		public string m_fullVEgbXMLName = "";
		public GengbXML genGB = null;

		public GBThreadWatch( UserSettings us )
		{
			genGB = new GengbXML( us );
			genGB.Init();
		}

		public void ThreadWatchOverWrite()
		{
			bool dialogShown = false;
			Int32 no_tries = 0;

			// Polls every 100 ms for at most 10 s, so the Join in ThreadWatchSaveAs returns
			// even if the prompt never shows; only a prompt that was found is answered.
			while( !dialogShown && no_tries < 100 )
			{
				dialogShown = genGB.IsOverWriteDisplayed();
				Thread.Sleep( 100 );
				no_tries++;
			}

			if( dialogShown )
				genGB.ProcessRevitYN();
		}

		public void ThreadWatchSaveAs()
		{
			bool dialogShown = false;
			bool existingFileExists = false;
			Int32 no_tries = 0;
			Thread th = null;

			// Checked before Save As is handled, because saving creates the file. If the file
			// already existed, an overwrite prompt is expected, and a second thread answers it
			// while ProcessSaveAs runs.
			existingFileExists = File.Exists( projectInfo.m_fullVEgbXMLName );

			while( !dialogShown )
			{
				dialogShown = genGB.IsSaveAsDisplayed();
				Thread.Sleep( 100 );
				no_tries++;
			}

			if( existingFileExists )
			{
				th = new Thread( ThreadWatchOverWrite );
				th.Start();
			}

			genGB.ProcessSaveAs( projectInfo.m_fullVEgbXMLName );
			if( null != th )
			{
				th.Join();
			}
			no_tries = 0;
		}
	}
}
