/*
 * Defines two immutable-style record types that describe uploaded files for a run:
 * UploadFilesDescriptor pairs a parameter name with the array of file infos uploaded for it, and
 * UploadRunSessionContext gathers those descriptors into one array of slots. Both types give value
 * semantics: equality and hashing walk the fields and the contents of their arrays rather than
 * comparing references. The session type's hash and equality reach into each descriptor's own hash
 * and equality, so two sessions match only when every slot matches in order.
 */
namespace Morph.Engine
{
    /// <summary>
    /// Descriptor of the file(s) uploaded for one parameter
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class UploadFilesDescriptor : global::System.IEquatable<global::Morph.Engine.UploadFilesDescriptor>, global::System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// Backing field for ParameterName; it is set only by the constructor and has no setter.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string parameterName;

        /// <summary>
        /// Backing field for FileInfos; the constructor stores the caller's array reference as is,
        /// so later changes to that array's elements show up here and in equality and hashing.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::Morph.CSContracts.Parameters.UploadedFileInfo[] fileInfos;

        /// <summary>
        /// The second argument of this attribute gives the field's position in the record, here
        /// first.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public string ParameterName
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this.parameterName;
            }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public global::Morph.CSContracts.Parameters.UploadedFileInfo[] FileInfos
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this.fileInfos;
            }
        }

        /// <summary>
        /// Delegates to the comparer overload with F#'s generic equality comparer, so hashing stays
        /// consistent with Equals(object).
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>Fills in a hash code for the supplied comparer that is computed using the given equality comparer, where structural hashing is applied to all fields of the object.</summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                int v = 0;
                // Mixes the file-info array's structural hash first; because v is still 0 here,
                // the shift terms add nothing and v becomes the constant plus that hash.
                v = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.CSContracts.Parameters.UploadedFileInfo[]>(comp, this.fileInfos) + ((v << 6) + (v >> 2)));
                // Folds in the parameter name's hash, using 0 when the name is null, by adding the
                // name hash plus (v << 6) + (v >> 2) of the running value to the constant again,
                // so swapping the two fields' values gives a different result.
                v = -1640531527 + ((((global::System.Object)this.parameterName) != null ? this.parameterName.GetHashCode() : 0) + ((v << 6) + (v >> 2)));
                return v;
            }
            return 0;
        }

        /// <summary>Compares the objects for structural equality similarly to Object.Equals(obj) where the type of both objects are identical.</summary>
        public bool Equals(global::Morph.Engine.UploadFilesDescriptor obj, global::System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                if ((obj) != null)
                {
                    // The name is compared first as the cheaper check; String.Equals(string,
                    // string) is ordinal, treats two nulls as equal, and skips the array
                    // comparison whenever the names differ.
                    if (global::System.String.Equals(this.parameterName, obj.parameterName))
                    {
                        // Arrays are compared element by element through the supplied comparer, so
                        // equal lengths and equal elements in the same order are required.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.CSContracts.Parameters.UploadedFileInfo[]>(comp, this.fileInfos, obj.fileInfos);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return (obj) == null;
            }
        }

        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            // A null argument or one of another type makes the cast yield null, and the method
            // returns false.
            global::Morph.Engine.UploadFilesDescriptor v = obj as global::Morph.Engine.UploadFilesDescriptor;
            if (v != null)
            {
                return this.Equals(v, comp);
            }
            else
            {
                return false;
            }
        }

        public bool Equals(global::Morph.Engine.UploadFilesDescriptor obj)
        {
            if (this != null)
            {
                if ((obj) != null)
                {
                    if (global::System.String.Equals(this.parameterName, obj.parameterName))
                    {
                        // Same element-wise array comparison as the comparer overload, but using
                        // F#'s default generic equality instead of a passed-in comparer.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.CSContracts.Parameters.UploadedFileInfo[]>(this.fileInfos, obj.fileInfos);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return (obj) == null;
            }
        }

        /// <summary>
        /// Routes through the typed Equals; any object that is not an UploadFilesDescriptor is
        /// unequal.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            global::Morph.Engine.UploadFilesDescriptor v = obj as global::Morph.Engine.UploadFilesDescriptor;
            if (v != null)
            {
                return this.Equals(v);
            }
            else
            {
                return false;
            }
        }

        public override string ToString()
        {
            // Formats the record through an F# printf format string fetched by numeric key,
            // applied to this instance.
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.UploadFilesDescriptor, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.UploadFilesDescriptor, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Engine.UploadFilesDescriptor>(global::StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Stores both arguments without copying or validating them, so null values are accepted
        /// and kept.
        /// </summary>
        public UploadFilesDescriptor(string parameterName, global::Morph.CSContracts.Parameters.UploadedFileInfo[] fileInfos)
        {
            this.parameterName = parameterName;
            this.fileInfos = fileInfos;
        }
    }
}

namespace Morph.Engine
{
    /// <summary>Holds a set of descriptors for the uploaded files</summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class UploadRunSessionContext : global::System.IEquatable<global::Morph.Engine.UploadRunSessionContext>, global::System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// Public mutable storage behind Slots; because the hash is computed from it, reassigning
        /// it or changing its elements after the object is placed in a hash-based collection
        /// changes the hash.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::Morph.Engine.UploadFilesDescriptor[] SessionSlots;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public global::Morph.Engine.UploadFilesDescriptor[] Slots
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this.SessionSlots;
            }

            // Unlike the descriptor's fields, the slot array can be replaced after construction.
            [global::System.Diagnostics.DebuggerNonUserCode]
            set
            {
                this.SessionSlots = value;
            }
        }

        public sealed override int GetHashCode()
        {
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>Fills in a hash code for the supplied comparer that is computed using the given equality comparer, where structural hashing is applied to all fields of the object.</summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                int v = 0;
                // With a single field the mixing reduces to the constant plus the array's
                // structural hash, since v starts at 0.
                v = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.Engine.UploadFilesDescriptor[]>(comp, this.SessionSlots) + ((v << 6) + (v >> 2)));
                return v;
            }
            return 0;
        }

        /// <summary>Compares the objects for structural equality similarly to Object.Equals(obj) where the type of both objects are identical.</summary>
        public bool Equals(global::Morph.Engine.UploadRunSessionContext obj, global::System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                if ((obj) != null)
                {
                    // Compares the slot arrays element by element through the comparer, which in
                    // turn calls each descriptor's own structural equality.
                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.Engine.UploadFilesDescriptor[]>(comp, this.SessionSlots, obj.SessionSlots);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return (obj) == null;
            }
        }

        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            global::Morph.Engine.UploadRunSessionContext v = obj as global::Morph.Engine.UploadRunSessionContext;
            if (v != null)
            {
                return this.Equals(v, comp);
            }
            else
            {
                return false;
            }
        }

        public static global::Morph.Engine.UploadRunSessionContext Empty
        {
            get
            {
                // Builds a new instance with a new zero-length array on every read, so two Empty
                // values are equal yet distinct, and setting Slots on one leaves the others
                // unchanged.
                return new global::Morph.Engine.UploadRunSessionContext(new global::Morph.Engine.UploadFilesDescriptor[]{  });
            }
        }

        public bool Equals(global::Morph.Engine.UploadRunSessionContext obj)
        {
            if (this != null)
            {
                if ((obj) != null)
                {
                    // Two sessions are equal only when their slot arrays have the same length and
                    // matching descriptors at every index.
                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.Engine.UploadFilesDescriptor[]>(this.SessionSlots, obj.SessionSlots);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return (obj) == null;
            }
        }

        public sealed override bool Equals(object obj)
        {
            // A null or differently typed argument gives false through the failed cast.
            global::Morph.Engine.UploadRunSessionContext v = obj as global::Morph.Engine.UploadRunSessionContext;
            if (v != null)
            {
                return this.Equals(v);
            }
            else
            {
                return false;
            }
        }

        public override string ToString()
        {
            // Formats using the same looked-up format key as the descriptor's ToString.
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.UploadRunSessionContext, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.UploadRunSessionContext, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Engine.UploadRunSessionContext>(global::StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Keeps the given array reference without copying it.
        /// </summary>
        public UploadRunSessionContext(global::Morph.Engine.UploadFilesDescriptor[] slots)
        {
            this.SessionSlots = slots;
        }
    }
}
