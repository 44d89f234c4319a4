using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The task file of a server task: the scheduler's job with the task group, the simultaneous runs and
    /// the trigger configurations (in the form the trigger reader reads) added to its root.
    /// </summary>
    public partial class ServerJob : IXmlPersistedJob
    {
        public XDocument ToXml()
        {
            var doc = XmlSerialize();
            var root = doc.Root;
            if (Group != null)
            {
                root.Add(new XElement(XName.Get("Group"), Group.Value.name));
            }
            if (SimultaneousRuns is NoMoreThan noMoreThan)
            {
                root.Add(new XElement(XName.Get("SimultaneousRuns"), noMoreThan.count));
            }
            root.Add(new XElement(XName.Get("Triggers"), triggers.Select(NotificationSourceConfigurationReader.ToXml)));
            return doc;
        }

        /// <summary>
        /// A trigger of a type the reader does not know is left out of the task.
        /// </summary>
        public void LoadXml(XDocument doc)
        {
            LoadJobXml(doc);
            var root = doc.Root;
            Group = JobGroupName.NewFromNullableString((string)root.Element(XName.Get("Group")));
            var simultaneousRuns = root.Element(XName.Get("SimultaneousRuns"));
            SimultaneousRuns = simultaneousRuns == null ? SimultaneousRuns.Unlimited : SimultaneousRuns.NewNoMoreThan(XmlConvert.ToInt32(simultaneousRuns.Value));
            var owner = TriggerOwner.NewJob(ID);
            triggers = (root.Element(XName.Get("Triggers"))?.Elements() ?? Enumerable.Empty<XElement>())
                .Select(x => NotificationSourceConfigurationReader.Instance.ReadFromXml(x, owner))
                .OfType<TriggerReadResult.KnownConfiguration>()
                .Select(x => x.Item)
                .ToArray();
        }
    }
}
