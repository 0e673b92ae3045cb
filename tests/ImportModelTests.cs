/*
 * Runs the Import Model (SetProperties) and Toolkit commands through the host on models written by
 * Build. It then reads the gbXML file they write into the model folder and the lines the engine
 * interface prints. The 2016 commands are named "2016/<dll>:<class>", and the "2016/" prefix is
 * replaced with the full build path before pressing. SaveSettings writes the settings file before
 * the host starts, so the command in the child process reads those values.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Revit.SDK.IXRARIX.Toolbar;
using Xunit;

namespace Tests
{
    /// <summary>Import Model (SetProperties) and the Toolkit, in each command build, through the host.</summary>
    public class ImportModelTests : Build
    {
        private const string SetProperties2016 = "2016/IXRARIXRevitCommands2016.dll:Revit.SDK.IXRARIX.Toolbar.SetProperties";
        private const string Toolkit2016 = "2016/IXRARIXRevitCommands2016.dll:Revit.SDK.IXRARIX.Toolbar.Toolkit";
        /// <summary>
        /// gbXML elements are in this namespace, while Elevation and ModifiedBy are read without
        /// it, so they are expected in no namespace.
        /// </summary>
        private static readonly XNamespace gb = "http://www.gbxml.org/schema";

        private void SaveSettings(int exportCategory, bool overrideMEP)
        {
            UserSettings settings = new UserSettings();
            settings.currentgbXMLExportCategory = exportCategory;
            settings.currentOverride = overrideMEP;
            settings.SaveSettings();
        }

        /// <summary>
        /// The toolbar's 600 build writes Office + "torrevel" and returns Cancelled; the 2016
        /// command writes Office + "iesve" and returns Succeeded.
        /// </summary>
        [Theory]
        [InlineData("Set Model Properties...", "torrevel", "Cancelled")]
        [InlineData(SetProperties2016, "iesve", "Succeeded")]
        public void ImportModelExportsTheGbXMLAndOpensItInTheEngine(string item, string suffix, string result)
        {
            string model = Office();

            // A locale whose decimal mark is a comma: the elevation is still written as 12.5.
            string output = Run("de_DE.UTF-8", Output("host/RevitHost.exe"), Ini("toolbar"), "Revit MEP 2016", "--model", model, "--press", item.Replace("2016/", Output("2016/")));

            string gbXML = Path.Combine(ModelFolder, "Office" + suffix + ".xml");
            Assert.Contains("press " + item.Replace("2016/", Output("2016/")) + ": " + result, output);
            Assert.Contains("  journal IXRARIX Toolbar0 = SetProperties", output);
            XElement location = XDocument.Load(gbXML).Root.Element(gb + "Campus").Element(gb + "Location");
            // 12.5 is the elevation of Office's ground level, Level 2.
            Assert.Equal("12.5", location.Element("Elevation").Value);
            Assert.Equal("Feet", location.Element("Elevation").Attribute("unit").Value);
            Assert.NotEmpty(XDocument.Load(gbXML).Descendants(gb + "Space"));
            // No settings were saved in this test, so no override is flagged.
            Assert.Null(XDocument.Load(gbXML).Root.Element(gb + "DocumentHistory").Element("ModifiedBy"));
            Assert.Contains("modxapi: OpenExistinggbXML " + gbXML.Replace('/', '\\') + " -> 1", output);
            Assert.True(File.Exists(Path.Combine(ModelFolder, "Office" + suffix, "Office" + suffix + ".mit")));
        }

        [Theory]
        [InlineData("Revit MEP 2016", true)]
        [InlineData("Revit Architecture 2016", false)]
        public void ImportModelFlagsTheMEPOverrideWhenItIsSet(string product, bool flagged)
        {
            // Export category 1 with the MEP override on.
            SaveSettings(1, true);

            Host(Ini(), product, "--model", Office(), "--press", Output(SetProperties2016));

            XElement modifiedBy = XDocument.Load(Path.Combine(ModelFolder, "Officeiesve.xml")).Root.Element(gb + "DocumentHistory").Element("ModifiedBy");
            // With the same saved settings, only the MEP product gets a ModifiedBy element.
            Assert.Equal(flagged, modifiedBy != null);
            if (flagged)
            {
                Assert.Equal("IXRARIX", modifiedBy.Attribute("programId").Value);
                Assert.Equal("OverRideMEP", modifiedBy.Value);
            }
        }

        /// <summary>
        /// Category 1 needs a bounded space and category 0 a bounded room, so a room alone or an
        /// unbounded space fails. An unsaved model fails with the save message.
        /// </summary>
        [Theory]
        [InlineData(1, "room: Office", "saved: yes", "Your model doesn't have any bounded spaces")]
        [InlineData(1, "space: Office, unbounded", "saved: yes", "Your model doesn't have any bounded spaces")]
        [InlineData(0, "space: Office", "saved: yes", "Your model doesn't have any bounded rooms")]
        [InlineData(1, "space: Office", "saved: no", "Please open a valid Revit model or save your current project prior to running import model")]
        public void ImportModelFailsWithItsMessage(int exportCategory, string element, string saved, string message)
        {
            SaveSettings(exportCategory, false);
            string model = Model("Office.rvt", "level: Level 1, 0", "ground: Level 1", element, saved);

            string output = Host(Ini(), "Revit MEP 2016", "--model", model, "--press", Output(SetProperties2016));

            Assert.Contains(": Failed message: " + message, output);
            // A failed import never opens anything in the engine.
            Assert.DoesNotContain("OpenExistinggbXML", output);
        }

        [Fact]
        public void ToolkitAsksForAnImportFirstThenShowsTheImportedModel()
        {
            // The first Toolkit press has no import yet and fails. After SetProperties imports the
            // model, the second press runs the calculation on the new .mit file and shows the
            // toolkit.
            string output = Host(Ini(), "Revit MEP 2016", "--model", Office(), "--press", Output(Toolkit2016), "--press", Output(SetProperties2016), "--press", Output(Toolkit2016));

            string mit = Path.Combine(ModelFolder, "Officeiesve", "Officeiesve.mit").Replace('/', '\\');
            Assert.Contains("Toolkit: Failed message: Please import model prior to running the toolkits", output);
            Assert.Contains("modxapi: DoVECalcs 236 on " + mit + " -> 1", output);
            Assert.Contains("modxapi: ShowSustainabilityToolkit " + mit + " -> 1", output);
            Assert.Contains("Toolkit: Succeeded", output);
        }
    }
}
