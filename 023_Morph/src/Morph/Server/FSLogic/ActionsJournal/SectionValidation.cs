using System;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.ActionsJournal
{
    /// <summary>
    /// The check the journal serializers put on each section they build before it is written.
    /// </summary>
    public static class SectionValidation
    {
        /// <summary>
        /// Gives the section back, or fails when one of its properties that is not an option holds
        /// null (an option property may be None: the serializers build sections with None in them,
        /// the initiator's user role among them).
        /// </summary>
        public static T DataOrFailIfAnyPropertyIsNull<T>(this T data) where T : class
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            var nullProperty = typeof(T).GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0)
                .Where(p => !(p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(FSharpOption<>)))
                .FirstOrDefault(p => p.GetValue(data) == null);
            if (nullProperty != null)
            {
                throw new InvalidOperationException($"The journal section {typeof(T).Name} has no value for {nullProperty.Name}.");
            }
            return data;
        }
    }
}
