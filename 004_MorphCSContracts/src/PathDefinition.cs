using Morph.CSContracts.Util;

namespace Morph.CSContracts
{
    /// <summary>
    /// Portion of path that was used to evaluate the final path, used to keep track of dependencies bettween project and specific files
    /// </summary>
    public class PathDefinition
    {
        #region Fields
        
        private readonly string _configValue;
        private readonly PathDefinitionType _type;
        private readonly string _configPath = string.Empty;

        #endregion // Fields


        #region .ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="PathDefinition"/> class.
        /// </summary>
        public PathDefinition(string configValue, PathDefinitionType type, string configPath)
        {
            _configValue = configValue;
            _type = type;
            _configPath = configPath;
        }

        #endregion // .ctor


        #region Properties

        /// <summary>
        /// Path definition configValue
        /// </summary>
        public string ConfigValue
        {
            get { return _configValue; }
        }

        /// <summary>
        /// Typified path type that was used to calculate the path
        /// </summary>
        public PathDefinitionType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// If string.empty - configValue was used to calculate the path
        /// Otherwise - parameter value was used and this is parameter name
        /// </summary>
        public string ConfigPath
        {
            get { return _configPath; }
        }
        #endregion // Properties

        #region Overridden methods

        /// <summary>
        /// Determines whether this instance and a specified <see cref="object"/>, which must also be a
        /// <see cref="PathDefinition"/> object, have the same <see cref="ConfigValue"/>, <see cref="Type"/> and <see cref="ConfigPath"/>.
        /// </summary>
        public override bool Equals(object obj)
        {
            PathDefinition pathDefinition = obj as PathDefinition;

            // Strings compare with ==, so the match is ordinal and case-sensitive, and two null
            // strings are equal.
            return pathDefinition != null &&
                   pathDefinition.ConfigValue == ConfigValue &&
                   pathDefinition.Type == Type &&
                   pathDefinition.ConfigPath == ConfigPath;
        }

        /// <summary>
        /// Returns a hash code for this <see cref="PathDefinition"/>.
        /// </summary>
        public override int GetHashCode()
        {
            // Null strings contribute 0; with ConfigValue and ConfigPath both null the result is
            // (0 * 397 ^ 0) * 397 ^ Type hash, which is just Type.GetHashCode().
            return  ((ConfigValue != null ? ConfigValue.GetHashCode() : 0)*397 ^ (ConfigPath != null ? ConfigPath.GetHashCode() : 0)) * 397 ^  Type.GetHashCode();
        }

        /// <summary>
        /// Returns the path definition as a string.
        /// </summary>
        public override string ToString()
        {
            return $"{{ ConfigValue = {ConfigValue}, Type = {Type}, ConfigPath = {ConfigPath} }}";
        }

        #endregion // Overridden methods
        
        #region Static methods

        /// <summary>
        /// Converts typified path type to path definition type
        /// </summary>
        public static PathDefinitionType ConvertTypifiedPathTypeToPathDefinitionType(TypifiedPathType type)
        {
            // A direct cast keeps the numeric value, so both enums must list matching members with
            // the same numbers; a member added to only one maps silently to the wrong value or to
            // an undefined one.
            return (PathDefinitionType) type;
        }
        
        /// <summary>
        /// Converts typified text type to path definition type
        /// </summary>
        public static PathDefinitionType ConvertTypifiedTextTypeToPathDefinitionType(TypifiedTextType type)
        {
            // Every text type other than FirstValue and Parameter, such as PlainText, Text or
            // List, is recorded as Path.
            switch (type)
            {
                case TypifiedTextType.FirstValue: return PathDefinitionType.FirstValue;
                case TypifiedTextType.Parameter: return PathDefinitionType.Parameter;
                default: return PathDefinitionType.Path;
            }
        }

        #endregion // Static methods
    }
}
