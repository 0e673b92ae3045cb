/*
 * A static front over one shared ModxIface instance, which every wrapper reaches through GetModX,
 * so the first call of any wrapper creates it. Most methods pass their arguments through and
 * return the result codes. OpengbXMLProject also keeps m_projectLoaded, which projectInfo clears
 * whenever file names change or a new gbXML is exported. CleanUp shuts the instance down, and the
 * next call then builds a new one.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using JalneNia;

using Autodesk.Revit.Collections;

namespace Revit.SDK.IXRARIX.Toolbar
{
	internal class ModXControl
	{
		private static ModxIface modx = null;
		public static int m_revitParentWnd = 0;
		public static bool m_projectLoaded = false;

		private static ModxIface GetModX()
		{
			// If construction throws, the message is shown, the exception goes on to the caller
			// and modx stays null, so the next call tries again.
			if( null == modx )
			{
				try
				{
					modx = new ModxIface();
				}
				catch( Exception ex )
				{
					MessageBox.Show( ex.ToString() );
					throw;
				}
			}

			return modx;
		}

		public static void InitModx()
		{
			//initialise the modx
			GetModX();
		}

		public static bool IsAlive()
		{
			return ( null != modx );
		}
		public static void Kill()
		{
			CleanUp();
		}

		/// <summary>
		/// Does nothing when no instance exists. Otherwise it clears the flag, calls CleanUp, Close
		/// and Dispose on the same instance, waits one second and then releases it.
		/// </summary>
		public static void CleanUp()
		{
			if( modx != null )
			{
				m_projectLoaded = false;
				GetModX().CleanUp();
				GetModX().Close();
				GetModX().Dispose();
				System.Threading.Thread.Sleep( 1000 );
				modx = null;
			}
		}

		public static void SetAuxiliaryControlMode( Int16 newVal )
		{
			GetModX().SetAuxiliaryControlMode( newVal );
		}

		public static Int16 OpenExistingProject( string projectPath )
		{
			return GetModX().OpenExistingProject( projectPath );
		}

		public static Int16 DoVECalcs( ModxCalcType calcType )
		{
			// DoVECalcs casts the enum to short, while DoUnkeyedVECalcs passes the enum value
			// unchanged.
			return GetModX().DoVECalcs( (short)calcType );
		}

		public static Int16 DoUnkeyedVECalcs( ModxCalcType calcType )
		{
			return GetModX().DoUnkeyedVECalcs( calcType );
		}

		public static string VExmlResults( Int16 resultsType )
		{
			return GetModX().VExmlResults( resultsType );
		}

		public static Int16 VExmlModel( string strXML, string modelPath, string modelName )
		{
			return GetModX().VExmlModel( strXML, modelPath, modelName );
		}

		public static string GetModelPath()
		{
			return GetModX().GetModelPath();
		}

		public static Int16 OpengbXMLProject( string gbXMLPath )
		{
			Int16 result = 0;

			if( m_projectLoaded )
			{
				// The result of the null call is overwritten, so only the reload with gbXMLPath
				// decides the outcome.
				result = GetModX().OpengbXMLProject( null );
				result = GetModX().OpengbXMLProject( gbXMLPath );
				// Bit 0x8000 marks failure, which for an Int16 is any negative code. A failed code
				// such as 0x8001 leaves m_projectLoaded true, 3 keeps it true and 0 sets it false.
				bool failed = ( ( result & 0x8000 ) == 0x8000 );
				if( !failed )
				{
					m_projectLoaded = ( result > 0 );
				}
			}
			else
			{
				// A first load needs the file on disk; if it is missing, the user is told and 0 is
				// returned without calling the instance.
				if( File.Exists( gbXMLPath ) )
				{
					result = GetModX().OpengbXMLProject( gbXMLPath );
					m_projectLoaded = ( result > 0 );
				}
				else
				{
					const string msg = "gbXML file does not exist - please save your current document to allow gbXML export";

					MessageBox.Show( msg, "IXRARIX Toolkit Error" );
				}
			}
			return result;
		}

		public static void HideForm()
		{
			GetModX().HideForm();
		}
		public static void ShowForm( ref StringStringMap dataMap )
		{
			GetModX().ShowForm( ref dataMap );
		}
	}
}
