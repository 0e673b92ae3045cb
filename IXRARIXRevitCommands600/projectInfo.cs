/*
 * Holds the derived file names for the active Revit document and produces the gbXML file that the
 * VE side reads. InitProjectNames fills the path fields from the document's saved path and skips
 * the work when the path has not changed. GenerategbXML loads UserSettings on first use and
 * exports a new gbXML through the Revit API when the file is missing or stale. After a successful
 * export it edits the saved XML in place, first adding a ground elevation and then a ModifiedBy
 * flag. ResetUserSettings empties the cache, so the next run reloads the settings and derives the
 * names again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Autodesk.Revit.UI;
using Autodesk.Revit.Collections;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

namespace Revit.SDK.IXRARIX.Toolbar
{
	internal class projectInfo
	{
		[System.Runtime.InteropServices.DllImport( "modxapi.dll", EntryPoint = "GetFullVEPathname" )]
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.BStr )]
		private static extern string _GetFullVEPathname();

		/// <summary>
		/// The Revit path that the names were last derived from; other names are rebuilt only when
		/// a different path arrives.
		/// </summary>
		public static string m_fullRevitProjectName = "";
		public static string m_revitProjectPath = "";
		public static string m_revitProjectFileName = "";
		public static string m_veProjectgbXMLFileName = "";
		/// <summary>
		/// The full path of the gbXML file; GBThreadWatch and the export and XML-editing methods
		/// here all read it.
		/// </summary>
		public static string m_fullVEgbXMLName = "";
		public static string m_envTempPath = "";

		public static string m_veProjectPath = "";
		public static string m_fullVEProjectName = "";
		public static string m_veGeneralThermalPropertiesFileName = "";
		/// <summary>
		/// Starts as true and is replaced by UserSettings.currentImperial each time a new
		/// UserSettings is created in GenerategbXML.
		/// </summary>
		public static bool m_imperialUnits = true;
		private static string m_veFolderName = "";
		private static string m_veMITName = "";
		private static GBThreadWatch gbXMLWatch = null;
		private static UserSettings userSettings = null;

		/// <summary>
		/// Emptying m_fullRevitProjectName makes the next InitProjectNames call derive every name
		/// again, even for the same document path.
		/// </summary>
		public static void ResetUserSettings()
		{
			userSettings = null;
			gbXMLWatch = null;
			m_fullRevitProjectName = "";
		}

		public static ProjectInfo GetActiveDocumentProjectInfo( UIApplication app )
		{
			return app.ActiveUIDocument.Document.ProjectInformation;
		}

		public static string GetAppVersionName( UIApplication app )
		{
			return app.Application.VersionName;
		}

		private static bool CheckSaveDocumentAPI( UIApplication app )
		{
			ProjectInfo pi = GetActiveDocumentProjectInfo( app );

			bool modIndicator = pi.Document.IsModified;

			DialogResult result = DialogResult.Yes;

			// The user is asked only when the document has unsaved changes; an unmodified document
			// returns true, and answering Yes continues with the last saved file.
			if( modIndicator )
			{
				result = MessageBox.Show( "Revit Model contains changes since last save - do you want to continue using old model?", "IXRARIX Toolkit Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question );
			}

			return ( result == DialogResult.Yes );
		}

		public static bool CheckSaveDocument( UIApplication app )
		{
			// GetAPIVersion reports below REVIT_API_VERSION_2009 only at the 2008 level, so that
			// level skips the check and always continues.
			if( applicationInfo.GetAPIVersion( app ) < applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2009 )
			{
				return true;
			}
			else
			{
				return CheckSaveDocumentAPI( app );
			}
		}

		public static string GetVELocation()
		{
			string stToolkitPath = "";
			//get VE path
			try
			{
				stToolkitPath = _GetFullVEPathname();
				// Quotes become spaces and Trim then removes those at the ends, so a returned
				// value of "C:\VE\" in quotes gives C:\VE\ without them.
				stToolkitPath = stToolkitPath.Replace( '"', ' ' );//get rid of quotes from api call
				stToolkitPath=stToolkitPath.Trim();
			}
			catch( DllNotFoundException dllNFE )
			{
				MessageBox.Show( dllNFE.ToString() );
			}
			catch( EntryPointNotFoundException entryPNFE )
			{
				MessageBox.Show( entryPNFE.ToString() );
			}
			return stToolkitPath;
		}

		private static string ReplaceChars( string source, string invalidChars, char replaceWith )
		{
			string result = source;

			// Each listed character is replaced on its own, so every occurrence of any of them
			// becomes replaceWith.
			foreach( char c in invalidChars )
			{
				result = result.Replace( c, replaceWith );
			}

			return result;
		}

		/// <summary>
		/// Needs the names to be initialised first; it renames only the VE folder and .mit name and
		/// rebuilds the two paths built from them, leaving the gbXML and thermal properties names
		/// unchanged.
		/// </summary>
		public static void ReplaceSpecialCharactersInVEProject()
		{
			const string theSpecialChars = "¬`£%^*(){}@‘~#-+&";

			m_veFolderName = ReplaceChars( m_veFolderName, theSpecialChars, '_' );

			m_veMITName = ReplaceChars( m_veMITName, theSpecialChars, '_' );

			// now update all full names
			m_veProjectPath = m_revitProjectPath + "\\" + m_veFolderName;
			m_fullVEProjectName = m_veProjectPath + "\\" + m_veMITName;
		}

		/// <summary>
		/// Derives the names from a chosen gbXML file without the 'torrevel' suffix and without
		/// updating m_fullRevitProjectName or m_revitProjectFileName. For example, C:\p\model.xml
		/// gives folder C:\p\model, project C:\p\model\model.mit, thermal file
		/// C:\p\modelGeneralThermalProperties.agptxml and gbXML C:\p\model.xml. A path with no
		/// backslash, or a file name with no dot, makes LastIndexOf return -1, and Remove then
		/// throws.
		/// </summary>
		private static bool ReInitProjectNames( string pathName )
		{
			if( pathName != m_fullRevitProjectName )
			{
				ModXControl.m_projectLoaded = false;

				// the path up to \\
				m_revitProjectPath = pathName.Remove( pathName.LastIndexOf( '\\' ) );
				m_veProjectgbXMLFileName = pathName.Remove( 0, pathName.LastIndexOf( '\\' ) + 1 );
				// remove the file extender at the end ie. '.rvt'
				m_veProjectgbXMLFileName = m_veProjectgbXMLFileName.Remove( m_veProjectgbXMLFileName.LastIndexOf( '.' ) );
				m_veFolderName = m_veProjectgbXMLFileName;
				m_veMITName = m_veProjectgbXMLFileName + ".mit";
				m_veProjectPath = m_revitProjectPath + "\\" + m_veFolderName;
				m_fullVEProjectName = m_veProjectPath + "\\" + m_veMITName;
				m_veGeneralThermalPropertiesFileName = m_revitProjectPath + "\\" + m_veProjectgbXMLFileName + "GeneralThermalProperties.agptxml";
				m_veProjectgbXMLFileName += ".xml";
				m_fullVEgbXMLName = m_revitProjectPath + '\\' + m_veProjectgbXMLFileName;
			}
			return true;
		}

		/// <summary>
		/// The path must contain a backslash and a dot in the file name; otherwise Remove receives
		/// -1 and throws.
		/// </summary>
		private static bool InitProjectNames( string pathName )
		{
			if( pathName != m_fullRevitProjectName )
			{
				ModXControl.m_projectLoaded = false;

				m_fullRevitProjectName = pathName;

				// the path up to \\
				m_revitProjectPath = m_fullRevitProjectName.Remove( m_fullRevitProjectName.LastIndexOf( '\\' ) );
				// The last element of the split is the file name; its final dot is cut off as the
				// extension before the loop below removes any other dots.
				string[] file = m_fullRevitProjectName.Split( new char[] { '\\' } );
				m_revitProjectFileName = file[file.Length - 1];
				m_veProjectgbXMLFileName = m_revitProjectFileName.Remove( m_revitProjectFileName.LastIndexOf( '.' ) );
				// Removes the remaining dots one at a time. Example: C:\p\my.house.rvt gives
				// 'myhouse', which leads to C:\p\myhousetorrevel\myhousetorrevel.mit and
				// C:\p\myhousetorrevel.xml.
				while( m_veProjectgbXMLFileName.Contains( "." ) )
				{
					m_veProjectgbXMLFileName = m_veProjectgbXMLFileName.Remove( m_veProjectgbXMLFileName.LastIndexOf( '.' ), 1 );
				}
				m_veFolderName = m_veProjectgbXMLFileName + "torrevel";
				m_veMITName = m_veProjectgbXMLFileName + "torrevel" + ".mit";
				m_veProjectPath = m_revitProjectPath + "\\" + m_veFolderName;
				m_fullVEProjectName = m_veProjectPath + "\\" + m_veMITName;
				m_veGeneralThermalPropertiesFileName = m_revitProjectPath + "\\" + m_veProjectgbXMLFileName + "torrevelGeneralThermalProperties" + ".agptxml";
				m_veProjectgbXMLFileName += "torrevel.xml";
				m_fullVEgbXMLName = m_revitProjectPath + '\\' + m_veProjectgbXMLFileName;
			}

			return true;
		}

		public static bool InitProjectNames( UIApplication app )
		{
			ProjectInfo pi = GetActiveDocumentProjectInfo( app );

			// An unsaved document has an empty PathName; the method then returns false and leaves
			// every stored name as it was.
			if( pi.Document.PathName == "" )
				return false;
			else
				return InitProjectNames( pi.Document.PathName );
		}


		private static bool AutomatedGenerategbXML( ref StringStringMap dataMap )
		{
			if( userSettings.currentAuto )
			{
				if( null == gbXMLWatch )
				{
					try
					{
						gbXMLWatch = new GBThreadWatch( userSettings );
					}
					catch( Exception ex )
					{
						MessageBox.Show( ex.ToString() );
					}
				}

				DateTime fullVEgbXMLName_LastWriteTime = System.IO.File.GetLastWriteTime( m_fullVEgbXMLName );
				DateTime fullRevitProjectName_LastWritetime = System.IO.File.GetLastWriteTime( m_fullRevitProjectName );
				Logging.WriteToJournalFile( ref dataMap, "IXRARIX Auto0", m_fullVEgbXMLName );
				Logging.WriteToJournalFile( ref dataMap, "IXRARIX Auto1", fullVEgbXMLName_LastWriteTime.ToString() );
				Logging.WriteToJournalFile( ref dataMap, "IXRARIX Auto2", fullRevitProjectName_LastWritetime.ToString() );

				if( !System.IO.File.Exists( m_fullVEgbXMLName ) || ( fullVEgbXMLName_LastWriteTime < fullRevitProjectName_LastWritetime ) )
				{
					string[] revitFN = m_revitProjectFileName.Split( new char[] { '.' } );

					if( !gbXMLWatch.genGB.IsMoreThanOneRevitRunning( revitFN[0] ) )
					{
						MessageBox.Show( "Only one version of Revit running at a time please!\nPlease close all but one down then try again", "IXRARIX Toolkit Information" );
						return false;
					}
					else
					{
						ModXControl.m_projectLoaded = false;
						Thread th = new Thread( gbXMLWatch.ThreadWatchSaveAs );
						Logging.WriteToJournalFile( ref dataMap, "IXRARIX Auto3", "" );
						th.Start();

						if( !gbXMLWatch.genGB.SendExportgbXMLCmd() )
						{
							th.Abort();
							return false;
						}
						Logging.WriteToJournalFile( ref dataMap, "IXRARIX Auto4", "" );
						th.Join();
						Logging.WriteToJournalFile( ref dataMap, "IXRARIX Auto5", "" );
					}
				}

			}
			else
			{
				if( !System.IO.File.Exists( m_fullVEgbXMLName ) )
				{

					System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();

					if( m_revitProjectPath != "" )
					{
						fd.InitialDirectory = m_revitProjectPath;
					}
					else
					{
						fd.InitialDirectory = @"C:\";
					}

					fd.Title = "Select a gbXML File";
					fd.Filter = "XML Files|*.xml";

					if( fd.ShowDialog() != System.Windows.Forms.DialogResult.Cancel )
					{
						string fileName = fd.FileName;
						ReInitProjectNames( fileName );
						return true;
					}
					else
					{
						string message =
						"Please manually export a gbXML file to continue.";
						MessageBox.Show( message, "IXRARIX Toolkit Information" );
						return false; // the file does not exist so return false
					}

				}
			}
			return true;
		}

		/// <summary>
		/// Returns true when the existing gbXML was written by the other Revit product from the one
		/// now running: an MEP 2010 or 2011 file opened under Architecture, or an Architecture 2010
		/// or 2011 file opened under MEP. The first ProductName that matches either pair decides
		/// the result. A file with no matching node gives false. For example, ProductName "Revit
		/// MEP 2011" with a running version name containing Architecture returns true, which forces
		/// a new export.
		/// </summary>
		private static bool RegenerategbXML( UIApplication app, string fullgbXMLPath )
		{
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// The file is read with DTDs ignored and no resolver, so no external entities or
			// schemas are fetched.
			readerSettings.DtdProcessing = DtdProcessing.Ignore;
			readerSettings.XmlResolver = null;
			XPathDocument gbXMLDoc;
			using( XmlReader reader = XmlReader.Create( fullgbXMLPath, readerSettings ) )
			{
				gbXMLDoc = new XPathDocument( reader );
			}
			XPathNavigator gbXMLNav = gbXMLDoc.CreateNavigator();

			XmlNamespaceManager nsmgr = new XmlNamespaceManager( gbXMLNav.NameTable );
			// The prefix is bound to the fixed gbXML schema namespace, so a file that uses another
			// namespace matches no ProductName and returns false.
			nsmgr.AddNamespace( "gb", "http://www.gbxml.org/schema" );

			const string productXpath = @"/gb:gbXML/gb:DocumentHistory/gb:ProgramInfo/gb:ProductName";
			XPathNodeIterator gbXMLProductName =
				gbXMLNav.Select( productXpath, nsmgr );

			while( gbXMLProductName.MoveNext() )
			{
				if( gbXMLProductName.Current.Value.Contains( "Revit MEP 2010" ) || gbXMLProductName.Current.Value.Contains( "Revit MEP 2011" ) )
				{
					return ( GetAppVersionName( app ).Contains( "Architecture" ) );
				}
				else if( gbXMLProductName.Current.Value.Contains( "Revit Architecture 2010" ) || gbXMLProductName.Current.Value.Contains( "Revit Architecture 2011" ) )
				{
					return ( GetAppVersionName( app ).Contains( "MEP" ) );
				}
			}

			return false;
		}

		/// <summary>
		/// Takes the ground plane element from the document's energy settings and does nothing
		/// unless it is a Level. It adds an Elevation element only when the file has a Location
		/// node with no Elevation in either the gbXML namespace or no namespace. The file is saved
		/// only when a node was added.
		/// </summary>
		private static void AddElevationTogbXML( UIApplication app )
		{
			EnergyDataSettings eds = EnergyDataSettings.GetFromDocument( app.ActiveUIDocument.Document );
			Element elem = app.ActiveUIDocument.Document.get_Element( eds.GroundPlane );
			Level l = elem as Level;

			if( null != l )
			{
				XmlDocument gbXMLDoc = new XmlDocument();
				gbXMLDoc.XmlResolver = null;
				gbXMLDoc.Load( m_fullVEgbXMLName );
				XPathNavigator nav = gbXMLDoc.CreateNavigator();
				XmlNamespaceManager nsmgr = new XmlNamespaceManager( nav.NameTable );
				// The namespace is read from the root element, so the gb prefix matches whatever
				// namespace the exported file declares.
				nsmgr.AddNamespace( "gb", gbXMLDoc.DocumentElement.NamespaceURI );

				const string elevationXpath = @"/gb:gbXML/gb:Campus/gb:Location/gb:Elevation";
				const string elevationNoNSXpath = @"/gb:gbXML/gb:Campus/gb:Location/Elevation";

				XmlNode elevationNode = gbXMLDoc.DocumentElement.SelectSingleNode( elevationXpath, nsmgr );
				XmlNode elevationNoNSNode = gbXMLDoc.DocumentElement.SelectSingleNode( elevationNoNSXpath, nsmgr );

				if( ( null == elevationNode ) && ( null == elevationNoNSNode ) )
				{
					// no elevation node found
					const string locationXpath = @"/gb:gbXML/gb:Campus/gb:Location";
					XmlNode locationNode = gbXMLDoc.DocumentElement.SelectSingleNode( locationXpath, nsmgr );

					if( null != locationNode )
					{
						// no elevation we need to add one ;- CreateNode()
						elevationNode = gbXMLDoc.CreateNode( XmlNodeType.Element, "", "Elevation", "" );
						XmlAttribute unit = gbXMLDoc.CreateAttribute( "unit" );
						unit.Value = "Feet";
						elevationNode.Attributes.Append( unit );
						// Level.Elevation is written unchanged with unit Feet. InvariantCulture
						// keeps a point as the decimal separator in any locale, for example 12.5
						// rather than 12,5.
						elevationNode.InnerText = ( l.Elevation ).ToString( System.Globalization.CultureInfo.InvariantCulture );
						locationNode.AppendChild( elevationNode );
						//save the file in place		
						gbXMLDoc.Save( m_fullVEgbXMLName );
					}
				}
			}
		}

		private static bool API2011GenerategbXML( UIApplication app, ref StringStringMap dataMap )
		{
			//Check if it is time to export the gbXML file from Revit
			try
			{
				DateTime gbXMLfileLastWrite = System.IO.File.GetLastWriteTime( m_fullVEgbXMLName );
				DateTime rvtProjectFileLastWrite = System.IO.File.GetLastWriteTime( m_fullRevitProjectName );

				// The conditions are checked left to right. RegenerategbXML therefore parses the
				// file only when it exists and is not older than the .rvt, and settings are
				// consulted only if every earlier test passed.
				if( !System.IO.File.Exists( m_fullVEgbXMLName ) || ( gbXMLfileLastWrite < rvtProjectFileLastWrite ) || RegenerategbXML( app, m_fullVEgbXMLName ) || userSettings.SettingsChanged() )
				{
					GetActiveDocumentProjectInfo( app );

					EnergyDataSettings eds = EnergyDataSettings.GetFromDocument( app.ActiveUIDocument.Document );
					// The stored setting is converted to an integer and cast to
					// gbXMLExportComplexity, so it must hold a number matching one of that enum's
					// values.
					eds.ExportComplexity = (gbXMLExportComplexity)Convert.ToInt32( userSettings.currentgbXMLExport );

					GBXMLExportOptions gbXMLOptions = new GBXMLExportOptions();
					// Writes the gbXML into the Revit project folder under
					// m_veProjectgbXMLFileName, which is the file that m_fullVEgbXMLName names.
					bool res = app.ActiveUIDocument.Document.Export( m_revitProjectPath, m_veProjectgbXMLFileName, gbXMLOptions );

					if( !res )
					{
						const string noggbXMLfile = "Error exporting gbXML - please contact ixrarix support";
						MessageBox.Show( noggbXMLfile, "IXRARIX Toolkit Error" );
						return false;
					}

					// Clearing the flag sends the next ModXControl.OpengbXMLProject down its
					// first-load path, which reads the newly exported file.
					ModXControl.m_projectLoaded = false;
				}
			}
			catch( Exception ex )
			{
				// Any failure, including reading the settings or parsing the XML, is shown to the
				// user and reported as false rather than thrown.
				MessageBox.Show( ex.ToString(), "IXRARIX Toolkit Error" );
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs only when the running Revit version name contains MEP. It looks for a ModifiedBy
		/// node with no namespace and programId IXRARIX under DocumentHistory. If the node exists,
		/// its text becomes OverRideMEP when overriding is on and empty otherwise, and the file is
		/// saved. If no node exists and overriding is on, a node with that text is appended; with
		/// overriding off, the file is left untouched.
		/// </summary>
		public static void AddRevertConstructionsFlag( UIApplication app )
		{
			bool isMEPModel = applicationInfo.IsMEP( app );

			if( isMEPModel )
			{
				// userSettings must already be loaded, as GenerategbXML does before calling this.
				bool over_riding = userSettings.currentOverride;

				XmlDocument d = new XmlDocument();
				d.XmlResolver = null;
				d.Load( m_fullVEgbXMLName );

				XPathNavigator nav = d.CreateNavigator();
				XmlNamespaceManager nsmgr = new XmlNamespaceManager( nav.NameTable );
				nsmgr.AddNamespace( "gb", d.DocumentElement.NamespaceURI );

				const string modifiedByXpath = @"/gb:gbXML/gb:DocumentHistory/ModifiedBy[@programId='IXRARIX']";

				XmlNode modifiedByNode = d.DocumentElement.SelectSingleNode( modifiedByXpath, nsmgr );

				if( null != modifiedByNode )
				{
					// we need to revert or remove modified by section
					string textvalue = "";

					if( over_riding )
					{
						textvalue = "OverRideMEP";
					}

					modifiedByNode.InnerText = textvalue;
					// save file in place
					d.Save( m_fullVEgbXMLName );
				}
				else
				{
					if( over_riding )
					{
						const string documentHistoryXpath = @"/gb:gbXML/gb:DocumentHistory";

						XmlNode documentHistoryNode = d.DocumentElement.SelectSingleNode( documentHistoryXpath, nsmgr );

						if( null != documentHistoryNode )
						{
							// we need to add a modified by section
							XmlNode modified_by_element = d.CreateNode( XmlNodeType.Element, "", "ModifiedBy", "" );
							XmlAttribute attribute = d.CreateAttribute( "personId" );
							attribute.Value = "Revit IXRARIX Plugin";
							modified_by_element.Attributes.Append( attribute );

							attribute = d.CreateAttribute( "programId" );
							attribute.Value = "IXRARIX";
							modified_by_element.Attributes.Append( attribute );

							attribute = d.CreateAttribute( "date" );
							attribute.Value = "";
							modified_by_element.InnerText = "OverRideMEP";
							modified_by_element.Attributes.Append( attribute );
							documentHistoryNode.AppendChild( modified_by_element );

							// save file in place
							d.Save( m_fullVEgbXMLName );
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only when an export check ran and succeeded; the two XML edits run only in
		/// that case.
		/// </summary>
		public static bool GenerategbXML( UIApplication app, ref StringStringMap dataMap )
		{
			if( userSettings == null )
			{
				// If creating UserSettings throws, the error is shown and userSettings stays null,
				// so the next call tries again; meanwhile the export check fails inside its own
				// try and returns false.
				try
				{
					userSettings = new UserSettings();
					m_imperialUnits = userSettings.currentImperial;
				}
				catch( Exception ex )
				{
					MessageBox.Show( ex.ToString() );
				}
			}

			bool result = false;
			bool automate = true;

			// Of the levels that GetAPIVersion can return, only REVIT_API_VERSION_2011 is above
			// REVIT_API_VERSION_2010. For the 2008 and 2009 levels the result stays false and
			// nothing is exported or edited.
			if( applicationInfo.GetAPIVersion( app ) > applicationInfo.RevitAPIVersion.REVIT_API_VERSION_2010 )
			{
				result = API2011GenerategbXML( app, ref dataMap );
			}

			if( result )
			{
				if( automate )
				{
					// The elevation is added before the ModifiedBy flag; each step loads the gbXML
					// file and saves it again on its own.
					AddElevationTogbXML( app );
				}

				AddRevertConstructionsFlag( app );
			}

			return result;
		}

	}
}
