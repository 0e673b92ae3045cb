using System;
using System.Diagnostics;
using System.Windows.Forms;
using Autodesk.Revit;
using System.Reflection;
using System.Runtime.InteropServices;
using MenuItem = Autodesk.Revit.MenuItem;

namespace Revit.SDK.IXRARIX.Toolbar
{
	/// <summary>
	/// Summary description for CreateToolbar.
	/// </summary>
	internal class CreateToolbar : Autodesk.Revit.IExternalApplication
	{
		#region modxapi.dll Import Methods
		[DllImport("modxapi.dll", EntryPoint="VEDestroy", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Ansi)]
		static extern private void _VEDestroy();

		[DllImport("modxapi.dll", EntryPoint="GetFullVEPathname", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.BStr)]
		static extern private string _GetFullVEPathname();
		#endregion
		
		#region kernel32.dll Import Methods
		// REF: http://www.pinvoke.net/default.aspx/kernel32.GetCurrentProcessId
		[DllImport("kernel32.dll")]
		static extern private uint GetCurrentProcessId();

		// REF: http://www.pinvoke.net/default.aspx/kernel32.GetLocaleInfo
		[DllImport("kernel32.dll", CharSet=CharSet.Unicode)]
		public static extern int GetLocaleInfo(
			int Locale,
			int LCType,
			[Out] System.Text.StringBuilder lpLCData,
			int cchData);
		#endregion

		/// <summary>
		/// Returns the current SimApps version installed on the computer
		/// </summary>
		/// <returns>The current SimApps version or '' when no installation was detected</returns>
		private string GetCurrentVEVersion()
		{
			string SimAppsVersion = "";
			// This returns null when the key is absent, which leaves the version as "".
			Microsoft.Win32.RegistryKey SimApps = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\IXRARIX\\Versions");
			if(SimApps != null)
			{
				object SAVersion;
				if((SAVersion = SimApps.GetValue("CurrentVersion")) != null)
					SimAppsVersion = SAVersion.ToString();
				SimApps.Close();
			}
			return SimAppsVersion;
		}

		/// <summary>
		/// Prompts the user whether they would like to perform an action related to the possible presence of a non-existant iesoop.exe
		/// </summary>
		/// <returns>True if the user presses Yes, False otherwise</returns>
		private bool PromptUserForAction()
		{
			string SimAppsVersion = GetCurrentVEVersion();
			
			DialogResult response = DialogResult.Yes;
			// With no registry version the prompt is skipped and the answer counts as Yes.
			if (SimAppsVersion != "")
				response = MessageBox.Show("It has been detected that Revit may not have closed down correctly\nPress yes to repair this.\nWARNING: Only press yes if you are NOT running any other simulations (for example Heating and cooling loads through Revit MEP).","IXRARIX Toolkit Warning",MessageBoxButtons.YesNo,MessageBoxIcon.Warning);
			
			return (response == DialogResult.Yes);
		}
		
		/// <summary>
		/// Searches for iesoop.exe in both the process list and IXRARIX installation directory
		/// </summary>
		public void KillIESoopProcess()
		{
			Process[] localProcesses = Process.GetProcesses();
			string sProcName = "iesoop";
			string processPath = "";

			try
			{
				processPath = _GetFullVEPathname();
				// The engine path may come back wrapped in quotes. Quotes become spaces so that
				// Trim removes them, and an executable name is then appended directly, so the
				// returned path is taken to end with a separator.
				processPath = processPath.Replace('"',' ');
				processPath = processPath.Trim();
				processPath += "iesoop.exe";
				// Paths are compared in upper case so that differences in drive or folder casing
				// do not stop a match.
				processPath = processPath.ToUpper();
			}
			catch(System.DllNotFoundException DLE)
			{
				MessageBox.Show(DLE.ToString());
			}
			catch(System.EntryPointNotFoundException ENF)
			{
				MessageBox.Show(ENF.ToString());
			}

			// If the engine path could not be read, processPath stays "" and no process name can
			// equal it, so nothing is killed.
			foreach (Process p in localProcesses)
			{
				// Kill all processes referred to as iesoop and the matching the installed version in Program Files;
				// one that can't be read or ended (another user's, or one that has exited meanwhile) is left alone
				try
				{
					if (p.ProcessName == sProcName && p.MainModule.FileName.ToUpper() == processPath && PromptUserForAction())
					{
						p.Kill();
						// Waits at most five seconds, so startup is not blocked indefinitely by a
						// process that is slow to exit.
						p.WaitForExit(5000);
					}
				}
				catch(System.ComponentModel.Win32Exception) {}
				catch(System.InvalidOperationException) {}
				p.Dispose();
            }
		}

