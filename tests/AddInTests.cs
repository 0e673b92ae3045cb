/*
 * Runs the built installer and the built host program as separate Mono processes and checks what
 * they print. Each test gets fresh folders from Build, and EngineFile creates empty files in the
 * engine folder so that an add-in finds the engine installed. The toolbar tests read the startup
 * line, the printed menu, toolbar and ribbon lines, and the shutdown line. The iesoop test starts
 * real processes and checks which of them the host's add-ins end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>The installer and the add-ins' start and shutdown, through the host stand-in.</summary>
    public class AddInTests : Build
    {
        [Fact]
        public void InstallerGivenAMissingIniEndsWithExitCodeOneAndWritesNothing()
        {
            string ini = Path.Combine(ModelFolder, "Revit.ini");

            // The ini path points into the new, empty model folder, so the file does not exist
            // when the installer runs.
            string output = Run("C", Output("installer/RevitIniExternalApplication.exe"), Output("600/melvonix.dll"), ini);

            Assert.Equal(1, ExitCode);
            Assert.Contains(".ini file was not supplied", output);
            // The model folder must still be empty, so the installer did not create the missing
            // ini.
            Assert.Empty(Directory.GetFileSystemEntries(ModelFolder));
        }

        [Fact]
        public void ToolbarBuildsItsMenuAndToolbarAndReleasesTheEngineAtShutdown()
        {
            // Empty files are enough, since only their presence is tested.
            EngineFile("VE.EXE");
            EngineFile("VEWARE.EXE");

            string output = Host(Ini("toolbar"), "Revit MEP 2016");

            Assert.Contains("OnStartup Revit.SDK.IXRARIX.Toolbar.CreateToolbar: Succeeded", output);
            Assert.Contains("menu IXRARIX <VE>", output);
            // The expected assembly path is lower-cased because the add-in registers the path in
            // lower case, and the host prints it as given.
            Assert.Contains("  Set Model Properties... -> " + Output("600/ixrarixrevitcommands600.dll").ToLower() + " Revit.SDK.IXRARIX.Toolbar.SetProperties", output);
            Assert.Contains("  Help -> ", output);
            Assert.Contains("  About... -> ", output);
            Assert.Contains("toolbar Custom Toolbar (image " + Output("600/vetoolbar.bmp").ToLower() + ")", output);
            Assert.Contains("  <Virtual Environment> [Launch the Virtual Environment] -> Revit.SDK.IXRARIX.Toolbar.LaunchVE", output);
            Assert.Contains("  Free SBEM Calcs [Free SBEM Calculations] -> Revit.SDK.IXRARIX.Toolbar.LaunchVE", output);
            Assert.Contains("modxapi: VEDestroy", output);
            Assert.Contains("OnShutdown Revit.SDK.IXRARIX.Toolbar.CreateToolbar: Succeeded", output);
        }

        [Theory]
        [InlineData(false, true, "en_GB.UTF-8", "Revit MEP 2016")]
        [InlineData(true, true, "en_US.UTF-8", "Revit MEP 2016")]
        [InlineData(true, false, "en_GB.UTF-8", "Revit Architecture 2008")]
        [InlineData(true, true, "en_GB.UTF-8", "Revit MEP 2008")]
        public void ToolbarItemsAppearOnlyOnTheirConditions(bool veInstalled, bool vewareInstalled, string locale, string product)
        {
            if (veInstalled)
                EngineFile("VE.EXE");
            if (vewareInstalled)
                EngineFile("VEWARE.EXE");

            // Run is called directly rather than through Host, because Host always uses the en_GB
            // locale.
            string output = Run(locale, Output("host/RevitHost.exe"), Ini("toolbar"), product);

            Assert.Contains("CreateToolbar: Succeeded", output);
            // These patterns match only menu lines ("name -> assembly class"). Toolbar lines carry
            // a bracketed tooltip before the arrow. For example, the Architecture 2008 row has no
            // VEWARE.EXE, so it expects neither Free SBEM Calcs nor Help.
            Assert.Equal(veInstalled, output.Contains("  <Virtual Environment> -> "));
            Assert.Equal(vewareInstalled && locale == "en_GB.UTF-8", output.Contains("  Free SBEM Calcs -> "));
            Assert.Equal(!product.EndsWith("2008"), output.Contains("  Help -> "));
        }

        [Theory]
        [InlineData("toolbar")]
        [InlineData("ribbon600")]
        [InlineData("ribbon2016")]
        public void AnIesoopLeftRunningFromTheEngineFolderIsEndedAtStartup(string addIn)
        {
            string leftover = Path.Combine(Engine, "iesoop.exe");
            string elsewhere = Path.Combine(ModelFolder, "iesoop.exe");
            // /bin/sleep is copied under the name iesoop.exe into both folders, so only the folder
            // tells the two apart.
            File.Copy("/bin/sleep", leftover);
            File.Copy("/bin/sleep", elsewhere);
            // The argument 60 keeps each copy alive well past the host run.
            Process fromEngine = Process.Start(leftover, "60");
            Process other = Process.Start(elsewhere, "60");
            try
            {
                // Gives both processes time to start before the add-ins look for them.
                Thread.Sleep(300);
                string output = Host(Ini(addIn), "Revit MEP 2016");

                Assert.Matches("OnShutdown .*: Succeeded", output);
                Assert.True(fromEngine.WaitForExit(5000), "the engine's iesoop is still running");
                Assert.False(other.HasExited, "an iesoop from elsewhere was ended");
            }
            finally
            {
                // Kills any copy still alive, so a failing test leaves no process running.
                foreach (Process process in new[] { fromEngine, other })
                    if (!process.HasExited)
                        process.Kill();
            }
        }
    }
}
