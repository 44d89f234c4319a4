using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The task file of a server task: the scheduler's job with the task group, the run time limit, the
    /// retry rule, the diagnostic log, the simultaneous runs, the owner and the trigger configurations (each
    /// in the XML form its own type writes and reads) added to its root.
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
            root.Add(new XElement(XName.Get("RunTimeLimit"), TaskRunTimeLimit.XmlSerialize()));
            root.Add(new XElement(XName.Get("RetryOnFailure"), RetryOnFailure.XmlSerialize()));
            root.Add(DiagnosticLog.ToXml("DiagnosticLog"));
            if (Owner != null)
            {
                root.Add(new XElement(XName.Get("Owner"), new XAttribute(XName.Get("UserId"), Owner.Value.UserId.AsString()),
                    new XAttribute(XName.Get("UserName"), Owner.Value.UserName.AsString()), new XAttribute(XName.Get("DisplayName"), Owner.Value.DisplayName)));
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
            TaskRunTimeLimit = ReadRunTimeLimit(root.Element(XName.Get("RunTimeLimit"))?.Elements().FirstOrDefault());
            RetryOnFailure = ReadRetryOnFailure(root.Element(XName.Get("RetryOnFailure"))?.Elements().FirstOrDefault());
            DiagnosticLog = DiagnosticLog.NewFromXml(root.Element(XName.Get("DiagnosticLog")));
            var owner = root.Element(XName.Get("Owner"));
            Owner = owner == null
                ? FSharpOption<OwnerRef>.None
                : FSharpOption<OwnerRef>.Some(new OwnerRef(UserId.FromString((string)owner.Attribute("UserId")), UserName.FromString((string)owner.Attribute("UserName")),
                    (string)owner.Attribute("DisplayName")));
            var simultaneousRuns = root.Element(XName.Get("SimultaneousRuns"));
            SimultaneousRuns = simultaneousRuns == null ? SimultaneousRuns.Unlimited : SimultaneousRuns.NewNoMoreThan(XmlConvert.ToInt32(simultaneousRuns.Value));
            var triggerOwner = TriggerOwner.NewJob(ID);
            triggers = (root.Element(XName.Get("Triggers"))?.Elements() ?? Enumerable.Empty<XElement>())
                .Select(x => NotificationSourceConfigurationReader.Instance.ReadFromXml(x, triggerOwner))
                .OfType<TriggerReadResult.KnownConfiguration>()
                .Select(x => x.Item)
                .ToArray();
        }

        /// <summary>
        /// A task file without the element reads as no limit.
        /// </summary>
        private static TaskRunTimeLimitBase ReadRunTimeLimit(XElement limit) => limit?.Name.LocalName switch
        {
            null or "NoLimit" => new TaskRunTimeNoLimit(),
            "CancelAfter" => new TaskRunTimeCancelAfter(TaskTimeSpan.NewFromXml(limit.Elements().FirstOrDefault())),
            "FailAfter" => new TaskRunTimeFailAfter(TaskTimeSpan.NewFromXml(limit.Elements().FirstOrDefault())),
            _ => throw new System.FormatException("Unknown run time limit " + limit.Name.LocalName),
        };

        /// <summary>
        /// A task file without the element reads as no retry.
        /// </summary>
        private static TaskRetryOnFailureBase ReadRetryOnFailure(XElement retry) => retry?.Name.LocalName switch
        {
            null or "NoRetry" => new NoRetry(),
            "NTimesEqualIntervalRetry" => new NTimesEqualIntervalRetry(XmlConvert.ToInt32((string)retry.Attribute("RetryTimes")),
                TaskTimeSpan.NewFromXml(retry.Elements().FirstOrDefault())),
            _ => throw new System.FormatException("Unknown retry rule " + retry.Name.LocalName),
        };
    }
}
