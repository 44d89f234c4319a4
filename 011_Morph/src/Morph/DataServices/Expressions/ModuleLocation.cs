/*
 * An immutable-from-outside pair of strings, a project path and a module name, shaped like an F#
 * record as marked by CompilationMapping(RecordType). Both values are set once by the constructor
 * and exposed through read-only properties. Equality, ordering and hashing are all field by field
 * over the two strings. Ordering uses ordinal comparison, with projectPath compared first and
 * moduleName used only to break ties.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ModuleLocation : IEquatable<ModuleLocation>, IComparable<ModuleLocation>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        /// <summary>
        /// The property ProjectPath is record field 0 and ModuleName is field 1; that index order
        /// is also the comparison order.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string projectPath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string moduleName;

        /// <summary>
        /// No argument is checked, so either string may be null; comparison, hashing and equality
        /// all tolerate null fields.
        /// </summary>
        public ModuleLocation(string projectPath, string moduleName)
        {
            this.projectPath = projectPath;
            this.moduleName = moduleName;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ProjectPath
        {
            [DebuggerNonUserCode]
            get { return projectPath; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string ModuleName
        {
            [DebuggerNonUserCode]
            get { return moduleName; }
        }

        public override string ToString()
        {
            FSharpFunc<ModuleLocation, string> fSharpFunc = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ModuleLocation, string>, Unit, string, string, ModuleLocation>(FormatStringSource.GetFormat(-1288353767)));
            return fSharpFunc.Invoke(this);
        }

        public int CompareTo(ModuleLocation obj)
        {
            ModuleLocation moduleLocation = this;
            if (!object.ReferenceEquals(moduleLocation, null))
            {
                if (object.ReferenceEquals(obj, null))
                {
                    return 1;
                }

                _ = LanguagePrimitives.GenericComparer;
                // Ordinal comparison looks only at character codes, not culture. Like
                // CompareOrdinal, it puts a null field before any non-null string.
                int num = string.CompareOrdinal(projectPath, obj.projectPath);
                if (num != 0)
                {
                    return num;
                }

                _ = LanguagePrimitives.GenericComparer;
                // Reached only when the project paths match exactly. For example, ("p", "a")
                // against ("p", "b") yields a negative number here.
                return string.CompareOrdinal(moduleName, obj.moduleName);
            }

            return object.ReferenceEquals(obj, null) ? 0 : (-1);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((ModuleLocation)obj);
        }

        /// <summary>
        /// Casts obj before the null check, so a value of another type throws InvalidCastException.
        /// The comp argument is not consulted.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            ModuleLocation moduleLocation = (ModuleLocation)obj;
            ModuleLocation moduleLocation2 = this;
            if (!object.ReferenceEquals(moduleLocation2, null))
            {
                if (object.ReferenceEquals((ModuleLocation)obj, null))
                {
                    return 1;
                }

                int num = string.CompareOrdinal(projectPath, moduleLocation.projectPath);
                if (num != 0)
                {
                    return num;
                }

                return string.CompareOrdinal(moduleName, moduleLocation.moduleName);
            }

            return object.ReferenceEquals((ModuleLocation)obj, null) ? 0 : (-1);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Folds moduleName first and projectPath second, each step adding the constant,
                // the field hash and the running value shifted left 6 plus shifted right 2. A null
                // field contributes 0; with num starting at 0, the first step yields the constant
                // plus the moduleName hash.
                num = -1640531527 + (((moduleName != null) ? moduleName.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (((projectPath != null) ? projectPath.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
                return num;
            }

            return 0;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(ModuleLocation obj, IEqualityComparer comp)
        {
            // Static string.Equals treats two null fields as equal and compares ordinally, which
            // stays consistent with CompareTo returning 0.
            return this != null ? obj != null && string.Equals(projectPath, obj.projectPath) && string.Equals(moduleName, obj.moduleName) : obj == null;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is ModuleLocation moduleLocation && Equals(moduleLocation, comp);
        }

        public bool Equals(ModuleLocation obj)
        {
            return this != null ? obj != null && string.Equals(projectPath, obj.projectPath) && string.Equals(moduleName, obj.moduleName) : obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            // Returns false for null or other types, and otherwise falls through to the
            // field-by-field comparison.
            return obj is ModuleLocation && Equals((ModuleLocation)obj);
        }
    }
}
