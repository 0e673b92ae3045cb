/*
 * Revit command that prepares a model for VE. It requires at least one bounded room or space,
 * derives the project paths and asks about unsaved changes. It then exports the gbXML through
 * projectInfo and opens it through ModXControl. Toolbar environment variables, including this
 * process id, are set around the open and reset afterwards. Failures before export return
 * Result.Failed with a message; other outcomes use applicationInfo's success-or-cancel code.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Analysis;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// Automatic mode opens the transaction for the command, so the export can delete and create
    /// the energy analysis model without opening one here.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Automatic)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class SetProperties : IExternalCommand
    {
        UIApplication m_app;

        [System.Runtime.InteropServices.DllImport("kernel32.dll", ExactSpelling = false, EntryPoint = "GetDriveType")]
        public static extern DriveType GetDriveType([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpRootPathName);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", ExactSpelling = false, EntryPoint = "GetCurrentProcessId")]
        static extern UInt32 GetCurrentProcessId();

        /// <summary>
        /// A trailing backslash is appended, so "C:" is queried as "C:\". A root reported as Remote
        /// or CDROM, or a failed lookup (Error), counts as unsuitable.
        /// </summary>
        private bool IsNetworkOrCDDrive(string drive)
        {
            String thisdrive = drive + "\\";
            DriveType dt = GetDriveType(thisdrive);
            switch (dt)
            {
                case DriveType.Error:
                case DriveType.Remote:
                case DriveType.CDROM:
                    return (true);
            }
            return (false);
        }

        /// <summary>
        /// Any other element, or a Space whose GetBoundarySegments returns null, gives false.
        /// </summary>
        private Boolean IsMEPSpace(Element element)
        {
            Autodesk.Revit.DB.Mechanical.Space mEPSpace = element as Autodesk.Revit.DB.Mechanical.Space;
            if (null == mEPSpace || null == (mEPSpace.GetBoundarySegments(new SpatialElementBoundaryOptions())))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks for a bounded room or space, depending on the export-category setting.
        /// </summary>
        private Boolean CheckMEP2011Loop()
        {
            FilteredElementCollector theCollection = new FilteredElementCollector(m_app.ActiveUIDocument.Document);
            ICollection<Element> elements;
            // Builds its own UserSettings instead of using the one cached in projectInfo.
            UserSettings userSettings = new UserSettings();
            if (userSettings.currentgbXMLExportCategory == 1)
            {
                elements = theCollection.OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_MEPSpaces).ToElements();
            }
            else
            {
                elements = theCollection.OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_Rooms).ToElements();
            }

            foreach (Element element in elements)
            {
                // Both tests run on every collected element, so one bounded element of the chosen
                // category is enough.
                if (IsMEPSpace(element) || IsRoom(element))
                {
                    return true;
                }
            }
            return false;
        }

        private Boolean IsRoom(Element element)
        {
            Autodesk.Revit.DB.Architecture.Room room = element as Autodesk.Revit.DB.Architecture.Room;
            if (null == room || null == (room.GetBoundarySegments(new SpatialElementBoundaryOptions())))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rooms-only check, used when CheckValidModel's version condition is false.
        /// </summary>
        private Boolean CheckRooms2011Loop()
        {
                FilteredElementCollector theCollection = new FilteredElementCollector(m_app.ActiveUIDocument.Document);
                ICollection<Element> elements = theCollection.OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_Rooms).ToElements();
                foreach (Element element in elements)
                {
                    if (IsRoom(element))
                    {
                        return true;
                    }
                }
                return false;

        }

        private Boolean CheckValidModel()
        {
            string revitVersionName = projectInfo.GetAppVersionName(m_app);
            applicationInfo.RevitAPIVersion revitAPIVersion = applicationInfo.GetAPIVersion(m_app);

            // From REVIT_API_VERSION_2011 on, this condition is always true, so the category setting
            // decides which elements are checked.
            if (((revitVersionName.Contains("MEP")) && revitAPIVersion >= applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2009) || (revitAPIVersion >= applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2011))
            {
                return CheckMEP2011Loop();
            }
            else
            {
                return CheckRooms2011Loop();
            }
            
        }

        /// <summary>
        /// Returns false only when the root is Remote, CDROM or Error and the user then answers No.
        /// A UNC path needs at least the server and share segments, or the vepath indexing throws.
        /// </summary>
        private Boolean CheckFilePath(string fullVEPath)
        {
            DialogResult dr = DialogResult.Yes;
            String[] vepath = fullVEPath.Split('\\');
            // The first path segment is the drive, for example "C:"; for a UNC path the root is
            // "\\server\share".
            if (IsNetworkOrCDDrive(fullVEPath.StartsWith("\\\\") ? "\\\\" + vepath[2] + "\\" + vepath[3] : vepath[0]))
            {
                dr = MessageBox.Show("You are potentially opening a model on a networked or CD drive - this is not recommended and some calculations may fail\n" +
                                     "To rectify press No then copy your project to your local drive", "IXRARIX Toolkit Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);  
            }
            return (dr == DialogResult.Yes);
        }

        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            // The map is cleared so that it holds only this run's entries.
            var dataMap = Logging.GetJournalData(revit);

            dataMap.Clear();
            Logging.WriteToJournalFile(ref dataMap, "IXRARIX Toolbar0", "SetProperties");
            m_app = revit.Application;

            if (!CheckValidModel())
            {
                string revitVersionName = projectInfo.GetAppVersionName(m_app);
                applicationInfo.RevitAPIVersion revitAPIVersion = applicationInfo.GetAPIVersion(m_app);

                // Repeats CheckValidModel's test, so the message names spaces only when spaces
                // were what was checked.
                bool checkSpaces = ((revitVersionName.Contains("MEP")) && revitAPIVersion >= applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2009) || (revitAPIVersion >= applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2011);
                UserSettings userSettings = new UserSettings();
                if (checkSpaces && userSettings.currentgbXMLExportCategory == 1)
                {
                    message = "Your model doesn't have any bounded spaces - please check you have at least one bounded space prior to setting the model properties.";
                }
                else
                {
                    message = "Your model doesn't have any bounded rooms - please check you have at least one bounded room prior to setting the model properties.";
                }
                return Result.Failed;
            }

            // Fails for an unsaved document, which has no path to build names from; the wording
            // depends on the API version.
            if (projectInfo.InitProjectNames(m_app) == false)
            {
                if (applicationInfo.GetAPIVersion(m_app) > applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2009)
                {
                    message = "Please open a valid Revit model or save your current project prior to running import model";                    
                }
                else
                {
                    message = "Please open a valid Revit model or save your current project prior to running set model properties";
                }
                return Result.Failed;
            }

            // A No to the unsaved-changes prompt skips export and open and goes straight to the
            // success-or-cancel code.
            if (projectInfo.CheckSaveDocument(m_app))
            {
                if (!projectInfo.GenerategbXML(m_app, ref dataMap))
                {
                    return applicationInfo.GetApplicationSuccessOrCancelReturnCode(m_app);
                }
                // Set only for the span of the open call, and reset whether or not the drive check
                // let the open run.
                Environment.SetEnvironmentVariable("AUTOMATIC_HVAC_DECISION", "TRUE");
                Environment.SetEnvironmentVariable("TOOLBAR", "TRUE");
                Environment.SetEnvironmentVariable("TOOLBAR_PID", GetCurrentProcessId().ToString());
                if (CheckFilePath(projectInfo.m_fullVEgbXMLName))
                {
                    ModXControl.OpengbXMLProject(projectInfo.m_fullVEgbXMLName);
                }
                Environment.SetEnvironmentVariable("AUTOMATIC_HVAC_DECISION", "FALSE");
                Environment.SetEnvironmentVariable("TOOLBAR", "FALSE");
                Environment.SetEnvironmentVariable("TOOLBAR_PID", "");
            }

            return applicationInfo.GetApplicationSuccessOrCancelReturnCode(m_app);
        }
    }
}
