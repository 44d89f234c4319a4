/*
 * Describes a catalog asset picked in one of three ways, chosen by Type: literal Text (a path,
 * with an optional item id, a root-directory flag and a result type), a named Parameter, or the
 * FirstValue of a dataset column. Each method switches on Type and reads only the fields of that
 * mode, and Read and Save share one "value" attribute among the three modes. GetTextValue resolves
 * the active mode to a string, throwing on a blank or unknown name, and SafeGetTextValue turns any
 * failure into null. Materialize converts the definition into a MaterializedAssetDesignator,
 * preferring the root-directory flag, then the item id, and otherwise the resolved path.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents a single element of a full catalog.
    /// </summary>
    public class CatalogAssetDefinition : IXmlPersistable
    {
        public CatalogAssetDefinition()
        {
        }

        /// <summary>
        /// Read also falls back to Text when the "type" attribute is absent.
        /// </summary>
        private CatalogAssetDefinitionType m_type = CatalogAssetDefinitionType.Text; // must have a default or XML won't save and load correctly if the user doesn't specify one.
        public CatalogAssetDefinitionType Type { get { return m_type; } set { m_type = value; } }

        /// <summary>
        /// Non-null only if the <see cref="Type"/> is <see cref="CatalogAssetDefinitionType.Text"/>.
        /// Null if requesting a catalog item by path using <see cref="Path"/>.
        /// </summary>
        private Guid? m_item_id = null;
        /// <summary>
        /// When set, Equals and Materialize use this id in preference to Path.
        /// </summary>
        public Guid? ItemId { get { return m_item_id; } set { m_item_id = value; } }

        bool m_is_root_directory = false;
        /// <summary>
        /// Takes precedence over both ItemId and Path in Materialize, and lets ValidateProperties
        /// skip the Path requirement.
        /// </summary>
        public bool IsRootDirectory { get { return m_is_root_directory; } set { m_is_root_directory = value; } }

        string m_parameter_name = string.Empty;
        /// <summary>
        /// Used only in Parameter mode; saved under the shared "value" attribute.
        /// </summary>
        public string ParameterName { get { return m_parameter_name; } set { m_parameter_name = value; } }

        string m_column_name = string.Empty;
        /// <summary>
        /// Used only in FirstValue mode; also saved under "value".
        /// </summary>
        public string ColumnName { get { return m_column_name; } set { m_column_name = value; } }

        string m_path = string.Empty;
        public string Path { get { return m_path; } set { m_path = value; } }

        /// <summary>
        /// Non-null only when <see cref="Type"/> is <see cref="CatalogAssetDefinitionType.Text"/>.
        /// The type of object or collection of objects being requested.  If blank, the type doesn't matter.
        /// </summary>
        private CatalogResultType? m_type_of_storage_object = null;
        /// <summary>
        /// Saved as "asset_calc_type" only when it has a value.
        /// </summary>
        public CatalogResultType? ResultType { get { return m_type_of_storage_object; } set { m_type_of_storage_object = value; } }

        /// <summary>
        /// Only FirstValue mode adds a name, and it adds ColumnName even when blank and without
        /// checking for duplicates.
        /// </summary>
        public void CollectColumnNames(List<string> names)
        {
            switch (Type)
            {
                case CatalogAssetDefinitionType.FirstValue:
                    names.Add(ColumnName);
                    break;
            }
        }

        /// <summary>
        /// Only Parameter mode adds a name, likewise unchecked for blanks or duplicates.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            switch (Type)
            {
                case CatalogAssetDefinitionType.Parameter:
                    names.Add(ParameterName);
                    break;
            }
        }

        /// <summary>
        /// Returns false only when a required value fails validation. The fieldName argument labels
        /// Text-mode errors alone, while the other modes use fixed labels.
        /// </summary>
        public bool ValidateProperties(ErrorCollection res, string fieldName, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            switch (Type)
            {
                case CatalogAssetDefinitionType.Text:
                    {
                        // A root-directory definition needs no path, so it passes with no check.
                        if (IsRootDirectory == false)
                        {
                            return ValidationUtil.ValidateRequiredStringProperty(res, Path, fieldName);
                        }
                    }
                    break;

                case CatalogAssetDefinitionType.Parameter:
                    {
                        return ValidationUtil.ValidateRequiredParameterProperty(res, ParameterName, "Catalog Asset Definition / Parameter", parameters);
                    }

                case CatalogAssetDefinitionType.FirstValue:
                    {
                        if (ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Catalog Asset Definition / FirstValue") == false)
                        {
                            return (false);
                        }

                        // Column existence is checked only against a calculated metadata set, and
                        // its outcome adds errors without changing the returned true.
                        if (MetaDataset.IsCalculated(metaDataset))
                        {
                            ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, ColumnName);
                        }
                    }
                    break;
            }

            return (true);
        }
        #region Read and Save

        public void Read(XElement data)
        {
            // Only the attributes of the active mode are read; the other modes' fields keep their
            // existing values.
            Type = XmlUtil.GetXAttributeEnumValue<CatalogAssetDefinitionType>(data, "type", CatalogAssetDefinitionType.Text);
            switch (Type)
            {
                case CatalogAssetDefinitionType.Text:
                    Path = XmlUtil.GetXAttributeValue(data, "value");
                    ItemId = XmlUtil.GetXAttributeNullableGuidValue(data, "item_id");
                    IsRootDirectory = XmlUtil.GetXAttributeBoolValue(data, "is_root_dir");
                    ResultType = XmlUtil.GetXAttributeNullableEnumValue<CatalogResultType>(data, "asset_calc_type");
                    break;

                case CatalogAssetDefinitionType.Parameter:
                    ParameterName = XmlUtil.GetXAttributeValue(data, "value");
                    break;

                case CatalogAssetDefinitionType.FirstValue:
                    ColumnName = XmlUtil.GetXAttributeValue(data, "value");
                    break;
            }
        }

        /// <summary>
        /// Because all three modes store their value in "value", only the active mode's value
        /// survives a save and reload.
        /// </summary>
        public XElement Save(string name)
        {
            XElement data = new XElement(name);
            data.Add(XmlUtil.CreateAttribute("type", Type));
            switch (Type)
            {
                case CatalogAssetDefinitionType.Text:
                    data.Add(
                        XmlUtil.CreateAttribute("value", Path),
                        XmlUtil.CreateAttribute("is_root_dir", IsRootDirectory)
                        );

                    // The optional Text-mode attributes are written only when set, so an unset id
                    // or result type leaves no attribute behind.
                    if (ItemId.HasValue)
                    {
                        data.Add(XmlUtil.CreateAttribute("item_id", ItemId));
                    }

                    if (ResultType.HasValue)
                    {
                        data.Add(XmlUtil.CreateAttribute("asset_calc_type", ResultType.Value));
                    }
                    break;

                case CatalogAssetDefinitionType.Parameter:
                    data.Add(XmlUtil.CreateAttribute("value", ParameterName));
                    break;

                case CatalogAssetDefinitionType.FirstValue:
                    data.Add(XmlUtil.CreateAttribute("value", ColumnName));
                    break;
            }

            return (data);
        }

        #endregion Read and Save

        /// <summary>
        /// A shallow copy suffices because every field is a string, enum, bool or nullable value,
        /// so nothing mutable is shared.
        /// </summary>
        public CatalogAssetDefinition Clone()
        {
            return ((CatalogAssetDefinition)this.MemberwiseClone());
        }

        public bool Equals(CatalogAssetDefinition other)
        {
            if (other == null)
            {
                return (false);
            }

            if (Type != other.Type)
            {
                return (false);
            }

            switch (Type)
            {
                // With ItemId set, Path is ignored and the id and root flag decide. With no
                // ItemId, only Path is compared, even if the other definition has an id.
                case CatalogAssetDefinitionType.Text:
                    if (ItemId != null)
                    {
                        return ((ItemId == other.ItemId) && (IsRootDirectory == other.IsRootDirectory));
                    }
                    return (Path == other.Path);

                case CatalogAssetDefinitionType.Parameter:
                    return (ParameterName == other.ParameterName);

                case CatalogAssetDefinitionType.FirstValue:
                    return (ColumnName == other.ColumnName);
            }

            return (false);
        }

        /// <summary>
        /// wrap surrounds only a Text-mode path: wrap "'" turns path a/b into 'a/b'. The other
        /// modes ignore it.
        /// </summary>
        public string ToString(string wrap = "")
        {
            switch (Type)
            {
                case CatalogAssetDefinitionType.Text:
                    return (wrap + Path + wrap);

                case CatalogAssetDefinitionType.Parameter:
                    return (ContractsUtil.ParameterName(ParameterName));

                case CatalogAssetDefinitionType.FirstValue:
                    return ("First Value: " + ContractsUtil.ColumnName(ColumnName));
            }

            return (string.Empty);
        }
        
        /// <summary>
        /// Both helpers label the path with a word before it, such as "file a/b.csv" for a literal
        /// path.
        /// </summary>
        public void AddAsFileToDocumentation(Paragraph p)
        {
            AddAsPathToDocumentation(p, "file");
        }

        public void AddAsFolderToDocumentation(Paragraph p)
        {
            AddAsPathToDocumentation(p, "folder");

        }

        /// <summary>
        /// With an empty type name no label is written. A parameter gets "file Parameter " before
        /// its name, which is still added as a file-name element, while FirstValue goes out as a
        /// single text run.
        /// </summary>
        public void AddAsPathToDocumentation(Paragraph p, string fileSystemObjectTypeName = "")
        {
            switch (Type)
            {
                case CatalogAssetDefinitionType.Text:
                    if (!string.IsNullOrEmpty(fileSystemObjectTypeName))
                    {
                        p.AddText(StringUtil.AppendIfNotEndsWith(fileSystemObjectTypeName, " "));
                    }

                    p.AddFileName(Path);
                    break;

                case CatalogAssetDefinitionType.Parameter:
                    if (!string.IsNullOrEmpty(fileSystemObjectTypeName))
                    {
                        p.AddText(fileSystemObjectTypeName + " Parameter ");
                    }

                    p.AddFileName(ContractsUtil.ParameterName(ParameterName));
                    break;

                case CatalogAssetDefinitionType.FirstValue:
                    {
                        string txt = string.Empty;
                        if (!string.IsNullOrEmpty(fileSystemObjectTypeName))
                        {
                            txt = StringUtil.AppendIfNotEndsWith(fileSystemObjectTypeName, " ");
                        }

                        p.AddText(txt + "First Value: " + ContractsUtil.ColumnName(ColumnName));
                    }
                    break;
            }
        }

        /// <summary>
        /// Text mode returns Path as is, ignoring ItemId and the root-directory flag.
        /// </summary>
        public string GetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            string val = null;

            switch (Type)
            {
                case CatalogAssetDefinitionType.Text:
                    val = Path;
                    break;

                case CatalogAssetDefinitionType.Parameter:
                    if (!string.IsNullOrEmpty(ParameterName))
                    {
                        var pb = parameters.FindByName(ParameterName);
                        if (pb == null)
                        {
                            throw new Exception("Parameter not found: " + ParameterName);
                        }

                        // Evaluated text is preferred. A parameter that is neither evaluated text
                        // nor evaluated leaves val null rather than throwing.
                        if (pb.IsEvaluatedText)
                        {
                            val = pb.EvaluatedTextValue;
                        }
                        else if (pb.IsEvaluated)
                        {
                            val = pb.EvaluatedValueToString();
                        }

                    }
                    else
                    {
                        throw new Exception("Parameter name or text cannot be blank.");
                    }
                    break;

                case CatalogAssetDefinitionType.FirstValue:
                    if (!string.IsNullOrEmpty(ColumnName))
                    {
                        var fc = MetaDataset.GetFirstValue(metaDataset, ColumnName);
                        // A missing first value becomes an empty string, not null.
                        val = fc.IsNothing ? string.Empty : fc.ToString();
                    }
                    else
                    {
                        throw new Exception("Column name or text cannot be blank.");
                    }
                    break;
            }

            return (val);
        }

        /// <summary>
        /// Any exception, including a missing parameter or a blank name, becomes null, which
        /// callers cannot tell apart from a parameter with no evaluated value.
        /// </summary>
        public string SafeGetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            try
            {
                return (GetTextValue(parameters, metaDataset));
            }
            catch { return (null); }

        }

        /// <summary>
        /// Parameter and FirstValue modes, and Text mode without the root flag or an id, fall
        /// through to a path built from GetTextValue, which can throw.
        /// </summary>
        public MaterializedAssetDesignator Materialize(ParameterCollection parameters, ModelMetaDataset metaDataset)
        {
            switch (Type)
            {
                case CatalogAssetDefinitionType.Text:
                    {
                        if (this.IsRootDirectory)
                        {
                            return (MaterializedAssetDesignator.CatalogRootDirectory);
                        }
                        
                        if (ItemId != null)
                        {
                            return (MaterializedAssetDesignator.NewId(ItemId.Value));
                        }
                    }
                    break;
            }

            return (MaterializedAssetDesignator.NewPath(GetTextValue(parameters, metaDataset)));
        }
    }
}