		private bool VEExeExists()
		{
			// Without the engine's library the item is left out.
			string VEExe;
			try { VEExe = _GetFullVEPathname(); }
			catch(System.DllNotFoundException) { return false; }
			catch(System.EntryPointNotFoundException) { return false; }
			VEExe = VEExe.Replace('"',' ');
			VEExe = VEExe.Trim();
			VEExe += "ve.exe";
			VEExe = VEExe.ToUpper();

			return System.IO.File.Exists(VEExe);
		}

		private bool SBEMCalcAllowed()
		{
			string VEExe;
			try { VEExe = _GetFullVEPathname(); }
			catch(System.DllNotFoundException) { return false; }
			catch(System.EntryPointNotFoundException) { return false; }
			VEExe = VEExe.Replace('"',' ');
			VEExe = VEExe.Trim();
			VEExe += "veware.exe";
			VEExe = VEExe.ToUpper();

			// 0x400 is LOCALE_USER_DEFAULT and 5 is LOCALE_ICOUNTRY. Passing a null buffer with
			// length 0 makes GetLocaleInfo return the number of characters it needs, including the
			// terminator.
			int bufferLength = GetLocaleInfo(0x400, 5, null, 0);
			System.Text.StringBuilder lang = new System.Text.StringBuilder(bufferLength);
			GetLocaleInfo(0x400, 5, lang, bufferLength);

			// The SBEM item is offered only when veware.exe is installed and the user's country
			// code starts with "44", the UK dialling code. For example, a country code of "44"
			// passes and "1" fails.
			if (System.IO.File.Exists(VEExe) && lang.ToString().StartsWith("44"))
                return true;
			else
				return false;
		}

