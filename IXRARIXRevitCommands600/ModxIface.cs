/////////////////////////////////////////////////////////////////////////////
// @doc INTERNAL
// @module ModxIface.cs | Interface file that interacts with the ModxWrapper dll
//

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

using Autodesk.Revit;
using Autodesk.Revit.Collections;
using Autodesk.Revit.Exceptions;
using JalneNia;


namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// Routes every call to one of two backends: the native modxapi.dll functions when VECreate
    /// succeeded, otherwise an SToolkit instance. Every public method branches on useVEToolkit to
    /// pick one.
    /// </summary>
    class ModxIface
    {
        /// <summary>
        /// Created only when useVEToolkit is false, so it stays null on the native path and must
        /// not be touched there.
        /// </summary>
        private SToolkit m_ModxWrapper;

        /// <summary>
        /// Set only by the constructor and fixed after that.
        /// </summary>
        private bool useVEToolkit;
        #region DllImport

        [DllImport("modxapi.dll", EntryPoint = "VEDestroy")]
        private static extern void _VEDestroy();

        /// <summary>
        /// The bool return is marshaled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("modxapi.dll", EntryPoint = "VECreate")]
        private static extern bool _VECreate();

        [DllImport("modxapi.dll", EntryPoint = "SetAuxiliaryControlMode")]
        private static extern void _SetAuxiliaryControlMode(short auxiliaryControlMode);

        [DllImport("modxapi.dll", EntryPoint = "SetVEUnits")]
        private static extern short _SetVEUnits(int param, IntPtr[] callback, IntPtr[] pData);

        [DllImport("modxapi.dll", EntryPoint = "DoVECalcs")]
        private static extern short _DoVECalcs(short calcType, IntPtr[] callback, IntPtr[] pData);

        /// <summary>
        /// The path is marshaled as a BSTR, so the native side must accept a BSTR rather than a
        /// plain char pointer.
        /// </summary>
        [DllImport("modxapi.dll", EntryPoint = "OpenExistingProject")]
        private static extern short _OpenExistingProject([MarshalAs(UnmanagedType.BStr)] string projectPath);

        /// <summary>
        /// Marshaled as a BSTR, the same as OpenExistingProject.
        /// </summary>
        [DllImport("modxapi.dll", EntryPoint = "OpenExistinggbXML")]
        private static extern short _OpenExistinggbXML([MarshalAs(UnmanagedType.BStr)] string gbXMLPath);

        [DllImport("modxapi.dll", EntryPoint = "GetModelPath")]
        private static extern string _GetModelPath();

        [DllImport("modxapi.dll", EntryPoint = "ShowSustainabilityToolkit")]
        private static extern short _ShowSustainabilityToolkit(int CustomFlags, int pWnd);
        #endregion
      

        // @mfunc public void | Revit::SDK::Toolbar | ModxIface | CleanUp | Clean and delete object
        // @end
        public void CleanUp()
        {
            // Returning here keeps the null wrapper from being dereferenced on the native path.
            if (useVEToolkit)
            {
                _VEDestroy();
                return;
            }

            m_ModxWrapper.CleanUp();
        }

        // @mfunc public void | Revit::SDK::Toolbar | ModxIface | SetAuxiliaryControlMode | Set Auxillary Control Mode
        // @rdesc none
        // @parm | word | newVal | new value for CvalMode
        // @end
        public void SetAuxiliaryControlMode(short newVal)
        {
            if (useVEToolkit)
            {
                _SetAuxiliaryControlMode(newVal);
                return;
            }

            m_ModxWrapper.SetAuxiliaryControlMode(newVal);
        }

        // @mfunc OpenExistingProject | Revit::SDK::Toolbar | ModxIface | OpenExistingProject | Open an existing modx project
        // @rdesc short
        // @parm string | projectPath | path to the existing project
        // @end
        public short OpenExistingProject(string projectPath)
        {
            short ret;

            if (useVEToolkit)
            {
                // Native failures are shown to the user and reported as 0. The wrapper path has no
                // catch, so its exceptions reach the caller.
                try
                {
                    ret = _OpenExistingProject(projectPath);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                    ret = 0;
                }
            }
            else
            {
                return m_ModxWrapper.OpenExistingProject(projectPath);
            }

            return ret;
        }

        // @mfunc DoVECalcs | Revit::SDK::Toolbar | ModxIface | DoVECalcs | Do the specified VE calculations
        // @rdesc short
        // @parm short | calcType | type of calculations to perform
        // @end
        public short DoVECalcs(short calcType)
        {
            short ret;

            if (useVEToolkit)
            {
                try
                {
                    // Null arrays are marshaled as null pointers, so no callback or callback data
                    // is passed.
                    ret = _DoVECalcs(calcType, null, null);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                    ret = 0;
                }
            }
            else
            {
                return m_ModxWrapper.DoVECalcs(calcType);
            }

            return ret;
        }


        // @mfunc DoUnkeyedVECalcs | Revit::SDK::Toolbar | ModxIface | DoUnkeyedVECalcs | Do the specified VE calculations, setting keyed calculations if necessary
        // @rdesc short
        // @parm ModxCalcType | calcType | type of calculations to perform
        // @end
        public short DoUnkeyedVECalcs(ModxCalcType calcType)
        {
            if (useVEToolkit)
            {
                // Force key calcs to happen first for compatibility purposes.
                short check_calcs_type = -1269;

                // The result of this first pass is discarded. Only the requested calculation's
                // result is returned.
                DoVECalcs(check_calcs_type);
                return DoVECalcs((short)calcType);
            }

            return m_ModxWrapper.DoUnkeyedVECalcs(calcType);
        }


        // @mfunc string | Revit::SDK::Toolbar | ModxIface | VExmlResults | Get the performance results for the given results type, in Xml format
        // @rdesc string
        // @parm short | resultsType | the type of results specified
        // @end
        public string VExmlResults(short resultsType)
        {
            if (useVEToolkit)
            {
                // Obsolete
                return "";
            }
            return m_ModxWrapper.GetVExmlResults(resultsType);
        }

        // @mfunc short | Revit::SDK::Toolbar | ModxIface | VExmlModel | Set a modx model from gbXML - v1.11
        // @rdesc short
        // @parm string | strXML | gbXML data as a string
        // @parm string | modelPath | path for the data
        // @parm string | modelName | name of the project
        // @end
        public short VExmlModel(string strXML, string modelPath, string modelName)
        {
            if (useVEToolkit)
            {
                // Obsolete
                return 0;
            }
            return m_ModxWrapper.SetVExmlModel(strXML, modelPath, modelName);
        }


        // @mfunc string | Revit::SDK::Toolbar | ModxIface | GetModelPath | Get the model path
        // @rdesc string
        // @end
        public string GetModelPath()
        {
            if (useVEToolkit)
            {
                // Unlike the other native calls, this one has no try/catch, so DLL or marshaling
                // errors reach the caller.
                return _GetModelPath();
            }
            return m_ModxWrapper.GetModelPath();
        }

        // @mfunc void | Revit::SDK::Toolbar | ModxIface | OpengbXMLProject | Open an existing modx project - v1.6
        // @rdesc short
        // @parm string | gbXMLPath | path to the gbxml file
        // @end
        public short OpengbXMLProject(string gbXMLPath)
        {
            short ret;

            if (useVEToolkit)
            {
                try
                {
                    // Failures show a message and yield 0, the same as OpenExistingProject.
                    ret = _OpenExistinggbXML(gbXMLPath);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                    ret = 0;
                }
            }
            else
            {
                return m_ModxWrapper.OpengbXMLProject(gbXMLPath);
            }

            return ret;
        }

        // @mfunc public void | Revit::SDK::Toolbar::ModxIface | Close | Close the Modx form
        // @end
        public void Close()
        {
            // The native backend has no form to hide, so only the wrapper is called.
            if(!useVEToolkit)
                m_ModxWrapper.HideForm();
        }

        // @mfunc void | Revit::SDK::Toolbar | ModxIface | Dispose | Dispose of this form's resources
        // @rdesc void
        // @end
        public void Dispose()
        {
        }


        

        // @mfunc private short | Revit::SDK::Toolbar | ModxIface | SetVEUnits | Set the appropriate unit calculation toggles within VE
        // @rdesc short
        // @end
        private short SetVEUnits()
        {
            int param = 0;

            // param = 1 for Imperial or 0 for Metric
            if (projectInfo.m_imperialUnits)
                param = 1;

            // no callback pointer
            IntPtr[] callback = null;

            // no pData pointer
            IntPtr[] pData = null;

            short ret = 0;

            // Only a missing DLL or entry point is caught. In those cases ret stays 0, and any
            // other exception propagates.
            try
            {
                ret = _SetVEUnits(param, callback, pData);
            }
            catch (System.DllNotFoundException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
            catch (System.EntryPointNotFoundException ex)
            {
               System.Windows.Forms.MessageBox.Show(ex.ToString());
            }

            return ret;
        }

        // @mfunc void | Revit::SDK::Toolbar | ModxIface | ModxIface() | Constructor
        // @rdesc void
        // @end
        public ModxIface()
        {
            try
            {
                // Cleared first so that a throw from VECreate leaves the wrapper backend selected.
                useVEToolkit = false;
                
                if (_VECreate())
                {
                    // Must be set before SetAuxiliaryControlMode. That method dispatches on this
                    // flag and would otherwise reach the still-null wrapper.
                    useVEToolkit = true;
                    // We MUST set the auxiliary control mode to zero to avoid the dlls central calculation events to interfere with Revit's.
                    short _CONTROLMODE_REVITPLUGIN = 0;

                    SetAuxiliaryControlMode(_CONTROLMODE_REVITPLUGIN);
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
                // If the mode call throws after VECreate succeeded, the flag is reset here and the
                // wrapper is created below.
                useVEToolkit = false;
            }

            if (!useVEToolkit)
            {
                // This is the only place the wrapper is created. After this point exactly one
                // backend is in use.
                m_ModxWrapper = new SToolkit();
            }

        }

        // @mfunc void | Revit::SDK::Toolbar | ModxIface | HideForm() | Hide form
        // @end
        public void HideForm()
        {

        }

        // @mfunc public void | Revit::SDK::Toolbar | ModxIface | ShowForm | Show the sustainability toolkit form
        // @rdesc void
        // @parm StringStringMap* | dataMap | map of string/string pairs with the keys/values from SToolkitform
        // @end
        public void ShowForm(ref StringStringMap dataMap)
        {
            if (useVEToolkit)
            {
                try
                {
                    // dataMap is neither read nor filled on this path, and the return value is
                    // ignored.
                    _ShowSustainabilityToolkit(0, 0);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.ToString());
                }
            }
            else
            {
                m_ModxWrapper.Display(ref dataMap);
            }
        }
    };
};
