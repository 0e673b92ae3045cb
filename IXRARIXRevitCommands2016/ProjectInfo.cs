/*
 * Keeps the file paths that link the active Revit model to its exported gbXML file, to a VE
 * project folder with a .mit file and to a thermal properties file, and produces that gbXML. The
 * paths live in static fields shared by the commands. InitProjectNames derives them from the
 * model's path and must run before GenerategbXML, which reads m_fullVEgbXMLName and
 * m_fullRevitProjectName. GenerategbXML loads and caches UserSettings and exports a new gbXML
 * through the energy analysis API when the existing one is missing or stale. It then edits the
 * saved XML to add a ground elevation and an IXRARIX ModifiedBy flag. Whenever the names change or
 * a new export runs, ModXControl.m_projectLoaded is set to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using System.Windows.Forms;

namespace Revit.SDK.IXRARIX.Toolbar
{
    class projectInfo
    {
        /// <summary>
        /// Native entry point in modxapi.dll, bound at the first call; its BSTR result is
        /// marshalled to a managed string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("modxapi.dll", ExactSpelling=false, EntryPoint="GetFullVEPathname")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        private static extern String _GetFullVEPathname();

        /// <summary>
        /// Public static state shared by the commands. Apart from m_envTempPath, the path fields
        /// are set by InitProjectNames or ReInitProjectNames; m_imperialUnits is overwritten from
        /// the user settings when they first load.
        /// </summary>
        public static String m_fullRevitProjectName = "";
        public static String m_revitProjectPath = "";
        public static String m_revitProjectFileName = "";
        public static String m_veProjectgbXMLFileName = "";
        public static String m_fullVEgbXMLName = "";
        public static String m_envTempPath = "";
        public static String m_veProjectPath = "";
        public static String m_fullVEProjectName = "";
        public static String m_veGeneralThermalPropertiesFileName = "";
        public static bool m_imperialUnits = true;

        /// <summary>
        /// Folder and .mit names without a directory; ReplaceSpecialCharactersInVEProject rebuilds
        /// the public VE paths from them.
        /// </summary>
        private static String m_veFolderName = "";
        private static String m_veMITName = "";
        /// <summary>
        /// Created on the first automated export and reused after that; ResetUserSettings drops it.
        /// </summary>
        private static GBThreadWatch gbXMLWatch = null;

        /// <summary>
        /// Cached by GenerategbXML on first use; null means it is not loaded yet or the load threw.
        /// </summary>
        static UserSettings userSettings = null;

        /// <summary>
        /// Clearing m_fullRevitProjectName makes the next InitProjectNames call treat any path as
        /// new and recompute every name, even for the same model.
        /// </summary>
        public static void ResetUserSettings()
        {
            userSettings = null;
            gbXMLWatch = null;
            m_fullRevitProjectName = "";
        }

        public static Autodesk.Revit.DB.ProjectInfo GetActiveDocumentProjectInfo(Autodesk.Revit.UI.UIApplication app)
        {
            return app.ActiveUIDocument.Document.ProjectInformation;
        }

        public static string GetAppVersionName(Autodesk.Revit.UI.UIApplication app)
        {
            return app.Application.VersionName;
        }

        /// <summary>
        /// True when the document has no unsaved changes, or when the user answers Yes to keep
        /// working from the last saved model.
        /// </summary>
        private static bool CheckSaveDocumentAPI(Autodesk.Revit.UI.UIApplication app)
        {
            DialogResult dr = DialogResult.Yes;
            Autodesk.Revit.DB.ProjectInfo projectInfo = GetActiveDocumentProjectInfo(app);
            bool modified = projectInfo.Document.IsModified;
            if (modified)
            {
                dr = MessageBox.Show("Revit Model contains changes since last save " + "- do you want to continue using old model?", "IXRARIX Toolkit Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }

            return (dr == DialogResult.Yes);
        }

        /// <summary>
        /// The save check runs only from REVIT_API_VERSION_2009 onward; older API versions always
        /// pass.
        /// </summary>
        public static bool CheckSaveDocument(Autodesk.Revit.UI.UIApplication app)
        {
            if ((applicationInfo.GetAPIVersion(app) >= applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2009) && !CheckSaveDocumentAPI(app))
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Gets the path from the native library, turns double quotes into spaces and trims, so a
        /// quoted path comes back bare. If the library or its entry point cannot be found, the
        /// exception text is shown and an empty string is returned.
        /// </summary>
        public static String GetVELocation()
        {
            String veLocation = "";

            try
            {
                veLocation = _GetFullVEPathname();
                veLocation = veLocation.Replace('"', ' ');
                veLocation = veLocation.Trim();
            }
            catch (System.DllNotFoundException de)
            {
                System.Windows.Forms.MessageBox.Show(de.ToString());
                return veLocation;
            }
            catch (System.EntryPointNotFoundException ee)
            {
                System.Windows.Forms.MessageBox.Show(ee.ToString());
                return veLocation;
            }

            return (veLocation);
        }

        /// <summary>
        /// Replaces each character of invalidChars in turn; an empty invalidChars returns source
        /// unchanged.
        /// </summary>
        private static String ReplaceChars(String source, String invalidChars, char replaceWith)
        {
            string target = source;
            foreach (char invalidChar in invalidChars)
            {
                target = target.Replace(invalidChar, replaceWith);
            }
            return target;
        }

        /// <summary>
        /// Replaces the listed punctuation with underscores in the folder and .mit names only, so
        /// "a(b)" becomes "a_b_". It then rebuilds m_veProjectPath and m_fullVEProjectName from
        /// m_revitProjectPath, which must already be set. The gbXML and thermal properties names
        /// are left as they were.
        /// </summary>
        public static void ReplaceSpecialCharactersInVEProject()
        {
            projectInfo.m_veFolderName = ReplaceChars(projectInfo.m_veFolderName, "¬`£%^*(){}@‘~#-+&", '_');
            projectInfo.m_veMITName = ReplaceChars(projectInfo.m_veMITName, "¬`£%^*(){}@‘~#-+&", '_');

            projectInfo.m_veProjectPath = projectInfo.m_revitProjectPath + "\\" + projectInfo.m_veFolderName;
            projectInfo.m_fullVEProjectName = projectInfo.m_veProjectPath + "\\" + projectInfo.m_veMITName;
        }

        /// <summary>
        /// Takes its names from a gbXML file the user picked, not from the model, and adds no
        /// suffix. For dir\m.xml: VE project dir\m\m.mit, thermal file
        /// dir\mGeneralThermalProperties.agptxml, gbXML dir\m.xml. m_fullRevitProjectName is not
        /// changed. The path must contain a backslash and the file name a dot, or Remove(-1) throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static bool ReInitProjectNames(string pathName)
        {
            if (pathName == projectInfo.m_fullRevitProjectName)
                return true;

            ModXControl.m_projectLoaded = false;

            projectInfo.m_revitProjectPath = pathName.Remove(pathName.LastIndexOf('\\'));

            projectInfo.m_veProjectgbXMLFileName = pathName.Remove(0, (pathName.LastIndexOf('\\')) + 1);

            projectInfo.m_veProjectgbXMLFileName = projectInfo.m_veProjectgbXMLFileName.Remove(projectInfo.m_veProjectgbXMLFileName.LastIndexOf('.'));

            projectInfo.m_veFolderName = projectInfo.m_veProjectgbXMLFileName;
            projectInfo.m_veMITName = projectInfo.m_veProjectgbXMLFileName + ".mit";

            projectInfo.m_veProjectPath = projectInfo.m_revitProjectPath + "\\" + projectInfo.m_veFolderName;
            projectInfo.m_fullVEProjectName = projectInfo.m_veProjectPath + "\\" + projectInfo.m_veMITName;


            projectInfo.m_veGeneralThermalPropertiesFileName = projectInfo.m_revitProjectPath + "\\" + projectInfo.m_veProjectgbXMLFileName + "GeneralThermalProperties.agptxml";

            projectInfo.m_veProjectgbXMLFileName += ".xml";
            projectInfo.m_fullVEgbXMLName = projectInfo.m_revitProjectPath + '\\' + projectInfo.m_veProjectgbXMLFileName;

            return true;
        }

        /// <summary>
        /// Returns at once when pathName equals the stored model path, keeping the names and
        /// m_projectLoaded. Otherwise, for dir\a.b.rvt: base name ab, VE folder dir\abiesve,
        /// project dir\abiesve\abiesve.mit, gbXML dir\abiesve.xml, thermal file
        /// dir\abiesveGeneralThermalProperties.agptxml.
        /// </summary>
        private static bool InitProjectNames(string pathName)
        {
            if (pathName == projectInfo.m_fullRevitProjectName)
                return true;

            ModXControl.m_projectLoaded = false;

            projectInfo.m_fullRevitProjectName = pathName;

            // Needs a backslash in the path and a dot in the file name; otherwise Remove receives
            // -1 and throws ArgumentOutOfRangeException.
            projectInfo.m_revitProjectPath = projectInfo.m_fullRevitProjectName.Remove(projectInfo.m_fullRevitProjectName.LastIndexOf('\\'));

            String[] v = m_fullRevitProjectName.Split('\\');

            projectInfo.m_revitProjectFileName = v[v.Length - 1];
            projectInfo.m_veProjectgbXMLFileName = projectInfo.m_revitProjectFileName.Remove(projectInfo.m_revitProjectFileName.LastIndexOf('.'));

            // Removes the remaining dots one at a time from the right, so the base name has none.
            while (projectInfo.m_veProjectgbXMLFileName.Contains("."))
            {
                projectInfo.m_veProjectgbXMLFileName = projectInfo.m_veProjectgbXMLFileName.Remove(projectInfo.m_veProjectgbXMLFileName.LastIndexOf('.'), 1);
            }


            projectInfo.m_veFolderName = projectInfo.m_veProjectgbXMLFileName + "iesve";
            projectInfo.m_veMITName = projectInfo.m_veProjectgbXMLFileName + "iesve.mit";

            projectInfo.m_veProjectPath = projectInfo.m_revitProjectPath + "\\" + projectInfo.m_veFolderName;
            projectInfo.m_fullVEProjectName = projectInfo.m_veProjectPath + "\\" + projectInfo.m_veMITName;

            projectInfo.m_veGeneralThermalPropertiesFileName =  projectInfo.m_revitProjectPath + "\\" + projectInfo.m_veProjectgbXMLFileName + "iesveGeneralThermalProperties.agptxml";

            projectInfo.m_veProjectgbXMLFileName += "iesve.xml";
            projectInfo.m_fullVEgbXMLName = projectInfo.m_revitProjectPath + '\\' + projectInfo.m_veProjectgbXMLFileName;

            return true;
        }

        public static bool InitProjectNames(Autodesk.Revit.UI.UIApplication app)
        {
            Autodesk.Revit.DB.ProjectInfo pi = GetActiveDocumentProjectInfo(app);
            String revitName = pi.Document.PathName;

            // An unsaved document has an empty PathName, so there is nothing to derive the names
            // from.
            if (revitName == "")
                return false;
            return InitProjectNames(revitName);
        }

        /// <summary>
        /// Needs userSettings loaded. In automatic mode, when the gbXML is missing or older than
        /// the model, it starts the GBThreadWatch save-as thread, asks genGB to send the export
        /// command and waits for the thread; journal keys Auto0 to Auto5 trace the steps.
        /// Otherwise, with no gbXML, the user picks an XML file and ReInitProjectNames points every
        /// path at it. Cancelling returns false.
        /// </summary>
        private static bool AutomatedGenerategbXML(ref IDictionary<String, String> dataMap)
        {
            if (userSettings.currentAuto)
            {
                if (gbXMLWatch == null)
                {
                    try
                    {
                        gbXMLWatch = new GBThreadWatch(userSettings);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.ToString());
                    }
                }

                DateTime gbdt = System.IO.File.GetLastWriteTime(projectInfo.m_fullVEgbXMLName);
                DateTime thdt = System.IO.File.GetLastWriteTime(projectInfo.m_fullRevitProjectName);

                Logging.WriteToJournalFile(ref dataMap, "IXRARIX Auto0", projectInfo.m_fullVEgbXMLName);
                Logging.WriteToJournalFile(ref dataMap, "IXRARIX Auto1", gbdt.ToString());
                Logging.WriteToJournalFile(ref dataMap, "IXRARIX Auto2", thdt.ToString());

                // A missing gbXML, or one written before the model's last save, needs a new
                // export.
                if ((!System.IO.File.Exists(projectInfo.m_fullVEgbXMLName)) || (gbdt < thdt))
                {
                    String[] v = m_revitProjectFileName.Split('.');
                    if (!gbXMLWatch.genGB.IsMoreThanOneRevitRunning(v[0]))
                    {
                        System.Windows.Forms.MessageBox.Show("Only one version of Revit running at a time please!\nPlease close all but one down then try again", "IXRARIX Toolkit Information");
                        return (false);
                    }
                    ModXControl.m_projectLoaded = false;

                    System.Threading.Thread saveasThread = new System.Threading.Thread(new System.Threading.ThreadStart(gbXMLWatch.ThreadWatchSaveAs));

                    Logging.WriteToJournalFile(ref dataMap, "IXRARIX Auto3", "");
                    saveasThread.Start();

                    if (!gbXMLWatch.genGB.SendExportgbXMLCmd())
                    {
                        saveasThread.Abort();
                        return false;
                    }
                    Logging.WriteToJournalFile(ref dataMap, "IXRARIX Auto4", "");

                    saveasThread.Join();
                    Logging.WriteToJournalFile(ref dataMap, "IXRARIX Auto5", "");
                    return true;
                }

            }
            else if (!System.IO.File.Exists(projectInfo.m_fullVEgbXMLName))
            {
                OpenFileDialog ofd = new OpenFileDialog();
                if (projectInfo.m_revitProjectPath != "")
                    ofd.InitialDirectory = projectInfo.m_revitProjectPath;
                else
                    ofd.InitialDirectory = "C:\\";
                ofd.Title = "Select a gbXML File";
                ofd.Filter = "XML Files|*.xml";
                if (ofd.ShowDialog() != DialogResult.Cancel)
                {
                    String fName = ofd.FileName;
                    ReInitProjectNames(fName);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Please manually export a gbXML file to continue.", "IXRARIX Toolkit Information");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the ProductName entries of the file's program info with DTDs ignored and no
        /// external resolver. Returns true when the file came from the other Revit flavour: MEP
        /// 2010/2011 output while running Architecture, or Architecture 2010/2011 output while
        /// running MEP. The first match decides; any other product returns false.
        /// </summary>
        private static bool RegenerategbXML(Autodesk.Revit.UI.UIApplication app, string fullgbXMLPath)
        {
            System.Xml.XmlReaderSettings gbSettings = new System.Xml.XmlReaderSettings();
            gbSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
            gbSettings.XmlResolver = null;
            System.Xml.XPath.XPathDocument gbXMLDoc;
            using (System.Xml.XmlReader gbReader = System.Xml.XmlReader.Create(fullgbXMLPath, gbSettings))
            {
                gbXMLDoc = new System.Xml.XPath.XPathDocument(gbReader);
            }
            System.Xml.XPath.XPathNavigator gbNavigator = gbXMLDoc.CreateNavigator();
            System.Xml.XmlNamespaceManager gbManager = new System.Xml.XmlNamespaceManager(gbNavigator.NameTable);
            gbManager.AddNamespace("gb", "http://www.gbxml.org/schema");
            String searchTag = "/gb:gbXML/gb:DocumentHistory/gb:ProgramInfo/gb:ProductName";
            System.Xml.XPath.XPathNodeIterator iter = gbNavigator.Select(searchTag, gbManager);
            while (iter.MoveNext())
            {
                if (iter.Current.Value.Contains("Revit MEP 2010") || iter.Current.Value.Contains("Revit MEP 2011"))
                {
                    return GetAppVersionName(app).Contains("Architecture");
                }
                else if (iter.Current.Value.Contains("Revit Architecture 2010") || iter.Current.Value.Contains("Revit Architecture 2011"))
                {
                    return GetAppVersionName(app).Contains("MEP");
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the ground plane from the energy settings. When it is a Level and the Location has
        /// no Elevation, a node holding that level's elevation, tagged unit Feet, is appended. The
        /// invariant culture writes the number with a dot as decimal separator. The file is saved
        /// only when a node was added.
        /// </summary>
        private static void AddElevationTogbXML(Autodesk.Revit.UI.UIApplication app)
        {
            Autodesk.Revit.DB.Analysis.EnergyDataSettings ed = Autodesk.Revit.DB.Analysis.EnergyDataSettings.GetFromDocument(app.ActiveUIDocument.Document);
            Autodesk.Revit.DB.Element ground = app.ActiveUIDocument.Document.GetElement(ed.GroundPlane);
            Autodesk.Revit.DB.Level groundLevel = ground as Autodesk.Revit.DB.Level;
            if (groundLevel != null)
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(projectInfo.m_fullVEgbXMLName);
                System.Xml.XPath.XPathNavigator nav = xDoc.CreateNavigator();
                System.Xml.XmlNamespaceManager mgr = new System.Xml.XmlNamespaceManager(nav.NameTable);
                mgr.AddNamespace("gb", xDoc.DocumentElement.NamespaceURI);
                String elevTag = "/gb:gbXML/gb:Campus/gb:Location/gb:Elevation";
                // The unprefixed path finds the node this method itself appends, because it is
                // created with an empty namespace.
                String elevTag2 = "/gb:gbXML/gb:Campus/gb:Location/Elevation";
                System.Xml.XmlNode nelem = xDoc.DocumentElement.SelectSingleNode(elevTag, mgr);
                System.Xml.XmlNode nelem2 = xDoc.DocumentElement.SelectSingleNode(elevTag2, mgr);
                if ((nelem == null) && (nelem2 == null))
                {
                    // Add elevation
                    elevTag = "/gb:gbXML/gb:Campus/gb:Location";
                    System.Xml.XmlNode location = xDoc.DocumentElement.SelectSingleNode(elevTag, mgr);
                    if (location != null)
                    {
                        nelem = xDoc.CreateNode(System.Xml.XmlNodeType.Element, "", "Elevation", "");
                        System.Xml.XmlAttribute unit = xDoc.CreateAttribute("unit");
                        unit.Value = "Feet";
                        nelem.Attributes.Append(unit);
                        nelem.InnerText = groundLevel.Elevation.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        location.AppendChild(nelem);
                        xDoc.Save(projectInfo.m_fullVEgbXMLName);
                    }
                }
            }
        }

        /// <summary>
        /// Exports only when the gbXML is missing or older than the model, when RegenerategbXML
        /// reports the other flavour, or when the settings changed; otherwise it keeps the file and
        /// returns true. Any exception shows a message and returns false. A Revit ArgumentException
        /// is reported as a likely lack of rooms or spaces.
        /// </summary>
        private static bool API2016GenerategbXML(Autodesk.Revit.UI.UIApplication app, ref IDictionary<String, String> dataMap)
        {
            try
            {
                DateTime gbdt = System.IO.File.GetLastWriteTime(projectInfo.m_fullVEgbXMLName);
                DateTime thdt = System.IO.File.GetLastWriteTime(projectInfo.m_fullRevitProjectName);
                // Exists is tested first, so that short-circuiting keeps RegenerategbXML from
                // opening a missing file.
                if (!System.IO.File.Exists(projectInfo.m_fullVEgbXMLName) || (gbdt < thdt) || (RegenerategbXML(app, projectInfo.m_fullVEgbXMLName) || userSettings.SettingsChanged()))
                {
                    GetActiveDocumentProjectInfo(app);

                    Autodesk.Revit.DB.Analysis.EnergyDataSettings ed = Autodesk.Revit.DB.Analysis.EnergyDataSettings.GetFromDocument(app.ActiveUIDocument.Document);

                    // The stored setting is cast straight to the complexity enum, so its numbers
                    // must match the enum's values. A category of 1 selects spaces; any other
                    // value selects rooms.
                    ed.ExportComplexity = (Autodesk.Revit.DB.Analysis.gbXMLExportComplexity)Convert.ToInt32(userSettings.currentgbXMLExport);
                    if (userSettings.currentgbXMLExportCategory == 1)
                    {
                        ed.ExportCategory = new Autodesk.Revit.DB.ElementId((int)Autodesk.Revit.DB.BuiltInCategory.OST_MEPSpaces);
                    }
                    else
                    {
                        ed.ExportCategory = new Autodesk.Revit.DB.ElementId((int)Autodesk.Revit.DB.BuiltInCategory.OST_Rooms);
                    }

                    Autodesk.Revit.DB.GBXMLExportOptions gbOptions = new Autodesk.Revit.DB.GBXMLExportOptions();
                    gbOptions.ExportEnergyModelType = Autodesk.Revit.DB.ExportEnergyModelType.SpatialElement;

                    Autodesk.Revit.DB.Analysis.EnergyAnalysisDetailModelOptions ad_options = new Autodesk.Revit.DB.Analysis.EnergyAnalysisDetailModelOptions();

                    ad_options.EnergyModelType = Autodesk.Revit.DB.Analysis.EnergyModelType.SpatialElement;

                    // Mullions only for ComplexWithMullionsAndShadingSurfaces; shading surfaces
                    // for every complexity except Simple and Complex; curtain systems simplified
                    // only for Simple and SimpleWithShadingSurfaces.
                    ad_options.ExportMullions = ed.ExportComplexity == Autodesk.Revit.DB.Analysis.gbXMLExportComplexity.ComplexWithMullionsAndShadingSurfaces;

                    ad_options.IncludeShadingSurfaces = (ed.ExportComplexity != Autodesk.Revit.DB.Analysis.gbXMLExportComplexity.Simple)
                        && (ed.ExportComplexity != Autodesk.Revit.DB.Analysis.gbXMLExportComplexity.Complex);

                    ad_options.SimplifyCurtainSystems = (ed.ExportComplexity == Autodesk.Revit.DB.Analysis.gbXMLExportComplexity.Simple)
                        || (ed.ExportComplexity == Autodesk.Revit.DB.Analysis.gbXMLExportComplexity.SimpleWithShadingSurfaces);

                    ad_options.Tier = Autodesk.Revit.DB.Analysis.EnergyAnalysisDetailModelTier.Final;

                    // Remove the energy model as it needs to be recreated.
                    Autodesk.Revit.DB.Analysis.EnergyAnalysisDetailModel energyModel = Autodesk.Revit.DB.Analysis.EnergyAnalysisDetailModel.GetMainEnergyAnalysisDetailModel(app.ActiveUIDocument.Document);
                    if (energyModel != null)
                    {
                        app.ActiveUIDocument.Document.Delete(energyModel.Id);
                    }

                    energyModel = Autodesk.Revit.DB.Analysis.EnergyAnalysisDetailModel.Create(app.ActiveUIDocument.Document, ad_options);

                    // Folder and file name are passed separately, which together make the
                    // m_fullVEgbXMLName path.
                    if (!app.ActiveUIDocument.Document.Export(projectInfo.m_revitProjectPath, projectInfo.m_veProjectgbXMLFileName, gbOptions))
                    {
                        MessageBox.Show("Error exporting gbXML - please contact IXRARIX support", "IXRARIX Toolkit Error");
                        return false;
                    }
                    // A new gbXML makes any loaded VE project out of date.
                    ModXControl.m_projectLoaded = false;
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException ex)
            {
                StringBuilder messageBuilder = new StringBuilder("Could not create the Energy Analysis Detail Model.");
                messageBuilder.Append(" Maybe you have selected 'Rooms' but the model contains no Room elements");
                messageBuilder.Append(" - or 'Spaces' but the model contains no Space elements.");
                messageBuilder.Append("\r\n\r\nThe Revit error message was:\r\n");
                messageBuilder.Append(ex.Message);

                MessageBox.Show(messageBuilder.ToString(),"IXRARIX Toolkit Error");

                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(),"IXRARIX Toolkit Error");
                return false;
            }
            return true;
        }

        /// <summary>
        /// MEP only. Sets or clears the text of the ModifiedBy element with programId "IXRARIX" to
        /// match the override setting. The element is created only when override is on, so an
        /// unchecked setting never adds one.
        /// </summary>
        public static void AddRevertConstructionsFlag(Autodesk.Revit.UI.UIApplication app)
        {
            bool anMEP = applicationInfo.IsMEP(app);
            if (anMEP)
            {
                // The settings must be loaded already; GenerategbXML tries to load them before
                // calling this.
                bool OverRide = userSettings.currentOverride;
                // Modify the gbXML file to add a ModifiedBy section for the OverRideMEP constructions if checked.
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(projectInfo.m_fullVEgbXMLName);
                System.Xml.XPath.XPathNavigator nav = xDoc.CreateNavigator();
                System.Xml.XmlNamespaceManager mgr = new System.Xml.XmlNamespaceManager(nav.NameTable);
                mgr.AddNamespace("gb", xDoc.DocumentElement.NamespaceURI);
                // ModifiedBy is matched without the gb prefix because the element added below has
                // an empty namespace, so a later run finds it and updates it instead of adding a
                // second one.
                String searchTag = "/gb:gbXML/gb:DocumentHistory/ModifiedBy[@programId='IXRARIX']";

                System.Xml.XmlNode pelem = xDoc.DocumentElement.SelectSingleNode(searchTag, mgr);
                if (pelem != null)
                {
                    String innerText = "";
                    if (OverRide)
                    {
                        innerText = "OverRideMEP";
                    }
                    pelem.InnerText = innerText;
                    xDoc.Save(projectInfo.m_fullVEgbXMLName);
                }
                else if (OverRide)
                {
                    searchTag = "/gb:gbXML/gb:DocumentHistory";
                    pelem = xDoc.DocumentElement.SelectSingleNode(searchTag, mgr);
                    if (pelem != null)
                    {
                        System.Xml.XmlNode nelem = xDoc.CreateNode(System.Xml.XmlNodeType.Element, "", "ModifiedBy", "");
                        System.Xml.XmlAttribute attribute = xDoc.CreateAttribute("personId");
                        attribute.Value = "Revit IXRARIX Plugin";
                        nelem.Attributes.Append(attribute);
                        attribute = xDoc.CreateAttribute("programId");
                        attribute.Value = "IXRARIX";
                        nelem.Attributes.Append(attribute);
                        attribute = xDoc.CreateAttribute("date");
                        attribute.Value = "";
                        nelem.InnerText = "OverRideMEP";
                        nelem.Attributes.Append(attribute);
                        pelem.AppendChild(nelem);
                        xDoc.Save(projectInfo.m_fullVEgbXMLName);
                    }

                }
            }

        }

        /// <summary>
        /// Settings are loaded once and then cached; if loading throws, userSettings stays null and
        /// later reads of it throw NullReferenceException. Before REVIT_API_VERSION_2011, result
        /// stays false and nothing is exported.
        /// </summary>
        public static bool GenerategbXML(Autodesk.Revit.UI.UIApplication app, ref IDictionary<String, String> dataMap)
        {
            if (userSettings == null)
            {
                try
                {
                    userSettings = new UserSettings();
                    // Copied only when the settings first load, so m_imperialUnits keeps the value
                    // from that moment.
                    m_imperialUnits = userSettings.currentImperial;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }
            }

            bool result = false;
            bool gbSaveElevation = true;

            if (applicationInfo.GetAPIVersion(app) >= applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2011)
            {
                result = API2016GenerategbXML(app, ref dataMap);
            }

            // Both edits reload and save the gbXML separately, and run only after a successful or
            // skipped export, when the file is in place.
            if (result == true)
            {
                if (gbSaveElevation == true)
                {
                    AddElevationTogbXML(app);
                }

                AddRevertConstructionsFlag(app);
            }

            return result;

        }
    }
}
