/*
 * Three stateless F# function objects for thumbprint XML. One wraps a string in a Thumbprint
 * element, one keeps strings that are not blank, and one reads an element's text back. Each has
 * one Shared instance that callers reuse instead of allocating a new one.
 */
using System;
using System.Xml.Linq;

namespace App.Connectors {
    internal static class ThumbprintXml {
        [Serializable]
        internal sealed class ThumbprintToElement : global::Microsoft.FSharp.Core.FSharpFunc<string, XElement> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ThumbprintToElement() { }

            public override XElement Invoke(string thumbprint) {
                return new XElement(XName.Get("Thumbprint"), thumbprint);
            }

            internal static readonly global::App.Connectors.ThumbprintXml.ThumbprintToElement Shared = new ThumbprintToElement();
        }

        [Serializable]
        internal sealed class NonBlankFilter : global::Microsoft.FSharp.Core.FSharpFunc<string, bool> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal NonBlankFilter() { }

            public override bool Invoke(string x) {
                // Null, empty and whitespace-only strings are all rejected alike.
                return !string.IsNullOrWhiteSpace(x);
            }

            internal static readonly global::App.Connectors.ThumbprintXml.NonBlankFilter Shared = new NonBlankFilter();
        }

        [Serializable]
        internal sealed class ElementToText : global::Microsoft.FSharp.Core.FSharpFunc<XElement, string> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ElementToText() { }

            public override string Invoke(XElement element) {
                // Value joins the text of the element and all its descendants, so nested children
                // add their text too.
                return element.Value;
            }

            internal static readonly global::App.Connectors.ThumbprintXml.ElementToText Shared = new ElementToText();
        }
    }
}
