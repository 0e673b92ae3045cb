// Stand-in for Revit, the host program (a CAD system, not rebuilt): it does Revit's part for the
// add-ins and no more. It reads the add-ins from a Revit.ini, starts each with the application
// object of its API, prints the UI they build, opens a model file (see stubs/RevitAPI/Document.cs)
// as the active document, presses the named buttons or menu items, and shuts the add-ins down.
//   RevitHost.exe <Revit.ini> <product name> [--model <file>] [--press <item text> | <assembly>:<class>]...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Host
    {
        [STAThread]
        public static int Main(string[] args)
        {
            return Run(args, Console.Out);
        }

        public static int Run(string[] args, TextWriter output)
        {
            if (args.Length < 2)
            {
                output.WriteLine("usage: RevitHost.exe <Revit.ini> <product name> [--model <file>] [--press <item> | <assembly>:<class>]...");
                return 2;
            }
            string productName = args[1];
            var oldApplication = new Autodesk.Revit.ControlledApplication { VersionName = productName };
            var uiApplication = new UIControlledApplication();
            var addIns = new List<object>();
            // Every item the add-ins built: its text, the assembly and the class it runs.
            var items = new List<string[]>();

            foreach (string[] entry in ReadExternalApplications(args[0]))
            {
                try
                {
                    object addIn = Activator.CreateInstance(Assembly.LoadFrom(FindFile(entry[1])).GetType(entry[0], true));
                    addIns.Add(addIn);
                    if (addIn is Autodesk.Revit.IExternalApplication old)
                        output.WriteLine("OnStartup " + entry[0] + ": " + old.OnStartup(oldApplication));
                    else
                        output.WriteLine("OnStartup " + entry[0] + ": " + ((IExternalApplication)addIn).OnStartup(uiApplication));
                }
                catch (Exception e)
                {
                    output.WriteLine("OnStartup " + entry[0] + ": " + e.GetType().Name + ": " + e.Message);
                }
            }
            foreach (Autodesk.Revit.MenuItem menu in oldApplication.TopMenus)
            {
                output.WriteLine("menu " + menu.Name);
                foreach (Autodesk.Revit.MenuItem item in menu.Items)
                {
                    output.WriteLine(item.Type == Autodesk.Revit.MenuItem.MenuType.SeparatorMenu ? "  ----" : "  " + item.Name + " -> " + item.AssemblyName + " " + item.ClassName);
                    items.Add(new[] { item.Name, item.AssemblyName, item.ClassName });
                }
            }
            foreach (Autodesk.Revit.Toolbar toolbar in oldApplication.Toolbars)
            {
                output.WriteLine("toolbar " + toolbar.Name + " (image " + toolbar.Image + ")");
                foreach (Autodesk.Revit.ToolbarItem item in toolbar.Items)
                {
                    output.WriteLine("  " + item.ItemText + " [" + item.ToolTip + "] -> " + item.MenuItem.ClassName);
                    items.Add(new[] { item.ItemText, item.MenuItem.AssemblyName, item.MenuItem.ClassName });
                }
            }
            var panels = oldApplication.RibbonPanels.Select(p => Tuple.Create(p.Name, p.Items.Cast<RibbonItem>()))
                .Concat(uiApplication.RibbonPanels.Select(p => Tuple.Create(p.Name, (IEnumerable<RibbonItem>)p.Items)));
            foreach (var panel in panels)
            {
                output.WriteLine("ribbon panel " + panel.Item1);
                foreach (RibbonItem button in panel.Item2)
                {
                    output.WriteLine("  " + button.ItemText.Replace("\n", " ") + " [" + button.ToolTip + "] -> " + button.AssemblyName + " " + button.ClassName);
                    items.Add(new[] { button.ItemText.Replace("\n", " "), button.AssemblyName, button.ClassName });
                }
            }

            UIApplication application = null;
            for (int i = 2; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--model")
                {
                    var revit = new Autodesk.Revit.ApplicationServices.Application { VersionName = productName };
                    application = new UIApplication(revit, new Autodesk.Revit.DB.Document(revit, args[i + 1]));
                    output.WriteLine("model " + application.ActiveUIDocument.Document.PathName);
                }
                else if (args[i] == "--press")
                {
                    Press(args[i + 1], items, application, output);
                }
            }

            for (int i = addIns.Count - 1; i >= 0; i--)
            {
                if (addIns[i] is Autodesk.Revit.IExternalApplication old)
                    output.WriteLine("OnShutdown " + old.GetType().FullName + ": " + old.OnShutdown(oldApplication));
                else
                    output.WriteLine("OnShutdown " + addIns[i].GetType().FullName + ": " + ((IExternalApplication)addIns[i]).OnShutdown(uiApplication));
            }
            return 0;
        }

        /// <summary>The class name and assembly of each add-in in the ini's [ExternalApplications].</summary>
        private static IEnumerable<string[]> ReadExternalApplications(string iniPath)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool inSection = false;
            foreach (string line in File.ReadAllLines(iniPath).Select(l => l.Trim()))
            {
                if (line.StartsWith("["))
                    inSection = line.Equals("[ExternalApplications]", StringComparison.OrdinalIgnoreCase);
                else if (inSection && line.Contains("="))
                    values[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            int count = values.TryGetValue("EACount", out string text) ? int.Parse(text) : 0;
            for (int n = 1; n <= count; n++)
            {
                if (values.TryGetValue("EAClassName" + n, out string className) && values.TryGetValue("EAAssembly" + n, out string assembly))
                    yield return new[] { className, assembly };
            }
        }

        /// <summary>Runs a command, named by its item's text or as assembly:class, on the active document.</summary>
        private static void Press(string name, List<string[]> items, UIApplication application, TextWriter output)
        {
            int split = name.LastIndexOf(".dll:", StringComparison.OrdinalIgnoreCase);
            string[] item = split > 0 ? new[] { name, name.Substring(0, split + 4), name.Substring(split + 5) }
                : items.FirstOrDefault(i => i[0] == name);
            if (item == null || application == null)
            {
                output.WriteLine("press " + name + ": " + (item == null ? "no such item" : "no model is open"));
                return;
            }
            try
            {
                var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(FindFile(item[1])).GetType(item[2], true));
                var data = new ExternalCommandData(application);
                string message = "";
                Result result = command.Execute(data, ref message, new Autodesk.Revit.DB.ElementSet());
                output.WriteLine("press " + name + ": " + result + (message != "" ? " message: " + message : ""));
                foreach (KeyValuePair<string, string> entry in data.JournalData)
                    output.WriteLine("  journal " + entry.Key + " = " + entry.Value);
            }
            catch (Exception e)
            {
                output.WriteLine("press " + name + ": " + e.GetType().Name + ": " + e.Message);
            }
        }

        /// <summary>Finds a file as Windows would: backslashes allowed, and letter case ignored.</summary>
        public static string FindFile(string path)
        {
            path = path.Replace('\\', '/');
            if (File.Exists(path) || !Path.IsPathRooted(path))
                return path;
            string found = "/";
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(found, part);
                if (!File.Exists(next) && !Directory.Exists(next) && Directory.Exists(found))
                    next = Directory.EnumerateFileSystemEntries(found).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) ?? next;
                found = next;
            }
            return found;
        }
    }
}
