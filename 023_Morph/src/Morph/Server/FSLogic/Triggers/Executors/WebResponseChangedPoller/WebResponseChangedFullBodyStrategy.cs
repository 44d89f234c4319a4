/*
 * Holds the settings of a poll strategy that watches the whole response body: which kind of change
 * to react to, plus a static byte buffer shared by every instance.
 */
using System;
using System.Net.Http;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models;
using TriggerFilters = Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using System.Xml.XPath;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class WebResponseChangedFullBodyStrategy : WebResponseChangedStrategy
    {
        internal TriggerFilters.ChangeType changeType;

        internal static byte[] emptyCheckBuffer;
    }
}
