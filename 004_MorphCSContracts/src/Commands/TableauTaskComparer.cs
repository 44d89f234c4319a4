/*
 * Equality comparer that defers to TableauTask.Equals and hashes the same two fields that method
 * compares, so equal tasks always hash alike.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands
{
    public class TableauTaskComparer : IEqualityComparer<TableauTask>
    {
        public TableauTaskComparer()
        {
        }


        public bool Equals(TableauTask x, TableauTask y)
        {
            // Two null tasks are reported unequal.
            return x is not null && y is not null && x.Equals(y);
        }


        public int GetHashCode(TableauTask obj)
        {
            return HashCode.Combine(obj.TaskType, obj.Name);
        }
    }
}
