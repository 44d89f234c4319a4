/*
 * Stores one attachment that can be a server file path, a server folder path, a web link, a
 * catalog asset with parameters, or a server task with parameters; Type chooses which of these is
 * active. Every member is created by its field initializer, so switching Type needs no setup.
 * Validation, column and parameter collection, Read, Save and DisplayName each switch on Type and
 * touch only the active member or pair, while Clone copies every member. Because Save writes only
 * the active part, values held in inactive members survive in memory and in clones but not a save
 * and reload.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Actions
{
    public class IssueAttachmentDefinition : IXmlPersistable
    {
        /// <summary>
        /// Left at the enum's default value by the parameterless constructor; Read sets ServerFile
        /// when the attribute is missing.
        /// </summary>
        private IssueAttachmentType _type;
        /// <summary>
        /// The path, folder and link members all start as text-kind typified values.
        /// </summary>
        private TypifiedText _serverFilePath = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText _serverFolderPath = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText _url = new TypifiedText(TypifiedTextType.Text);
        private CatalogAssetDefinition _asset = new CatalogAssetDefinition();
        private CatalogParameterCollection _assetParameters = new CatalogParameterCollection();
        private MorphServerTask _serverTask = new MorphServerTask();
        private MorphServerTaskParameterCollection _serverTaskParameters = new MorphServerTaskParameterCollection();

        public IssueAttachmentDefinition()
        {
        }

        public IssueAttachmentDefinition(IssueAttachmentType type)
        {
            Type = type;
        }

        #region Properties

        public IssueAttachmentType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public TypifiedText ServerFilePath
        {
            get { return _serverFilePath; }
            set { _serverFilePath = value; }
        }

        public TypifiedText ServerFolderPath
        {
            get { return _serverFolderPath; }
            set { _serverFolderPath = value; }
        }

        public TypifiedText Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public CatalogAssetDefinition Asset
        {
            get { return _asset; }
            set { _asset = value; }
        }

        public CatalogParameterCollection AssetParameters
        {
            get { return _assetParameters; }
            set { _assetParameters = value; }
        }

        public MorphServerTask ServerTask
        {
            get { return _serverTask; }
            set { _serverTask = value; }
        }

        public MorphServerTaskParameterCollection ServerTaskParameters
        {
            get { return _serverTaskParameters; }
            set { _serverTaskParameters = value; }
        }

        #endregion

        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            // Only the active kind is validated; a Type outside the five handled cases adds no
            // errors. The three text kinds are checked with the same flag set to true, and the
            // asset and task kinds also validate their parameter collections.
            switch (Type)
            {
                case IssueAttachmentType.ServerFile:
                    ServerFilePath.ValidateProperties(res, dw.alr(14752579), true, parameters, metaDataset);
                    break;
                case IssueAttachmentType.ServerFolder:
                    ServerFolderPath.ValidateProperties(res, dw.alr(14807176), true, parameters, metaDataset);
                    break;
                case IssueAttachmentType.WebLink:
                    Url.ValidateProperties(res, dw.alr(14749018), true, parameters, metaDataset);
                    break;
                case IssueAttachmentType.CatalogAsset:
                    Asset.ValidateProperties(res, dw.alr(14807198), parameters, metaDataset);
                    AssetParameters.ValidateProperties(res, parameters, metaDataset);
                    break;
                case IssueAttachmentType.ServerTask:
                    ServerTask.ValidateProperties(res);
                    ServerTaskParameters.ValidateProperties(res);
                    break;
            }
        }

        public void CollectColumnNames(List<string> names)
        {
            // Appends names from the active kind only, so columns referenced by inactive members
            // are not reported; the caller's list is added to and nothing here removes duplicates.
            switch (Type)
            {
                case IssueAttachmentType.ServerFile:
                    ServerFilePath.CollectColumnNames(names);
                    break;
                case IssueAttachmentType.ServerFolder:
                    ServerFolderPath.CollectColumnNames(names);
                    break;
                case IssueAttachmentType.WebLink:
                    Url.CollectColumnNames(names);
                    break;
                case IssueAttachmentType.CatalogAsset:
                    Asset.CollectColumnNames(names);
                    AssetParameters.CollectColumnNames(names);
                    break;
                case IssueAttachmentType.ServerTask:
                    ServerTask.CollectColumnNames(names);
                    ServerTaskParameters.CollectColumnNames(names);
                    break;
            }
        }

        public void CollectParameterNames(List<string> names)
        {
            // Same dispatch as CollectColumnNames, for parameter names.
            switch (Type)
            {
                case IssueAttachmentType.ServerFile:
                    ServerFilePath.CollectParameterNames(names);
                    break;
                case IssueAttachmentType.ServerFolder:
                    ServerFolderPath.CollectParameterNames(names);
                    break;
                case IssueAttachmentType.WebLink:
                    Url.CollectParameterNames(names);
                    break;
                case IssueAttachmentType.CatalogAsset:
                    Asset.CollectParameterNames(names);
                    AssetParameters.CollectParameterNames(names);
                    break;
                case IssueAttachmentType.ServerTask:
                    ServerTask.CollectParameterNames(names);
                    ServerTaskParameters.CollectParameterNames(names);
                    break;
            }
        }

        public void Read(XElement data)
        {
            // A missing type attribute gives ServerFile. Only the active kind's elements are read;
            // other members keep their current values, which for a fresh instance are the field
            // initializers.
            Type = XmlUtil.GetXAttributeEnumValue<IssueAttachmentType>(data, dw.alr(14769692), IssueAttachmentType.ServerFile);
            switch (Type)
            {
                case IssueAttachmentType.ServerFile:
                    ServerFilePath.Read(data.Element(dw.alr(14752871)));
                    break;
                case IssueAttachmentType.ServerFolder:
                    ServerFolderPath.Read(data.Element(dw.alr(14807274)));
                    break;
                case IssueAttachmentType.WebLink:
                    Url.Read(data.Element(dw.alr(14749153)));
                    break;
                case IssueAttachmentType.CatalogAsset:
                    Asset.Read(data.Element(dw.alr(14807198)));
                    AssetParameters.Read(data.Element(dw.alr(14769545)));
                    break;
                case IssueAttachmentType.ServerTask:
                    ServerTask.Read(data.Element(dw.alr(14807233)));
                    ServerTaskParameters.Read(data.Element(dw.alr(14807250)));
                    break;
            }
        }

        public XElement Save(string name)
        {
            // The type attribute is always written; child elements are added only for the active
            // kind, using the same element keys as Read, and a Type outside the handled cases
            // yields an element with just the attribute.
            var res = new XElement(name, XmlUtil.CreateAttribute(dw.alr(14769692), Type));
            switch (Type)
            {
                case IssueAttachmentType.ServerFile:
                    res.Add(ServerFilePath.Save(dw.alr(14752871)));
                    break;
                case IssueAttachmentType.ServerFolder:
                    res.Add(ServerFolderPath.Save(dw.alr(14807274)));
                    break;
                case IssueAttachmentType.WebLink:
                    res.Add(Url.Save(dw.alr(14749153)));
                    break;
                case IssueAttachmentType.CatalogAsset:
                    // Asset and its parameters go in as two sibling child elements, matching the
                    // two separate lookups in Read.
                    res.Add(Asset.Save(dw.alr(14807198)), AssetParameters.Save(dw.alr(14769545)));
                    break;
                case IssueAttachmentType.ServerTask:
                    res.Add(ServerTask.Save(dw.alr(14807233)), ServerTaskParameters.Save(dw.alr(14807250)));
                    break;
            }
            return res;
        }

        public IssueAttachmentDefinition Clone()
        {
            // Copies all eight members whatever the Type, each through its own Clone, so changing
            // the copy's Type later still finds the values of the other kinds.
            return new IssueAttachmentDefinition
            {
                Type = Type,
                ServerFilePath = ServerFilePath.Clone(),
                ServerFolderPath = ServerFolderPath.Clone(),
                Url = Url.Clone(),
                Asset = Asset.Clone(),
                AssetParameters = AssetParameters.Clone(),
                ServerTask = ServerTask.Clone(),
                ServerTaskParameters = ServerTaskParameters.Clone()
            };
        }

        public string DisplayName
        {
            get
            {
                // The three text kinds format with the same pair of arguments and the flag false;
                // the asset passes one argument, the task uses its own ToString, and any other
                // Type gives an empty string.
                switch (Type)
                {
                    case IssueAttachmentType.ServerFile:
                        return ServerFilePath.ToString(dw.alr(14762404), dw.alr(14764031), false);
                    case IssueAttachmentType.ServerFolder:
                        return ServerFolderPath.ToString(dw.alr(14762404), dw.alr(14764031), false);
                    case IssueAttachmentType.WebLink:
                        return Url.ToString(dw.alr(14762404), dw.alr(14764031), false);
                    case IssueAttachmentType.CatalogAsset:
                        return Asset.ToString(dw.alr(14762404));
                    case IssueAttachmentType.ServerTask:
                        return ServerTask.ToString();
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
