/*
 * Presses the add-ins' commands with a model open and checks the printed result, the message and
 * the journal data. It also checks the lines printed by the engine interface ("modxapi:") and by
 * ShellExecute. Most tests run the host as a separate process. The About test runs Host.Run in
 * this process, so that a Windows Forms timer can find the dialog and close it.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>The commands the toolbar and ribbons name, pressed through the host stand-in.</summary>
    public class CommandTests : Build
    {
        [Fact]
        public void VEWareImportsTheModelThenRunsTheEnergyCalculationsOnIt()
        {
            string unsaved = Model("Unsaved.rvt", "level: Level 1, 0", "ground: Level 1", "space: Office", "saved: no");

            // The host handles --model and --press pairs from left to right. So the first VE-Ware
            // press runs on the unsaved model and fails, and the second runs on Office and returns
            // Cancelled.
            string output = Host(Ini("toolbar"), "Revit MEP 2016", "--model", unsaved, "--press", "VE-Ware", "--model", Office(), "--press", "VE-Ware");

            // The expected .mit path uses backslashes, as the command prints it.
            string mit = Path.Combine(ModelFolder, "Officetorrevel", "Officetorrevel.mit").Replace('/', '\\');
            Assert.Contains("press VE-Ware: Failed message: Please open a valid Revit model", output);
            Assert.Contains("modxapi: DoVECalcs 22 on " + mit + " -> 1", output);
            Assert.Contains("press VE-Ware: Cancelled", output);
            Assert.Contains("  journal IXRARIX Toolbar1 = QuickEnergy", output);
            // Exactly one DoVECalcs line proves that the press on the unsaved model never reached
            // the engine.
            Assert.Single(output.Split('\n'), line => line.Contains("DoVECalcs"));
        }

        [Fact]
        public void LaunchVEOpensTheVirtualEnvironmentWithTheModelOnceImported()
        {
            EngineFile("VE.EXE");

            // The first press comes before any import, Set Model Properties imports the model, and
            // the last press opens VE with the .mit file.
            string output = Host(Ini("toolbar"), "Revit MEP 2016", "--model", Office(), "--press", "<Virtual Environment>", "--press", "Set Model Properties...", "--press", "<Virtual Environment>");

            string mit = Path.Combine(ModelFolder, "Officetorrevel", "Officetorrevel.mit").Replace('/', '\\');
            // The "\n" ends the match, so this matches only the open without a file argument.
            Assert.Contains("ShellExecute: open " + Engine + "ve.exe\n", output);
            Assert.Contains("ShellExecute: open " + Engine + "ve.exe \"" + mit + "\"\n", output);
            Assert.Contains("  journal IXRARIX Toolbar0 = LaunchVE", output);
        }

        [Fact]
        public void WebsiteItemOpensTheWebsite()
        {
            string output = Host(Ini("toolbar"), "Revit MEP 2016", "--model", Office(), "--press", "IESVE.com");

            Assert.Contains("ShellExecute: open www.vendor.example\n", output);
            Assert.Contains("press IESVE.com: Cancelled", output);
        }

        [Fact]
        public void HelpOpensTheHelpFileFromTheEngineFolder()
        {
            EngineFile("help/RevitPlugin/VEToolbar.pdf");

            string output = Host(Ini("toolbar"), "Revit MEP 2016", "--model", Office(), "--press", "Help");

            Assert.Contains("ShellExecute: open " + Engine + "help\\RevitPlugin\\VEToolbar.pdf\n", output);
            Assert.Contains("  journal IXRARIX Toolbar0 = HelpVE", output);
        }

        [Fact]
        public void ModelGuidanceFallsBackToTheWebCopy()
        {
            // No help file is created in the engine folder, so the web address is expected
            // instead.
            string output = Host(Ini("toolbar"), "Revit MEP 2016", "--model", Office(), "--press", "Model Guidance");

            Assert.Contains("ShellExecute: open http://www.vendor.example/downloads/help/RevitPlugin/ModelGuidance.pdf\n", output);
            Assert.Contains("  journal IXRARIX Toolbar0 = ModelGuidance", output);
        }

        [Fact]
        public void AboutItemShowsTheSettingsAndInformationDialog()
        {
            var output = new StringWriter();
            // This starts true, so the assertion fails if the dialog never appears and the tick
            // never records the button.
            bool helpShown = true;
            var timer = new Timer { Interval = 200 };
            // The tick polls every 200 ms for the open form; once found, it stops, records
            // btnHelp's visibility and clicks OK.
            timer.Tick += (sender, e) =>
            {
                Form about = Application.OpenForms["AboutIXRARIXToolbar"];
                if (about == null)
                    return;
                timer.Stop();
                helpShown = about.Controls["btnHelp"].Visible;
                ((Button)about.Controls["btnOK"]).PerformClick();
            };
            timer.Start();

            // Ini() names no add-in, so the command is given as assembly:class; Press splits that
            // at ".dll:".
            RevitHost.Host.Run(new[] { Ini(), "Revit MEP 2016", "--model", Office(), "--press", Output("2016/IXRARIXRevitCommands2016.dll") + ":Revit.SDK.IXRARIX.Toolbar.ShowAboutIXRARIXToolbar" }, output);

            Assert.False(helpShown);
            Assert.Contains("ShowAboutIXRARIXToolbar: Succeeded", output.ToString());
            Assert.Contains("  journal IXRARIX Toolbar0 = ShowAboutIXRARIXToolbar", output.ToString());
        }
    }
}
