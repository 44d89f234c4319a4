using System;

namespace Morph.CSContracts.Util
{
    public static class DisplayNameExtensions
    {
        /// <summary>
        /// The name the class of a model object (a connector, a dialect) is shown under (types go
        /// through ContractsExtensions.GetDisplayName).
        /// </summary>
        public static string GetDisplayName(this object obj) => ContractsUtil.GetDisplayName(obj.GetType());

        /// <summary>
        /// The Description attribute of the object's class (HelperUtil.GetDescription), empty without one; the
        /// dependency lists show it as a tooltip.
        /// </summary>
        public static string GetDescription(this object obj) => HelperUtil.GetDescription(obj);
    }

    public static class BoolTextExtensions
    {
        /// <summary>
        /// "Yes" or "No", as the documentation tables show a switch.
        /// </summary>
        public static string BoolToYesNo(this bool value) => ContractsUtil.BoolToYesNo(value);
    }

    public static class StringTextExtensions
    {
        /// <summary>
        /// The text with append added at its end unless it already ends with it.
        /// </summary>
        public static string AppendIfNotEndsWith(this string str, string append, bool ignoreCase = false)
            => StringUtil.AppendIfNotEndsWith(str, append, ignoreCase);
    }
}
