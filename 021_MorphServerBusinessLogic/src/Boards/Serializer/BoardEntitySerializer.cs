/*
 * Converts board sections, and the items inside them, to and from XML by dispatching each object
 * to a mapper registered for its exact runtime type, and each element to a mapper registered for
 * its element name. The static constructor fills two lookup tables, one per direction, before any
 * public method runs. SerializeSections wraps every section's element in a root "Sections"
 * element. DeserializeSections parses the text and turns each child element back into a section,
 * regardless of the root's name. The generic Serialize and Deserialize helpers also check that the
 * mapper's type fits the requested base type.
 */
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Boards.FileManager;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Boards.Metric;
using Morph.Server.BusinessLogic.Boards.SpeedDial;
using Morph.Server.BusinessLogic.Boards.Tableau;
using Morph.Server.BusinessLogic.Boards.Table;
using Morph.Server.BusinessLogic.Boards.Tasks;
using Morph.Server.BusinessLogic.Boards.Text;

using System.Collections.Generic;
using System;
using System.Xml.Linq;

namespace Morph.Server.BusinessLogic.Boards.Serializer
{
    public static partial class BoardEntitySerializer
    {
        /// <summary>
        /// Keyed by the exact runtime type, so a subclass of a registered type has no mapper unless
        /// it is registered itself.
        /// </summary>
        private static readonly Dictionary<Type, BoardMapperBase> ForwardCache;
        /// <summary>
        /// Keyed by the element's local name, which must be unique across sections and items
        /// because both share this one table.
        /// </summary>
        private static readonly Dictionary<string, BoardMapperBase> ReverseCache;

        static BoardEntitySerializer()
        {
            ForwardCache = new Dictionary<Type, BoardMapperBase>();
            ReverseCache = new Dictionary<string, BoardMapperBase>();

            // Both tables are filled only here, during type initialization, and are only read
            // afterwards.
            RegisterSectionMappers();
            RegisterItemMappers();
        }

        private static void RegisterBoardMapper(BoardMapperBase mapper)
        {
            if (mapper == null)
                throw new ArgumentNullException(nameof(mapper));

            // A duplicate type or element name throws inside the static constructor, which makes
            // every later use of the class fail with a type initialization error.
            if (ForwardCache.ContainsKey(mapper.TypeKey))
                throw new Exception($"Board Mapper for type `{mapper.TypeKey}` is already registered");

            if (ReverseCache.ContainsKey(mapper.XmlElementName))
                throw new Exception("Board Mapper for xml element name `" + mapper.XmlElementName + "` is already registered");

            ForwardCache.Add(mapper.TypeKey, mapper);
            ReverseCache.Add(mapper.XmlElementName, mapper);
        }

        public static XElement SerializeSections(IEnumerable<BoardSection> sections)
        {
            var element = new XElement("Sections");

            // A null sequence yields an empty "Sections" element rather than an exception.
            foreach (var section in sections ?? new List<BoardSection>())
            {
                element.Add(Serialize(section));
            }

            return element;
        }

        public static IEnumerable<BoardSection> DeserializeSections(string data)
        {
            // Null or empty text yields an empty list; malformed XML makes XElement.Parse throw.
            if (string.IsNullOrEmpty(data))
                return new List<BoardSection>();

            var element = XElement.Parse(data);

            return DeserializeSections(element);
        }

        public static IEnumerable<BoardSection> DeserializeSections(XElement element)
        {
            var result = new List<BoardSection>();

            // Every child element must name a registered section mapper, or the whole call throws.
            foreach (var sectionElement in element.Elements())
            {
                result.Add(Deserialize<BoardSection>(sectionElement));
            }

            return result;
        }

        private static TBaseItem Deserialize<TBaseItem>(XElement element) where TBaseItem : class
        {
            if (!ReverseCache.TryGetValue(element.Name.LocalName, out var mapper))
            {
                throw new Exception("Board Mapper for element `" + element.Name.LocalName + "` is not registered");
            }

            // Rejects an element whose mapper produces some other type, for example an item
            // element placed directly among the sections.
            if (!typeof(TBaseItem).IsAssignableFrom(mapper.TypeKey))
            {
                throw new Exception($"Board Mapper for element `{element.Name.LocalName}` does not deserialize to `{typeof(TBaseItem)}`");
            }

            return (TBaseItem) mapper.Deserialize(element);
        }

        private static XElement Serialize<TBaseItem>(TBaseItem section)
        {
            // Uses the runtime type rather than TBaseItem, so the concrete type's mapper is always
            // the one chosen.
            if (!ForwardCache.TryGetValue(section.GetType(), out var mapper))
            {
                throw new Exception($"Board Mapper for type `{section.GetType()}` is not registered");
            }

            if (!typeof(TBaseItem).IsAssignableFrom(mapper.TypeKey))
            {
                throw new Exception($"Board Mapper for type `{section.GetType()}` does not serialize `{typeof(TBaseItem)}`");
            }

            return mapper.Serialize(section);
        }
    }
}
