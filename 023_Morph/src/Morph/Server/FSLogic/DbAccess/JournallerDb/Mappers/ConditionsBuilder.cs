/*
 * Turns each element of an array into a condition through a caller-supplied F# function and
 * collects the results in one OR group, with a shortcut that matches a column against any of
 * several text values.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.Conditions;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers
{
    public static partial class ConditionsBuilder
    {
        /// <summary>
        /// The items keep the input order. An empty filters array yields an OR group with no items,
        /// so the mappers in this document check Length &gt; 0 before calling.
        /// </summary>
        public static ConditionTreeItem mapToOrGropup<a>(FSharpFunc<a, ConditionTreeItem> mapper, a[] filters)
        {
            var items =
                Array.ConvertAll(filters, input => mapper.Invoke(input));

            var cgroup = new ConditionGroup(ConditionGroupType.Or);
            cgroup.AddItems(items);
            return cgroup;
        }

        public static ConditionTreeItem mapTextFiltersToOrGroup(string columnName, string[] filters) =>
            mapToOrGropup(FSharpFunc<string, ConditionTreeItem>.FromConverter(s => ConditionsBuilder.createTextEqualsCondition(columnName, s)), filters);
    }
}
