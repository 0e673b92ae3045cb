/*
 * Drives the save-as and overwrite prompts handled by the GengbXML helper, which the constructor
 * builds from user settings and initializes. ThreadWatchSaveAs checks whether the target gbXML
 * file already exists and then polls until the save-as dialog is reported. If the file existed, it
 * starts ThreadWatchOverWrite on a second thread to answer the overwrite prompt while
 * ProcessSaveAs runs, then joins that thread.
 */
using System.IO;

using System.Threading;

namespace Revit.SDK.IXRARIX.Toolbar
{
    class GBThreadWatch
    {
        public GengbXML genGB;
        public GBThreadWatch(UserSettings us)
        {
            // Init runs right after construction, so the helper is ready before either watch
            // method polls it.
            genGB = new GengbXML(us);
            genGB.Init();
        }
        public  string m_fullVEgbXMLName = "";

        public  void  ThreadWatchOverWrite()
        {
            bool bOverWriteDisplayed;
            int  nRetry;

            bOverWriteDisplayed = false;
            nRetry = 0;


            // Polls every 100 ms for at most 10 s until the overwrite prompt appears, so the Join
            // in ThreadWatchSaveAs returns even if the prompt never shows.
            while(!bOverWriteDisplayed && nRetry < 100)
            {
                bOverWriteDisplayed = genGB.IsOverWriteDisplayed();
                Thread.Sleep(100);
                nRetry++;
            }
            // The yes/no answer is sent only if the prompt was seen within the retry window;
            // otherwise the watcher simply ends.
            if (bOverWriteDisplayed)
                genGB.ProcessRevitYN();

        }

        public  void  ThreadWatchSaveAs()
        {
            bool bSaveAsDisplayed;
            int  nRetry;
            bool bOverWriteFound;
            Thread ownOverWriteThread;

            ownOverWriteThread = null;
            
            bSaveAsDisplayed = false;
            bOverWriteFound = false;
            nRetry = 0;

            // Existence is checked before ProcessSaveAs, so it reflects the file as it was before
            // this save.
            bOverWriteFound = File.Exists(projectInfo.m_fullVEgbXMLName);
            while (!bSaveAsDisplayed)
            {
                bSaveAsDisplayed = genGB.IsSaveAsDisplayed();
                Thread.Sleep(100);
                nRetry++;
            }

            if (bOverWriteFound == true)
            {
                 // The watcher starts before ProcessSaveAs, so it is already polling by the time
                 // an overwrite prompt can appear.
                 ownOverWriteThread = new Thread(new ThreadStart(this.ThreadWatchOverWrite));
                 ownOverWriteThread.Start();
                 
            }
            
            genGB.ProcessSaveAs(projectInfo.m_fullVEgbXMLName);

            if (ownOverWriteThread != null)
            {
                // Joining keeps this method from returning while the watcher may still be acting
                // on the dialog.
                ownOverWriteThread.Join();
            }

            nRetry = 0;
        }

    }
}
