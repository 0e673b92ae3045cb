// Stand-in for the VE engine's managed wrapper (class SToolkit of the ModxWrapper assembly), which
// the add-in falls back to when the native engine (modxapi.dll) cannot be created. The engine is
// a whole program and is not rebuilt: this keeps the open model and the settings in memory and
// prints one line a call, as stubs/native/modxapi.c does.
using System;
using System.IO;
using Autodesk.Revit.Collections;

namespace JalneNia
{
    public class SToolkit
    {
        private short m_auxiliaryControlMode;
        private string m_modelPath = "";

        private short Report(string call, short result)
        {
            Console.WriteLine("SToolkit: " + call + " -> " + result);
            return result;
        }

        public void CleanUp()
        {
            m_modelPath = "";
            Report("CleanUp", 1);
        }

        public void SetAuxiliaryControlMode(short mode)
        {
            m_auxiliaryControlMode = mode;
            Report("SetAuxiliaryControlMode " + mode, mode);
        }

        public short OpenExistingProject(string projectPath)
        {
            m_modelPath = File.Exists(projectPath) ? projectPath : "";
            return Report("OpenExistingProject " + projectPath, (short)(m_modelPath != "" ? 1 : 0));
        }

        /// <summary>Opens the gbXML's model, the folder named after the file holding its .mit.</summary>
        public short OpengbXMLProject(string gbXMLPath)
        {
            m_modelPath = "";
            if (gbXMLPath != null && File.Exists(gbXMLPath))
            {
                string name = Path.GetFileNameWithoutExtension(gbXMLPath);
                string folder = Path.Combine(Path.GetDirectoryName(gbXMLPath), name);
                Directory.CreateDirectory(folder);
                m_modelPath = Path.Combine(folder, name + ".mit");
                File.WriteAllText(m_modelPath, gbXMLPath + Environment.NewLine);
            }
            return Report("OpengbXMLProject " + gbXMLPath, (short)(m_modelPath != "" ? 1 : 0));
        }

        public short DoVECalcs(short calcType)
        {
            return Report("DoVECalcs " + calcType, (short)(m_modelPath != "" ? 1 : 0));
        }

        public short DoUnkeyedVECalcs(Enum calcType)
        {
            return DoVECalcs(Convert.ToInt16(calcType));
        }

        public string GetVExmlResults(short resultsType)
        {
            Report("GetVExmlResults " + resultsType, 0);
            return "";
        }

        public short SetVExmlModel(string strXML, string modelPath, string modelName)
        {
            return Report("SetVExmlModel " + modelName, 0);
        }

        public string GetModelPath()
        {
            Report("GetModelPath " + m_modelPath, 1);
            return m_modelPath;
        }

        public void HideForm()
        {
            Report("HideForm", 1);
        }

        public void Display(ref StringStringMap dataMap)
        {
            Report("Display " + m_modelPath, (short)(m_modelPath != "" ? 1 : 0));
        }
    }
}
