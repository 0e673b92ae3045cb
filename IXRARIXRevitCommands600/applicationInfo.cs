/*
 * Detects the Revit API level by reflection, looking up type names in the assembly that defines
 * the running Application object rather than reading a version string; only IsMEP reads the
 * version name.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace Revit.SDK.IXRARIX.Toolbar
{
	class applicationInfo
	{
		/// <summary>
		/// The order of the members matters because callers compare them with &lt; and &gt;;
		/// GetAPIVersion returns only the 2008, 2009 and 2011 members.
		/// </summary>
		public enum RevitAPIVersion
		{
			REVIT_API_VERSION_2008,
			REVIT_API_VERSION_2009,
			REVIT_API_VERSION_2010,
			REVIT_API_VERSION_2011,
			REVIT_API_VERSION_2016,
			REVIT_API_VERSION_2020
		}

		public static bool IsMEP( UIApplication app )
		{
			// The test is case-insensitive, so any version name containing MEP or mep counts.
			return app.Application.VersionName.ToUpper().Contains( "MEP" );
		}

		public static RevitAPIVersion GetAPIVersion( UIApplication app )
		{
			Assembly asm = null;

			asm = Assembly.GetAssembly( app.Application.GetType() );

			// If GBXMLExportOptions is present the level is at least REVIT_API_VERSION_2009, and
			// if gbXMLExportComplexity is also present it is REVIT_API_VERSION_2011.
			Type t = asm.GetType( "Autodesk.Revit.DB.GBXMLExportOptions" );

			if( t != null )
			{
				if( APIHasgbXMLExtendedOptions( app ) )
				{
					return RevitAPIVersion.REVIT_API_VERSION_2011;
				}
				else
				{
					return RevitAPIVersion.REVIT_API_VERSION_2009;
				}
			}
			else
			{
				return RevitAPIVersion.REVIT_API_VERSION_2008;
			}
		}

		public static bool APIHasgbXMLExtendedOptions( UIApplication app )
		{
			Assembly asm = null;

			asm = Assembly.GetAssembly( app.Application.GetType() );

			Type t = asm.GetType( "Autodesk.Revit.DB.Analysis.gbXMLExportComplexity" );

			return ( t != null );
		}

		public static Autodesk.Revit.UI.Result GetApplicationSuccessOrCancelReturnCode( UIApplication app )
		{
			// Given what GetAPIVersion can return, this gives Cancelled at the 2009 and 2011
			// levels and Succeeded at the 2008 level.
			if( GetAPIVersion( app ) < RevitAPIVersion.REVIT_API_VERSION_2016 && GetAPIVersion( app ) >= RevitAPIVersion.REVIT_API_VERSION_2009 )
			{
				return Autodesk.Revit.UI.Result.Cancelled;
			}
			else
			{
				return Autodesk.Revit.UI.Result.Succeeded;
			}
		}
	}
}
