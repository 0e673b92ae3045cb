using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /*
     * This interface is used to implement iESDLL 
     * - apply this helper class for Revit
    */

    internal class ModXControl
    {
        /*
         * Creates the ModX control on first use
         */
        private static ModxIface GetModX()
        {
            // modx stays null if construction throws, and the failure goes on to the caller, so
            // no wrapper is handed a null control.
            if (modx == null)
            {
                try
                {
                    modx = new ModxIface();
                }
                catch (Exception e)
                {
                    // The exception is shown to the user and passed on to the caller.
                    System.Windows.Forms.MessageBox.Show(e.ToString());
                    throw;
                }
            }
            return modx;
        }

        public static void InitModx()
        {
            // let's generate the ModX control first if necessary
            GetModX();
        }

        public static bool IsAlive()
        {
            // Only reports whether the wrapper object exists, not whether a project is loaded;
            // CleanUp resets it to null.
            return !(modx == null);
        }


        public static void Kill()
        {
            CleanUp();
        }

        /*
         * This function Set the runMode.
         * runMode 0 = ENG(engineering),??? MFR(Mfr.),??? EG(Energy goal),??
         * runMode 1 = GBS(garden building studio), HE(home energy)
         * runMode 2 = Concept, massing (not conceptual space)
         */
        public static void SetAuxiliaryControlMode(Int16 newVal)
        {
            GetModX().SetAuxiliaryControlMode(newVal);
        }

        /*
         * @return: Value	Meaning
                    0		Unsuccessful. Either the project name string is empty or file is not found. Also sets globalDll::runState to FALSE
                    1		Revit model was successfully written to the iESVE model file
                    -		World unit symbol different from default
                    Flag	Meaning
                    -1		Unable to create model - there will be some details in errorInfo in the output binary.
                    -2		Unable to create model - there will be some details in errorInfo in the output binary.
                    -3		Revit model contained no gbXML export data
                    -4		gbXML to iESVE model conversion encountered errors - check the  ’conversion.err’ log file
                    -5		iESVE model XML is not valid according to the iESVE schema
                    -16		The "Existing Model"  calculation mode is being used
                    -32		The world unit symbol in the iESVE model is different from the default symbol
                    -64		Not all rooms below the canvas level have a view factor enclosure defined – check the model 
                    and look for a room with no view factor enclosure defined
                    -128	There are missing windows - check the model and look for windows which have not got a parent wall
                    -256	Overlapping rooms in the 2D calculation area – some of room areas are counted in 
                    both 2D zone and in the 3rd zone
                    -512	Some rooms are not enclosed, check the model and look for a heat conduction area that contains a red circle
                    -1024	Gaps between rooms in the 2D calculation zone – some of room are not adjacent to other rooms
                    -2048	Loop of rooms in the 2D calculation area – rooms must be organised into a tree structure – 
                    only one adjacency is allowed per room
                    -4096	No 2D calculation zones – no rooms in Zone 2 and 3 that have no floor or roof components
                    -8192	Some rooms in the 2D calculation zone has no windows, there must be rooms in the 2D zone with 
                    windows in order to observe how they perform with and without the shading objects

         */
        public static Int16 OpenExistingProject(string projectPath)
        {
            return GetModX().OpenExistingProject(projectPath);
        }


        public static Int16 DoVECalcs(ModxCalcType calcType)
        {
            // The enum is narrowed to Int16 here because the component takes a 16-bit calculation
            // type.
            return GetModX().DoVECalcs((Int16)calcType);
        }

        public static Int16 DoUnkeyedVECalcs(ModxCalcType calcType)
        {
            return GetModX().DoUnkeyedVECalcs(calcType);
        }

        public static string VExmlResults(Int16 resultsType)
        {
            return GetModX().VExmlResults(resultsType);
        }

        public static Int16 VExmlModel(string strXML, string modelPath, string modelName)
        {
            return GetModX().VExmlModel(strXML, modelPath, modelName);
        }

        public static string GetModelPath()
        {
            return GetModX().GetModelPath();
        }
        /*
         * If a gbXML object is already loaded then we need to close it 
         * then open the new gbXML object
         */
        public static Int16 OpengbXMLProject(string gbXMLPath)
        {
            // Stays 0 when the file is missing, which callers read as an unsuccessful open.
            Int16 nRetCode = 0;

            if (m_projectLoaded == true)
            {
                // Passing null closes the current model; its return code is overwritten by the
                // following open.
                nRetCode = GetModX().OpengbXMLProject(null);            // close the model
                nRetCode = GetModX().OpengbXMLProject(gbXMLPath);       // open the new model
                // Check for the rebuild/recover mode
                bool bRecover;
                // Bit 0x8000 marks rebuild/recover mode; as Int16 that bit makes the value
                // negative, so the loaded flag is left unchanged rather than cleared.
                bRecover = (nRetCode & 0x8000) == 0x8000;
                if (bRecover == false)
                {
                    // Return codes of 1 or more mean success; zero and negative flag values leave
                    // no project loaded.
                    m_projectLoaded = (nRetCode >= 1);
                }
            }
            else
            {
                // Only checked on a first open; when a project is already loaded the new path is
                // passed on without this check.
                if (File.Exists(gbXMLPath))
                {
                    nRetCode = GetModX().OpengbXMLProject(gbXMLPath);       // open the new model
                    m_projectLoaded = (nRetCode >= 1);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("gbXML file does not exist - please save your current document to allow gbXML export", "IXRARIX Toolkit Error");
                }
            }

            return nRetCode;
        }
        /*
         * Release the interface
         */
        public static void CleanUp()
        {
            if (modx != null)
            {
                // Cleared first so a later OpengbXMLProject takes the first-open path after the
                // control is recreated.
                m_projectLoaded = false;
                GetModX().CleanUp();
                GetModX().Close();
                GetModX().Dispose();

                // Waits a second after Dispose before dropping the reference, so a new control is
                // not created while the old one is still shutting down.
                Thread.Sleep(1000);
                modx = null;
            }
        }


        /*
         * Hide and Show the IXRARIX toolkit form
         */
        public static void HideForm()
        {
            GetModX().HideForm();
        }

        public static void ShowForm(ref IDictionary<string, string> dataMap)
        {
            // The form fills a map of the older API's type; its entries are copied into the journal.
            Autodesk.Revit.Collections.StringStringMap formMap = new Autodesk.Revit.Collections.StringStringMap();
            GetModX().ShowForm(ref formMap);
            foreach (KeyValuePair<string, string> entry in formMap)
                dataMap[entry.Key] = entry.Value;
        }

        /*
         * Members
         * variables
         */
        static ModxIface modx = null;
        public static int m_revitParentWnd = 1;
        public static bool m_projectLoaded = false;
    }
}
