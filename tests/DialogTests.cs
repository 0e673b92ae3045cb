/*
 * Builds the add-in's forms and its settings class directly in the test process, without the host,
 * and drives them through their named controls. Answer covers dialogs that a button click opens:
 * it starts a Windows Forms timer before the click, which then clicks a button of that dialog once
 * it is visible. Build deletes the settings file before each test, so UserSettings starts from
 * whatever it uses when no file exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Revit.SDK.IXRARIX.Toolbar;
using Xunit;

namespace Tests
{
    /// <summary>The About dialog and the dialogs and settings it reaches.</summary>
    public class DialogTests : Build
    {
        private static T Control<T>(Form form, string name) where T : Control
        {
            // The search includes child controls, so controls inside tab pages and panels are
            // found; a name with no match makes the [0] index throw.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>Clicks a button of the next dialog that opens named formName, once it is shown.</summary>
        private static Timer Answer(string formName, string button, Action<Form> check = null)
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms[formName];
                // A form that is listed but not yet visible is skipped until a later tick.
                if (form == null || !form.Visible)
                    return;
                timer.Stop();
                check?.Invoke(form);
                Control<Button>(form, button).PerformClick();
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void UserSettingsAreSavedWhenChangedAndReadBackWithTheChangeSeenOnce()
        {
            UserSettings unchanged = new UserSettings();
            unchanged.SaveSettings();
            // Saving settings that were never changed writes no file.
            Assert.False(File.Exists(SettingsFile));

            UserSettings settings = new UserSettings();
            settings.currentImperial = false;
            settings.currentgbXMLExportCategory = 0;
            settings.currentOverride = true;
            settings.SaveSettings();

            UserSettings read = new UserSettings();
            Assert.False(read.currentImperial);
            Assert.Equal(0, read.currentgbXMLExportCategory);
            Assert.True(read.currentOverride);
            // A new instance read back from the file reports a change, while the instance that
            // saved it reports none.
            Assert.True(read.SettingsChanged());
            Assert.False(settings.SettingsChanged());
        }

        [Fact]
        public void ExportSettingsOKSavesWhatWasChosen()
        {
            using (VESettings dialog = new VESettings(true, true))
            {
                dialog.Show();
                Control<RadioButton>(dialog, "radioMetric").Checked = true;
                Control<ComboBox>(dialog, "comboBoxgbXMLOptions").SelectedIndex = 2;
                Control<ComboBox>(dialog, "comboBoxgbXMLCategories").SelectedIndex = 0;
                Control<CheckBox>(dialog, "chkOverrideMEP").Checked = true;
                Control<Button>(dialog, "btnOK").PerformClick();
            }

            UserSettings read = new UserSettings();
            Assert.False(read.currentImperial);
            // The chosen index 2 of the gbXML options box is saved as the string "2".
            Assert.Equal("2", read.currentgbXMLExport);
            Assert.Equal(0, read.currentgbXMLExportCategory);
            Assert.True(read.currentOverride);
        }

        [Fact]
        public void AboutDialogButtonsOpenTheirDialogsAndRunTheEngine()
        {
            var revit = new Autodesk.Revit.ApplicationServices.Application { VersionName = "Revit MEP 2016" };
            var application = new UIApplication(revit, new Autodesk.Revit.DB.Document(revit, Office()));
            bool gbXMLPage = false;
            using (AboutIXRARIXToolbar about = new AboutIXRARIXToolbar(application))
            {
                about.Show();
                Assert.False(Control<Button>(about, "btnHelp").Visible);
                // Set beforehand so that the next assertion can prove that choosing Advanced
                // clears the cached project name.
                projectInfo.m_fullRevitProjectName = "cached";

                // gbXMLPage becomes true only if the settings dialog shows two tab pages.
                Answer("VESettings", "btnOK", form => gbXMLPage = Control<TabControl>(form, "tabControlSettings").TabPages.Count == 2);
                Control<Button>(about, "btnAdvanced").PerformClick();
                Assert.True(gbXMLPage);
                Assert.Equal("", projectInfo.m_fullRevitProjectName);

                Answer("SupportInfo", "btnClose");
                Control<Button>(about, "btnSupportInfo").PerformClick();

                Control<Button>(about, "btnVEPrefs").PerformClick();
                Assert.True(ModXControl.IsAlive());
                // VE Prefs leaves TOOLBAR set to "FALSE" in this process's environment.
                Assert.Equal("FALSE", Environment.GetEnvironmentVariable("TOOLBAR"));

                Control<Button>(about, "btnOK").PerformClick();
                Assert.False(about.Visible);
            }
        }

        [Fact]
        public void SupportInfoListsTheEngineFilesFoundAndLeavesOutTheMissing()
        {
            // Only iesoop.exe exists in the engine folder, so exactly one row is expected, and its
            // location is the engine folder with its trailing slash.
            EngineFile("iesoop.exe");

            using (SupportInfo support = new SupportInfo())
            {
                ListView rows = Control<ListView>(support, "lstSupportInfo");
                Assert.Equal(new[] { "File", "Version", "Location" }, new[] { rows.Columns[0].Text, rows.Columns[1].Text, rows.Columns[2].Text });
                ListViewItem row = Assert.Single(rows.Items.Cast<ListViewItem>());
                Assert.Equal("iesoop.exe", row.Text);
                Assert.Equal(Engine, row.SubItems[2].Text);
            }
        }

        [Fact]
        public void ProgressBarClampsAboveItsMaximumAndStopClosesIt()
        {
            // The full name avoids a clash with System.Windows.Forms.ProgressBar, which the using
            // directive also brings in.
            using (Revit.SDK.IXRARIX.Toolbar.ProgressBar progress = new Revit.SDK.IXRARIX.Toolbar.ProgressBar())
            {
                progress.Show();
                progress.SetProgress(40);
                Assert.Equal(40, progress.GetProgress());
                // Setting a value 50 above the maximum stores the maximum, while -1 throws.
                progress.SetProgress(progress.GetMaxProgress() + 50);
                Assert.Equal(progress.GetMaxProgress(), progress.GetProgress());
                Assert.Throws<ArgumentOutOfRangeException>(() => progress.SetProgress(-1));

                Control<Button>(progress, "btnCancel").PerformClick();
                Assert.False(progress.Visible);
            }
        }
    }
}
