/*
 * Turns a failure while converting a server job's XML between versions into an exception that
 * names the job and both versions.
 */
using System;
using System.Xml.Linq;
using Morph.Scheduler.Converter;
using Morph.Server.FSLogic.Helpers;

namespace Morph.Server.FSLogic.Converters
{
    [Serializable]
    public class ServerJobConvertationPipeline : JobBaseConvertationPipeline
    {
        public override void HandleError(XElement rootXml, Exception ex, int ver, int activeVersion)
        {
            string jobId = Helper.xValueOrEmptyString(rootXml.Element(XName.Get("ID")));
            // Only the inner exception's Message is copied; the original exception is not
            // attached.
            throw new Exception(string.Format("Unable to convert server job '{0}' version {1} into {2}: {3}", jobId, ver, activeVersion, ex.Message));
        }
    }
}
