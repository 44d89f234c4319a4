using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.ActionsJournal
{
    /// <summary>
    /// The journal record of a finished computation, under the event's id (the id the failed computations
    /// keep as their journal entry): the run's source, initiator, project, worker, and its payload with the
    /// statuses, errors, warnings and parameters in the XML forms that the finished workflow details read
    /// back (FinishedWorkflow*CollectionDtoBuilder of the web console).
    /// </summary>
    public static class ComputationFinishedEventSerializer
    {
        /// <summary>The event name and category the journal's readers and filters look for.</summary>
        public const string EventName = "computation.finished";
        public const string EventCategory = "computation.events";

        public static JournalEventFullRecord ToJournalEventFullRecord(ComputationFinishedEvent e)
        {
            var source = RunSessionSourceTypeSectionSerializer.Serialize(e.RunSessionSource);
            var (resultCode, errors) = ComputationResultCodeSerializer.GetResultCodeAndData(e.Result);
            var payload = new RunSessionFinishedEventPayloadSection(
                e.RunSessionSource.ComputationType.ToString(),
                FSharpOption<string>.Some(collection("Statuses", e.RecentStatuses.Length, true, e.RecentStatuses.Select(s =>
                    new XElement("Status", new XAttribute("Timestamp", s.Timestamp.ToString("o")), new XElement("Message", s.StatusText)))).ToString()),
                resultCode,
                errors.Length == 0 ? null : FSharpOption<string>.Some(collection("Errors", errors.Length, true, errors.Select(x =>
                    new XElement("Error", new XElement("Message", x.Message), new XElement("Location", x.Location?.Description)))).ToString()),
                FSharpOption<string>.Some(collection("Parameters", e.Parameters.Length, true, e.Parameters.Select(p =>
                    new XElement("Param", new XAttribute("n", p.Name ?? string.Empty), new XAttribute("v", p.Value ?? string.Empty)))).ToString()),
                errors.Length,
                e.TotalWarningsCount,
                (long)(e.Timestamp - e.StartTimestamp).TotalMilliseconds,
                FSharpOption<string>.Some(collection("Warnings", e.TotalWarningsCount, true, e.RecentWarnings.Select(w =>
                    new XElement("Warning", new XAttribute("Timestamp", w.Timestamp.ToString("o")),
                        new XElement("Message", w.Warning?.Message), new XElement("Location", w.Warning?.Location?.Description)))).ToString()),
                e.StartTimestamp);
            return new JournalEventFullRecord(
                FSharpOption<string>.Some(e.SpaceName),
                new EventMetadataSection(e.EventId, EventName, EventCategory, 1, e.Timestamp).DataOrFailIfAnyPropertyIsNotValid(),
                InitiatorSectionSerializer.Serialize(e.InitiatorContext),
                new SerializedEventSourceSection(source.SourceType, source.SourceDetail),
                e.ProjectDetails == null
                    ? null
                    : FSharpOption<ProjectDetailsSection>.Some(new ProjectDetailsSection(e.ProjectDetails.Value.projectPath, e.ProjectDetails.Value.projectLastEditedTimestamp).DataOrFailIfAnyPropertyIsNull()),
                FSharpOption<RunSessionFinishedEventPayloadSection>.Some(payload),
                e.WorkerDetails == null
                    ? null
                    : FSharpOption<WorkerDetailsSection>.Some(new WorkerDetailsSection(e.WorkerDetails.Value.WorkerGuid, e.WorkerDetails.Value.WorkerLabel)));
        }

        // A collection as the details read it: its items in order (IsForward), how many there are in all
        // (TotalCount) and that none was left out.
        private static XElement collection(string name, int totalCount, bool isForward, System.Collections.Generic.IEnumerable<XElement> items)
        {
            var elements = items.ToArray();
            return new XElement(name,
                new XAttribute("Count", elements.Length),
                new XAttribute("TotalCount", totalCount),
                new XAttribute("IsForward", isForward),
                new XAttribute("CollectionTruncated", false),
                elements);
        }
    }
}
