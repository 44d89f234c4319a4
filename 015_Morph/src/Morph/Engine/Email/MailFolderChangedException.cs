/*
 * Defines an exception with no fields whose equality depends on type alone. Any two instances
 * compare equal, and all of them share hash code 0. The three Equals overloads each reduce to a
 * type test on the other object.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using LanguagePrimitives = Microsoft.FSharp.Core.LanguagePrimitives;

namespace Morph.Engine.Email
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Exception)]
    public class MailFolderChangedException : Exception, IStructuralEquatable
    {
        public MailFolderChangedException()
        {
        }

        /// <summary>
        /// This is the serialization constructor that goes with [Serializable]. It restores only
        /// base Exception state, since the type adds no fields of its own.
        /// </summary>
        protected MailFolderChangedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
        
        public virtual int GetHashCode(IEqualityComparer comp)
        {
            // The hash is a constant because every instance equals every other one. Equal objects
            // must hash alike.
            return 0;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public virtual bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    Exception obj2 = obj as Exception;
                    if (obj2 != null)
                        return LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<MailFolderChangedException>(obj2);
                }
                return false;
            }
            return obj == null;
        }

        public bool Equals(Exception obj)
        {
            if (this != null)
            {
                if (obj != null)
                    return LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<MailFolderChangedException>(obj);
                return false;
            }
            return obj == null;
        }
        
        public override bool Equals(object obj)
        {
            // Objects that are not exceptions become null here, so they compare unequal.
            return this.Equals(obj as Exception);
        }
    }
}
