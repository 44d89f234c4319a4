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

        /// <summary>
        /// Stricter than DataOrFailIfAnyPropertyIsNull: it also fails on an empty text and on a
        /// value property that holds the default of its type (a zero id or version, a default
        /// time stamp), which a section that is built from an event never has.
        /// </summary>
        public static T DataOrFailIfAnyPropertyIsNotValid<T>(this T data) where T : class
        {
            data.DataOrFailIfAnyPropertyIsNull();
            var notValid = typeof(T).GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0)
                .FirstOrDefault(p => p.GetValue(data) switch
                {
                    string text => string.IsNullOrWhiteSpace(text),
                    { } value when p.PropertyType.IsValueType => value.Equals(Activator.CreateInstance(p.PropertyType)),
                    _ => false
                });
            if (notValid != null)
            {
                throw new InvalidOperationException($"The journal section {typeof(T).Name} has no valid value for {notValid.Name}.");
            }
            return data;
        }
    }
}
