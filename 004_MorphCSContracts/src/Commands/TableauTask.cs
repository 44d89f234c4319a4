/*
 * Holds a Tableau task reference as a type plus a name, with XML round-tripping through Read and
 * Save, a required-name check, value equality and copying.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    public class TableauTask
    {
        private TableauTaskType _taskType;
        private string _name = String.Empty;


        public TableauTask()
        {
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public TableauTask(TableauTaskType taskType, string name)
        {
            TaskType = taskType;
            Name = name;
        }


        public TableauTaskType TaskType
        {
            get { return _taskType; }
            set { _taskType = value; }
        }


        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }


        public void ValidateProperties(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, Name, "Data Source Name", false);
        }


        public void Read(XElement data)
        {
            // A missing type attribute falls back to Datasource, the same type IsEmpty treats as
            // unset.
            TaskType = data.GetXAttributeEnumValue("type", TableauTaskType.Datasource);
            Name = data.GetXAttributeValue("name", true, false);
        }


        public XElement Save(string name)
        {
            return new XElement((XName)name,
                XmlUtil.CreateAttribute("type", TaskType),
                XmlUtil.CreateAttribute("name", Name)
                );
        }


        public bool Equals(TableauTask other)
        {
            if (other is null)
            {
                return false;
            }
            // Names compare with ordinal, case-sensitive string equality.
            return TaskType == other.TaskType && Name == other.Name;
        }


        /// <summary>
        /// Empty means no name and the Datasource type, so a task that has a name, or has any other
        /// type, counts as set.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Name) && TaskType == TableauTaskType.Datasource;


        public TableauTask Clone()
        {
            // A shallow copy is independent here because the fields are an enum and an immutable
            // string.
            return (TableauTask)MemberwiseClone();
        }
    }
}
