using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Media.Imaging;
using System.Windows.Forms;

using Microsoft.Win32;

namespace Revit.SDK.IXRARIX.Ribbonbar
{
	/// <summary>
	/// Implements the Autodesk.Revit.UI.IExternalApplication interface.
	/// class is responsible for creating the interface:
	/// a ribbon panel containing a push button for each command
	/// </summary>
	[Transaction(TransactionMode.Automatic), Regeneration(RegenerationOption.Manual)]
	class CreateRibbonbar : IExternalApplication
	{
		// Decides whether a ribbon button is displayed
		public delegate bool condition();

		// For storing the list of addin ribbon button details
		public class RibbonDetails
		{
			public string panelName = "Integrated Environmental Solutions";
			public List<RibbonButtonType> items;
		}

		// Details of a single ribbon button
		public class RibbonButtonType
		{
			public int type_ = 0;
			/// <summary>
			/// Must be set for the button to appear; null hides it.
			/// </summary>
			public condition display_ = null;
			public string tooltip_ = "";
			public string className_ = "";
			public string buttonText_ = "";
			public string buttonName_ = "";
			public string largeImageName_ = "";
			public string smallImageName_ = "";

			public RibbonButtonType(int type
				, string tooltip
			    , string className
				, string buttonText
				, string buttonName
				, string largeImageName
				, string smallImageName
				, condition display)
			{
				type_ = type;
				tooltip_ = tooltip;
				className_ = className;
				buttonText_ = buttonText;
				buttonName_ = buttonName;
				largeImageName_ = largeImageName;
				smallImageName_ = smallImageName;
				display_ = display;
			}
		}

		public List<RibbonDetails> m_ribbonList = null;

