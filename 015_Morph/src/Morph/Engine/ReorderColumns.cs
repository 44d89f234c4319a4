/*
 * Moves columns within a field array according to a list of position rules. The rules are applied
 * one after another, so each rule sees the order left by the previous one. For each rule the named
 * field is taken out, wrapped by the action, and placed first, last, or right after another named
 * column. A missing after-column target raises an exception, as does an unrecognized position.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Morph.DataServices;
using Microsoft.FSharp.Collections;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    static class ReorderColumns
    {
        /// <summary>
        /// Every field with the rule's name is dropped from the remaining fields, so the AfterColumn
        /// index is counted without the moved column.
        /// </summary>
        internal static Field[] reorderColumns(ReorderColumnsAction a, Field[] fields, ColumnPositionRule rule)
        {
            Field fieldToMove = a.InvolvedField(DatasetModule.TrySelectField(rule.ColumnName, fields));
            var remainingFields = ArrayModule.Filter(FSharpFunc<Field, bool>.FromConverter(field => !string.Equals(field.Name, rule.ColumnName)), fields);
            switch (rule.Position)
            {
                case ColumnPosition.Rightmost: return ArrayModule.Append(remainingFields,new Field[]{fieldToMove});
                case ColumnPosition.Leftmost: return ArrayModule.Append(new Field[]{fieldToMove}, remainingFields);
                case ColumnPosition.AfterColumn: 
                    // The target is searched only among the remaining fields, so if
                    // AfterColumnName equals the moved column's name it is not found and the rule
                    // throws.
                    var opt = ArrayModule.TryFindIndex(FSharpFunc<Field, bool>.FromConverter(f => string.Equals(f.Name, rule.AfterColumnName)), remainingFields);
                    if (null != opt) {
                        return reorderColumns(fieldToMove, remainingFields, opt, null);
                    } else {
                        string msg = String.Format("attempted to insert column after column '{0}' but this column was not found", rule.AfterColumnName);
                        throw new Exception(msg); 
                    }
                default: throw new Exception("unrecognized position");
            }
        }

        internal static Field[] reorderColumns(ReorderColumnsAction a, Field[] fields, FSharpList<ColumnPositionRule> rules)
        {
            // The empty node of an F# list has a null tail, so the loop stops after the last rule;
            // the rules are applied in list order.
            while (rules.TailOrNull != null)
            {
                var tail = rules.TailOrNull;
                var head = rules.HeadOrDefault;
                fields = reorderColumns(a, fields, head);
                rules = tail;
            }
            return fields;
        }

        /// <summary>
        /// Inserts field right after position index, giving fields[0..index], then field, then
        /// fields[index+1..]. For [A,B,C] with index 0, the tail is [B,C], the head copy is [A],
        /// and the result is [A,X,B,C]. Callers pass only a found index, which Value requires.
        /// </summary>
        internal static Field[] reorderColumns(Field field, Field[] fields, FSharpOption<int> optionalIndex, Unit unit)
        {
            int index = optionalIndex.Value;
            var newHead = new Field[1]{field};


            var length = fields.Length;
            var start = index+1;
            // These clamps, and the ones on lastIndex below, keep both copies in range even if
            // index lies outside the array. With index at or past length-1 the tail is empty and
            // the field goes last.
            if (start < 0) start = 0;

            var end = length - start;
            if (end < 0) end = 0;

            var newTail = new Field[end];
            for (var i = 0; i < newTail.Length; ++i)
            {
                newTail[i] = fields[start + i];
            }

            var appended  = ArrayModule.Append(newHead, newTail);

            length = fields.Length;

            var lastIndex =  (index < length) ? index : length - 1;
            var lengthOfCopy = (lastIndex+1);
            if ( lengthOfCopy < 0) lengthOfCopy = 0;
            var fieldsCopy = new Field[lengthOfCopy];

            for (var i = 0; i < fieldsCopy.Length; ++i)
            {
                fieldsCopy[i]  = fields[i];
            }
            return ArrayModule.Append(fieldsCopy, appended);
        }

        internal static Field[] reorderColumns(ReorderColumnsAction a)
        {
            var fields = a.Properties.Item2;
            // Converted to an F# list so the rules can be consumed head by head in the loop above.
            var rules = ListModule.OfSeq(a.PositionRules);
            return reorderColumns(a, fields, rules);
        }

    }
}
