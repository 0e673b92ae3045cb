/*
 * A dialog for editing the unit and gbXML export choices held in a UserSettings object. A
 * constructor builds the controls and attaches either a fresh UserSettings that loads from file or
 * one supplied by the caller. Init then copies the stored values into fields and controls, adds
 * tooltips and restores the tab last left by OK. It also either fills both combo boxes or removes
 * the export tab. OK copies the controls back into the current fields of UserSettings, calls
 * SaveSettings and remembers the tab, while Cancel only closes. The selected tab index and the
 * export-tab flag are static, so they carry over between instances.
 */
namespace Revit.SDK.IXRARIX.Toolbar
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// showing settings for export in a form; two metric system and imperial system is supported
    /// </summary>
    public class VESettings : System.Windows.Forms.Form
    {
        /// <summary>
        /// Must run after InitializeComponent because it sets control states, and before the combo
        /// fills because they read gbXMLExport and gbXMLExportCategory. The stored export text must
        /// be integer text, or Convert.ToInt32 throws FormatException.
        /// </summary>
        private void LoadSettings()
        {
            imperialUnits = m_userSettings.currentImperial;
            metricUnits = !imperialUnits;
            gbXMLExport = System.Convert.ToInt32(m_userSettings.currentgbXMLExport);
            gbXMLExportCategory = m_userSettings.currentgbXMLExportCategory;
            overrideMEPSettings = m_userSettings.currentOverride;
            exportHvac = m_userSettings.currentExportHvac;
            this.radioImperial.Checked = imperialUnits;
            this.radioMetric.Checked = metricUnits;
            this.chkOverrideMEP.Checked = overrideMEPSettings;
            this.checkBoxHvac.Checked = exportHvac;

        }

        /// <summary>
        /// Inserts a space before every upper-case character after the first, so SimpleShape
        /// becomes Simple Shape. Null or empty input gives an empty string. The builder starts at
        /// twice the input length, which covers the longest possible result.
        /// </summary>
        private string AddSpacesToSentence(string text)
        {
            if (String.IsNullOrEmpty(text)) return "";
            StringBuilder newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                if (char.IsUpper(text[i])) newText.Append(' ');
                newText.Append(text[i]);
            }
            return newText.ToString();
        }



        /// <summary>
        /// Fill the gbXML export combobox
        /// </summary>
        private void FillgbXMLCombo()
        {
            // Each row pairs an enum value with a spaced version of its name. The row whose value
            // matches the stored export value becomes selected, and index 0 is used when none
            // matches.
            DataTable combodata = new DataTable("Temp");
            combodata.Columns.Add("ValueMember", typeof(int));
            combodata.Columns.Add("DisplayMember", typeof(string));

            int i = 0;
            int selectedIndex = 0;
            // i counts rows in the order they are added, so it equals the combo index of the
            // matching row.
            foreach (int value in
                     Enum.GetValues(typeof(Autodesk.Revit.DB.Analysis.gbXMLExportComplexity)))
            {
                DataRow newrow = combodata.NewRow();
                newrow["ValueMember"] = value;
                newrow["DisplayMember"] = AddSpacesToSentence(Enum.GetName(typeof(Autodesk.Revit.DB.Analysis.gbXMLExportComplexity), value));
                combodata.Rows.Add(newrow);
                if (value == gbXMLExport)
                    selectedIndex = i;
                i++;
            }

            this.comboBoxgbXMLOptions.ValueMember = "ValueMember";
            this.comboBoxgbXMLOptions.DisplayMember = "DisplayMember";
            // DataSource is set after ValueMember and DisplayMember, and SelectedIndex is set
            // after DataSource, because an index is only valid once rows are bound.
            this.comboBoxgbXMLOptions.DataSource = combodata;
            this.comboBoxgbXMLOptions.SelectedIndex = selectedIndex;

        }


        private void FillCategoryCombo()
        {
            DataTable combodata = new DataTable("Temp");
            combodata.Columns.Add("ValueMember", typeof(int));
            combodata.Columns.Add("DisplayMember", typeof(string));

            int selectedIndex = 0;
            DataRow newrow = combodata.NewRow();
            newrow["ValueMember"] = 0;
            newrow["DisplayMember"] = "Rooms";
            combodata.Rows.Add(newrow);
            DataRow newrow2 = combodata.NewRow();
            newrow2["ValueMember"] = 1;
            newrow2["DisplayMember"] = "Spaces";
            combodata.Rows.Add(newrow2);

            // The category value doubles as the row index: 0 selects Rooms and 1 selects Spaces.
            // Any other stored value is out of range for SelectedIndex, which throws
            // ArgumentOutOfRangeException.
            selectedIndex = gbXMLExportCategory;

            this.comboBoxgbXMLCategories.ValueMember = "ValueMember";
            this.comboBoxgbXMLCategories.DisplayMember = "DisplayMember";
            this.comboBoxgbXMLCategories.DataSource = combodata;
            this.comboBoxgbXMLCategories.SelectedIndex = selectedIndex;

        }

        /// <summary>
        /// Initialize tooltips for the combo boxes
        /// </summary>
        private void InitTooltips()
        {
            // Creates the components container that Dispose releases, so the tooltip is disposed
            // with the form.
            this.components = new System.ComponentModel.Container();
            this.m_settingsTooltip = new System.Windows.Forms.ToolTip(this.components);
            // Delays are in milliseconds: a tip appears after 1 s, hides after 5 s and takes 0.5 s
            // to reappear when moving between controls. ShowAlways shows tips even when the form
            // is not active.
            this.m_settingsTooltip.AutoPopDelay = 5000;
            this.m_settingsTooltip.InitialDelay = 1000;
            this.m_settingsTooltip.ReshowDelay = 500;
            this.m_settingsTooltip.ShowAlways = true;

            this.m_settingsTooltip.SetToolTip(this.chkOverrideMEP, "Tick on to display Set Model Properties dialog to enable manual selection of Constructions, Systems etc...");
            this.m_settingsTooltip.SetToolTip(this.comboBoxgbXMLOptions, "Select the level of complexity for gbXML export");
            this.m_settingsTooltip.SetToolTip(this.comboBoxgbXMLCategories, "Select whether to export Room elements or Space elements to gbXML");
            this.m_settingsTooltip.SetToolTip(this.checkBoxHvac, "Select whether to export new HVAC Analytical Systems data");
        }


        /// <summary>
        /// initialize form
        /// </summary>
        /// <param name="displaygbXML">whether to display the gbXML page while showing settings</param>
        private void Init(bool displaygbXML)
        {
            LoadSettings();
            InitTooltips();
            // Remember last seleted tab between component invocations
            this.tabControlSettings.SelectedIndex = lastTabIndex;

            // Kept in a static field that btnOK_Click reads. The combos are filled only when the
            // export tab stays, so OK reads their values only in that case.
            m_displaygbXML = displaygbXML;
            if (displaygbXML)
            {
                FillgbXMLCombo();
                FillCategoryCombo();
            }
            else
                this.tabControlSettings.TabPages.Remove(this.tabPageExport);
        }

        /// <summary>
        /// constructor function
        /// </summary>
        /// <param name="displaygbXML">whether to display the gbXML page while showing settings</param>
        public VESettings(bool displaygbXML, bool displayOverRideCheck)
        {
            // The override check's visibility follows the argument. The HVAC box is hidden by both
            // constructors, yet OK still writes its loaded value back.
            InitializeComponent();
            this.chkOverrideMEP.Visible = displayOverRideCheck;
            this.checkBoxHvac.Visible = false;
            // A new UserSettings reads the settings file itself. The other constructor instead
            // shares the caller's object, so changes made by OK are visible to that caller.
            m_userSettings = new UserSettings();
            Init(displaygbXML);
        }

        public VESettings(bool displaygbXML, UserSettings us, bool displayOverRideCheck)
        {
            InitializeComponent();
            this.chkOverrideMEP.Visible = displayOverRideCheck;
            this.checkBoxHvac.Visible = false;

            m_userSettings = us;
            Init(displaygbXML);
        }

        /// <summary>
        /// occur while the "imperial" radio of "units" group is checked
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arg</param>
        private void radioImperial_CheckedChanged(object sender, System.EventArgs e)
        {
            // Both radio handlers run when the choice switches, and each keeps the two unit flags
            // opposite. OK reads radioImperial directly rather than these flags.
            bool isChecked = ((RadioButton)sender).Checked;
            this.imperialUnits = isChecked;
            this.metricUnits = !isChecked;
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {

            // The export combos hold values only when the export tab was kept, so they are read
            // only then. Otherwise the stored export values stay as loaded.
            this.m_userSettings.currentImperial = this.radioImperial.Checked;
            if (m_displaygbXML)
            {
                // SelectedValue is the bound ValueMember, the enum integer, which is saved as
                // text, so 2 becomes "2".
                this.m_userSettings.currentgbXMLExport = this.comboBoxgbXMLOptions.SelectedValue.ToString();
                this.m_userSettings.currentgbXMLExportCategory = System.Convert.ToInt32(this.comboBoxgbXMLCategories.SelectedValue.ToString());
            }

            this.m_userSettings.currentOverride = this.chkOverrideMEP.Checked;
            this.m_userSettings.currentExportHvac = this.checkBoxHvac.Checked;
            // Saves before recording the tab and closing. SaveSettings writes only when something
            // changed.
            this.m_userSettings.SaveSettings();

            //Remember last seleted tab between component invocations
            lastTabIndex = this.tabControlSettings.SelectedIndex;

            Close();
        }
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void radioMetric_CheckedChanged(object sender, System.EventArgs e)
        {
            bool isChecked = ((RadioButton)sender).Checked;
            this.metricUnits = isChecked;
            this.imperialUnits = !isChecked;
        }

        private void chkOverrideMEP_CheckedChanged(object sender, System.EventArgs e)
        {
            overrideMEPSettings = chkOverrideMEP.Checked;
        }

        private void checkBoxHvac_CheckedChanged(object sender, System.EventArgs e)
        {
            exportHvac = checkBoxHvac.Checked;
        }

        /// <summary>
        /// Dispose the resource that has been used
        /// </summary>
        /// <param name="disposing">whether the managed resource should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            // components is created by InitTooltips, so disposing it releases the tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region methods provided by visual studio designer
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(VESettings));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.radioMetric = new System.Windows.Forms.RadioButton();
            this.radioImperial = new System.Windows.Forms.RadioButton();
            this.tabControlSettings = new System.Windows.Forms.TabControl();
            this.tabPageUnits = new System.Windows.Forms.TabPage();
            this.tabPageExport = new System.Windows.Forms.TabPage();
            this.chkOverrideMEP = new System.Windows.Forms.CheckBox();
            this.labelComplexity = new System.Windows.Forms.Label();
            this.comboBoxgbXMLOptions = new System.Windows.Forms.ComboBox();
            this.labelCategory = new System.Windows.Forms.Label();
            this.comboBoxgbXMLCategories = new System.Windows.Forms.ComboBox();
            this.checkBoxHvac = new System.Windows.Forms.CheckBox();
            this.tabControlSettings.SuspendLayout();
            this.tabPageUnits.SuspendLayout();
            this.tabPageExport.SuspendLayout();
            this.SuspendLayout();

            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(188, 159);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 26);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);

            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(276, 159);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 26);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

            this.radioMetric.AutoSize = true;
            this.radioMetric.Location = new System.Drawing.Point(136, 48);
            this.radioMetric.Name = "radioMetric";
            this.radioMetric.Size = new System.Drawing.Size(54, 17);
            this.radioMetric.TabIndex = 1;
            this.radioMetric.Text = "Metric";
            this.radioMetric.UseVisualStyleBackColor = true;
            this.radioMetric.CheckedChanged += new System.EventHandler(this.radioMetric_CheckedChanged);

            this.radioImperial.AutoSize = true;
            this.radioImperial.Checked = true;
            this.radioImperial.Location = new System.Drawing.Point(136, 25);
            this.radioImperial.Name = "radioImperial";
            this.radioImperial.Size = new System.Drawing.Size(61, 17);
            this.radioImperial.TabIndex = 0;
            this.radioImperial.TabStop = true;
            this.radioImperial.Text = "Imperial";
            this.radioImperial.UseVisualStyleBackColor = true;
            this.radioImperial.CheckedChanged += new System.EventHandler(this.radioImperial_CheckedChanged);

            this.tabControlSettings.Controls.Add(this.tabPageUnits);
            this.tabControlSettings.Controls.Add(this.tabPageExport);
            this.tabControlSettings.Location = new System.Drawing.Point(12, 12);
            this.tabControlSettings.Name = "tabControlSettings";
            this.tabControlSettings.SelectedIndex = 0;
            this.tabControlSettings.Size = new System.Drawing.Size(339, 141);
            this.tabControlSettings.TabIndex = 3;

            this.tabPageUnits.Controls.Add(this.radioMetric);
            this.tabPageUnits.Controls.Add(this.radioImperial);
            this.tabPageUnits.Location = new System.Drawing.Point(4, 22);
            this.tabPageUnits.Name = "tabPageUnits";
            this.tabPageUnits.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageUnits.Size = new System.Drawing.Size(331, 89);
            this.tabPageUnits.TabIndex = 0;
            this.tabPageUnits.Text = "Units";
            this.tabPageUnits.UseVisualStyleBackColor = true;

            this.tabPageExport.Controls.Add(this.checkBoxHvac);
            this.tabPageExport.Controls.Add(this.chkOverrideMEP);
            this.tabPageExport.Controls.Add(this.labelComplexity);
            this.tabPageExport.Controls.Add(this.comboBoxgbXMLOptions);
            this.tabPageExport.Controls.Add(this.labelCategory);
            this.tabPageExport.Controls.Add(this.comboBoxgbXMLCategories);
            this.tabPageExport.Location = new System.Drawing.Point(4, 22);
            this.tabPageExport.Name = "tabPageExport";
            this.tabPageExport.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageExport.Size = new System.Drawing.Size(331, 115);
            this.tabPageExport.TabIndex = 1;
            this.tabPageExport.Text = "gbXML Export";
            this.tabPageExport.UseVisualStyleBackColor = true;

            this.chkOverrideMEP.AutoSize = true;
            this.chkOverrideMEP.Location = new System.Drawing.Point(87, 63);
            this.chkOverrideMEP.Name = "chkOverrideMEP";
            this.chkOverrideMEP.Size = new System.Drawing.Size(130, 17);
            this.chkOverrideMEP.TabIndex = 4;
            this.chkOverrideMEP.Text = "Override MEP transfer";
            this.chkOverrideMEP.UseVisualStyleBackColor = true;
            this.chkOverrideMEP.CheckedChanged += new System.EventHandler(this.chkOverrideMEP_CheckedChanged);

            this.labelComplexity.AutoSize = true;
            this.labelComplexity.Location = new System.Drawing.Point(6, 12);
            this.labelComplexity.Name = "labelComplexity";
            this.labelComplexity.Size = new System.Drawing.Size(57, 13);
            this.labelComplexity.TabIndex = 0;
            this.labelComplexity.Text = "Complexity";

            this.comboBoxgbXMLOptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxgbXMLOptions.Location = new System.Drawing.Point(87, 9);
            this.comboBoxgbXMLOptions.Name = "comboBoxgbXMLOptions";
            this.comboBoxgbXMLOptions.Size = new System.Drawing.Size(232, 21);
            this.comboBoxgbXMLOptions.TabIndex = 1;

            this.labelCategory.AutoSize = true;
            this.labelCategory.Location = new System.Drawing.Point(6, 39);
            this.labelCategory.Name = "labelCategory";
            this.labelCategory.Size = new System.Drawing.Size(49, 13);
            this.labelCategory.TabIndex = 2;
            this.labelCategory.Text = "Category";

            this.comboBoxgbXMLCategories.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxgbXMLCategories.Location = new System.Drawing.Point(87, 36);
            this.comboBoxgbXMLCategories.Name = "comboBoxgbXMLCategories";
            this.comboBoxgbXMLCategories.Size = new System.Drawing.Size(232, 21);
            this.comboBoxgbXMLCategories.TabIndex = 3;

            this.checkBoxHvac.AutoSize = true;
            this.checkBoxHvac.Location = new System.Drawing.Point(87, 87);
            this.checkBoxHvac.Name = "checkBoxHvac";
            this.checkBoxHvac.Size = new System.Drawing.Size(176, 17);
            this.checkBoxHvac.TabIndex = 5;
            this.checkBoxHvac.Text = "Export Analytical HVAC systems";
            this.checkBoxHvac.UseVisualStyleBackColor = true;
            this.checkBoxHvac.CheckedChanged += new System.EventHandler(this.checkBoxHvac_CheckedChanged);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(359, 197);
            this.Controls.Add(this.tabControlSettings);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
            this.Name = "VESettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "User Settings";
            this.tabControlSettings.ResumeLayout(false);
            this.tabPageUnits.ResumeLayout(false);
            this.tabPageUnits.PerformLayout();
            this.tabPageExport.ResumeLayout(false);
            this.tabPageExport.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.ToolTip m_settingsTooltip; 
        //member variable indicating whether it's in imperial system
        private bool imperialUnits;
        //member variable indicating whether it's in metric system
        private bool metricUnits;        //member variable for export to gbXML
        private int gbXMLExport;
        private int gbXMLExportCategory;
        private UserSettings m_userSettings;
        /// <summary>
        /// Static, so the tab chosen when OK was last pressed is restored by the next dialog in the
        /// same process.
        /// </summary>
        private static int lastTabIndex;
        /// <summary>
        /// Static and overwritten by every Init, so it reflects the most recently initialised
        /// dialog.
        /// </summary>
        private static bool m_displaygbXML;        //Whether to display the Model Properties dialog during export to gbXML
        private bool overrideMEPSettings;
        private bool exportHvac;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.RadioButton radioMetric;
        private System.Windows.Forms.RadioButton radioImperial;
        private System.Windows.Forms.TabControl tabControlSettings;
        private System.Windows.Forms.TabPage tabPageUnits;
        private System.Windows.Forms.TabPage tabPageExport;
        private System.Windows.Forms.Label labelComplexity;
        private System.Windows.Forms.ComboBox comboBoxgbXMLOptions;
        private System.Windows.Forms.Label labelCategory;
        private System.Windows.Forms.ComboBox comboBoxgbXMLCategories;
        private System.Windows.Forms.CheckBox chkOverrideMEP;
        private System.Windows.Forms.CheckBox checkBoxHvac;
    }
}
