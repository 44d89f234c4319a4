/*
 * Converts issue-related entities (system states, attachments, custom properties and issue space
 * settings) to and from XElement trees, choosing the handler by CLR type when writing and by
 * element name when reading. The static constructor fills two dictionaries with IssueMapper
 * instances, one keyed by exact type and one by XML element name, and registration rejects a
 * second mapper for either key. The public methods go through the private generic Serialize and
 * Deserialize, which find the mapper, check that it yields the requested base type and call its
 * delegate. Each serializer delegate builds a placeholder element that IssueMapper renames to the
 * registered name, so the element name alone identifies the subtype on reading. Helper methods
 * handle nested parameter-value lists, the settings entity and several board section item types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.Server.BusinessLogic.Boards.Metric;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.CSContracts.Util;
using System.Diagnostics.CodeAnalysis;
using Morph.Server.BusinessLogic.Boards.SpeedDial;
using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Boards.Serializer
{

    /// <summary>
    /// Mapper that serializes/deserializes IssueEntitys
    /// </summary>
    public static class IssueEntitySerializer
    {
        #region CoreCachingFacilities

        #region IssueMapperBase

        /// <summary>
        /// Provides access to Serialization operations for issue entities
        /// </summary>
        private abstract class IssueMapperBase
        {

            /// <summary>
            /// Gets the name of the XML element to write or match.
            /// </summary>
            public string XmlElementName
            {
                // Assigned only from the IssueMapper constructor. It is also the ReverseCache key,
                // so it must be unique across all registered mappers.
                get; protected set;
            }

            /// <summary>
            /// Gets the type that this mapper will convert to/from
            /// </summary>
            public abstract Type TypeKey
            {
                // Implemented as typeof(TResult) in IssueMapper. It is the ForwardCache key and is
                // used in the assignability checks of the generic Serialize and Deserialize.
                get;
            }

            /// <summary>
            /// Performs object serialization on the values
            /// </summary>
            /// <param name="result">The result to write.</param>
            public abstract XElement Serialize(object result);

            /// <summary>
            /// Deserializes the specified element.
            /// </summary>
            /// <param name="element">The element.</param>
            /// <returns>The deserialized object.</returns>
            public abstract object Deserialize(XElement element);
        }


        /// <summary>
        /// Adds the issue mapper.
        /// </summary>
        /// <param name="mapper">The mapper.</param>
        /// <exception cref="System.Exception"></exception>
        private static void RegisterIssueMapper(IssueMapperBase mapper)
        {
            // Both duplicate checks run before either Add, so a rejected mapper leaves both
            // dictionaries unchanged.
            if (mapper == null)
            {
                throw new ArgumentNullException(nameof(mapper));
            }
            // Registration happens inside the static constructor, so any exception thrown here
            // surfaces as a TypeInitializationException on every later use of
            // IssueEntitySerializer.
            if (ForwardCache.ContainsKey(mapper.TypeKey))
            {
                throw new Exception($@"Issue Mapper for type `{mapper.TypeKey}` is already registered");
            }
            if (ReverseCache.ContainsKey(mapper.XmlElementName))
            {
                throw new Exception(@"Issue Mapper for xml element name `" + mapper.XmlElementName + @"` is already registered");
            }
            // The two dictionaries are always written together, so every mapper is reachable both
            // by type for writing and by element name for reading.
            ForwardCache.Add(mapper.TypeKey, mapper);
            ReverseCache.Add(mapper.XmlElementName, mapper);
        }

        /// <summary>
        /// Deserializes the specified element.
        /// </summary>
        /// <typeparam name="TBaseItem">The type of the item.</typeparam>
        /// <param name="element">The element.</param>
        /// <returns>Section.</returns>
        /// <exception cref="System.Exception"></exception>
        private static TBaseItem Deserialize<TBaseItem>(XElement element)
            where TBaseItem : class
        {
            // Only the local name is compared, so the element's XML namespace plays no part in the
            // match. The element must be non-null because its Name is read first.
            if (!ReverseCache.TryGetValue(element.Name.LocalName, out var mapper))
            {
                throw new Exception($@"Issue Mapper for element `{element.Name.LocalName}` is not registered");
            }
            // Rejects an element whose mapper produces a type that is not TBaseItem or derived
            // from it, so a list read as attachments cannot be handed an object from another
            // entity family.
            if (!typeof(TBaseItem).IsAssignableFrom(mapper.TypeKey))
            {
                throw new Exception($@"Issue Mapper for element `{element.Name.LocalName}` does not deserialize to `{typeof(TBaseItem)}`");
            }
            // After the check above, the 'as' cast cannot fail on a non-null object; it yields
            // null only if the mapper's delegate itself returned null.
            return mapper.Deserialize(element) as TBaseItem;
        }

        /// <summary>
        /// Serializes the specified section.
        /// </summary>
        /// <typeparam name="TBaseItem">The typeparam name="TBaseItem".</typeparam>
        /// <param name="section">The section.</param>
        /// <returns>XElement.</returns>
        /// <exception cref="System.Exception"></exception>
        private static XElement Serialize<TBaseItem>(TBaseItem section)
        {
            // The lookup uses the exact runtime type, not TBaseItem or any base class, so a
            // subclass of a registered type is not found. GetType is called on section, so it must
            // be non-null.
            if (!ForwardCache.TryGetValue(section.GetType(), out var mapper))
            {
                throw new Exception($@"Issue Mapper for type `{section.GetType()}` is not registered");
            }
            // TBaseItem is inferred from the caller's static type, for example IssueSystemState in
            // SerializeSystemState. The check passes when the found type is TBaseItem or derives
            // from it.
            if (!typeof(TBaseItem).IsAssignableFrom(mapper.TypeKey))
            {
                throw new Exception($@"Issue Mapper for type `{section.GetType()}` does not serialize `{typeof(TBaseItem)}`");
            }
            // The returned element carries the registered name, for example SystemState_Active,
            // which IssueMapper.Serialize sets.
            return mapper.Serialize(section);
        }

        /// <summary>
        /// Registers the item mappers.
        /// </summary>
        private static void RegisterItemMappers()
        {
            // Each mapper pairs a serializer lambda with a deserializer lambda. The lambdas name
            // their output "_discard" because IssueMapper.Serialize replaces that name with the
            // first constructor argument.
            RegisterIssueMapper(new IssueMapper<IssueSystemState.SnoozedState>("SystemState_Snoozed",
                result =>
                {
                    var contextElement = new XElement("_discard");
                    // The "O" round-trip format keeps full tick precision and the kind marker, so
                    // the text of a UTC value ends in Z. A null date passes null on to
                    // AddNullableValueAttribute.
                    contextElement.AddNullableValueAttribute("RevivalDate", result.RevivalDateUTC?.ToString("O"));

                    return contextElement;
                },
                (XElement element) =>
                {
                    var item = new IssueSystemState.SnoozedState();
                    // When the helper returns a value, ToUniversalTime leaves a Utc-kind value
                    // unchanged and shifts a Local or Unspecified one from local time to UTC. When
                    // the helper returns null, the ?. keeps the property null.
                    item.RevivalDateUTC = element.GetXAttributeNullableDateTimeValue("RevivalDate")?.ToUniversalTime();
                    return item;
                })
            );

            RegisterIssueMapper(new IssueMapper<IssueSystemState.ActiveState>("SystemState_Active",
                result =>
                {
                    var contextElement = new XElement("_discard");
                    contextElement.AddNullableValueAttribute("AutoArchiveDate", result.AutoArchiveDateUTC?.ToString("O"));
                    return contextElement;
                },
                (XElement element) =>
                {
                    var item = new IssueSystemState.ActiveState();
                    // Uses the same normalisation as the snoozed state: ?. keeps a null date null,
                    // and ToUniversalTime converts non-UTC kinds.
                    item.AutoArchiveDateUTC = element.GetXAttributeNullableDateTimeValue("AutoArchiveDate")?.ToUniversalTime();
                    return item;
                })
            );

            // The archived state carries no data, so both directions use only the element name,
            // and reading always produces a fresh empty ArchivedState.
            RegisterIssueMapper(new IssueMapper<IssueSystemState.ArchivedState>("SystemState_Archived",
                result =>
                {
                    return new XElement("_discard");
                },
                (XElement element) =>
                {
                    return new IssueSystemState.ArchivedState();
                })
            );

            // Uses the type name as the element name and named methods instead of lambdas.
            // DeserializeIssueSpaceSettings and SerializeIssueSpaceSettings reach this mapper
            // through the generic dispatch.
            RegisterIssueMapper(new IssueMapper<IssueSpaceSettingsEntity>(nameof(IssueSpaceSettingsEntity), SerializeIssueSpaceSettingsEntity, DeserializeIssueSpaceSettingsEntity));

            RegisterIssueMapper(new IssueMapper<IssueAttachmentEntity.CatalogAssetReference>("IssueAttachment_CatalogItem",
                result =>
                {
                    // Scalar fields become attributes, and the parameter list becomes a nested
                    // ParameterValues child, which the deserializer looks up by that exact name.
                    var contextElement = new XElement("_discard",
                        XmlUtil.CreateAttribute("CatalogItemId", result.Id),
                        XmlUtil.CreateAttribute("UseNonDefaultParameters", result.UseNonDefaultParameters),
                        XmlUtil.CreateAttribute("PromptForParameters", result.PromptForParameters),
                        SerializeIssueAttachmentParameterValues(result.ParameterValues));

                    return contextElement;
                },
                (XElement element) =>
                {
                    // If the ParameterValues child is absent, Element returns null and the helper
                    // returns an empty list, so ParameterValues is never null after reading.
                    var item = new IssueAttachmentEntity.CatalogAssetReference()
                    {
                        Id = element.GetXAttributeGuidValue("CatalogItemId"),
                        UseNonDefaultParameters = element.GetXAttributeBoolValue("UseNonDefaultParameters"),
                        PromptForParameters = element.GetXAttributeBoolValue("PromptForParameters"),
                        ParameterValues = DeserializeIssueAttachmentParameterValue(element.Element("ParameterValues"))
                    };
                    return item;
                })
            );

            RegisterIssueMapper(new IssueMapper<IssueAttachmentEntity.FileReference>("IssueAttachment_File",
                result =>
                {
                    var contextElement = new XElement("_discard",
                        XmlUtil.CreateAttribute("Path", result.Path));

                    return contextElement;
                },
                (XElement element) =>
                {
                    // File and Folder references share this single-attribute layout and differ
                    // only in their element name.
                    var item = new IssueAttachmentEntity.FileReference()
                    {
                        Path = element.GetXAttributeValue("Path")
                    };
                    return item;
                })
            );

            RegisterIssueMapper(new IssueMapper<IssueAttachmentEntity.FolderReference>("IssueAttachment_Folder",
                result =>
                {
                    var contextElement = new XElement("_discard",
                        XmlUtil.CreateAttribute("Path", result.Path));

                    return contextElement;
                },
                (XElement element) =>
                {
                    var item = new IssueAttachmentEntity.FolderReference()
                    {
                        Path = element.GetXAttributeValue("Path")
                    };
                    return item;
                })
            );

            RegisterIssueMapper(new IssueMapper<IssueAttachmentEntity.WebLinkReference>("IssueAttachment_WebLink",
                result =>
                {
                    var contextElement = new XElement("_discard",
                        XmlUtil.CreateAttribute("Url", result.Url));
                    // Url is written through CreateAttribute and Text through
                    // AddNullableValueAttribute. On reading, both use GetXAttributeValue with
                    // default arguments.
                    contextElement.AddNullableValueAttribute("Text",result.Text);

                    return contextElement;
                },
                (XElement element) =>
                {
                    var item = new IssueAttachmentEntity.WebLinkReference()
                    {
                        Url = element.GetXAttributeValue("Url"),
                        Text =element.GetXAttributeValue("Text")
                    };
                    return item;
                })
            );
            
            // Uses the same layout as the catalog item reference, except that the GUID attribute
            // is named Id rather than CatalogItemId.
            RegisterIssueMapper(new IssueMapper<IssueAttachmentEntity.ServerTaskReference>("IssueAttachment_ServerTask",
                result =>
                {
                    var contextElement = new XElement("_discard",
                        XmlUtil.CreateAttribute("Id", result.Id),
                        XmlUtil.CreateAttribute("UseNonDefaultParameters", result.UseNonDefaultParameters),
                        XmlUtil.CreateAttribute("PromptForParameters", result.PromptForParameters),
                        SerializeIssueAttachmentParameterValues(result.ParameterValues));

                    return contextElement;
                },
                (XElement element) =>
                {
                    var item = new IssueAttachmentEntity.ServerTaskReference()
                    {
                        Id = element.GetXAttributeGuidValue("Id"),
                        UseNonDefaultParameters = element.GetXAttributeBoolValue("UseNonDefaultParameters"),
                        PromptForParameters = element.GetXAttributeBoolValue("PromptForParameters"),
                        ParameterValues = DeserializeIssueAttachmentParameterValue(element.Element("ParameterValues"))
                    };
                    return item;
                })
            );

            // Only one custom property kind is registered, so DeserializeCustomProperties accepts
            // only IssueCustomProperty_Text children; any other child name throws in Deserialize.
            RegisterIssueMapper(new IssueMapper<IssueCustomPropertyEntity.Text>("IssueCustomProperty_Text",
                result =>
                {
                    var contextElement = new XElement("_discard",
                        XmlUtil.CreateAttribute("Value", result.Value));
                    // Name is written with AddNullableValueAttribute, and the reader passes false
                    // as a second argument for it but not for Value.
                    contextElement.AddNullableValueAttribute("Name", result.Name);

                    return contextElement;
                },
                (XElement element) =>
                {
                    var item = new IssueCustomPropertyEntity.Text()
                    {
                        Name = element.GetXAttributeValue("Name", false),
                        Value = element.GetXAttributeValue("Value")
                    };
                    return item;
                })
            );


        }


        /// <summary>
        /// Reads the children of a ParameterValues element into typed parameter values, choosing
        /// the value class from the ValueTypeCode attribute.
        /// </summary>
        private static List<IssueAttachmentParameterValue> DeserializeIssueAttachmentParameterValue(XElement container)
        {
            var result = new List<IssueAttachmentParameterValue>();
            // A missing container yields an empty list rather than null.
            if (container == null)
            {
                return result;
            }

            // Iterates every child whatever its name, so elements other than Item are also read.
            foreach (var element in container.Elements())
            {
                var contents = element.GetXAttributeValue("Contents");
                var valueTypeCode = element.GetXAttributeValue("ValueTypeCode");
                IssueAttachmentParameterValue.ParameterValue typedResult;
                // The codes must match those written by SerializeIssueAttachmentParameterValues
                // exactly, and the comparison is case-sensitive. For Cell.Nothing the Contents
                // attribute is read but not used.
                switch (valueTypeCode)
                {
                    case "Cell.Text":
                        typedResult = new IssueAttachmentParameterValue.ParameterValue.CellTextValue()
                        {
                            TextContents = contents
                        };
                        break;
                    case "Cell.Nothing":
                        typedResult = new IssueAttachmentParameterValue.ParameterValue.CellNothingValue();
                        break;
                    case "RawText":
                        typedResult = new IssueAttachmentParameterValue.ParameterValue.RawTextValue()
                        {
                            Value = contents
                        };
                        break;
                    default:
                        // An unrecognised type code skips the entry instead of throwing, so three
                        // items with one unknown code come back as a list of two.
                        continue;
                }

                var param = new IssueAttachmentParameterValue
                {
                    Name = element.GetXAttributeValue("Name"),
                    Value = typedResult
                };
                result.Add(param);
            }
            return result;
        }

        /// <summary>
        /// Writes each parameter as an Item element carrying Name, Contents and ValueTypeCode
        /// attributes under a single ParameterValues container.
        /// </summary>
        private static XElement SerializeIssueAttachmentParameterValues(List<IssueAttachmentParameterValue> source)
        {

            var result = new XElement("ParameterValues");
            // A null list produces an empty ParameterValues element rather than no element.
            foreach (var mapping in source ?? new List<IssueAttachmentParameterValue>())
            {
                var params10Item = new XElement("Item");
                params10Item.AddNullableValueAttribute("Name", mapping.Name);
                switch (mapping.Value)
                {

                    case IssueAttachmentParameterValue.ParameterValue.CellTextValue typedValue:
                        params10Item.AddNullableValueAttribute("Contents", typedValue.TextContents);
                        params10Item.AddNullableValueAttribute("ValueTypeCode", "Cell.Text");
                        break;

                    // A null value is written as Cell.Nothing with empty Contents, so after a
                    // round trip it reads back as a CellNothingValue, not null.
                    case null:
                    case IssueAttachmentParameterValue.ParameterValue.CellNothingValue _:
                        params10Item.AddNullableValueAttribute("Contents", string.Empty);
                        params10Item.AddNullableValueAttribute("ValueTypeCode", "Cell.Nothing");
                        break;

                    case IssueAttachmentParameterValue.ParameterValue.RawTextValue typedValue:
                        params10Item.AddNullableValueAttribute("Contents", typedValue.Value);
                        params10Item.AddNullableValueAttribute("ValueTypeCode", "RawText");
                        break;

                    // Any other ParameterValue subtype throws. When reached from a mapper,
                    // IssueMapper.Serialize rewraps this with the attachment type's name.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                result.Add(params10Item);
            }

            return result;
        }

        /// <summary>
        /// Missing IssueTypes or IssueStates containers fall back to empty sequences through ?. and
        /// ??, so the settings come back with no entries instead of failing.
        /// </summary>
        private static IssueSpaceSettingsEntity DeserializeIssueSpaceSettingsEntity(XElement element)
        {
            var issueTypeElements = element
                                        .Element("IssueTypes")
                                        ?.Elements("IssueType") 
                                    ?? Enumerable.Empty<XElement>();

            var issueStateElements = element
                                        .Element("IssueStates")
                                        ?.Elements("IssueState")
                                    ?? Enumerable.Empty<XElement>();

            var item = new IssueSpaceSettingsEntity();
            foreach (var issueTypeElement in issueTypeElements)
            {
                // An issue type's Id is stored under the Code attribute, while an issue state's Id
                // uses Id; these names must stay in step with SerializeIssueSpaceSettingsEntity.
                var issueType = new IssueTypeEntity
                {
                    Id = issueTypeElement.GetXAttributeValue("Code"),
                    Label = issueTypeElement.GetXAttributeValue("Label"),
                    Icon = issueTypeElement.GetXAttributeValue("Icon")
                };
                // Entries are appended in document order, so the list order after reading matches
                // the order in which they were written.
                item.IssueTypes.Add(issueType);
            }

            foreach (var issueStateElement in issueStateElements)
            {
                var issueType = new IssueStateEntity
                {
                    Id = issueStateElement.GetXAttributeValue("Id"),
                    Label = issueStateElement.GetXAttributeValue("Label"),
                    Icon = issueStateElement.GetXAttributeValue("Icon")
                };
                item.IssueStates.Add(issueType);
            }

            return item;
        }

        /// <summary>
        /// Both container elements are always added, even when a list is empty.
        /// </summary>
        private static XElement SerializeIssueSpaceSettingsEntity(IssueSpaceSettingsEntity result)
        {
            var context = new XElement("_discard");
            var issueTypes = new XElement("IssueTypes");
            var issueStates = new XElement("IssueStates");
            foreach (var issueType in result.IssueTypes)
            {
                var issueTypeElement = new XElement("IssueType");
                issueTypeElement.AddNullableValueAttribute("Code", issueType.Id);
                issueTypeElement.AddNullableValueAttribute("Label", issueType?.Label);
                issueTypeElement.AddNullableValueAttribute("Icon", issueType?.Icon);
                issueTypes.Add(issueTypeElement);
            }
            context.Add(issueTypes);

            foreach (var issueState in result.IssueStates)
            {
                var issueStateElement = new XElement("IssueState");
                issueStateElement.AddNullableValueAttribute("Id", issueState.Id);
                issueStateElement.AddNullableValueAttribute("Label", issueState?.Label);
                issueStateElement.AddNullableValueAttribute("Icon", issueState?.Icon);
                issueStates.Add(issueStateElement);
            }
            context.Add(issueStates);

            return context;
        }

        /// <summary>
        /// Writes CatalogItemId only when it has a value. The matching reader uses the nullable
        /// GUID accessor for the same attribute.
        /// </summary>
        private static XElement SerializeMetricSectionItem(MetricSectionItem result)
        {
            var contextElement = new XElement("_discard");
            if (result.CatalogItemId.HasValue)
            {
                contextElement.Add(XmlUtil.CreateAttribute("CatalogItemId", result.CatalogItemId.Value));
            }
            return contextElement;
        }

        private static MetricSectionItem DeserializeMetricSectionItem(XElement element)
        {
            return new MetricSectionItem()
            {
                CatalogItemId = element.GetXAttributeNullableGuidValue("CatalogItemId")
            };
        }

        /// <summary>
        /// The placeholder item has no state, so it maps to an empty element, and the reader
        /// returns a new instance.
        /// </summary>
        private static XElement SerializePlaceholderItem(BoardSectionPlaceholderItem result)
        {
            return new XElement("_discard");
        }

        private static BoardSectionPlaceholderItem DeserializePlaceholderItem(XElement element)
        {
            return new BoardSectionPlaceholderItem();
        }

        private static XElement SerializeSpeedDialCatalogItem(SpeedDialCatalogItem source)
        {
            var context = new XElement("_discard");
            if (source.CatalogItemId.HasValue)
            {
                context.Add(XmlUtil.CreateAttribute("CatalogItemId", source.CatalogItemId.Value));
            }
            return context;
        }

        private static SpeedDialCatalogItem DeserializeSpeedDialCatalogItem(XElement source)
        {
            return new SpeedDialCatalogItem()
            {
                CatalogItemId = source.GetXAttributeNullableGuidValue("CatalogItemId")
            };
        }

        private static XElement SerializeSpeedDialServerPathItem(SpeedDialServerPathItem source)
        {
            var context = new XElement("_discard");
            if (source.ServerPath != null)
            {
                context.Add(XmlUtil.CreateAttribute("ServerPath", source.ServerPath));
            }

            // PathType is always written, unlike ServerPath. The reader passes ServerFolder as the
            // default argument to GetXAttributeEnumValue.
            context.Add(XmlUtil.CreateAttribute("PathType", source.PathType));
            return context;
        }

        private static SpeedDialServerPathItem DeserializeSpeedDialServerPathItem(XElement source)
        {
            return new SpeedDialServerPathItem()
            {
                ServerPath = source.GetXAttributeValue("ServerPath"),
                PathType = source.GetXAttributeEnumValue<SpeedDialServerPathType>("PathType", SpeedDialServerPathType.ServerFolder)
            };
        }

        /// <summary>
        /// Url and Label are each written only when non-null.
        /// </summary>
        private static XElement SerializeSpeedDialUrlItem(SpeedDialUrlItem source)
        {
            var context = new XElement("_discard");
            if (source.Url != null)
            {
                context.Add(XmlUtil.CreateAttribute("Url", source.Url));
            }
            if (source.Label != null)
            {
                context.Add(XmlUtil.CreateAttribute("Label", source.Label));
            }
            return context;
        }

        private static SpeedDialUrlItem DeserializeSpeedDialUrlItem(XElement source)
        {
            return new SpeedDialUrlItem()
            {
                Url = source.GetXAttributeValue("Url"),
                Label = source.GetXAttributeValue("Label")
            };
        }

        private static XElement SerializeSharedMemorySectionItem(SharedMemorySectionItem source)
        {
            var context = new XElement("_discard");
            if (source.DisplayName != null)
            {
                context.Add(XmlUtil.CreateAttribute("DisplayName", source.DisplayName));
            }
            if (source.SharedMemoryKey != null)
            {
                context.Add(XmlUtil.CreateAttribute("SharedMemoryKey", source.SharedMemoryKey ?? string.Empty));
            }

            if (source.FormatDefinition != null)
            {
                // nameof(source.FormatDefinition) evaluates to "FormatDefinition", the same child
                // name DeserializeSharedMemorySectionItem looks up as a literal. Renaming the
                // property would change the written name but not the name the reader searches for.
                context.Add(CatalogMapping.SerializeMetricFormat(source.FormatDefinition, nameof(source.FormatDefinition)));
            }

            return context;
        }

        private static SharedMemorySectionItem DeserializeSharedMemorySectionItem(XElement source)
        {
            var formatDefinitionElement = source.Element("FormatDefinition");
            // An absent FormatDefinition child yields a fresh CatalogMetricFormat, so
            // FormatDefinition is non-null after reading even if it was null when written.
            var formatDefinition = formatDefinitionElement != null
                                        ? CatalogMapping.DeserializeMetricFormat(formatDefinitionElement)
                                        : new CatalogMetricFormat();

            return new SharedMemorySectionItem()
            {
                DisplayName = source.GetXAttributeValue("DisplayName"),
                SharedMemoryKey = source.GetXAttributeValue("SharedMemoryKey"),
                FormatDefinition = formatDefinition
            };
        }

        #endregion

        #endregion

        /// <summary>
        /// The mappers keyed by the type they convert.
        /// </summary>
        private static readonly Dictionary<Type, IssueMapperBase> ForwardCache = new Dictionary<Type, IssueMapperBase>();
        /// <summary>
        /// The mappers keyed by the XML element name they match.
        /// </summary>
        private static readonly Dictionary<string, IssueMapperBase> ReverseCache = new Dictionary<string, IssueMapperBase>();

        /// <summary>
        /// Initializes the <see cref="IssueEntitySerializer"/> class.
        /// </summary>
        static IssueEntitySerializer()
        {
            // C# runs static field initializers before the static constructor body, so
            // ForwardCache and ReverseCache already exist here even though they are declared
            // further down. This runs once, on first use of the class.
            RegisterItemMappers();
        }

        public static IssueSystemState DeserializeSystemState(XElement payload)
        {
            // A null payload returns null here, whereas SerializeSystemState passes its argument
            // straight to Serialize, which calls GetType on it.
            if (payload == null)
            {
                return null;
            }
            // The payload's element name alone selects SystemState_Snoozed, SystemState_Active or
            // SystemState_Archived.
            return Deserialize<IssueSystemState>(payload);
        }
        public static XElement SerializeSystemState(IssueSystemState entitySystemState)
        {
            return Serialize(entitySystemState);
        }

        public static List<IssueAttachmentEntity> DeserializeAttachments(XElement element)
        {
            // Each child element is dispatched by its own name, and the container's name is never
            // checked. The element must be non-null, and the list keeps the children's document
            // order.
            var items = element.Elements()
                .Select(Deserialize<IssueAttachmentEntity>)
                .ToList();
            return items;
        }

        public static XElement SerializeAttachments(List<IssueAttachmentEntity> result)
        {
            var element = new XElement("Attachments");
            // A null list yields an empty Attachments element, and each entry is written under its
            // registered attachment name.
            foreach (var entry in result ?? new List<IssueAttachmentEntity>())
            {
                element.Add(Serialize(entry));
            }
            return element;
        }

        public static List<IssueCustomPropertyEntity> DeserializeCustomProperties(XElement element)
        {
            // Works like DeserializeAttachments: each child is dispatched by its own name and must
            // map to an IssueCustomPropertyEntity type.
            var items = element.Elements()
                .Select(Deserialize<IssueCustomPropertyEntity>)
                .ToList();
            return items;
        }

        public static XElement SerializeCustomProperties(List<IssueCustomPropertyEntity> result)
        {
            var element = new XElement("CustomProperties");
            // A null list yields an empty CustomProperties element.
            foreach (var entry in result ?? new List<IssueCustomPropertyEntity>())
            {
                element.Add(Serialize(entry));
            }
            return element;
        }

        /// <summary>
        /// Returns states first and types second, the same order in which
        /// SerializeIssueSpaceSettings takes its parameters.
        /// </summary>
        public static (List<IssueStateEntity>, List<IssueTypeEntity>) DeserializeIssueSpaceSettings(XElement parse)
        {
            // The parse element must be named IssueSpaceSettingsEntity, the name registered for
            // the settings mapper.
            var settings = Deserialize<IssueSpaceSettingsEntity>(parse);
            return (settings.IssueStates, settings.IssueTypes);
        }

        public static XElement SerializeIssueSpaceSettings(List<IssueStateEntity> entityIssueStates, List<IssueTypeEntity> entityIssueTypes)
        {
            // Wraps the two lists in a temporary settings entity so that the mapper keyed by
            // IssueSpaceSettingsEntity can write them.
            return Serialize(new IssueSpaceSettingsEntity()
            {
                IssueStates = entityIssueStates,
                IssueTypes = entityIssueTypes
            });
        }


        /// <summary>
        /// A delegate that serializes a typed value into an XML element
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="result">The result to write.</param>
        /// <returns>The populated xml element to be added to the stream</returns>
        private delegate XElement BoardDetailSerializer<in TResult>(TResult result);

        /// <summary>
        /// A delegate that deserializes an input xml element into the method response 
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="element">The element.</param>
        /// <returns>An object</returns>
        private delegate TResult BoardDetailDeserializer<out TResult>(XElement element);


        /// <summary>
        /// Provides for the definitions of the very many serialization routines for each object
        /// in the issue payload
        /// 
        /// The implementation uses a delegate method pair and a cache. New payload objects must be
        /// handled here.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        private class IssueMapper<TResult> : IssueMapperBase
        {
            /// <summary>
            /// Gets the serializer.
            /// </summary>
            /// <value>The serializer.</value>
            private BoardDetailSerializer<TResult> Serializer
            {
                // Get-only, so it can be set only in the constructor.
                get;
            }

            /// <summary>
            /// Gets the deserializer
            /// </summary>
            /// <value>The deserializer.</value>
            private BoardDetailDeserializer<TResult> Deserializer
            {
                get;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="IssueMapper{TResult}" /> class.
            /// </summary>
            /// <param name="xmlElementName">Name of the XML element name to map</param>
            /// <param name="serializer">The serializer.</param>
            /// <param name="deserializer">The deserializer.</param>
            public IssueMapper(string xmlElementName, BoardDetailSerializer<TResult> serializer,
                BoardDetailDeserializer<TResult> deserializer)
            {
                // Sets the base class's protected XmlElementName. Together with TypeKey, it forms
                // the pair of keys RegisterIssueMapper checks for duplicates.
                XmlElementName = xmlElementName;
                Serializer = serializer;
                Deserializer = deserializer;
            }


            /// <summary>
            /// Serializes the result to an XML element.
            /// </summary>
            /// <param name="result">The result.</param>
            /// <returns>XElement.</returns>
            /// <exception cref="System.Exception">Failed to serialize Issue Result of type `{typeof(TResult)}`</exception>
            public override XElement Serialize(object result)
            {
                TResult typedResult;
                // When reached through the generic Serialize, this mapper was found by the value's
                // exact runtime type, which equals TResult, so the test passes. Null is returned
                // only when some other object is passed in directly.
                if (result is TResult discardTypedResult)
                {
                    typedResult = discardTypedResult;
                }
                else
                {
                    return null;
                }

                try
                {
                    // The delegate's element is renamed here, so whatever placeholder name it used
                    // never appears in the output.
                    var element = Serializer(typedResult);
                    element.Name = XmlElementName;
                    return element;
                }
                catch (Exception e)
                {
                    // Any failure in the delegate, including a null element when Name is set, is
                    // rethrown with TResult's name and the original exception as InnerException.
                    throw new Exception($@"Failed to serialize Issue Result of type `{typeof(TResult)}`", e);
                }
            }
 
            /// <summary>
            /// Gets the type that this mapper will convert to/from
            /// </summary>
            public override Type TypeKey
            {
                // Serves as the ForwardCache key, which the generic Serialize matches exactly
                // against GetType().
                get { return typeof(TResult); }
            }

            /// <summary>
            /// Deserializes an xml element.
            /// </summary>
            /// <param name="element">The element.</param>
            /// <returns>An object</returns>
            public override object Deserialize(XElement element)
            {
                // Unlike Serialize, exceptions from the deserializer delegate propagate unwrapped.
                // The element name is not checked here, because the caller already matched it
                // through ReverseCache.
                return Deserializer(element);
            }
        }

    }
}
