using System;
using System.Reflection;
using Morph.CSContracts.Attributes;
using Morph.FSContracts;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// True for the date column formats that also show the time of day (the date formats IsDateWithoutTimeColumnFormat leaves out).
        /// </summary>
        public static bool IsDateWithTimeColumnFormat(ColumnFormat format)
        {
            return IsDateColumnFormat(format) && !IsDateWithoutTimeColumnFormat(format);
        }

        /// <summary>
        /// True for an action or data connector class marked with <see cref="HiddenFeatureAttribute"/>.
        /// </summary>
        public static bool IsHiddenFeature(Type type)
        {
            return type.GetCustomAttribute<HiddenFeatureAttribute>() != null;
        }

        /// <summary>
        /// True for a class marked with <see cref="TopmostAttribute"/>.
        /// </summary>
        public static bool HasTopmostAttribute(Type type)
        {
            return type.GetCustomAttribute<TopmostAttribute>() != null;
        }
    }
}
