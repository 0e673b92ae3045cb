/*
 * Holds export and unit settings as paired default and current values, stored as attributes of a
 * Settings element in an XML file under the common application data folder. The constructor fills
 * both sets from constants and from the native unit query, then LoadSettings overwrites each pair
 * found in the file. Callers edit the public current fields and call SaveSettings. It writes the
 * file and pushes the unit choice to the native library only when some current value differs from
 * its default. A static flag set by a successful save is read and cleared by SettingsChanged, and
 * every instance shares it.
 */
namespace Revit.SDK.IXRARIX.Toolbar
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Xml;

    /// <summary>
    /// class for user settings of export
    /// </summary>
    public class UserSettings
    {
        /// <summary>
        /// defult values of settings of export
        /// </summary>
        public const string DEFAULT_EXPORT = "FEG";
        public const string DEFAULT_SAVE = "S";
        public const string DEFAULT_YES = "Y";
        public const string DEFAULT_SAVEAS = "Save As";
        public const string DEFAULT_REPLACE = "Revit";
        public const bool DEFAULT_AUTO = true;
        public const bool DEFAULT_IMPERIAL = true;
        public const string DEFAULT_GBXML_EXPORT = "0";
        public const int DEFAULT_GBXML_EXPORT_CATEGORY = 1; //Gets set to Spaces as default
        public const bool DEFAULT_OVERRIDE = false;
        public const bool DEFAULT_HVAC = false;

        /// <summary>
        /// Each default field holds the value set at construction or loaded from the file.
        /// SaveSettings compares the matching current field against it to decide whether anything
        /// needs writing.
        /// </summary>
        private string defaultExport;
        private string defaultSave;
        private string defaultYes;
        private string defaultSaveAs;
        private string defaultReplace;
        private bool defaultAuto;
        private bool defaultImperial;
        /// <summary>
        /// Text form of the gbXML export choice. VESettings converts it with Convert.ToInt32, so it
        /// needs integer text such as the default 0.
        /// </summary>
        private string defaultgbXMLExport;
        private int defaultgbXMLExportCategory; // Room or Space
        private bool defaultOverride; //Whether to show Model Properties dialog during export to gbXML
        private bool defaultExportHvac;
        /// <summary>
        /// Public current values edited by callers. The constructor and LoadSettings set each one
        /// equal to its default.
        /// </summary>
        public string currentExport;
        public string currentSave;
        public string currentYes;
        public string currentSaveAs;
        public string currentReplace;
        public bool currentAuto;
        public bool currentImperial;
        public string currentgbXMLExport;
        public int currentgbXMLExportCategory;
        public bool currentOverride;
        public bool currentExportHvac;
        /// <summary>
        /// Static, so a save through any instance is seen by SettingsChanged on every instance.
        /// </summary>
        static bool m_settingsDirty;


        //set model units to imperial or metric using new 601 function
        [DllImport("modxapi.dll", EntryPoint = "SetVEUnits")]
        private static extern short _SetVEUnits(int param, IntPtr[] callback, IntPtr[] pData);

        /// <summary>
        /// Builds CommonApplicationData\IXRARIX\Toolbar\RAC_IXRARIX_PLUG-IN.xml and creates each
        /// missing folder along the way, so both loading and saving can create folders. An
        /// exception from CreateDirectory is raised outside the callers' try blocks, so it reaches
        /// whoever constructed the object or called SaveSettings.
        /// </summary>
        private string GetSettingFullPath()
        {
            string settingPath;
            settingPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            settingPath += "\\IXRARIX";
            if (!System.IO.Directory.Exists(settingPath))
            {
                System.IO.Directory.CreateDirectory(settingPath);
            }
            settingPath += "\\Toolbar";
            if (!System.IO.Directory.Exists(settingPath))
            {
                System.IO.Directory.CreateDirectory(settingPath);

            }
            settingPath += "\\RAC_IXRARIX_PLUG-IN.xml";
            return settingPath;
        }


        //load settings
        private void LoadSettings()
        {
            // Reads optional attributes from the Settings root. Each attribute present replaces
            // both its default and current value, and each one absent keeps the constructor's
            // value. A missing file or missing root leaves every value unchanged. The Units
            // attribute that SaveSettings writes is not read; units come from the native query
            // instead.
            string settingPath = "";

            settingPath = GetSettingFullPath();

            // Make sure the settings path exists and check to see if file exists
            // If it doesn't exist, just use default settings
            if (settingPath != "" && System.IO.File.Exists(settingPath))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // A null resolver stops the parser from fetching external resources, such as a
                    // DTD the file refers to.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(settingPath);

                    XmlNode settings = xmlDoc.SelectSingleNode("/Settings");
                    if (settings != null)
                    {
                        XmlAttribute currentItem;
                        // GetNamedItem returns null for a missing attribute, and the as cast
                        // yields null for any other node type, so each null check skips absent
                        // attributes.
                        currentItem = settings.Attributes.GetNamedItem("Export") as XmlAttribute;
                        if (currentItem != null)
                        {
                            this.currentExport = this.defaultExport = currentItem.Value;
                        }
                        currentItem = settings.Attributes.GetNamedItem("Save") as XmlAttribute;
                        if (currentItem != null)
                        {
                            this.currentSave = this.defaultSave = currentItem.Value;
                        }
                        currentItem = settings.Attributes.GetNamedItem("Yes") as XmlAttribute;
                        if (currentItem != null)
                        {
                            this.currentYes = this.defaultYes = currentItem.Value;
                        }
                        currentItem = settings.Attributes.GetNamedItem("SaveAs") as XmlAttribute;
                        if (currentItem != null)
                        {
                            this.currentSaveAs = this.defaultSaveAs = currentItem.Value;
                        }
                        currentItem = settings.Attributes.GetNamedItem("Replace") as XmlAttribute;
                        if (currentItem != null)
                        {
                            this.currentReplace = this.defaultReplace = currentItem.Value;
                        }
                        currentItem = settings.Attributes.GetNamedItem("AutoGenGBXML") as XmlAttribute;
                        if (currentItem != null)
                        {
                            // Only the exact text True gives true, which matches what
                            // bool.ToString writes in SaveSettings. Any other text, including
                            // lower-case true, gives false.
                            if (currentItem.Value == "True")
                            {
                                this.currentAuto = this.defaultAuto = true;
                            }
                            else
                            {
                                this.currentAuto = this.defaultAuto = false;
                            }
                        }
                        //Request current unit settings directly from current component
                        this.currentImperial = this.defaultImperial = _SetVEUnits(-1, null, null) == 1;
                        currentItem = settings.Attributes.GetNamedItem("ExportComplexity") as XmlAttribute;
                        if (currentItem != null)
                        {
                            this.currentgbXMLExport = this.defaultgbXMLExport = currentItem.Value;
                        }
                        currentItem = settings.Attributes.GetNamedItem("ExportCategory") as XmlAttribute;
                        if (currentItem != null)
                        {
                            // Convert.ToInt32 throws FormatException on non-numeric text. The
                            // catch below then shows the error, and the Override and ExportHvac
                            // attributes after it are not applied.
                            this.currentgbXMLExportCategory = this.defaultgbXMLExportCategory = System.Convert.ToInt32(currentItem.Value);
                        }
                        currentItem = settings.Attributes.GetNamedItem("Override") as XmlAttribute;
                        if (currentItem != null)
                        {
                            if (currentItem.Value == "True")
                                this.currentOverride = this.defaultOverride = true;
                            else
                                this.currentOverride = this.defaultOverride = false;
                        }
                        currentItem = settings.Attributes.GetNamedItem("ExportHvac") as XmlAttribute;
                        if (currentItem != null)
                        {
                            if (currentItem.Value == "True")
                                this.currentExportHvac = this.defaultExportHvac = true;
                            else
                                this.currentExportHvac = this.defaultExportHvac = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Read or parse failures are shown to the user and not rethrown, so
                    // construction still completes with whatever values were applied before the
                    // failure.
                    System.Windows.Forms.MessageBox.Show(e.ToString());
                }
            }
        }

        /// <summary>
        /// constructor function
        /// </summary>
        public UserSettings()
        {
            try
            {
                throw new Exception();

            }
            catch
            {
            }
            // setup defaults, also current
            this.currentExport = this.defaultExport = UserSettings.DEFAULT_EXPORT;
            this.currentSave = this.defaultSave = UserSettings.DEFAULT_SAVE;
            this.currentYes = this.defaultYes = UserSettings.DEFAULT_YES;
            this.currentAuto = this.defaultAuto = UserSettings.DEFAULT_AUTO;
            this.currentReplace = this.defaultReplace = UserSettings.DEFAULT_REPLACE;
            this.currentSaveAs = this.defaultSaveAs = UserSettings.DEFAULT_SAVEAS;
            // Units start from the native library rather than a constant: -1 is passed as a query,
            // and a result of 1 counts as imperial, so any other result gives metric.
            this.currentImperial = this.defaultImperial = _SetVEUnits(-1, null, null) == 1;
            this.currentgbXMLExport = this.defaultgbXMLExport = UserSettings.DEFAULT_GBXML_EXPORT;
            this.currentgbXMLExportCategory = this.defaultgbXMLExportCategory = UserSettings.DEFAULT_GBXML_EXPORT_CATEGORY;
            this.currentOverride = this.defaultOverride = UserSettings.DEFAULT_OVERRIDE;
            this.currentExportHvac = this.defaultExportHvac = UserSettings.DEFAULT_HVAC;
            // Runs last so that values in the file override the constants set above.
            LoadSettings();
        }

        /// <summary>
        /// determine whether the settings is changed
        /// </summary>
        /// <returns>true if changed, false if not</returns>
        public bool SettingsChanged()
        {
            // One-shot check: a true result clears the shared flag, so the next call returns false
            // until another save writes the file.
            if (UserSettings.m_settingsDirty)
            {
                UserSettings.m_settingsDirty = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// save settings
        /// </summary>
        public void SaveSettings()
        {
            // Nothing is written and the native units are not set unless at least one current
            // value differs from its default. Defaults are not updated after a write, so calling
            // again with the same changes writes the file again.
            if (this.currentExport != this.defaultExport ||
                this.currentSave != this.defaultSave ||
                this.currentYes != this.defaultYes ||
                this.currentReplace != this.defaultReplace ||
                this.currentSaveAs != this.defaultSaveAs ||
                this.currentAuto != this.defaultAuto ||
                this.currentImperial != this.defaultImperial ||
                this.currentgbXMLExport != this.defaultgbXMLExport ||
                this.currentgbXMLExportCategory != this.defaultgbXMLExportCategory ||
                this.currentOverride != this.defaultOverride ||
                this.currentExportHvac != this.defaultExportHvac)
            {
                string settingPath;
                settingPath = GetSettingFullPath();

                if (settingPath != "")
                {
                    try
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        // Gives the saved file a leading XML declaration.
                        XmlNode xmlDec = xmlDoc.CreateNode(System.Xml.XmlNodeType.XmlDeclaration, "", "");
                        xmlDoc.AppendChild(xmlDec);

                        // The root element is Settings in no namespace, which matches the
                        // /Settings path that LoadSettings selects.
                        XmlElement root = xmlDoc.CreateElement("", "Settings", "");

                        XmlAttribute currentItem;
                        currentItem = xmlDoc.CreateAttribute("Export");
                        currentItem.Value = this.currentExport;
                        root.Attributes.Append(currentItem);
                        currentItem = xmlDoc.CreateAttribute("Save");
                        currentItem.Value = this.currentSave;
                        root.Attributes.Append(currentItem);
                        currentItem = xmlDoc.CreateAttribute("Yes");
                        currentItem.Value = this.currentYes;
                        root.Attributes.Append(currentItem);
                        currentItem = xmlDoc.CreateAttribute("SaveAs");
                        currentItem.Value = this.currentSaveAs;
                        root.Attributes.Append(currentItem);
                        currentItem = xmlDoc.CreateAttribute("Replace");
                        currentItem.Value = this.currentReplace;
                        root.Attributes.Append(currentItem);
                        currentItem = xmlDoc.CreateAttribute("AutoGenGBXML");
                        currentItem.Value = this.currentAuto.ToString();
                        root.Attributes.Append(currentItem);
                        // Units is written here, but LoadSettings does not read it back.
                        currentItem = xmlDoc.CreateAttribute("Units");
                        currentItem.Value = this.currentImperial.ToString();
                        root.Attributes.Append(currentItem);

                        xmlDoc.AppendChild(root);

                        // The unit choice is pushed to the native library before the file is
                        // saved, so a later failure in xmlDoc.Save still leaves the model units
                        // changed.
                        if (this.currentImperial == true)
                        {
                            _SetVEUnits(1, null, null); // Set model to Imperial
                        }
                        else
                        {
                            _SetVEUnits(0, null, null); // Set model to Metric
                        }

                        currentItem = xmlDoc.CreateAttribute("ExportComplexity");
                        currentItem.Value = this.currentgbXMLExport;
                        root.Attributes.Append(currentItem);

                        xmlDoc.AppendChild(root);

                        currentItem = xmlDoc.CreateAttribute("ExportCategory");
                        // Stored as integer text, for example 1, which LoadSettings parses back
                        // with Convert.ToInt32.
                        currentItem.Value = this.currentgbXMLExportCategory.ToString();
                        root.Attributes.Append(currentItem);

                        xmlDoc.AppendChild(root);

                        currentItem = xmlDoc.CreateAttribute("Override");
                        currentItem.Value = this.currentOverride.ToString();
                        root.Attributes.Append(currentItem);

                        xmlDoc.AppendChild(root);

                        currentItem = xmlDoc.CreateAttribute("ExportHvac");
                        currentItem.Value = this.currentExportHvac.ToString();
                        root.Attributes.Append(currentItem);

                        xmlDoc.AppendChild(root);
                        
                        xmlDoc.Save(settingPath);
                        // Set only after a successful save, so SettingsChanged reports true only
                        // when the file was written.
                        UserSettings.m_settingsDirty = true;
                    }
                    catch (System.Exception e)
                    {

                        // Save failures, such as a denied write, are shown and swallowed, and the
                        // shared flag stays unchanged.
                        System.Windows.Forms.MessageBox.Show(e.ToString());
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Could not find suitable path to save settings - please contact IXRARIX support", "IXRARIX Toolkit Error");
                }
            }
        }
    }
}
