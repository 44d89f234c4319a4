using System;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;


namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Identity is the Id alone: IsEmpty, Equals and IsNullOrEmpty look only at it. StreamName is
    /// never read or written by Read and Save.
    /// </summary>
    public class QlikTask
    {
        // Id
        private Guid _id;

        // Name
        private string _name = string.Empty;

        // Stream name
        private string _streamName = string.Empty;

        /// <summary>
        /// Creates a new empty Qlik task. 
        /// </summary>
        public QlikTask()
        {

        }

        /// <summary>
        /// Creates a new Qlik task. 
        /// </summary>
        public QlikTask(Guid id, string name, string streamName)
        {
            this.Id = id;
            this.Name = name;
            this.StreamName = streamName;
        }

        /// <summary>
        /// Gets or sets the id of the task. 
        /// </summary>
        public Guid Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        /// <summary>
        /// Gets or sets the name of the task. 
        /// </summary>
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// Gets or sets the stream name.
        /// </summary>
        public string StreamName
        {
            get { return this._streamName; }
            set { this._streamName = value; }
        }

        /// <summary>
        /// Returns the full task name, including the stream name. 
        /// </summary>
        public string FullName
        {
            get
            {
                // With Name "Load" and StreamName "Sales", FullName is "Load " followed by
                // StringUtil.InParentheses("Sales"). A null or empty stream leaves just Name.
                string n = Name;
                if (!String.IsNullOrEmpty(StreamName))
                {
                    n += " " + StringUtil.InParentheses(StreamName);
                }
                return n;
            }
        }

        /// <summary>
        /// Gets the stream name, or [none] when no stream is specified for the task. 
        /// </summary>
        public string StreamDisplayName
        {
            get
            {
                if (!String.IsNullOrEmpty(StreamName)) return StreamName;
                // Displayed instead of a blank when StreamName is null or empty.
                return "[" + "none" + "]";
            }
        }

        /// <summary>
        /// Gets a value that indicates if the task is empty.
        /// </summary>
        public bool IsEmpty
        {
            // A task with a Name but Guid.Empty as its Id still counts as empty.
            get { return Id == Guid.Empty; }
        }

        /// <summary>
        /// Validates the properties of this object. Any validation errors are added to the given list.
        /// </summary>
        public void ValidateProperties(ErrorCollection res)
        {
            // Only Name is checked, so an empty Id passes validation here.
            ValidationUtil.ValidateRequiredStringProperty(res, Name, "Qlik task", false);
        }

        /// <summary>
        /// Reads and parses XML data.
        /// </summary>
        public void Read(XElement data)
        {
            // StreamName is left as it was, so a task round-tripped through Save and Read keeps
            // only id and name.
            Id = XmlUtil.GetXAttributeGuidValue(data, "id");
            Name = XmlUtil.GetXAttributeValue(data, "name", true, false);
        }

        /// <summary>
        /// Generates XML data.
        /// </summary>
        public XElement Save(string name)
        {
            // The attribute names must match the ones Read looks up.
            return new XElement(name,
                XmlUtil.CreateAttribute("id", Id),
                XmlUtil.CreateAttribute("name", Name));
        }

        /// <summary>
        /// Returns a value that indicates if this object has the same property values as the given object.
        /// </summary>
        public bool Equals(QlikTask other)
        {
            // This is an overload, not an override of Equals(object), so GetHashCode and
            // object-based comparisons are unaffected.
            if (other == null) return false;
            // Two tasks with the same Id are equal even if their names or streams differ.
            return Id == other.Id;
        }

        /// <summary>
        /// Clones the Qlik task instance. 
        /// </summary>
        public QlikTask Clone()
        {
            // A shallow copy is enough because the fields are a Guid and immutable strings.
            return (QlikTask)MemberwiseClone();
        }

        /// <summary>
        /// Returns the full task name, including the stream name. 
        /// </summary>
        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// Indicates if the given task is either null or empty. 
        /// </summary>
        public static bool IsNullOrEmpty(QlikTask task)
        {
            // Lets callers test a possibly null task without checking for null first.
            return task == null || task.IsEmpty;
        }
    }
}
