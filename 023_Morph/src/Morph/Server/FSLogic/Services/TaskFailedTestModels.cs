/*
 * Builds fixed sample TaskFailed email templates chosen by a sample name. There are three samples:
 * "default" has two errors, one of them with a location, and repetitive-error suppression;
 * "single_error" has one located error, no suppression and a task note; "no_url" has no links. All
 * of them share the same launch time, trigger, space name and task name.
 */
using System;

using Morph.Server.FSLogic.Models.EmailModels;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.CSContracts;
using Morph.CSContracts.Locations;
using Location = Morph.CSContracts.Locations.Location;
using Morph.CSContracts.Errors;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    public static class TaskFailedTestModels
    {
        /// <summary>
        /// Returns a new model on each call; any name outside the three supported samples raises a
        /// plain Exception rather than ArgumentException.
        /// </summary>
        public static EmailTemplate GetModel(string sampleDataName)
        {
            // The accepted names; a new sample needs an entry here and a matching branch below.
            var supportedSamples = new string[] { "default", "single_error", "no_url" };

            // The comparison is ordinal and case-sensitive through string.Equals, so "Default" or
            // " default" fails; a null name never matches and ends in the outer throw.
            if (Array.Exists(supportedSamples, s => s.Equals(sampleDataName)))
            {
                if (sampleDataName == "default")
                {
                    // The DateTime has Unspecified kind, so ToUniversalTime treats it as local
                    // time and the stored UTC value shifts with the server's time zone; at UTC+2
                    // the 10:15:11 wall time becomes 08:15:11 UTC.
                    var launchTime = new DateTime(2021, 11, 20, 10, 15, 11);
                    // Both links are wrapped in Some, and the task note is an empty string rather
                    // than text.
                    return EmailTemplate.NewTaskFailed(new TaskFailedEmailModel(
                                                            launchTime.ToUniversalTime(),
                                                            FSharpOption<Uri>.Some(new Uri("http://localhost:6330/journal/journal_6565656565")),
                                                            FSharpOption<Uri>.Some(new Uri("http://localhost:6330/task/spacename/journal_6565656565")),
                                                            "Scheduler",
                                                            "Some space name@",
                                                            "Scheduled time",
                                                            FSharpOption<string>.Some("Sample task name"),
                                                            new MorphError[]
                                                            {
                                                                new MorphError(new Error("Sample error")),
                                                                new MorphError(new Error("Another error non-sample error", Location.Of("Error location")))
                                                            },
                                                            NotificationsSuppression.RepetitiveErrorsSuppression,
                                                            "" 
                                                    ));

                }
                else if (sampleDataName == "single_error")
                {
                    var launchTime = new DateTime(2021, 11, 20, 10, 15, 11);
                    // Same fields as the default sample except for a single error, NoSuppression
                    // and a non-empty note.
                    return EmailTemplate.NewTaskFailed(new TaskFailedEmailModel(
                                                            launchTime.ToUniversalTime(),
                                                            FSharpOption<Uri>.Some(new Uri("http://localhost:6330/journal/journal_6565656565")),
                                                            FSharpOption<Uri>.Some(new Uri("http://localhost:6330/task/spacename/journal_6565656565")),
                                                            "Scheduler",
                                                            "Some space name@",
                                                            "Scheduled time",
                                                            FSharpOption<string>.Some("Sample task name"),
                                                            new MorphError[]
                                                            {
                                                                new MorphError(new Error("Another error non-sample error", Location.Of("Error location")))
                                                            },
                                                            NotificationsSuppression.NoSuppression,
                                                            "Some task note" 
                                                    ));                

                }
                else if (sampleDataName == "no_url")
                {
                    var launchTime = new DateTime(2021, 11, 20, 10, 15, 11);
                    // Both link arguments are null, which is how F# represents None for an option,
                    // so this sample carries no links.
                    return EmailTemplate.NewTaskFailed(new TaskFailedEmailModel(
                                                            launchTime.ToUniversalTime(),
                                                            null,
                                                            null,
                                                            "Scheduler",
                                                            "Some space name@",
                                                            "Scheduled time",
                                                            FSharpOption<string>.Some("Sample task name"),
                                                            new MorphError[]
                                                            {
                                                                new MorphError(new Error("Another error non-sample error", Location.Of("Error location")))
                                                            },
                                                            NotificationsSuppression.RepetitiveErrorsSuppression,
                                                            "Another task note"
                                                    ));

                }
                else
                {
                    // Reached only if supportedSamples gains a name that none of the branches
                    // above handles.
                    throw new Exception("not supported sampleDataName");
                }
            }
            else
            {
                // Also thrown for a null sampleDataName, since s.Equals(null) is false for every
                // entry.
                throw new Exception("SupportedSamples has no specified sampleDataName");
            }
        }
    }
}
