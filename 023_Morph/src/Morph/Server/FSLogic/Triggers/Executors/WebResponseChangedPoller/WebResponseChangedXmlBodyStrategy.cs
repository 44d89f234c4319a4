/*
 * Holds the settings of a body-part poll strategy that selects part of an XML response body with
 * an XPath expression.
 */
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.XPath;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class WebResponseChangedXmlBodyStrategy : WebResponseChangedBodyPartStrategy
    {
        internal string xPath;

        /// <summary>
        /// Shared by all instances and starts as null, the default for a reference type.
        /// </summary>
        internal static XmlReaderSettings settings = default;
    }
}
