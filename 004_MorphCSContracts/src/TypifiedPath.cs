using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts
{
    /// <summary>
    /// A file or folder path (IsFolder) given literally, by a parameter, or as the first value of a column. Value
    /// holds the path, the parameter name or the column name, depending on Type. A relative path is taken relative
    /// to the folder of the project file. Saved as an element with the attributes Value, Type and IsFolder.
    /// </summary>
    public partial class TypifiedPath : IXmlPersistable, IEquatable<TypifiedPath>
    {
        public const string FirstValueText = "first value in ";

        private string fValue = string.Empty;
        private TypifiedPathType fType = TypifiedPathType.Path;
        private bool fIsFolder;

        public TypifiedPath()
        {
        }

        public TypifiedPath(bool isFolder)
        {
            IsFolder = isFolder;
        }

        public TypifiedPath(string value, bool isFolder) : this(isFolder)
        {
            Value = value ?? string.Empty;
        }

        public TypifiedPath(string value, TypifiedPathType type, bool isFolder = false) : this(value, isFolder)
        {
            Type = type;
        }

        public string Value
        {
            get { return fValue; }
            set { fValue = value; }
        }

        public TypifiedPathType Type
        {
            get { return fType; }
            set { fType = value; }
        }

        public bool IsFolder
        {
            get { return fIsFolder; }
            set { fIsFolder = value; }
        }

        public bool HasValue => !string.IsNullOrEmpty(Value);

        #region Get methods

        /// <summary>
        /// The path as given: the literal path, the parameter's evaluated value as text, or the first cell of the
        /// column as text. Throws for an unknown parameter or a missing column.
        /// </summary>
        public string GetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null, bool trim = true)
        {
            string txt;
            switch (Type)
            {
                case TypifiedPathType.Parameter:
                    {
                        ParameterBase param = parameters?.FindByName(Value);
                        if (param == null)
                        {
                            throw new Exception("Parameter " + Value + " is not defined.");
                        }
                        txt = param.IsEvaluatedText ? param.EvaluatedTextValue : param.EvaluatedValueToString();
                        break;
                    }
                case TypifiedPathType.FirstValue:
                    {
                        Cell cell = MetaDataset.GetFirstValue(metaDataset, Value);
                        txt = cell.IsNothing ? string.Empty : cell.ToString();
                        break;
                    }
                default:
                    txt = Value;
                    break;
            }

            if (trim && txt != null)
            {
                txt = txt.Trim();
            }
            return txt;
        }

        public string GetTextValue(Actions.ActionBase action)
        {
            return GetTextValue(action.Module.Parameters, action.FirstInput);
        }

        public string SafeGetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null, bool trim = true)
        {
            try
            {
                return GetTextValue(parameters, metaDataset, trim);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The path as given (not made absolute): the literal path, the parameter's value or the first cell of the column.
        /// </summary>
        public string GetPathValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            return GetTextValue(parameters, metaDataset);
        }

        public string SafeGetPathValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            return SafeGetTextValue(parameters, metaDataset);
        }

        /// <summary>
        /// True when the path's value (evaluated through the parameters and the first input) is not rooted; an empty
        /// or unknown value counts as relative.
        /// </summary>
        public bool IsRelativePath(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            return SafeGetPathValue(parameters, metaDataset).IsRelativePath();
        }

        /// <summary>
        /// The full path: a relative path is resolved against the folder of the project file (or the current folder
        /// for a project that has not been saved). An empty path stays empty.
        /// </summary>
        public string GetAbsolutePathValue(Project project, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            string path = GetTextValue(parameters, metaDataset);
            return ToAbsolutePath(project, path);
        }

        public string SafeGetAbsolutePathValue(Project project, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            try
            {
                return GetAbsolutePathValue(project, parameters, metaDataset);
            }
            catch
            {
                return null;
            }
        }

        public static string ToAbsolutePath(Project project, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            return Util.ContractsUtil.GetFullPath(path, project?.FilePath);
        }

        #endregion

        #region Validation and references

        /// <summary>
        /// Reports a missing required value, an unknown parameter and (once the input is calculated) a missing
        /// column. The callers pass the last flag as acceptPathFromMetaDataset (true for files they write, such as
        /// export targets): no path is checked on disk here.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, string propertyName, bool isRequired, Project proj, ParameterCollection parameters, MetaDataset metaDataset = null, bool acceptPathFromMetaDataset = false)
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                if (isRequired || Type != TypifiedPathType.Path)
                {
                    res.AddError(new MissingPropertyValueError(propertyName));
                }
                return;
            }

            if (Type == TypifiedPathType.Parameter)
            {
                if (parameters == null || parameters.FindByName(Value) == null)
                {
                    res.AddError(new MissingParameterError(Value, propertyName));
                }
            }
            else if (Type == TypifiedPathType.FirstValue)
            {
                if (MetaDataset.IsCalculated(metaDataset) && metaDataset.Dataset.FindFieldIndex(Value) == null)
                {
                    res.AddError(new MissingColumnError(Value, null));
                }
            }
        }

        public void ValidateProperties(ErrorCollection res, string propertyName, bool isRequired, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            ValidateProperties(res, propertyName, isRequired, null, parameters, metaDataset);
        }

        public void CollectParameterNames(List<string> names)
        {
            if (Type == TypifiedPathType.Parameter)
            {
                names.Add(Value);
            }
        }

        public void CollectColumnNames(List<string> names)
        {
            if (Type == TypifiedPathType.FirstValue)
            {
                names.Add(Value);
            }
        }

        #endregion

        #region Documentation

        public void AddToDocumentation(Paragraph p, string prefix = null, string suffix = null)
        {
            if (!string.IsNullOrEmpty(prefix))
            {
                p.AddText(prefix);
            }
            if (Type == TypifiedPathType.Path)
            {
                p.AddFileName(Value);
            }
            else
            {
                p.AddText(ToString(false));
            }
            if (!string.IsNullOrEmpty(suffix))
            {
                p.AddText(suffix);
            }
        }

        public void AddFileToDocumentation(Paragraph p, string prefix = null, string suffix = null)
        {
            AddToDocumentation(p, prefix, suffix);
        }

        public void AddFolderToDocumentation(Paragraph p, string prefix = null, string suffix = null)
        {
            AddToDocumentation(p, prefix, suffix);
        }

        public void AddAsPathToDocumentation(Paragraph p, string prefix = "", string suffix = "", bool encloseInQuotes = true)
        {
            switch (Type)
            {
                case TypifiedPathType.Parameter:
                    p.AddText((prefix ?? string.Empty) + "{" + Value + "}");
                    break;
                case TypifiedPathType.FirstValue:
                    p.AddText(FirstValueText + "[" + Value + "]");
                    break;
                default:
                    p.AddFileName(encloseInQuotes ? "\"" + Value + "\"" : Value);
                    break;
            }
            if (!string.IsNullOrEmpty(suffix))
            {
                p.AddText(suffix);
            }
        }

        #endregion

        #region IXmlPersistable

        public void Read(XElement data)
        {
            if (data != null)
            {
                Value = (string)data.Attribute("Value") ?? string.Empty;
                Type = Enum.TryParse((string)data.Attribute("Type"), out TypifiedPathType type) ? type : TypifiedPathType.Path;
                bool? isFolder = (bool?)data.Attribute("IsFolder");
                if (isFolder.HasValue)
                {
                    IsFolder = isFolder.Value;
                }
            }
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("Value", Value ?? string.Empty),
                new XAttribute("Type", Type),
                new XAttribute("IsFolder", IsFolder));
        }

        #endregion

        public TypifiedPath Clone()
        {
            return (TypifiedPath)MemberwiseClone();
        }

        public bool Equals(TypifiedPath other)
        {
            return other != null && Value == other.Value && Type == other.Type && IsFolder == other.IsFolder;
        }

        public override bool Equals(object obj) => Equals(obj as TypifiedPath);

        public override int GetHashCode() => HashCode.Combine(Value, Type, IsFolder);

        /// <summary>
        /// The literal path (in double quotes when quoted), prefix and the parameter name in curly braces, or "first
        /// value in" and the column name in brackets.
        /// </summary>
        public string ToString(bool quoted, string prefix = "")
        {
            switch (Type)
            {
                case TypifiedPathType.Parameter:
                    return (prefix ?? string.Empty) + "{" + Value + "}";
                case TypifiedPathType.FirstValue:
                    return FirstValueText + "[" + Value + "]";
                default:
                    return quoted ? "\"" + Value + "\"" : Value;
            }
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// The path as an action's input or output: the description, the path as ToString(false) shows it, valid
        /// when the path has a value.
        /// </summary>
        public InputOutputDescription ToInputOutputDescription(string description)
        {
            return new InputOutputDescription(description, ToString(false), HasValue);
        }
    }
}
