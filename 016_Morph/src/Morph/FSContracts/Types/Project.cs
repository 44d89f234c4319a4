using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Types
{
    /// <summary>
    /// What a formula knows of the project it runs in: the project file's path and name, and the
    /// version of the application that runs it. Equality and ordering are structural, field by
    /// field in this order, as for an F# record.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Project : IEquatable<Project>, IStructuralEquatable, IComparable<Project>, IComparable, IStructuralComparable
    {
        internal readonly string filePath;
        internal readonly string fileName;
        internal readonly string appVersion;

        public Project(string filePath, string fileName, string appVersion)
        {
            this.filePath = filePath;
            this.fileName = fileName;
            this.appVersion = appVersion;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string FilePath => filePath;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string FileName => fileName;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string AppVersion => appVersion;

        public bool Equals(Project obj)
            => obj is not null && string.Equals(filePath, obj.filePath) && string.Equals(fileName, obj.fileName) && string.Equals(appVersion, obj.appVersion);

        public override bool Equals(object obj) => Equals(obj as Project);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as Project);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + ((appVersion?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((fileName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + ((filePath?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }

        public int CompareTo(Project obj)
        {
            if (obj is null) return 1;
            int c = string.CompareOrdinal(filePath, obj.filePath);
            if (c != 0) return c;
            c = string.CompareOrdinal(fileName, obj.fileName);
            if (c != 0) return c;
            return string.CompareOrdinal(appVersion, obj.appVersion);
        }

        public int CompareTo(object obj) => CompareTo((Project)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((Project)obj);
    }
}