		/// <summary>
		/// constructor for the class
		/// </summary>
		public CreateRibbonbar()
		{
			// The full button list is fixed here; which buttons appear is decided later, when
			// CreateRibbonBar runs the conditions.
			m_ribbonList = new List<RibbonDetails>();
			RibbonDetails riDetails = new RibbonDetails();

			// The panel is added before its items are filled in; since it is the same object, the
			// later additions still appear in the list.
			m_ribbonList.Add(riDetails);

			riDetails.panelName = "Integrated Environmental Solutions";
			riDetails.items = new List<RibbonButtonType>();
			RibbonButtonType item;

			//
			// Import Model button.
			//
			item = new RibbonButtonType(1
				, "Export gbXML from Revit if necessary and import it to IESVE, setting construction properties of the rooms etc."
			    , "Revit.SDK.IXRARIX.Toolbar.SetProperties"
				, "Import\nModel"
				, "Import\nModel"
				, "SMP.gif"
				, "SMP.gif"
				, new condition(AlwaysInclude)
			);

			// Add it to the riDetails list of button types.
			riDetails.items.Add(item);
			
			//
			// VE-Ware button
			//
			item = new RibbonButtonType(1
				, "Perform a Total Energy and Carbon analysis on Model"
				, "Revit.SDK.IXRARIX.Toolbar.QuickEnergy"
				, "VE-Ware"
				, "VE-Ware"
				, "VEWare.gif"
				, "VEWare.gif"
				, new condition(AlwaysInclude)
			);
			riDetails.items.Add(item);

			//
			// Toolkit button.
			//
			item = new RibbonButtonType(1
				, "Launch <VE> Toolkit - includes Sustainability and LEED Toolkit"
				, "Revit.SDK.IXRARIX.Toolbar.Toolkit"
				, "<VE>\nToolkit"
				, "<VE>\nToolkit"
				, "Toolkit.gif"
				, "Toolkit.gif"
				, new condition(AlwaysInclude)
			);
			riDetails.items.Add(item);

			//
			// Virtual Environment button.
			// - only shown when the VE executable is installed
			//
			item = new RibbonButtonType(1
				, "Launch the Virtual Environment"
				, "Revit.SDK.IXRARIX.Toolbar.LaunchVE"
				, "<Virtual\n Environment>"
				, "<Virtual\n Environment>"
				, "VE.gif"
				, "VE.gif"
				, new condition(VEExeExists) // dependancy
			);
			// Shown only when ve.exe is present in the VE install folder.
			riDetails.items.Add(item);

			//
			// Free SBEM Calcs button.
			//
			item = new RibbonButtonType(1
				, "Free SBEM Calculations"
				, "Revit.SDK.IXRARIX.Toolbar.LaunchVE"
				, "Free SBEM Calcs"
				, "Free SBEM Calcs"
				, "VE.gif"
				, "VE.gif"
				, new condition(SBEMCalcAllowed) // dependancy
			);
			// Shown only when veware.exe is installed and the user's locale country code is 44.
			riDetails.items.Add(item);

			//
			// "Help> About" button.
			//
			item = new RibbonButtonType(1
				, "Settings and information"
				, "Revit.SDK.IXRARIX.Toolbar.ShowAboutIXRARIXToolbar"
				, "Settings"
				, "About"
				, "About.gif"
				, "About.gif"
				, new condition(AlwaysInclude) // dependancy
			);
			riDetails.items.Add(item);

			//
			// Help button.
			//
			item = new RibbonButtonType(1
				, "Launch help"
				, "Revit.SDK.IXRARIX.Toolbar.HelpVE"
				, "Help"
				, "Help"
				, "Help.gif"
				, "Help.gif"
				, new condition(AlwaysInclude) // dependancy
			);
			riDetails.items.Add(item);

			//
			// Guidance button.
			//
			item = new RibbonButtonType(1
				, "Model guidance"
				, "Revit.SDK.IXRARIX.Toolbar.ModelGuidance"
				, "Guidance"
				, "Guidance"
				, "Guidance.gif"
				, "Guidance.gif"
				, new condition(AlwaysInclude) // dependancy
			);
			riDetails.items.Add(item);

			//
			// IESVECOM button.
			// "IXRARIX Web"
			//
			item = new RibbonButtonType(1
				, "Launch IXRARIX website"
				, "Revit.SDK.IXRARIX.Toolbar.IESVECOM"
				, "IXRARIX\nWebsite"
				, "IXRARIX\nWebsite"
				, "www.gif"
				, "www.gif"
				, new condition(AlwaysInclude) // dependancy
			);
			riDetails.items.Add(item);
		}

		/// <summary>
		/// reads the current VE version from the registry
		/// </summary>
		/// <returns>the version, or an empty string if none is registered</returns>
		private string GetCurrentVEVersion()
		{
			string version = "";
			// Reads from the local-machine hive; a missing key or value yields an empty string.
			RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IXRARIX\Versions");

			if (registryKey != null)
			{
				object ob = registryKey.GetValue("CurrentVersion");
				if (ob != null)
				{
					version = ob.ToString();
				}
				registryKey.Close();
			}

			return version;
		}

		/// <summary>
		/// asks the user whether the "iesoop" process left over from the last session should be closed
		/// </summary>
		/// <returns>true if the process may be closed</returns>
		private bool PromptUserForAction()
		{
			System.String IESversion = GetCurrentVEVersion();
			DialogResult result = DialogResult.Yes;
			// With no version in the registry the dialog is skipped and result stays Yes, so a
			// matching process is closed without asking.
			if (IESversion != "") 
			{
				result = System.Windows.Forms.MessageBox.Show("It has been detected that Revit may not have closed down correctly\nPress yes to repair this.\nWARNING: Only press yes if you are NOT running any other simulations (for example Heating and cooling loads through Revit MEP).", "IXRARIX Toolkit Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
			}

			return (result == DialogResult.Yes);
		}

		[DllImport("modxapi.dll", EntryPoint = "VEDestroy")]
		private static extern void _VEDestroy();

		[DllImport("modxapi.dll", EntryPoint = "GetFullVEPathname")]
		[return: MarshalAs(UnmanagedType.BStr)]
		private static extern string _GetFullVEPathname();

		[DllImport("kernel32.dll")]
		static extern uint GetCurrentProcessId();

		// From MSDN: http://msdn.microsoft.com/en-us/library/dd318116%28VS.85%29.aspx
		// Returns an integer telling us the size of the return.
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode )]
		public static extern int GetLocaleInfo(int Locale, int LCType , [Out] System.Text.StringBuilder lpLCData, int cchData);

