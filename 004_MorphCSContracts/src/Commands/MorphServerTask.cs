/*
 * Identifies a server task in one of three ways: a fixed task from a list (Id and Name), a
 * parameter whose value holds the task id, or the first value of a dataset column. Type picks the
 * mode. Members check List and Parameter explicitly and treat any other type as the column mode.
 * XML round-tripping, equality, validation and display text all follow that split. GetTaskId turns
 * the chosen source into a Guid at run time, throwing when it cannot.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands {
    public class MorphServerTask {
        public MorphServerTask() {
        }

        /// <summary>
        /// Tasks built this way are always list tasks. The parameterless constructor leaves Type at
        /// the enum's default value.
        /// </summary>
        public MorphServerTask(Guid id, string name, string note) {
            this.Id = id;
            this.Name = name;
            this.Note = note;
            this.Type = MorphServerTaskType.List;
        }

        private MorphServerTaskType _Type;
        public MorphServerTaskType Type {
            get { return _Type; }
            set { _Type = value; }
        }

        Guid _Id;
        public Guid Id {
            get { return _Id; }
            set { _Id = value; }
        }

        String _Name = String.Empty;
        public String Name {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Note is shown by FullName but is not part of the XML form, so it is lost after a Save
        /// and Read round trip.
        /// </summary>
        String _Note = String.Empty;
        public String Note {
            get { return _Note; }
            set { _Note = value; }
        }

        String _ParameterName = String.Empty;
        public String ParameterName {
            get { return _ParameterName; }
            set { _ParameterName = value; }
        }

        String _ColumnName = String.Empty;
        public String ColumnName {
            get { return _ColumnName; }
            set { _ColumnName = value; }
        }

        /// <summary>
        /// For list tasks, the Note is appended after a space through StringUtil.InParentheses only
        /// when it is non-empty.
        /// </summary>
        public string FullName {
            get {
                if (this.Type == MorphServerTaskType.List) {
                    string res = this.Name;
                    if (!string.IsNullOrEmpty(Note)) res += " " + StringUtil.InParentheses(Note);
                    return res;
                }
                else if (this.Type == MorphServerTaskType.Parameter) {
                    return ContractsUtil.ParameterName(this.ParameterName);
                }
                // Reached for every type other than List and Parameter.
                return ContractsUtil.ColumnName(this.ColumnName);
            }
        }

        public bool IsEmpty {
            get {
                // A list task counts as empty only when its Id is Guid.Empty; its Name does not
                // matter.
                if (this.Type == MorphServerTaskType.List) return this.Id == Guid.Empty;
                if (this.Type == MorphServerTaskType.Parameter) return string.IsNullOrEmpty(this.ParameterName);
                return string.IsNullOrEmpty(this.ColumnName);
            }
        }

        /// <summary>
        /// Unlike most members, this one tests for FirstValue explicitly, so a type outside the
        /// three known ones contributes no column name.
        /// </summary>
        public void CollectColumnNames(List<string> refColumnNames) {
            if (this.Type == MorphServerTaskType.FirstValue) refColumnNames.Add(this.ColumnName);
        }

        public void CollectParameterNames(List<string> refParameterNames) {
            if (this.Type == MorphServerTaskType.Parameter) refParameterNames.Add(this.ParameterName);
        }

        /// <summary>
        /// For list tasks only the Name is required; an empty Id is not reported here.
        /// </summary>
        public void ValidateProperties(ErrorCollection res) {
            if (this.Type == MorphServerTaskType.List) {
                ValidationUtil.ValidateRequiredStringProperty(res, this.Name, "Название задачи");
            }
            else if (this.Type == MorphServerTaskType.Parameter) {
                ValidationUtil.ValidateRequiredStringProperty(res, this.ParameterName, "Имя параметра");
            }
            else {
                ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, "Имя колонки");
            }
        }

        /// <summary>
        /// Without a type attribute the element reads as a list task. Each mode reads only its own
        /// attributes, leaving the others at their current values.
        /// </summary>
        public void Read(XElement data) {
            this.Type = XmlUtil.GetXAttributeEnumValue<MorphServerTaskType>(data, "type", MorphServerTaskType.List);
            if (this.Type == MorphServerTaskType.List) {
                this.Id = XmlUtil.GetXAttributeGuidValue(data, "id");
                this.Name = XmlUtil.GetXAttributeValue(data, "name");
            }
            else if (this.Type == MorphServerTaskType.Parameter) {
                this.ParameterName = XmlUtil.GetXAttributeValue(data, "parameterName");
            }
            else {
                this.ColumnName = XmlUtil.GetXAttributeValue(data, "columnName");
            }
        }

        public XElement Save(string name) {
            XElement res = new XElement(name);
            res.Add(XmlUtil.CreateAttribute("type", this.Type));
            if (this.Type == MorphServerTaskType.List) {
                res.Add(XmlUtil.CreateAttribute("id", Id), XmlUtil.CreateAttribute("name", Name));
            }
            else if (this.Type == MorphServerTaskType.Parameter) {
                res.Add(XmlUtil.CreateAttribute("parameterName", ParameterName));
            }
            else {
                res.Add(XmlUtil.CreateAttribute("columnName", ColumnName));
            }

            return res;
        }

        public bool Equals(MorphServerTask other) {
            if (other == null) return false;
            if (this.Type != other.Type) return false;
            // List tasks compare by Id alone, so two tasks with different names but the same Id
            // are equal.
            if (this.Type == MorphServerTaskType.List) return this.Id == other.Id;
            if (this.Type == MorphServerTaskType.Parameter) return this.ParameterName == other.ParameterName;
            return this.ColumnName == other.ColumnName;
        }

        public MorphServerTask Clone() {
            return (MorphServerTask)this.MemberwiseClone();
        }

        public static bool IsNullOrEmpty(MorphServerTask task) {
            return task == null || task.IsEmpty;
        }

        /// <summary>
        /// List tasks return the stored Id, even Guid.Empty. The other modes parse text and throw
        /// when it is not a Guid.
        /// </summary>
        public Guid GetTaskId(ParameterCollection parameters, MetaDataset metaDataset = null) {
            if (this.Type == MorphServerTaskType.List) return this.Id;
            if (this.Type == MorphServerTaskType.Parameter) {
                var prm = parameters.FindByName(this.ParameterName);
                if (prm == null) throw new Exception($"Не найден параметр: {this.ParameterName}");
                string value = string.Empty;
                // An unevaluated parameter leaves value empty, which fails the parse below and
                // throws the same error as a malformed id.
                if (prm.IsEvaluatedText) value = prm.EvaluatedTextValue;
                else if (prm.IsEvaluated) value = prm.EvaluatedValueToString();
                
                Guid guid;
                if (!Guid.TryParse(value, out guid))
                    throw new Exception("Значение параметра не содержит идентификатор задачи");
                return guid;
            }
            else {
                var c = MetaDataset.GetFirstValue(metaDataset, this.ColumnName);
                Guid guid;
                // An absent first value is parsed as an empty string and so throws.
                if (!Guid.TryParse(c.IsNothing ? string.Empty : c.ToString(), out guid))
                    throw new Exception("Значение колонки не содержит идентификатор задачи");
                return guid;
            }
        }

        public override string ToString() {
            return this.FullName;
        }

        /// <summary>
        /// firstValueText prefixes the column form only. List tasks fall to the quoted Name, which
        /// also covers any unknown type.
        /// </summary>
        public string ToDescriptionDocumentationString(string firstValueText = "specified by the first value in") {
            if (this.Type == MorphServerTaskType.Parameter) return ContractsUtil.ParameterName(ParameterName);
            if (this.Type == MorphServerTaskType.FirstValue) return firstValueText + " " + ContractsUtil.ColumnName(this.ColumnName);
            return StringUtil.InQuotes(Name);
        }
    }
}
