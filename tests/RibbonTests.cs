/*
 * Loads a built ribbon assembly by reflection, creates its ribbon-building class and reads its
 * fields to check which buttons the first panel shows. Buttons runs each button's display
 * condition and keeps only those that return true. The theories vary which engine files are set up
 * and the LC_ALL locale, then compare the shown buttons in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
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
            // GetField without binding flags finds only public fields; for an unknown name it
            // returns null, so GetValue throws.
            return target.GetType().GetField(name).GetValue(target);
        }

        /// <summary>The text and command of each button of the ribbon's panel whose condition holds.</summary>
        private static List<string> Buttons(object ribbon)
        {
            // Only the first panel in m_ribbonList is checked.
            object panel = ((IList)Field(ribbon, "m_ribbonList"))[0];
            return ((IEnumerable)Field(panel, "items")).Cast<object>()
                .Where(b => ((Delegate)Field(b, "display_")).DynamicInvoke().Equals(true))
                .Select(b => Field(b, "buttonText_") + " " + ((string)Field(b, "className_")).Replace("Revit.SDK.IXRARIX.Toolbar.", "")).ToList();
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
            // The locale is set before the ribbon is created so the conditions see it, and the
            // finally block clears it so later tests don't.
            Environment.SetEnvironmentVariable("LC_ALL", locale);
            try
            {
                object ribbon = Activator.CreateInstance(Assembly.LoadFrom(Output(assembly)).GetType("Revit.SDK.IXRARIX.Ribbonbar.CreateRibbonbar"));

                object panel = ((IList)Field(ribbon, "m_ribbonList"))[0];
                var buttons = Buttons(ribbon);

                Assert.Equal(panelName, Field(panel, "panelName"));
                // Assert.Equal compares in order, so the two conditional buttons must come between
                // the three leading and four trailing ones. For the third row, with VE absent and
                // en_US, neither is expected, because the second also needs en_GB.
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

        [Theory]
        [InlineData("2016/SelvaRia.dll")]
        [InlineData("600/QuataVio.dll")]
        public void RibbonLeavesOutTheEngineButtonsWhenTheEngineLibraryIsNotInstalled(string assembly)
        {
            // Both engine files are set up, so the missing library alone must account for the
            // absent buttons.
            EngineFile("VE.EXE");
            EngineFile("VEWARE.EXE");

            // Loaded from its bytes, the assembly has no folder, so no engine library is found beside it.
            object ribbon = Activator.CreateInstance(Assembly.Load(File.ReadAllBytes(Output(assembly))).GetType("Revit.SDK.IXRARIX.Ribbonbar.CreateRibbonbar"));

            Assert.Equal(new[] { "Import\nModel SetProperties", "VE-Ware QuickEnergy", "<VE>\nToolkit Toolkit", "Settings ShowAboutIXRARIXToolbar", "Help HelpVE", "Guidance ModelGuidance", "IXRARIX\nWebsite IESVECOM" }, Buttons(ribbon));
        }
    }
}
