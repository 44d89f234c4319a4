using Morph.CSContracts;

namespace Morph.Server.FSLogic.Models
{
    public partial class OrderedSkipTakePaging<TOrderByField>
    {
        public OrderedSkipTakePaging(TOrderByField orderByField, SortOrder sortOrder, int skip, int take)
        {
            this.orderByField = orderByField;
            this.sortOrder = sortOrder;
            this.skip = skip;
            this.take = take;
        }

        public TOrderByField OrderByField => this.orderByField;

        public SortOrder SortOrder => this.sortOrder;

        public int Skip => this.skip;

        public int Take => this.take;
    }
}