        /// <summary>
        /// if the iesoop appllication is still running close it down 
        /// </summary>
        public void KillIESoopProcess()
		{
			Process[] processes = Process.GetProcesses();
			string processName = "iesoop";
			string path = "";
			//get the VE exe path
			try
			{

					// If modxapi.dll or its entry point is missing, the error is shown and path
					// stays empty, so no process can match and nothing is closed.
					path = _GetFullVEPathname();
					// The native path may come back wrapped in quotes; they become spaces so Trim
					// removes them, and the file name is appended directly, so the path must
					// already end with a separator.
					path = path.Replace('\"',' ');
					path = path.Trim();
					path = path + "iesoop.exe";
					// Upper-casing lets the later comparison against the process module path
					// ignore case.
					path = path.ToUpper();

			}
			catch ( DllNotFoundException excpt)
			{
				System.Windows.Forms.MessageBox.Show(excpt.ToString());
			}
			catch ( EntryPointNotFoundException excpt)
			{
				System.Windows.Forms.MessageBox.Show(excpt.ToString());
			}
			foreach (Process pr in processes)
			{
				// A process that can't be read or ended (another user's, or one that has exited
				// meanwhile) is left alone.
				try
				{
					if (pr.ProcessName == processName)
					{
						// The && short-circuits, so the user is only prompted for an "iesoop" process
						// whose executable matches the VE install path, never for one of the same name
						// elsewhere.
						if (pr.MainModule.FileName.ToUpper() == path && PromptUserForAction())
						{
							pr.Kill();
							// Waits at most 5000 ms so start-up is not held up indefinitely by a
							// process that is slow to exit.
							pr.WaitForExit(5000);
						}
					}
				}
				catch (System.ComponentModel.Win32Exception) { }
				catch (InvalidOperationException) { }
				pr.Dispose();
			}

        }


        /// <summary>
        /// condition that always displays the button
        /// </summary>
        /// <returns>returns true</returns>
		private bool AlwaysInclude()
		{
			return true;
		}
		
		/// <summary>
		/// this function determines if the VE executable exists in the VE install directory
		/// </summary>
		/// <returns>true if ve.exe exists in the directory returned by _GetFullVEPathname</returns>
		private bool VEExeExists()
		{
			// Uses the same quote-strip and trim as KillIESoopProcess; without the native library
			// the button is left out.
			string path;
			try { path = _GetFullVEPathname(); }
			catch (DllNotFoundException) { return false; }
			catch (EntryPointNotFoundException) { return false; }
			path = path.Replace('\"',' ');
			path = path.Trim();
			path = path + "ve.exe";
			path = path.ToUpper();

			return File.Exists(path);
		}

