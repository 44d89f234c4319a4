/*
 * Holds the settings for a step that fetches an asset from the catalog by path, with catalog
 * parameters, and either passes it on as the step's result or writes it to a file. A destination
 * file applies only when HasResultType(ItemType) is true and ResultType is File. Validation, path
 * dependencies, name collection, XML reading, saving and the output description each repeat that
 * check, so for Url items and ActionOutput results FilePath is ignored. OverrideOutput lets
 * execution store a dataset it computed itself, and InvalidateOutput clears it together with the
 * base output.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Paragraph=Morph.CSContracts.Documentation.Paragraph;
using Text=Morph.CSContracts.Documentation.Text;
using System.Collections.Generic;
using Morph.CSContracts.Catalog;
using Morph.FSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents an RetrieveCatalogItem action
    /// </summary>
    [DisplayName("Retrieve Catalog asset")]
    [HelpTopic("retrievecatalogitem")]
    [MiniHelp("Retrieve a static or computed asset from the Catalog.")]
    [ActionCategory("Import", "App/Cloud")]
    [ActionCapability(ActionCapability.ImportData)]
    [System(KnownSystem.TordaNixServer)]
    public class RetrieveCatalogItemAction : ActionBase, IActionWithOverrideOutput
    {
        /// <summary>
        /// Holds the enum default until a setter or ReadOverride assigns it. ReadOverride supplies
        /// Dataset as its default.
        /// </summary>
        RetrieveCatalogItemType _itemType;
        /// <summary>
        /// Created with the field, like FilePath and Parameters, so ReadOverride, the Collect
        /// methods and Clone can call into it on a new action.
        /// </summary>
        TypifiedText _itemPath=new TypifiedText(TypifiedTextType.Text);
        RetrieveCatalogItemResultType _resultType;
        /// <summary>
        /// Used only for Dataset or File items with a File result. Otherwise it is kept and cloned,
        /// but not validated, collected or saved.
        /// </summary>
        TypifiedPath _filePath=new TypifiedPath(true);
        CatalogParameterCollection _parameters=new CatalogParameterCollection();

        /// <summary>
        /// constructor
        /// </summary>
        public RetrieveCatalogItemAction()
            : base(1, 1)
        { }

        /// <summary>
        /// the type of the item which we are trying to retrieve
        /// </summary>
        public RetrieveCatalogItemType ItemType {
            get {
                return _itemType;
            }
            set {
                _itemType = value;
            }
        }

        /// <summary>
        /// the path to the item
        /// </summary>
        public TypifiedText ItemPath {
            get {
                return _itemPath;
            }
            set {
                _itemPath = value;
            }
        }

        /// <summary>
        /// what to do with a retrieved item
        /// </summary>
        public RetrieveCatalogItemResultType ResultType {
            get {
                return _resultType;
            }
            set {
                _resultType = value;
            }
        }

        /// <summary>
        /// the path to save a file into
        /// </summary>
        public TypifiedPath FilePath {
            get {
                return _filePath;
            }
            set {
                _filePath = value;
            }
        }

        /// <summary>
        /// collection of parameters
        /// </summary>
        public CatalogParameterCollection Parameters
        {
            get {
                return _parameters;
            }
            set {
                _parameters = value;
            }
        }
        /// <summary>
        /// Stays null until execution stores a dataset it computed, and InvalidateOutput sets it
        /// back to null.
        /// </summary>
        Dataset _overrideOutput;

        /// <summary>
        /// when in execution this action may compute the output itself
        /// </summary>
        public Dataset OverrideOutput {
            get {
                return _overrideOutput;
            }
            set {
                _overrideOutput=value;
            }
        }

        /// <summary>
        /// Invalidate output
        /// </summary>
        public override void InvalidateOutput()
        {
            // The base invalidation runs first, then the stored dataset is dropped, so
            // OverrideOutput no longer returns a result computed before the invalidation.
            base.InvalidateOutput();
            OverrideOutput = null;
        }

        /// <summary>
        /// Validates all the properties on this action.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Item URL to fetch
            ItemPath.ValidateProperties(res, MorphText.PropTargetPath, true, Module.Parameters, null);

            // The destination file is checked only when it will be written, which means a Dataset
            // or File item with a File result.
            if (HasResultType(ItemType) && ResultType == RetrieveCatalogItemResultType.File)
            {
                FilePath.ValidateProperties(res, MorphText.PropDestinationFilePath, true, Project, Module.Parameters, FirstInput, true);
            }

            // Parameters are checked against the module parameters and the first input for every
            // item type, Url included.
            Parameters.ValidateProperties(res, Module.Parameters, FirstInput);
        }

        /// <summary>
        /// Gets a string describing the current action
        /// </summary>
        public override string Description
        {
            get
            {
                string result;

                // Valid properties give the begin text, the item path rendered as a path, and the
                // end text; invalid properties give null.
                if (ArePropertiesValid) {
                    result = MorphText.DescRetrieveCatalogItemBegin;
                    result += ItemPath.ToString(string.Empty, MorphText.PropertyTypePath, false, string.Empty);
                    result += MorphText.DescRetrieveCatalogItemEnd;
                } else {
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Describes the file written by this action
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // A description exists only when a file is written. For ActionOutput results or
                // Url items this returns null.
                if (ArePropertiesValid && HasResultType(ItemType) && ResultType == RetrieveCatalogItemResultType.File)
                {
                    return FilePath.ToInputOutputDescription(MorphText.DescOutputFilePath);
                }
                return null;
            }
        }

        /// <summary>
        /// the pathes which this action reads/writes
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Reports one path, the destination file, as an outbound dependency. When nothing is
            // written it returns null rather than an empty array, so callers must handle null.
            if (HasResultType(ItemType) && ResultType == RetrieveCatalogItemResultType.File)
            {
                return new PathInfo[] {PathInfo.FromTypifiedPath(FilePath, Project, parameters, FirstInput, false, DependencyKind.Outbound)};
            }
            return null;
        }

        /// <summary>
        /// Collect the column names referenced in the action.
        /// </summary>
        public override void CollectColumnNames()
        {
            // ItemPath and Parameters are always scanned, and FilePath only under the same
            // file-result condition used in validation and saving.
            ItemPath.CollectColumnNames(RefColumnNames);
            if (HasResultType(ItemType) && ResultType == RetrieveCatalogItemResultType.File)
            {
                FilePath.CollectColumnNames(RefColumnNames);
            }
            Parameters.CollectColumnNames(RefColumnNames);
        }

        /// <summary>
        /// Collect the parameter names referenced in the action.
        /// </summary>
        public override void CollectParameterNames()
        {
            // Same order and condition as CollectColumnNames, so parameter names in an unused file
            // path are not reported.
            ItemPath.CollectParameterNames(RefParameterNames);
            if (HasResultType(ItemType) && ResultType == RetrieveCatalogItemResultType.File)
            {
                FilePath.CollectParameterNames(RefParameterNames);
            }
            Parameters.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// read the properties of this action from xml
        /// </summary>
        /// <param name="data"></param>
        public override void ReadOverride(XElement data)
        {
            // ItemType and ResultType are read before the condition below uses them. If neither
            // attribute is present the defaults apply, giving a Dataset item passed on as output,
            // so no file path is read.
            ItemType = XmlUtil.GetXAttributeEnumValue(data, MorphText.PropItemType, RetrieveCatalogItemType.Dataset);
            ItemPath.Read(data.Element(MorphText.PropTargetPath));
            ResultType = XmlUtil.GetXAttributeEnumValue(data, MorphText.PropLoadOption, RetrieveCatalogItemResultType.ActionOutput);
            if (HasResultType(ItemType) && ResultType == RetrieveCatalogItemResultType.File)
            {
                // Read only when Save would have written it; otherwise FilePath keeps whatever
                // value it already had.
                FilePath.Read(data.Element(MorphText.CommonPropFilePath));
            }
            Parameters.Read(data.Element(MorphText.PropParameters));
        }

        /// <summary>
        /// save this action to xml
        /// </summary>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            res.Add(XmlUtil.CreateAttribute(MorphText.PropItemType, ItemType));
            res.Add(ItemPath.Save(MorphText.PropTargetPath));
            // ResultType is written even for Url items, where it has no effect, so the stored
            // choice survives a save and reload.
            res.Add(XmlUtil.CreateAttribute(MorphText.PropLoadOption, ResultType));
            // Same condition as in ReadOverride, so a file path is written exactly when it will be
            // read back.
            if (HasResultType(ItemType) && ResultType == RetrieveCatalogItemResultType.File)
            {
                res.Add(FilePath.Save(MorphText.CommonPropFilePath));
            }
            res.Add(Parameters.Save(MorphText.PropParameters));

            return res;
        }

        /// <summary>
        /// clone this action
        /// </summary>
        /// <returns></returns>
        public override ActionBase Clone()
        {
            // After the base clone, each reference-type setting is cloned, so editing the copy's
            // paths or parameters leaves this action unchanged.
            RetrieveCatalogItemAction res = base.Clone<RetrieveCatalogItemAction>();

            res.ItemType=ItemType;
            res.ItemPath=ItemPath.Clone();
            res.ResultType=ResultType;
            res.FilePath=FilePath.Clone();
            res.Parameters=Parameters.Clone();

            return res;
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">
        /// The step to add documentation to.
        /// </param>
        public override void GenerateDocumentation(Step step, Appendices appendices,DataConnectorCollection sharedDataConnectors) 
        {
            Paragraph p = step.AddParagraph(MorphText.DocRetrieveCatalogItemProcessingStarts);
            ItemPath.AddAsPathToDocumentation(p, MorphText.PropertyTypePath, string.Empty, false);

            // Each item type adds its own ending. For Dataset and File, the ending also depends on
            // ResultType. Any ResultType other than ActionOutput or File, or an item type other
            // than the three listed, throws ArgumentOutOfRangeException after the opening text has
            // already been added.
            switch (ItemType)
            {
                case RetrieveCatalogItemType.Dataset:
                    if (ResultType == RetrieveCatalogItemResultType.ActionOutput)
                    {
                        p.AddText(MorphText.DocRetrieveCatalogItemDatasetProcessingEnd, null);
                    }
                    else if (ResultType == RetrieveCatalogItemResultType.File)
                    {
                        p.AddText(MorphText.DocRetrieveCatalogItemDatasetSaveTo, null);
                        FilePath.AddFileToDocumentation(p, MorphText.PropertyTypePath);
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    break;
                case RetrieveCatalogItemType.File:
                    if (ResultType == RetrieveCatalogItemResultType.ActionOutput)
                    {
                        p.AddText(MorphText.DocRetrieveCatalogItemFileProcessingEnd, null);
                    }
                    else if (ResultType == RetrieveCatalogItemResultType.File)
                    {
                        p.AddText(MorphText.DocRetrieveCatalogItemFileSaveTo, null);
                        FilePath.AddFileToDocumentation(p, MorphText.PropertyTypePath);
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    break;
                // Url items have no result type, so ResultType is not consulted here.
                case RetrieveCatalogItemType.Url:
                    p.AddText(MorphText.DocRetrieveCatalogItemUrlProcessingEnd, null);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            p.AddText(MorphText.DocText, null);
            // The parameter heading and its two-column table are added only when there is at least
            // one parameter.
            if (Parameters.Count > 0)
            {
                step.AddParagraph(MorphText.DocRetrieveCatalogItemParameters);
                Documentation.Table t = new Documentation.Table(2);
                t.AddRow(MorphText.DocColumnParameter, MorphText.DocColumnValue);
                foreach (CatalogParameter par in Parameters)
                {
                    // Starts empty, so a value type not handled below shows as an empty cell.
                    string val = string.Empty;
                    switch (par.Value.Type)
                    {
                        case TypifiedTextType.Parameter:
                            // Parameter-typed values show the parameter label followed by the
                            // formatted parameter name.
                            val = MorphText.PropertyTypeParameter + ContractsUtil.ParameterName(par.Value.Value);
                            break;
                        case TypifiedTextType.List:
                            // List-typed values show the parameter-name label followed by the
                            // value formatted with ColumnName.
                            val = MorphText.PropertyTypeParameterName + ContractsUtil.ColumnName(par.Value.Value);
                            break;
                        case TypifiedTextType.Text:
                            // Text values show the empty-value marker for null or empty text;
                            // otherwise they show the text in angle brackets.
                            val=string.IsNullOrEmpty(par.Value.Value) ? MorphText.DocValueEmpty : par.Value.Value.InAngleBrackets();
                            break;
                    }
                    t.AddRow(par.ParameterName, val);
                }
                step.Items.Add(t);
            }
        }

        /// <summary>
        /// check if this item should have a result type
        /// </summary>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public static bool HasResultType(RetrieveCatalogItemType itemType)
        {
            // True for Dataset and File, and false for Url or any other value.
            return itemType.IsOneOf(RetrieveCatalogItemType.Dataset, RetrieveCatalogItemType.File);
        }

        /// <summary>
        /// infer the type of the item from the item which we get from the catalog
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static RetrieveCatalogItemType ItemTypeFromItem(CatalogItem item)
        {
            // The dataset flag is checked before the file flag, so an item flagged as both maps to
            // Dataset, and an item flagged as neither maps to Url.
            if (item.IsDatasetResult)
            {
                return RetrieveCatalogItemType.Dataset;
            }
            else if (item.IsFileResult)
            {
                return RetrieveCatalogItemType.File;
            }
            return RetrieveCatalogItemType.Url;
        }
    }
}
