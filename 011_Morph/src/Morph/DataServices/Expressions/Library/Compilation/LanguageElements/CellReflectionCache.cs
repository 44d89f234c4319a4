using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Cell = Morph.FSContracts.Cell;

namespace Morph.DataServices.Expressions.Library.Compilation.LanguageElements
{
    /// <summary>
    /// The reflection handles of Cell that compiled formulas call, found once: the case types with
    /// the getters of their payload, the readable properties' getters by property name, and the
    /// static New... factories by name. The members carry the names CellExpressions reads them by.
    /// </summary>
    internal static class CellReflectionCache
    {
        private static MethodInfo ItemGetter(Type caseType) => caseType.GetProperty("Item").GetGetMethod();

        /// <summary>Cell.Text, and the getter of its text.</summary>
        internal static readonly Type TextType = typeof(Cell.Text);
        internal static readonly MethodInfo TextConversionMethod = ItemGetter(TextType);

        /// <summary>Cell.Number, and the getter of its decimal.</summary>
        internal static readonly Type NumberType = typeof(Cell.Number);
        internal static readonly MethodInfo NumberConversionMethod = ItemGetter(NumberType);

        /// <summary>Cell.Boolean, and the getter of its bool.</summary>
        internal static readonly Type BooleanType = typeof(Cell.Boolean);
        internal static readonly MethodInfo BooleanConversionMethod = ItemGetter(BooleanType);

        /// <summary>The readable public instance properties of Cell.</summary>
        internal static readonly PropertyInfo[] CellProperties =
            typeof(Cell).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead).ToArray();

        /// <summary>Property name and getter of each readable property.</summary>
        internal static readonly Tuple<string, MethodInfo>[] CellMethodEntries =
            CellProperties.Select(p => Tuple.Create(p.Name, p.GetGetMethod())).ToArray();

        /// <summary>The same pairs, as the index the dictionary is built from.</summary>
        internal static readonly Tuple<string, MethodInfo>[] CellMethodIndex = CellMethodEntries;

        /// <summary>Getter by property name (IsNumber, Content ...).</summary>
        internal static readonly IDictionary<string, MethodInfo> CellMethodsByName =
            CellMethodIndex.GroupBy(t => t.Item1).ToDictionary(g => g.Key, g => g.First().Item2);

        /// <summary>The public static New... factories of Cell.</summary>
        internal static readonly MethodInfo[] CellFactoryMethods =
            typeof(Cell).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name.StartsWith("New", StringComparison.Ordinal)).ToArray();

        /// <summary>Name and method of each factory.</summary>
        internal static readonly Tuple<string, MethodInfo>[] CellFactoryPairs = CellFactoryMethods.Select(m => Tuple.Create(m.Name, m)).ToArray();

        internal static readonly Tuple<string, MethodInfo>[] CellFactoryEntries = CellFactoryPairs;

        /// <summary>Factory by name (NewNumber, NewText ...).</summary>
        internal static readonly IDictionary<string, MethodInfo> CellFactoryByName =
            CellFactoryEntries.GroupBy(t => t.Item1).ToDictionary(g => g.Key, g => g.First().Item2);

        /// <summary>The empty cell as a constant of type Cell.</summary>
        internal static readonly Expression NothingConstant = Expression.Constant(Cell.Nothing, typeof(Cell));
    }
}
