/*
 * Abstract base for named items held in an analysis view, with XML persistence and copying of the
 * shared name and note. Subclasses supply TypeName and Clone, usually calling Clone<T> for the
 * common fields and copying their own data after it. Create rebuilds a subclass from the XML
 * element name when a collection loads.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Analysis
{
    public abstract class AnalysisObject : IXmlPersistable
    {
        string nameValue = string.Empty;
        string noteValue = string.Empty;
        AnalysisView analysisViewValue;

        protected AnalysisObject() { }

        public AnalysisView AnalysisView
        {
            get { return analysisViewValue; }
            set { analysisViewValue = value; }
        }

        public string Name
        {
            get { return nameValue; }
            set
            {
                nameValue = value;
            }
        }

        public string Note
        {
            get { return noteValue; }
            set { noteValue = value; }
        }

        public abstract string TypeName { get; }


        /// <summary>
        /// Does nothing here. The owning collection calls it on every item after all of them are
        /// loaded, so overrides can look up other objects by name.
        /// </summary>
        public virtual void ReadReferences() { }

        public virtual void Read(XElement data)
        {
            Name = XmlUtil.GetXAttributeValue(data, "name");
            Note = XmlUtil.GetXAttributeValue(data, "note");
        }


        /// <summary>
        /// Name is always written and note only when non-empty. Subclasses add their own content to
        /// the returned element.
        /// </summary>
        public virtual XElement Save(string name)
        {
            XElement result = new XElement(name, XmlUtil.CreateAttribute("name", Name));
            XmlUtil.AddStringAttributeIfNotEmpty(result, "note", Note);
            return result;
        }

        /// <summary>
        /// Copies Name and Note only, so AnalysisView stays unset until the copy is added to a
        /// collection.
        /// </summary>
        public T Clone<T>() where T : AnalysisObject, new()
        {
            T result = new T();
            result.Name = Name;
            result.Note = Note;
            return result;
        }

        /// <summary>
        /// Builds the type from its name through a parameterless constructor. For example,
        /// "AnalysisChart" (the class name an object is saved under) requests
        /// Morph.CSContracts.Analysis.AnalysisChart from this assembly. An unknown name throws.
        /// </summary>
        public static AnalysisObject Create(string typeName)
        {
            return (AnalysisObject)Activator.CreateInstance(
                typeof(AnalysisObject).Assembly.GetType("Morph.CSContracts.Analysis." + typeName, true));
        }

        public abstract AnalysisObject Clone();
    }
}
