// Stand-in for the Revit API's model side (see Application.cs). A Document is read from a small
// text file, one "key: value" a line ('#' starts a comment):
//   level: <name>, <elevation in feet>     ground: <level name> (the energy ground plane)
//   room: <name>    space: <name>          modified: yes|no    saved: yes|no
// A room or space whose name ends in ", unbounded" has no closed boundary.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { INVALID = -1, OST_Rooms = -2000160, OST_MEPSpaces = -2003600 }

    public enum ExportEnergyModelType { SpatialElement }

    public class ElementId
    {
        public int IntegerValue { get; }
        public ElementId(int id) { IntegerValue = id; }
        public override bool Equals(object obj) { return obj is ElementId other && other.IntegerValue == IntegerValue; }
        public override int GetHashCode() { return IntegerValue; }
    }

    public class ElementSet
    {
    }

    public class Element
    {
        public ElementId Id { get; internal set; }
        public string Name { get; internal set; }
        internal BuiltInCategory Category = BuiltInCategory.INVALID;
    }

    public class Level : Element
    {
        public double Elevation { get; internal set; }
    }

    public class SpatialElementBoundaryOptions
    {
    }

    public class BoundarySegment
    {
    }

    public class SpatialElement : Element
    {
        internal bool Bounded = true;

        /// <summary>The boundary loops; null for an element with no closed boundary.</summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
        {
            // A bounded element gives an empty list of loops here, where Revit gives its actual
            // boundary loops, so code that counts loops or segments sees none.
            return Bounded ? new List<IList<BoundarySegment>>() : null;
        }
    }

    public class ProjectInfo : Element
    {
        public Document Document { get; internal set; }
    }

    public class GBXMLExportOptions
    {
        public ExportEnergyModelType ExportEnergyModelType { get; set; }
    }

    public class FilteredElementCollector
    {
        private readonly Document m_document;
        private BuiltInCategory m_category = BuiltInCategory.INVALID;

        public FilteredElementCollector(Document document) { m_document = document; }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            m_category = category;
            return this;
        }

        /// <summary>
        /// Revit throws InvalidOperationException when no filter has been applied. Without
        /// OfCategory, this stub returns the elements that have no category, such as levels.
        /// </summary>
        public IList<Element> ToElements()
        {
            return m_document.Elements.Where(e => e.Category == m_category).ToList();
        }
    }

    public class Document
    {
        internal readonly List<Element> Elements = new List<Element>();
        internal Analysis.EnergyDataSettings EnergyDataSettings;
        private readonly ApplicationServices.Application m_application;
        private int m_nextId = 1;

        /// <summary>The model's path as Revit on Windows gives it, or "" for a model never saved.</summary>
        public string PathName { get; }
        public bool IsModified { get; }
        public ProjectInfo ProjectInformation { get; }

        /// <summary>
        /// Revit documents have no public constructor; this one builds the model from the text
        /// file. A ground line looks up a level that has already been read, so it must follow that
        /// level's line, or First throws.
        /// </summary>
        public Document(ApplicationServices.Application application, string modelFile)
        {
            m_application = application;
            ProjectInformation = new ProjectInfo { Document = this };
            EnergyDataSettings = new Analysis.EnergyDataSettings();
            bool saved = true;
            foreach (string line in File.ReadAllLines(modelFile))
            {
                int colon = line.IndexOf(':');
                if (line.TrimStart().StartsWith("#") || colon < 0)
                    continue;
                string key = line.Substring(0, colon).Trim().ToLowerInvariant();
                string value = line.Substring(colon + 1).Trim();
                switch (key)
                {
                    case "level":
                        string[] parts = value.Split(',');
                        Add(new Level { Name = parts[0].Trim(), Elevation = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) });
                        break;
                    case "ground":
                        EnergyDataSettings.GroundPlane = Elements.OfType<Level>().First(l => l.Name == value).Id;
                        break;
                    case "room":
                        Add(new Architecture.Room { Name = value.Replace(", unbounded", ""), Category = BuiltInCategory.OST_Rooms, Bounded = !value.EndsWith(", unbounded") });
                        break;
                    case "space":
                        Add(new Mechanical.Space { Name = value.Replace(", unbounded", ""), Category = BuiltInCategory.OST_MEPSpaces, Bounded = !value.EndsWith(", unbounded") });
                        break;
                    case "modified":
                        IsModified = value == "yes";
                        break;
                    case "saved":
                        saved = value == "yes";
                        break;
                    default:
                        throw new InvalidDataException(modelFile + ": unknown key '" + key + "'");
                }
            }
            PathName = saved ? Path.GetFullPath(modelFile).Replace('/', '\\') : "";
        }

        /// <summary>The elements of the energy settings' export category, rooms when none is set.</summary>
        internal IEnumerable<Element> ExportedElements()
        {
            ElementId category = EnergyDataSettings.ExportCategory ?? new ElementId((int)BuiltInCategory.OST_Rooms);
            return Elements.Where(e => (int)e.Category == category.IntegerValue);
        }

        internal Element Add(Element element)
        {
            element.Id = new ElementId(m_nextId++);
            Elements.Add(element);
            return element;
        }

        public Element GetElement(ElementId id)
        {
            return Elements.FirstOrDefault(e => e.Id.Equals(id));
        }

        public Element get_Element(ElementId id)
        {
            return GetElement(id);
        }

        /// <summary>
        /// Removes nothing else and returns the id even when no element had it, while Revit also
        /// deletes dependent elements and lists their ids.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            Elements.RemoveAll(e => e.Id.Equals(id));
            return new List<ElementId> { id };
        }

        /// <summary>
        /// Writes the gbXML file "folder\name": one Space for each element of the export category,
        /// the product name under DocumentHistory.
        /// </summary>
        public bool Export(string folder, string name, GBXMLExportOptions options)
        {
            // Writes only a named Space for each exported element and always returns true, where
            // Revit's export also writes the model's surfaces and geometry.
            XNamespace gb = "http://www.gbxml.org/schema";
            XElement building = new XElement(gb + "Building", new XAttribute("id", "aim0001"), new XAttribute("buildingType", "Unknown"));
            foreach (Element e in ExportedElements())
            {
                building.Add(new XElement(gb + "Space", new XAttribute("id", "aim" + e.Id.IntegerValue), new XElement(gb + "Name", e.Name)));
            }
            XDocument gbXML = new XDocument(
                new XElement(gb + "gbXML", new XAttribute("version", "0.37"), new XAttribute("lengthUnit", "Feet"),
                    new XElement(gb + "Campus", new XAttribute("id", "cmps-1"),
                        new XElement(gb + "Location", new XElement(gb + "Name", Path.GetFileNameWithoutExtension(PathName.Replace('\\', '/')))),
                        building),
                    new XElement(gb + "DocumentHistory",
                        new XElement(gb + "ProgramInfo", new XAttribute("id", "adesk-rvt"),
                            new XElement(gb + "ProductName", m_application.VersionName)))));
            gbXML.Save(Path.Combine(folder.Replace('\\', Path.DirectorySeparatorChar), name));
            return true;
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
    }
}

