using System;
using System.Reflection;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// What the desktop's action catalogue (ActionRegistry.LoadActions) reads off an action type: the attributes it
    /// carries and what its instances are.
    /// </summary>
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The category and tags of an action type marked with <see cref="ActionCategoryAttribute"/>; a type without
        /// the attribute leaves both as they are.
        /// </summary>
        public static void GetCategoryNameAndTags(Type type, ref string category, ref string[] tags)
        {
            ActionCategoryAttribute attribute = type.GetCustomAttribute<ActionCategoryAttribute>();
            if (attribute != null)
            {
                category = attribute.CategoryName;
                tags = attribute.Tags;
            }
        }

        public static string GetHelpTopic(Type type) => type.GetCustomAttribute<HelpTopicAttribute>()?.HelpTopic;

        public static string GetMiniHelp(Type type) => type.GetCustomAttribute<MiniHelpAttribute>()?.MiniHelp;

        public static bool IsUnavailableInFreeVersion(Type type) => type.GetCustomAttribute<UnavailableInFreeVersionAttribute>() != null;

        /// <summary>
        /// Whether the action can start a table: it takes no input (<see cref="IsImportAction"/>).
        /// </summary>
        public static bool IsStartAction(this ActionBase action) => IsImportAction(action);

        /// <summary>
        /// <see cref="IsStartAction(ActionBase)"/> for an action type: its new instance takes no input. A type that
        /// cannot be created without arguments is no start action.
        /// </summary>
        public static bool IsStartAction(Type type)
        {
            if (type.GetConstructor(Type.EmptyTypes) == null)
                return false;
            return IsStartAction((ActionBase)Activator.CreateInstance(type));
        }

        /// <summary>
        /// Whether the image of the type's actions follows their settings: the type gives its own ImageName or
        /// ImageNameSuffix.
        /// </summary>
        public static bool ActionCanChangeImage(Type type)
            => type.GetProperty(nameof(ActionBase.ImageNameSuffix))?.DeclaringType != typeof(ActionBase)
               || type.GetProperty(nameof(ActionBase.ImageName))?.DeclaringType != typeof(ActionBase);
    }
}
