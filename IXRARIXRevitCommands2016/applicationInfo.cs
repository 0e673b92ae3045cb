/*
 * Works out which Revit API generation is loaded by probing the Revit application's assembly for
 * gbXML export types. It then uses that result to choose what Result a command returns, and
 * separately checks whether the version name marks an MEP build. GetAPIVersion looks for
 * GBXMLExportOptions and, if that type is found, asks APIHasgbXMLExtendedOptions about
 * gbXMLExportComplexity to tell 2016 from 2009. GetAPIVersion only ever returns the 2008, 2009 or
 * 2016 values.
 */
using System;

using System.Reflection;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit.SDK.IXRARIX.Toolbar
{
    class applicationInfo
    {
     
        /// <summary>
        /// Member order matters, because GetApplicationSuccessOrCancelReturnCode compares values
        /// with &lt; and &gt;=.
        /// </summary>
        public enum RevitAPIVersion
        {
            REVIT_API_VERSION_2008,             // this should never get used really 2008 or earlier
            REVIT_API_VERSION_2009,
            REVIT_API_VERSION_2010,
            REVIT_API_VERSION_2011,
            REVIT_API_VERSION_2016,
            REVIT_API_VERSION_2020,
        };

        static public bool IsMEP(UIApplication app)
        {
            // ToUpper makes the match case-insensitive, so a name containing "Mep" also counts.
            return app.Application.VersionName.ToUpper().Contains("MEP");

        
        }

        static public RevitAPIVersion GetAPIVersion(UIApplication app)
        {
            Assembly objMyAssemblyBuild = null;
            Type objType;
            objMyAssemblyBuild = Assembly.GetAssembly(app.Application.GetType());

      

            // let's figure out what version of the API we have - in order to call the correct DLL
            objType = objMyAssemblyBuild.GetType("Autodesk.Revit.DB.GBXMLExportOptions");
            // A null type means the name was not found in that assembly.
            if (objType != null)
            {
                if (APIHasgbXMLExtendedOptions(app) == true)
                {
                    return RevitAPIVersion.REVIT_API_VERSION_2016;
                }
                return RevitAPIVersion.REVIT_API_VERSION_2009;


            }
            return RevitAPIVersion.REVIT_API_VERSION_2008;



        }

        static public bool APIHasgbXMLExtendedOptions(UIApplication app)
        {
            Assembly objMyAssemblyBuild = null;
            Type objType;
            objMyAssemblyBuild = Assembly.GetAssembly(app.Application.GetType());

   
            // let's figure out what version of the API we have - in order to call the correct DLL
            objType = objMyAssemblyBuild.GetType("Autodesk.Revit.DB.Analysis.gbXMLExportComplexity");
            if (objType != null)
            {
                return true;


            }
            return false;
        }

        static public Result GetApplicationSuccessOrCancelReturnCode(UIApplication app)
        {
            // For example, 2009 gives Cancelled, while 2016 and 2008 give Succeeded. Each
            // GetAPIVersion call repeats the reflection lookup.
            if ((GetAPIVersion(app) < RevitAPIVersion.REVIT_API_VERSION_2016) &&
                    (GetAPIVersion(app) >= RevitAPIVersion.REVIT_API_VERSION_2009))
            {
                return Result.Cancelled;
            }
            return Result.Succeeded;
        }

    }

}