		/// <summary>
		/// determines if the free SBEM calculations are available: VE-Ware is installed and the user's country code is 44
		/// </summary>
		/// <returns>true if the SBEM button should be displayed</returns>
		private bool SBEMCalcAllowed()
		{
			string path;
			try { path = _GetFullVEPathname(); }
			catch (DllNotFoundException) { return false; }
			catch (EntryPointNotFoundException) { return false; }
			path = path.Replace('\"',' ');
			path = path.Trim();
			path = path + "veware.exe";
			path = path.ToUpper();
			
			const int LOCALE_ICOUNTRY = 0x00000005;
			const int LOCALE_USER_DEFAULT = 0x00000400;

			// Called first with a zero-length buffer so it returns the size needed, including the
			// terminating null.
			int cchData = GetLocaleInfo(LOCALE_USER_DEFAULT, LOCALE_ICOUNTRY, null, 0);
		    // The buffer is pre-sized to that length so the second call can fill it.
		    System.Text.StringBuilder lpLCData = new System.Text.StringBuilder(cchData);
			GetLocaleInfo(LOCALE_USER_DEFAULT, LOCALE_ICOUNTRY, lpLCData, cchData);
			
			// Only the first two characters of the country code are compared; both veware.exe and
			// a code of "44" are needed.
			if( File.Exists(path) && lpLCData.ToString().StartsWith("44") )
			{
				return true;
			}
			return false;
			
			
		}

		/// <summary>
		/// This function creates the ribbon bar
		/// </summary>
		/// <param name="application">The controlled application to create the ribbon bar in.</param>
		/// <returns>Returns the result Result.Suceeded.</returns>
		public Result CreateRibbonBar(UIControlledApplication application)
		{
			// Get dll assembly path
			string thisAssemblyPath = this.GetType().Assembly.Location;
			// Buttons run their commands from the commands assembly expected in the same folder as
			// this one; the name is swapped in place in the full path.
			string commandsAssemblyPath = thisAssemblyPath.Replace("SelvaRia.dll", "IXRARIXRevitCommands2016.dll");
			string localPath = Path.GetDirectoryName(thisAssemblyPath);
			
			
			// Each RibbonDetails entry becomes its own panel, so panel names must be unique.
			if ( m_ribbonList != null )
			{
				foreach ( RibbonDetails r in m_ribbonList)
				{
					string panelName = r.panelName;
					RibbonPanel ribbonPanel = application.CreateRibbonPanel(panelName);
					foreach (RibbonButtonType b in r.items)
					{
						// A button with no condition delegate is never shown; each condition is
						// evaluated once, at start-up.
						if (b.display_ != null && b.display_() == true)
						{
							PushButton pushButton = ribbonPanel.AddItem(
								new PushButtonData(
									  b.buttonName_
									, b.buttonText_
									, commandsAssemblyPath
									, b.className_
								)
							) as PushButton;
							pushButton.ToolTip = b.tooltip_;
							// The large image is only set when its file sits beside the assembly,
							// so a missing image leaves the button without a picture instead of
							// failing.
							if ( File.Exists(Path.Combine(localPath, b.largeImageName_)) )
							{
								pushButton.LargeImage = new BitmapImage(new Uri(Path.Combine(localPath, b.largeImageName_), UriKind.Absolute));
							}
							
						}
					}
				}
			}

			return Result.Succeeded;
		}

		public Result OnStartup(UIControlledApplication application)
		{
			try
			{
				// Missing native libraries are reported but do not stop the ribbon being built.
				KillIESoopProcess();
			}
			catch ( DllNotFoundException excpt)
			{
				System.Windows.Forms.MessageBox.Show(excpt.ToString());
			}
			catch ( EntryPointNotFoundException excpt)
			{
				System.Windows.Forms.MessageBox.Show(excpt.ToString());
			}
			
			try
			{
				CreateRibbonBar(application);
			}
			catch
			{
				return Result.Failed;
			}

			return Result.Succeeded;
		}

		public Result OnShutdown(UIControlledApplication application)
		{
			try
			{
 
				// Releases the native VE session on shutdown; a missing library is reported and
				// shutdown still succeeds.
				_VEDestroy();
			}
			catch ( DllNotFoundException excpt)
			{
				System.Windows.Forms.MessageBox.Show(excpt.ToString());
			}
			catch ( EntryPointNotFoundException excpt)
			{
				System.Windows.Forms.MessageBox.Show(excpt.ToString());
			}
			return Result.Succeeded;
		}
	}
}
