/*
 * A small settings dialog whose buttons open other dialogs or start outside actions. The
 * UIApplication passed in drives the version checks: at REVIT_API_VERSION_2009 or above, Help is
 * hidden and Export Settings opens VESettings instead of Settings. Accepting either settings
 * dialog clears the cached settings in projectInfo, so the next gbXML run reloads them. Native
 * calls go to shell32, kernel32 and modxapi.dll.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

using Autodesk.Revit.UI;
using System.Xml.XPath;
using Autodesk.Revit.Collections;
using Autodesk.Revit.DB;

namespace Revit.SDK.IXRARIX.Toolbar
{
	public partial class AboutIXRARIXToolbar : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set only by the UIApplication constructor; the parameterless constructor leaves it null.
		/// </summary>
		private Autodesk.Revit.UI.UIApplication m_revitApplication = null;

		/// <summary>
		/// 建构子
		/// </summary>
		public AboutIXRARIXToolbar()
		{
			InitializeComponent();
		}
		/// <summary>
		/// 建构子
		/// </summary>
		public AboutIXRARIXToolbar( Autodesk.Revit.UI.UIApplication app )
		{
			m_revitApplication = app;
			InitializeComponent();

			// GetAPIVersion reports only the 2008, 2009 or 2011 levels, so Help stays visible only
			// when the 2008 level is detected.
			if( applicationInfo.GetAPIVersion( m_revitApplication ) >= applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2009 )
			{
				btnHelp.Visible = false;
				btnHelp.Enabled = false;
			}
		}


		private void linkWWWIESVE_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			ShellExecute(0, "open", "www.vendor.example", "", "", 1);
		}

		private void btnAdvanced_Click(object sender, EventArgs e)
		{
			try
			{
				if( applicationInfo.GetAPIVersion( m_revitApplication ) >= applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2009 )
				{
					// The first argument is true only at REVIT_API_VERSION_2011, the one level
					// detected above REVIT_API_VERSION_2009.
					VESettings advanced = new VESettings( ( applicationInfo.GetAPIVersion( m_revitApplication ) > Revit.SDK.IXRARIX.Toolbar.applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2009 ), applicationInfo.IsMEP( m_revitApplication ) );
					if( DialogResult.OK == advanced.ShowDialog() )
					{
						projectInfo.ResetUserSettings();
					}
				}
				else
				{
					Settings advanced = new Settings();
					if( DialogResult.OK == advanced.ShowDialog() )
					{
						projectInfo.ResetUserSettings();
					}
				}
			}
			catch( Exception ex )
			{
				MessageBox.Show( ex.ToString() );
			}
		}

		private void btnSupportInfo_Click(object sender, EventArgs e)
		{
			SupportInfo support = new SupportInfo();
			support.ShowDialog();
		}

		private void AboutIXRARIXToolbar_Load(object sender, System.EventArgs e)
		{
			FormBorderStyle = FormBorderStyle.Fixed3D;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			try
			{
				string VEdir = _GetFullVEPathname();
				// The directory is joined without adding a separator, so the returned path must
				// already end with one.
				string helpfile = VEdir + "help\\RevitPlugin\\VEToolbar.pdf";
				//check help file exists - if not go to the website
				if( !File.Exists( helpfile ) )
				{
					helpfile = "http://www.vendor.example/downloads/help/RevitPlugin/VEToolbar.pdf";
				}

				// The open verb with show command 1 hands the local file or web address to its
				// default handler; hwnd 0 gives the window no owner.
				ShellExecute( 0, "open", helpfile, "", "", 1 );
			}
			catch( Exception ex )
			{
				MessageBox.Show( ex.ToString() );
			}
		}

		[DllImport( "shell32.dll" )]
		private static extern IntPtr ShellExecute( int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd );

		[DllImport( "modxapi.dll", EntryPoint = "GetFullVEPathname" )]
		[return: MarshalAs( UnmanagedType.BStr )]
		private static extern string _GetFullVEPathname();

		private void btnVEPrefs_Click(object sender, EventArgs e)
		{
			// The variables are set only around the call, with this process's id, and are then
			// reset to FALSE and an empty string.
			System.Environment.SetEnvironmentVariable( "TOOLBAR", "TRUE" );
			System.Environment.SetEnvironmentVariable( "TOOLBAR_PID", GetCurrentProcessId().ToString() );
			ModXControl.DoUnkeyedVECalcs( ModxCalcType.DOVECALCS_SHELL_IMPORT_PREFERENCES );
			System.Environment.SetEnvironmentVariable( "TOOLBAR", "FALSE" );
			System.Environment.SetEnvironmentVariable( "TOOLBAR_PID", "" );
		}

		[DllImport( "kernel32.dll" )]
		private static extern uint GetCurrentProcessId();

	}//class
}//namespace
