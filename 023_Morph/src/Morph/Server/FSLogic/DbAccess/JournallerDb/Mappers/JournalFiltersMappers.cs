/*
 * Translates journal filter models into condition trees for querying journal events.
 * mapFinishedWorkflowsFilter and mapUserActionsFilter each build one top-level AND group. The
 * target conditions go in first, then a fixed event_category condition, then one condition or OR
 * group for each non-empty optional filter. Each list of alternatives becomes an OR group through
 * ConditionsBuilder.mapToOrGropup, and each initiator becomes its own AND group inside that OR.
 * The finished group is wrapped in ConditionGroupEventsFilter, which hands it out as the root of a
 * ConditionTree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers
{
    public static class JournalFiltersMappers
    {
        // 1) Terget
        internal static ConditionTreeItem[] _mapFilterTarget(FilterTarget target)
        {
            // Returns a flat array that the caller adds directly into its own AND group, rather
            // than a nested group. A target that is not Space, Task or APIEndpoint falls through
            // to an empty array, which adds no target restriction.
            if (target.IsSpace)
            {
                FilterTarget.Space t = (FilterTarget.Space)target;
                string SpaceName = t._spaceName;
                return new ConditionTreeItem[] { ConditionsBuilder.createTextEqualsCondition("space_name", SpaceName) };
            }
            else if (target.IsTask)
            {
                FilterTarget.Task t = (FilterTarget.Task)target;
                // The id is written with Guid.ToString(), which gives the default hyphenated "D"
                // format, so source_detail must be stored in that form to match.
                Guid taskId = t._taskId;
                string SpaceName = t._spaceName;
                ConditionTreeItem[] items = {
                    ConditionsBuilder.createTextEqualsCondition("space_name", SpaceName),
                    ConditionsBuilder.createTextEqualsCondition("source_type", "RegularTask"),
                    ConditionsBuilder.createTextEqualsCondition("source_detail", taskId.ToString())
                };
                return items;
            }
            else if (target.IsAPIEndpoint)
            {
                FilterTarget.APIEndpoint t = (FilterTarget.APIEndpoint)target;
                string SpaceName = t._spaceName;
                string[] endpointUrlPrefixes = t._endpointUrlPrefixes;
                string endpointUrl = t._endpointUrl;

                // A single column model is shared by every token added to the endpoint OR group
                // below.
                ConditionColumn source_detail =
                            ConditionColumn.CreateModel("source_detail", DbColumnType.Text, false);

                // Each prefix is trimmed and then joined to the URL with one space. For example,
                // prefixes [" GET", "POST "] with endpointUrl "/api/x" give "GET /api/x" and "POST
                // /api/x". The sequence is lazy and is only evaluated by the fold below.
                IEnumerable<string> additionalUrlValues =
                    SeqModule.Map(FSharpFunc<string, string>.FromConverter(s => s.Trim() + " " + endpointUrl), endpointUrlPrefixes);

                // The bare endpointUrl comes first and the prefixed forms follow, so a row matches
                // whether or not a prefix was stored. With no prefixes, only the bare URL is
                // matched. Each value becomes a constant text ConditionValue wrapped in a
                // ConditionEquals.
                IEnumerable<ConditionEquals> conds =
                SeqModule.Map(FSharpFunc<ConditionValue, ConditionEquals>.FromConverter(x => new ConditionEquals { Value = x }),
                    SeqModule.Map(FSharpFunc<string, ConditionValue>.FromConverter(x => new ConditionValue(x, ConditionValueType.Constant, ConditionValueDataType.Text)),
                        SeqModule.Append(new[] { endpointUrl }, additionalUrlValues)
                    )
                );

                // The fold adds one token for each value to a single new OR group, mutating and
                // returning the same accumulator. Running the fold is what forces the lazy
                // sequences above.
                var endpointsConditionGroup =
                    SeqModule.Fold(FuncConvert.FromFunc((ConditionGroup acc, ConditionEquals x) => { acc.AddToken(new ConditionToken(source_detail, x)); return acc; }),
                                    new ConditionGroup(ConditionGroupType.Or), conds);

                // Unlike the other targets, this one places a nested OR group of URL alternatives
                // inside the caller's AND group.
                ConditionTreeItem[] items =
                {
                    ConditionsBuilder.createTextEqualsCondition("space_name", SpaceName),
                    ConditionsBuilder.createTextEqualsCondition("source_type", "APIEndpoint"),
                    endpointsConditionGroup,
                };

                return items;
            }

            return Array.Empty<ConditionTreeItem>();
        }

        // 2) Date range filters
        internal static ConditionTreeItem _mapDateRangesFilter(string columnName, DateRangeFilter[] filters) =>
            ConditionsBuilder.mapToOrGropup(FSharpFunc<DateRangeFilter, ConditionTreeItem>.FromConverter((s) => { return ConditionsBuilder.createDateTimeRangeCondition(columnName, s.Value1, s.Value2); }), filters);

        // 3) Initiator filters
        internal static ConditionTreeItem _mapInitiatorFilter(InitiatorFilter filter)
        {
            ConditionTreeItem[] items;
            // Each initiator case yields conditions that are ANDed together. The final else branch
            // handles every other case as a user with UserPassword authentication and the Admin
            // role.
            if (filter.IsSchedulerAccount)
            {
                items = new ConditionTreeItem[] {
                    ConditionsBuilder.createTextEqualsCondition("initiator_type", "System"),
                    ConditionsBuilder.createTextEqualsCondition("initiator_subtype", "Scheduler")
                };
            }
            else if (filter.IsConsoleAccount)
            {
                items = new ConditionTreeItem[] {
                    ConditionsBuilder.createTextEqualsCondition("initiator_type", "APICall")
                };
            }
            else if (filter.IsWebUser)
            {
                InitiatorFilter.WebUser t = (InitiatorFilter.WebUser)filter;
                var account = t._account;

                List<ConditionTreeItem> _lst = new List<ConditionTreeItem>();
                _lst.Add(ConditionsBuilder.createTextEqualsCondition("initiator_type", "User"));
                _lst.Add(ConditionsBuilder.createTextEqualsCondition("initiator_subtype", "Web"));

                _lst.Add(ConditionsBuilder.createTextEqualsCondition("authentication_type", "WindowsIdentity"));

                // The account is an F# option, so null means None. In that case no
                // initiator_detail condition is added and any web user matches. With Some "x", the
                // group holds four conditions.
                if (account != null)
                    _lst.Add(ConditionsBuilder.createTextEqualsCondition("initiator_detail", account.Value));

                items = _lst.ToArray();
            }
            else if (filter.IsDesktopUser)
            {
                InitiatorFilter.DesktopUser t = (InitiatorFilter.DesktopUser)filter;
                var account = t._account;

                List<ConditionTreeItem> _lst = new List<ConditionTreeItem>();
                _lst.Add(ConditionsBuilder.createTextEqualsCondition("initiator_type", "User"));
                _lst.Add(ConditionsBuilder.createTextEqualsCondition("initiator_subtype", "Desktop"));

                _lst.Add(ConditionsBuilder.createTextEqualsCondition("authentication_type", "WindowsIdentity"));

                if (account != null)
                    _lst.Add(ConditionsBuilder.createTextEqualsCondition("initiator_detail", account.Value));


                items = _lst.ToArray();
            }
            else
            {
                items = new ConditionTreeItem[] {
                    ConditionsBuilder.createTextEqualsCondition("initiator_type", "User"),
                    ConditionsBuilder.createTextEqualsCondition("authentication_type", "UserPassword"),
                    ConditionsBuilder.createTextEqualsCondition("user_role", "Admin"),
                };
            }

            var cgroup = new ConditionGroup(ConditionGroupType.And);
            cgroup.AddItems(items);
            return cgroup;
        }

        /// <summary>
        /// Produces an OR of the per-initiator AND groups. For example, [SchedulerAccount;
        /// ConsoleAccount] matches (initiator_type=System AND initiator_subtype=Scheduler) OR
        /// initiator_type=APICall.
        /// </summary>
        internal static ConditionTreeItem _mapInitiatorFilters(InitiatorFilter[] filters) =>
            ConditionsBuilder.mapToOrGropup(FSharpFunc<InitiatorFilter, ConditionTreeItem>.FromConverter(s => _mapInitiatorFilter(s)), filters);

        internal static IJournallerEventsFilter _createFilterObject(ConditionGroup group) =>
            new ConditionGroupEventsFilter(group);

        public static IJournallerEventsFilter mapFinishedWorkflowsFilter(FinishedWorkflowsFilter filter)
        {
            var group = new ConditionGroup(ConditionGroupType.And);
            {
                // The target conditions go straight into the top AND group, ahead of every other
                // condition.
                var t_items = _mapFilterTarget(filter.target);
                group.AddItems(t_items);
            }

            List<ConditionTreeItem> lst = new List<ConditionTreeItem>();

            lst.Add(ConditionsBuilder.createTextEqualsCondition("event_category", "computation.events"));

            // Empty arrays are skipped so that no empty OR group reaches the tree, and an empty
            // list simply means no restriction on that field.
            if (filter.dates.Length > 0)
                lst.Add(_mapDateRangesFilter("timestamp", filter.dates));

            if (filter.projectPaths.Length > 0)
                lst.Add(ConditionsBuilder.mapToOrGropup(FSharpFunc<string, ConditionTreeItem>.FromConverter(s => ConditionsBuilder.createTextEqualsCondition("project_path", s)), filter.projectPaths));

            if (filter.initiators.Length > 0)
                lst.Add(_mapInitiatorFilters(filter.initiators));

            // A null result (None) leaves the outcome unfiltered.
            if (filter.result != null)
            {
                // Success and Canceled each map to a single value. Canceled maps to the stored
                // text "Canceled.By_User".
                if (filter.result.Value.IsSuccess)
                    lst.Add(ConditionsBuilder.createTextEqualsCondition("result", "Success"));
                else if (filter.result.Value.IsCanceled)
                    lst.Add(ConditionsBuilder.createTextEqualsCondition("result", "Canceled.By_User"));
                else
                {
                    // Any other result case matches either Failure or TimedOut.
                    var failureGroup = new ConditionGroup(ConditionGroupType.Or);
                    failureGroup.AddItems(
                        Array.ConvertAll(new string[] { "Failure", "TimedOut" },
                            (v) => ConditionsBuilder.createTextEqualsCondition("result", v))
                    );
                    lst.Add(failureGroup);
                }
            }

            // When hasWarnings is false, this does not mean "no warnings". The warnings count is
            // then left unfiltered.
            if (filter.hasWarnings)
                lst.Add(ConditionsBuilder.createNumberGreaterCondition("warnings_count", "0", false));

            {
                // The list is appended after the target items, so the final AND order is target
                // conditions first, then these.
                var t_items = lst.ToArray();
                group.AddItems(t_items);
            }

            return _createFilterObject(group);
        }

        /// <summary>
        /// This method has the same shape as mapFinishedWorkflowsFilter. Here, event_category
        /// "events" and initiator_type "User" are always required, and event names replace project
        /// paths and results.
        /// </summary>
        public static IJournallerEventsFilter mapUserActionsFilter(UserActionsFilter filter)
        {
            var group = new ConditionGroup(ConditionGroupType.And);

            {
                var t_items = _mapFilterTarget(filter.target);
                group.AddItems(t_items);
            }

            List<ConditionTreeItem> lst = new List<ConditionTreeItem>();

            // These two conditions are added unconditionally, so every result is a user-initiated
            // event even when no initiator filter is given.
            lst.Add(ConditionsBuilder.createTextEqualsCondition("event_category", "events"));
            lst.Add(ConditionsBuilder.createTextEqualsCondition("initiator_type", "User"));

            if (filter.dates.Length > 0)
                lst.Add(_mapDateRangesFilter("timestamp", filter.dates));

            if (filter.eventNames.Length > 0)
                lst.Add(ConditionsBuilder.mapToOrGropup(
                    FSharpFunc<string, ConditionTreeItem>.FromConverter(s => ConditionsBuilder.createTextEqualsCondition("event_name", s)), filter.eventNames));

            if (filter.initiators.Length > 0)
                lst.Add(_mapInitiatorFilters(filter.initiators));

            {
                var t_items = lst.ToArray();
                group.AddItems(t_items);
            }

            return _createFilterObject(group);
        }

        [Serializable]
        internal sealed class ConditionGroupEventsFilter : IJournallerEventsFilter
        {
            public ConditionGroup group;

            internal ConditionGroupEventsFilter(ConditionGroup group)
            {
                this.group = group;
            }

            ConditionTree IJournallerEventsFilter.ToConditionsTree() =>
                new ConditionTree { Root = group };
        }

    }
}
