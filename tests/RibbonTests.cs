using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ribbons' panel, buttons and display conditions. Their CreateRibbonBar needs WPF, which
    /// Mono lacks, so the conditions are run as CreateRibbonBar runs them, one a button.
    /// </summary>
    public class RibbonTests : Build
    {
        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name).GetValue(target);
        }

        [Theory]
        [InlineData("2016/SelvaRia.dll", "Integrated Environmental Solutions", true, true, "en_GB.UTF-8")]
        [InlineData("600/QuataVio.dll", "BrareZo", true, true, "en_GB.UTF-8")]
        [InlineData("2016/SelvaRia.dll", "Integrated Environmental Solutions", false, true, "en_US.UTF-8")]
        [InlineData("600/QuataVio.dll", "BrareZo", true, false, "en_GB.UTF-8")]
        public void RibbonPanelShowsEachButtonOnItsCondition(string assembly, string panelName, bool veInstalled, bool vewareInstalled, string locale)
        {
            if (veInstalled)
                EngineFile("VE.EXE");
            if (vewareInstalled)
                EngineFile("VEWARE.EXE");
            Environment.SetEnvironmentVariable("LC_ALL", locale);
            try
            {
                object ribbon = Activator.CreateInstance(Assembly.LoadFrom(Output(assembly)).GetType("Revit.SDK.IXRARIX.Ribbonbar.CreateRibbonbar"));

                object panel = ((IList)Field(ribbon, "m_ribbonList"))[0];
                var buttons = ((IEnumerable)Field(panel, "items")).Cast<object>()
                    .Where(b => ((Delegate)Field(b, "display_")).DynamicInvoke().Equals(true))
                    .Select(b => Field(b, "buttonText_") + " " + ((string)Field(b, "className_")).Replace("Revit.SDK.IXRARIX.Toolbar.", "")).ToList();

                Assert.Equal(panelName, Field(panel, "panelName"));
                var expected = new[] { "Import\nModel SetProperties", "VE-Ware QuickEnergy", "<VE>\nToolkit Toolkit" }
                    .Concat(veInstalled ? new[] { "<Virtual\n Environment> LaunchVE" } : new string[0])
                    .Concat(vewareInstalled && locale == "en_GB.UTF-8" ? new[] { "Free SBEM Calcs LaunchVE" } : new string[0])
                    .Concat(new[] { "Settings ShowAboutIXRARIXToolbar", "Help HelpVE", "Guidance ModelGuidance", "IXRARIX\nWebsite IESVECOM" });
                Assert.Equal(expected, buttons);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LC_ALL", null);
            }
        }
    }
}
