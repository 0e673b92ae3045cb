/*
 * Base class of every test class. xUnit makes a new instance for each test, so the constructor and
 * Dispose give each test its own model and engine folders, no saved settings file, and
 * IXRARIX_VE_FOLDER pointing at that engine folder. The static part finds the repository root and
 * lets IXRARIXRevitCommands2016 load from build/2016. The helpers write model files, engine files
 * and a Revit.ini, then run programs under Mono and return their printed output, with the exit
 * code kept in ExitCode. Parallel runs are disabled because the settings file, environment
 * variables and Windows Forms state are shared by all tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The built parts (build.sh), and a place for each test: a model folder, an engine folder
    /// whose path is upper case (the add-ins upper-case engine paths before looking for files),
    /// and no saved settings. The 2016 commands assembly is loaded from build/2016.
    /// </summary>
    public class Build : IDisposable
    {
        /// <summary>
        /// Static field initializers run before the static constructor's body, so Root is set
        /// before the resolver can use it.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// A fixed path shared by every test. It is deleted on both setup and teardown so that
        /// saved settings never leak between tests.
        /// </summary>
        public static readonly string SettingsFile = "/usr/share/IXRARIX/Toolbar/RAC_IXRARIX_PLUG-IN.xml";

        public readonly string ModelFolder = Path.Combine(Path.GetTempPath(), "ixrarix-tests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Upper case, and ends with "/", so tests can write Engine + "ve.exe" directly.
        /// </summary>
        public readonly string Engine = "/IXRARIXTESTS/" + Guid.NewGuid().ToString("N").ToUpperInvariant() + "/";

        static Build()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string name = new AssemblyName(args.Name).Name;
                string path = Path.Combine(Root, "build", "2016", name + ".dll");
                // Any other assembly, or a missing file, gives null, so normal resolution failure
                // goes on as usual.
                return name.StartsWith("IXRARIXRevitCommands2016") && File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
        }

        public Build()
        {
            Directory.CreateDirectory(ModelFolder);
            Directory.CreateDirectory(Engine);
            File.Delete(SettingsFile);
            // Set in this process for the forms and commands that tests build in-process; Run also
            // passes it to child processes.
            Environment.SetEnvironmentVariable("IXRARIX_VE_FOLDER", Engine);
        }

        public virtual void Dispose()
        {
            Directory.Delete(ModelFolder, true);
            Directory.Delete(Engine, true);
            File.Delete(SettingsFile);
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory ends in a slash; trimming it makes GetDirectoryName step up one real
            // directory each pass.
            while (!File.Exists(Path.Combine(dir, "build.sh")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static string Output(string part)
        {
            return Path.Combine(Root, "build", part);
        }

        /// <summary>Writes a model file (format: stubs/RevitAPI/Document.cs) into the model folder.</summary>
        public string Model(string name, params string[] lines)
        {
            string path = Path.Combine(ModelFolder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        public string Office()
        {
            // Level 2 at elevation 12.5 is the ground level, so an import writes 12.5 as the
            // elevation. The model has one room and two spaces and is marked saved.
            return Model("Office.rvt", "level: Level 1, 0", "level: Level 2, 12.5", "ground: Level 2", "room: Office", "space: Office", "space: Hall", "saved: yes");
        }

        public string EngineFile(string name)
        {
            string path = Path.Combine(Engine, name);
            // Needed for nested names such as "help/RevitPlugin/VEToolbar.pdf".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "");
            return path;
        }

        /// <summary>A Revit.ini naming the given add-ins: "toolbar", "ribbon600" or "ribbon2016".</summary>
        public string Ini(params string[] addIns)
        {
            // Example: Ini("toolbar") gives EACount=1,
            // EAClassName1=Revit.SDK.IXRARIX.Toolbar.CreateToolbar and
            // EAAssembly1=<Root>/build/600/melvonix.dll. Ini() gives EACount=0, which loads no
            // add-in.
            string ini = "[ExternalApplications]\nEACount=" + addIns.Length + "\n";
            for (int n = 1; n <= addIns.Length; n++)
            {
                // Any name other than "toolbar" or "ribbon600" selects the 2016 assembly.
                string assembly = addIns[n - 1] == "toolbar" ? "600/melvonix.dll" : addIns[n - 1] == "ribbon600" ? "600/QuataVio.dll" : "2016/SelvaRia.dll";
                string className = addIns[n - 1] == "toolbar" ? "Revit.SDK.IXRARIX.Toolbar.CreateToolbar" : "Revit.SDK.IXRARIX.Ribbonbar.CreateRibbonbar";
                ini += "EAClassName" + n + "=" + className + "\nEAAssembly" + n + "=" + Output(assembly) + "\n";
            }
            // Every call overwrites the same Revit.ini in the model folder.
            string path = Path.Combine(ModelFolder, "Revit.ini");
            File.WriteAllText(path, ini);
            return path;
        }

        /// <summary>Runs a program under Mono as a user runs it, with a locale, and answers all it printed.</summary>
        public string Run(string locale, string program, params string[] args)
        {
            // Each argument is wrapped in quotes so that values with spaces, such as "Revit MEP
            // 2016", stay one argument.
            var start = new ProcessStartInfo("mono", "\"" + program + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["LC_ALL"] = locale;
            // MONO_IOMAP=all makes Mono ignore letter case and accept backslashes in file paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["IXRARIX_VE_FOLDER"] = Engine;
            using (Process process = Process.Start(start))
            {
                // Both streams are read asynchronously before waiting, so a child that fills one
                // pipe cannot block while the other is unread.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                    process.Kill();
                // The message includes the standard output read so far, to show where the program
                // stopped.
                Assert.True(process.WaitForExit(5000) && process.ExitCode != 137, "the program did not end: " + output.Result);
                ExitCode = process.ExitCode;
                // Standard output comes first, then all of standard error; the two are not
                // interleaved.
                return output.Result + error.Result;
            }
        }

        /// <summary>
        /// Holds the exit code of the most recent Run.
        /// </summary>
        public int ExitCode;

        /// <summary>Starts the host stand-in on a Revit.ini with a product name and further arguments.</summary>
        public string Host(string ini, string product, params string[] args)
        {
            return Run("en_GB.UTF-8", Output("host/RevitHost.exe"), new[] { ini, product }.Concat(args).ToArray());
        }
    }
}
