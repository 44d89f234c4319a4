/*
 * Describes a single path source for a catalog command: a literal path (optionally pinned to a
 * catalog item id or the root directory), the value of a named parameter, or the first value of a
 * dataset column. Type decides which fields count, and every member branches on it. Read and Save
 * round-trip the chosen variant through one XML element. GetTextValue and Materialize resolve the
 * variant at run time against a ParameterCollection and an optional dataset. ValidateProperties,
 * ToString and the documentation helpers give design-time checks and human-readable text.
 */
using System;
using System.Collections.Generic;
using Morph.FSContracts.Catalog;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.FSContracts;

namespace Morph.CSContracts.Commands {
    public class CatalogCommandItemDefinition : IXmlPersistable {
        public CatalogCommandItemDefinition() {
        }

        /// <summary>
        /// Selects the active variant: Text uses Path, ItemId and IsRootDirectory, Parameter uses
        /// ParameterName, FirstValue uses ColumnName. Fields of the other variants keep their
        /// values but are ignored by every member below.
        /// </summary>
        CatalogCommandItemDefinitionType _Type;
        public CatalogCommandItemDefinitionType Type {
            get { return _Type; }
            set { _Type = value; }
        }

        Guid? _ItemId;
        public Guid? ItemId {
            get { return _ItemId; }
            set { _ItemId = value; }
        }

        bool _IsRootDirectory;
        public bool IsRootDirectory {
            get { return _IsRootDirectory; }
            set { _IsRootDirectory = value; }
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

        String _Path = String.Empty;
        public String Path {
            get { return _Path; }
            set { _Path = value; }
        }

        /// <summary>
        /// Appends the column name only for FirstValue items and does not check the list for
        /// duplicates, so callers aggregating several items may see repeats.
        /// </summary>
        public void CollectColumnNames(List<string> names) {
            if (this.Type == CatalogCommandItemDefinitionType.FirstValue) names.Add(this.ColumnName);
        }
        
        public void CollectParameterNames(List<string> names) {
            if (this.Type == CatalogCommandItemDefinitionType.Parameter) names.Add(this.ParameterName);
        }

        /// <summary>
        /// Returns false when the active variant's required name or path is missing. fieldName
        /// labels only the Text check, while the other two variants use fixed labels. Types outside
        /// the three known ones pass with true.
        /// </summary>
        public bool ValidateProperties(ErrorCollection res, string fieldName, ParameterCollection parameters, MetaDataset metaDataset = null) {
            if (this.Type == CatalogCommandItemDefinitionType.Text) {
                return ValidationUtil.ValidateRequiredStringProperty(res, this.Path, fieldName);
            }
            if (this.Type == CatalogCommandItemDefinitionType.Parameter) {
                return ValidationUtil.ValidateParameterProperty(res, this.ParameterName, "Имя параметра", true, parameters);
            }
            if (this.Type == CatalogCommandItemDefinitionType.FirstValue) {
                if (!ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, "Имя колонки")) {
                    return false;
                }
                // The column existence check runs only against a calculated dataset, and its
                // outcome does not change the return value; whatever it records goes to res only.
                if (MetaDataset.IsCalculated(metaDataset)) {
                    ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, this.ColumnName);
                }
            }
            return true;
        }

        public void Read(XElement data) {
            // A missing type attribute reads as Text, so a bare element becomes a literal path
            // item.
            this.Type = XmlUtil.GetXAttributeEnumValue<CatalogCommandItemDefinitionType>(data, "type", CatalogCommandItemDefinitionType.Text);
            if (this.Type == CatalogCommandItemDefinitionType.Text) {
                this.Path = XmlUtil.GetXAttributeValue(data, "path");
                this.ItemId = XmlUtil.GetXAttributeNullableGuidValue(data, "itemId");
                this.IsRootDirectory = XmlUtil.GetXAttributeBoolValue(data, "isRootDirectory", false);
            }
            else if (this.Type == CatalogCommandItemDefinitionType.Parameter) {
                // All three variants share the "path" attribute, so the stored type must be read
                // first to know what the attribute means.
                this.ParameterName = XmlUtil.GetXAttributeValue(data, "path");
            }
            else if (this.Type == CatalogCommandItemDefinitionType.FirstValue) {
                this.ColumnName = XmlUtil.GetXAttributeValue(data, "path");
            }
        }

        public XElement Save(string name) {
            XElement res = new XElement(name);
            res.Add(XmlUtil.CreateAttribute("type", Type));
            if (this.Type == CatalogCommandItemDefinitionType.Text) {
                // isRootDirectory is always written for Text, while itemId is written only when
                // set, so reading back an item without an id yields null again.
                res.Add(XmlUtil.CreateAttribute("path", this.Path),
                    XmlUtil.CreateAttribute("isRootDirectory", this.IsRootDirectory)
                    );
                if (ItemId != null) {
                    res.Add(XmlUtil.CreateAttribute("itemId", this.ItemId));
                }
            }
            else if (this.Type == CatalogCommandItemDefinitionType.Parameter) {
                res.Add(XmlUtil.CreateAttribute("path", this.ParameterName));
            }
            else if (this.Type == CatalogCommandItemDefinitionType.FirstValue) {
                res.Add(XmlUtil.CreateAttribute("path", this.ColumnName));
            }

            return res;
        }

