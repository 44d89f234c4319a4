/*
 * Holds paging input: skip and take counts, a sort order and the field to order by.
 */
using System;

using Morph.CSContracts;

namespace Morph.Server.FSLogic.Models
{
    [Serializable]
    public partial class OrderedSkipTakePaging<TOrderByField>
    {
        internal int take;
        internal SortOrder sortOrder;
        internal int skip;
        internal TOrderByField orderByField;
    }
}