		/// <summary>
		/// Called by Revit immediately after the Application is started.
		/// </summary>
		/// <param name="application">Handle to the application object.</param>
		/// <returns>Status to Revit.</returns>
		public Autodesk.Revit.IExternalApplication.Result	OnStartup(Autodesk.Revit.ControlledApplication application)
		{
			// Missing-DLL errors are shown here and startup continues. Any other exception from
			// this call propagates to Revit.
			try
			{
				KillIESoopProcess();
			}
			catch(System.DllNotFoundException DLE)
			{
				MessageBox.Show(DLE.ToString());
			}
			catch(System.EntryPointNotFoundException ENF)
			{
				MessageBox.Show(ENF.ToString());
			}

			// Any failure while building the menu or toolbar returns Failed, and items added
			// before the failure stay in place.
			try 
			{
				// load commands assembly
				string SDKPath = GetType().Assembly.Location;
				// Lower-casing lets the Replace calls below match "melvonix.dll" however the
				// folder is cased. The result is a path to a sibling file in the same folder.
				SDKPath = SDKPath.ToLower();
				//executable path
				string Commands = SDKPath.Replace("melvonix.dll", "ixrarixrevitcommands600.dll");
				// images path
				string Image = SDKPath.Replace("melvonix.dll", "vetoolbar.bmp");

				// create custom toolbar handle
				Autodesk.Revit.Toolbar cbToolbar = application.CreateToolbar();
				// custom toolbar name
				cbToolbar.Name = "Custom Toolbar";
				// image used by external tool
				cbToolbar.Image = Image;
				
				// create custom tool items
				// each item could contain a selectable button and items
				MenuItem iesve = application.CreateTopMenu("IXRARIX <VE>");
				
				MenuItem setAnalysisProperties = iesve.Append(MenuItem.MenuType.BasicMenu, "Set Model Properties...", Commands, "Revit.SDK.IXRARIX.Toolbar.SetProperties"); 
				ToolbarItem setAnalysisButton = cbToolbar.AddItem(setAnalysisProperties);
				setAnalysisButton.ItemType = ToolbarItem.ToolbarItemType.BtnRText;
				setAnalysisButton.ItemText = "Set Model Properties";
				setAnalysisButton.StatusbarTip = "Set construction and system properties of the building and rooms prior to simulation";
				setAnalysisButton.ToolTip = "Define model parameters prior to simulation";
				
				MenuItem quickEnergy = iesve.Append(MenuItem.MenuType.BasicMenu, "VE-Ware", Commands, "Revit.SDK.IXRARIX.Toolbar.QuickEnergy");
				ToolbarItem quickEnergyButton = cbToolbar.AddItem(quickEnergy);
				quickEnergyButton.ItemType = ToolbarItem.ToolbarItemType.BtnRText;
				quickEnergyButton.ItemText = "VE-Ware";
				quickEnergyButton.StatusbarTip = "Perform a Total Energy and Carbon analysis on Model";
				quickEnergyButton.ToolTip = "Total Energy and Carbon analysis";

				MenuItem launchToolkit = iesve.Append(MenuItem.MenuType.BasicMenu, "<VE> Toolkit", Commands, "Revit.SDK.IXRARIX.Toolbar.Toolkit");
				ToolbarItem launchToolkitButton = cbToolbar.AddItem(launchToolkit);
				launchToolkitButton.ItemType = ToolbarItem.ToolbarItemType.BtnRText;
				launchToolkitButton.ItemText = "<VE> Toolkit";
				launchToolkitButton.StatusbarTip = "Launch <VE> Toolkit - includes Sustainability and LEED Toolkit";
				launchToolkitButton.ToolTip = "Launch <VE> Toolkit";

				// The Virtual Environment item is added only when ve.exe is present in the engine
				// folder.
				if (VEExeExists())
				{
					MenuItem launchVE = iesve.Append(MenuItem.MenuType.BasicMenu, "<Virtual Environment>", Commands, "Revit.SDK.IXRARIX.Toolbar.LaunchVE");
					ToolbarItem launchVEButton = cbToolbar.AddItem(launchVE);
					launchVEButton.ItemType = ToolbarItem.ToolbarItemType.BtnRText;
					launchVEButton.ItemText = "<Virtual Environment>";
					launchVEButton.StatusbarTip = "Launch the Virtual Environment";
					launchVEButton.ToolTip = "Launch the Virtual Environment";
				}

				if (SBEMCalcAllowed())
				{
					// This item runs the same command class as the Virtual Environment item.
					MenuItem launchSBEM = iesve.Append(MenuItem.MenuType.BasicMenu, "Free SBEM Calcs", Commands, "Revit.SDK.IXRARIX.Toolbar.LaunchVE");
					ToolbarItem launchSBEMButton = cbToolbar.AddItem(launchSBEM);
					launchSBEMButton.ItemType = ToolbarItem.ToolbarItemType.BtnRText;
					launchSBEMButton.ItemText = "Free SBEM Calcs";
					launchSBEMButton.StatusbarTip = "Free SBEM Calculations";
					launchSBEMButton.ToolTip = "Free SBEM Calculations";
				}

				iesve.Append(MenuItem.MenuType.SeparatorMenu);

				iesve.Append(MenuItem.MenuType.BasicMenu, "IESVE.com", Commands, "Revit.SDK.IXRARIX.Toolbar.IESVECOM");

				iesve.Append(MenuItem.MenuType.BasicMenu, "Model Guidance", Commands, "Revit.SDK.IXRARIX.Toolbar.ModelGuidance");

				// Help is left out of the menu for the two 2008 product names.
				if (application.VersionName != "Revit Architecture 2008" && application.VersionName != "Revit MEP 2008")
				{
					iesve.Append(MenuItem.MenuType.BasicMenu, "Help", Commands, "Revit.SDK.IXRARIX.Toolbar.HelpVE"); 
				}

				iesve.Append(MenuItem.MenuType.SeparatorMenu);
				iesve.Append(MenuItem.MenuType.BasicMenu, "About...", Commands, "Revit.SDK.IXRARIX.Toolbar.ShowAboutIXRARIXToolbar");
			}
			catch (System.Exception)
			{
				return Autodesk.Revit.IExternalApplication.Result.Failed;
			}

			return Autodesk.Revit.IExternalApplication.Result.Succeeded;
		}

		/// <summary>
		/// Called by Revit when the Application is closing.
		/// </summary>
		/// <param name="application">Handle to the application object.</param>
		/// <returns>Status to Revit.</returns>
		public Autodesk.Revit.IExternalApplication.Result	OnShutdown(Autodesk.Revit.ControlledApplication application)
		{
			try 
			{
				// This releases the analysis engine. A missing DLL or entry point is reported, but
				// shutdown still returns Succeeded.
				_VEDestroy();
			}
			catch(System.DllNotFoundException DLE)
			{
				MessageBox.Show(DLE.ToString());
			}
			catch(System.EntryPointNotFoundException ENF)
			{
				MessageBox.Show(ENF.ToString());
			}
			return Autodesk.Revit.IExternalApplication.Result.Succeeded;
		}
	}
}