        public CatalogCommandItemDefinition Clone() {
            // A shallow copy is enough here because every field is a value type, a nullable Guid
            // or an immutable string.
            return (CatalogCommandItemDefinition)this.MemberwiseClone();
        }
        public bool Equals(CatalogCommandItemDefinition other) {
            if (other == null) return false;
            if (this.Type != other.Type) return false;
            if (this.Type == CatalogCommandItemDefinitionType.Text) {
                // For Text, an item with an ItemId compares by ItemId and IsRootDirectory and
                // ignores Path; without one it compares Path only. Example: this {ItemId null,
                // Path "a"} equals other {ItemId X, Path "a"}, yet the reverse call compares
                // ItemId X with null and returns false.
                return this.ItemId != null ? this.ItemId == other.ItemId && IsRootDirectory == other.IsRootDirectory : this.Path == other.Path;
            }
            else if (this.Type == CatalogCommandItemDefinitionType.Parameter) {
                return this.ParameterName == other.ParameterName;
            }
            else if (this.Type == CatalogCommandItemDefinitionType.FirstValue) {
                return this.ColumnName == other.ColumnName;
            }
            // An unrecognised type is never equal to anything, including an identical copy.
            return false;
        }

        public string ToString(string wrap = "") {
            switch (this.Type) {
                case CatalogCommandItemDefinitionType.Text:
                    // wrap surrounds literal paths only, e.g. wrap "'" and Path "dir/f.txt" give
                    // 'dir/f.txt'. The parameter and column forms ignore it.
                    return $"{wrap}{Path}{wrap}";
                case CatalogCommandItemDefinitionType.Parameter:
                    return ContractsUtil.ParameterName(this.ParameterName);
                case CatalogCommandItemDefinitionType.FirstValue:
                    return "первого значения в колонке " + ContractsUtil.ColumnName(this.ColumnName);
                default:
                    return string.Empty;
            }
        }

        public void AddAsFileToDocumentation(Paragraph p) {
            this.AddAsPathToDocumentation(p, "Файл");
        }

        public void AddAsFolderToDocumentation(Paragraph p) {
            this.AddAsPathToDocumentation(p, "Папка");
        }

        /// <summary>
        /// Writes the optional label followed by a separating space, then the path in file-name
        /// formatting. Parameter items insert a connecting word before the parameter name.
        /// FirstValue items emit one plain text run instead of a file name.
        /// </summary>
        public void AddAsPathToDocumentation(Paragraph p, string fileSystemObjectTypeName = "") {
            if (this.Type == CatalogCommandItemDefinitionType.Text) {
                if (!string.IsNullOrEmpty(fileSystemObjectTypeName)) p.AddText(StringUtil.AppendIfNotEndsWith(fileSystemObjectTypeName, " "));
                p.AddFileName(this.Path);
            }
            else if (this.Type == CatalogCommandItemDefinitionType.Parameter) {
                if (!string.IsNullOrEmpty(fileSystemObjectTypeName)) p.AddText($"{fileSystemObjectTypeName} из ");
                p.AddFileName(ContractsUtil.ParameterName(this.ParameterName));
            }
            else if (this.Type == CatalogCommandItemDefinitionType.FirstValue) {
                string txt = string.Empty;
                if (!string.IsNullOrEmpty(fileSystemObjectTypeName)) txt = StringUtil.AppendIfNotEndsWith(fileSystemObjectTypeName, " ");
                p.AddText($"{txt}первого значения в колонке {ContractsUtil.ColumnName(this.ColumnName)}");
            }
        }

        /// <summary>
        /// Resolves the item to a string without throwing for Text or FirstValue. Text returns Path
        /// as is.
        /// </summary>
        public string GetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null) {
            string path = null;
            if (this.Type == CatalogCommandItemDefinitionType.Text) {
                path = this.Path;
            }
            else if (this.Type == CatalogCommandItemDefinitionType.Parameter) {
                // A missing parameter throws, while a parameter that is neither text-evaluated nor
                // evaluated leaves path null rather than throwing.
                var param = parameters.FindByName(this.ParameterName);
                if (param == null) throw new Exception("Не найден параметр: " + this.ParameterName);
                if (param.IsEvaluatedText) path = param.EvaluatedTextValue;
                else if (param.IsEvaluated) path = param.EvaluatedValueToString();
            }
            else if (this.Type == CatalogCommandItemDefinitionType.FirstValue) {
                var c = MetaDataset.GetFirstValue(metaDataset, this.ColumnName);
                // An absent first value (IsNothing) becomes an empty string, not null.
                path = c.IsNothing ? string.Empty : c.ToString();
            }
            return path;
        }

        /// <summary>
        /// Any failure, such as a missing parameter, becomes null, so a null result cannot be told
        /// apart from an unevaluated parameter.
        /// </summary>
        public string SafeGetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null) {
            try {
                return this.GetTextValue(parameters, metaDataset);
            }
            catch {
                return null;
            }
        }

        public MaterializedItemDesignator Materialize(ParameterCollection parameters, ModelMetaDataset metaDataset) {
            if (this.Type == CatalogCommandItemDefinitionType.Text) {
                // IsRootDirectory takes precedence over ItemId. Only Text items with neither set,
                // and all parameter or column items, fall through to a path built from
                // GetTextValue.
                if (this.IsRootDirectory)
                    return MaterializedItemDesignator.CatalogRootDirectory;
                if (this.ItemId.HasValue)
                    return MaterializedItemDesignator.NewId(this.ItemId.Value);
            }
            return MaterializedItemDesignator.NewPath(this.GetTextValue(parameters, metaDataset));
        }
    }
}
