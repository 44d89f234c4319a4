/*
 * Defines the mapper objects held in the serializer's lookup tables: a non-generic base class that
 * the tables store, and a generic mapper that wraps a pair of typed serialize and deserialize
 * delegates. The generic mapper derives its type key from its type argument, gives the
 * serializer's output element its registered name, and wraps serialization failures with the type
 * involved.
 */
using System;
using System.Xml.Linq;

namespace Morph.Server.BusinessLogic.Boards.Serializer
{
    public static partial class BoardEntitySerializer
    {
        /// <summary>
        /// The lookup tables store this non-generic base, so mappers for different item types can
        /// share one dictionary.
        /// </summary>
        private abstract class BoardMapperBase
        {
            public abstract Type TypeKey { get; }
            public string XmlElementName { get; protected set; }

            public abstract XElement Serialize(object result);
            public abstract object Deserialize(XElement element);
        }

        /// <summary>
        /// The "in" and "out" variance lets a delegate for a base type be used where a delegate for
        /// a derived type is expected, and the other way round for the deserializer.
        /// </summary>
        private delegate XElement BoardDetailSerializer<in TResult>(TResult result);

        private delegate TResult BoardDetailDeserializer<out TResult>(XElement element);

        private class BoardMapper<TResult> : BoardMapperBase
        {
            private BoardDetailSerializer<TResult> Serializer { get; }
            private BoardDetailDeserializer<TResult> Deserializer { get; }

            public BoardMapper(string xmlElementName, BoardDetailSerializer<TResult> serializer, BoardDetailDeserializer<TResult> deserializer)
            {
                XmlElementName = xmlElementName;
                Serializer = serializer;
                Deserializer = deserializer;
            }

            public override XElement Serialize(object result)
            {
                // An object of any other type gives null instead of an exception.
                if (result is not TResult typedResult)
                {
                    return null;
                }

                try
                {
                    var element = Serializer(typedResult);
                    // Renaming the element here is why every serializer can build its element
                    // under a placeholder name.
                    element.Name = XmlElementName;
                    return element;
                }
                catch (Exception ex)
                {
                    // Any failure in the typed serializer is rethrown with TResult in the message
                    // and the original exception kept as the inner exception.
                    throw new Exception($"Failed to serialize Catalog Result of type `{typeof(TResult)}`", ex);
                }
            }

            public override Type TypeKey => typeof(TResult);

            public override object Deserialize(XElement element)
            {
                // Unlike Serialize, exceptions from the deserializer pass through without being
                // wrapped.
                return Deserializer(element);
            }
        }
    }
}