namespace Autodesk.Revit.DB.Analysis
{
    public enum gbXMLExportComplexity
    {
        Simple, Complex, SimpleWithShadingSurfaces, ComplexWithShadingSurfaces, ComplexWithMullionsAndShadingSurfaces
    }

    public enum EnergyModelType { SpatialElement }

    public enum EnergyAnalysisDetailModelTier { Final }

    public class EnergyDataSettings : Element
    {
        public ElementId GroundPlane { get; set; }
        public gbXMLExportComplexity ExportComplexity { get; set; }
        public ElementId ExportCategory { get; set; }

        public static EnergyDataSettings GetFromDocument(Document document)
        {
            return document.EnergyDataSettings;
        }
    }

    public class EnergyAnalysisDetailModelOptions
    {
        public EnergyModelType EnergyModelType { get; set; }
        public bool ExportMullions { get; set; }
        public bool IncludeShadingSurfaces { get; set; }
        public bool SimplifyCurtainSystems { get; set; }
        public EnergyAnalysisDetailModelTier Tier { get; set; }
    }

    public class EnergyAnalysisDetailModel : Element
    {
        public static EnergyAnalysisDetailModel GetMainEnergyAnalysisDetailModel(Document document)
        {
            return document.Elements.OfType<EnergyAnalysisDetailModel>().FirstOrDefault();
        }

        /// <summary>Throws when the export category has no elements to build the model from.</summary>
        public static EnergyAnalysisDetailModel Create(Document document, EnergyAnalysisDetailModelOptions options)
        {
            if (!document.ExportedElements().Any())
            {
                throw new Exceptions.ArgumentException("There are no elements of the export category in the document.");
            }
            return (EnergyAnalysisDetailModel)document.Add(new EnergyAnalysisDetailModel { Name = "Energy Analysis Model" });
        }
    }
}
