/*
 * Two F# function objects for building authentication XML. One appends each element it receives to
 * a parent element fixed at construction; the other turns a space authentication entry into XML
 * with a cryptor captured at construction. Feeding the serializer's output into the appender
 * builds the parent list one entry at a time.
 */
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models.Spaces;

namespace App.Connectors
{
    internal static class AuthenticationXmlHelpers
    {
        internal sealed class AuthListAppender : FSharpFunc<XElement, Unit>
        {
            public XElement configuredAuthList;

            internal AuthListAppender(XElement configuredAuthList)
            {
                this.configuredAuthList = configuredAuthList;
            }

            public override Unit Invoke(XElement content)
            {
                configuredAuthList.Add(content);
                // Null is F#'s unit value, so the call's only effect is the element added to the
                // shared parent.
                return null;
            }
        }

        internal sealed class AuthenticationSerializer : FSharpFunc<SpaceAuthentication, XElement>
        {
            public ICryptor cryptor;

            internal AuthenticationSerializer(ICryptor cryptor)
            {
                this.cryptor = cryptor;
            }

            public override XElement Invoke(SpaceAuthentication c)
            {
                return c.ToXml(cryptor);
            }
        }
    }
}
