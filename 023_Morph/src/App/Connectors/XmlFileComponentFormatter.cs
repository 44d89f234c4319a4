/*
 * Writes XmlFileComponent entries into a StringBuilder as "name EQ value SP " fragments, and
 * provides a selector that returns a component's name. The appender keeps a reference to the
 * caller's builder, so calling it once per component adds fragments to the same builder in call
 * order.
 */
using System;
using System.Text;
using System.Xml.XPath;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.SpaceConfigConversion;

namespace App.Connectors
{
    internal static class XmlFileComponentFormatter
    {
        /// <summary>
        /// For name "a" and value "1" this appends "a EQ 1 SP ". A null value appends "a EQ  SP ",
        /// with two spaces between EQ and SP.
        /// </summary>
        internal static void AppendFileComponentField(StringBuilder s, string name, string value)
        {
            _ = s.Append(name).Append(" EQ ");
            if (value == null){ _ = s.Append(String.Empty); }else { _ = s.Append(value); }

            _ = s.Append(" SP ");
        }

        [Serializable]
        internal sealed class XmlFileComponentAppender : FSharpFunc<XmlFileComponent, Unit>
        {
            public StringBuilder Builder;

            internal XmlFileComponentAppender(StringBuilder sb)
            {
                this.Builder = sb;
            }

            public override Unit Invoke(XmlFileComponent x)
            {
                AppendFileComponentField(Builder, x.fmu, x.fmv);
                // F# represents the unit value as null, so this is the function's unit result.
                return null;
            }
        }

        [Serializable]
        internal sealed class XmlFileComponentNameSelector : FSharpFunc<XmlFileComponent, string>
        {
            internal static readonly XmlFileComponentNameSelector Instance = new XmlFileComponentNameSelector();

            public override string Invoke(XmlFileComponent x)
            {
                return x.fmu;
            }
        }
    }
}
