/*
 * Models which kind of client runs the engine as a closed set of four cases (Desktop, Launcher,
 * Server and CLW), each a nested subclass wrapping one environment value. Every case is built
 * through a static New factory, and its constructor passes a fixed case index to the base class,
 * which Tag and the Is properties read back. Equality and hashing first compare or mix in that
 * index and then defer to the wrapped environment, so two clients match only when both kind and
 * environment match. Display text comes from F# printf formats that are fetched by number from
 * StringLookup.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class EngineClient : IEquatable<EngineClient>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int CaseIndex;

        internal EngineClient(int caseIndex)
        {
            CaseIndex = caseIndex;
        }

        public static EngineClient NewDesktop(RunEnv item)
        {
            return new Desktop(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDesktop
        {
            get { return Tag == 0; }
        }

        public static EngineClient NewLauncher(RunEnv item)
        {
            return new Launcher(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsLauncher
        {
            get { return Tag == 1; }
        }

        /// <summary>
        /// Server is the only case that wraps a ServerRunEnv rather than a RunEnv.
        /// </summary>
        public static EngineClient NewServer(ServerRunEnv item)
        {
            return new Server(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsServer
        {
            get { return Tag == 2; }
        }

        public static EngineClient NewCLW(RunEnv item)
        {
            return new CLW(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsCLW
        {
            get { return Tag == 3; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            get { return CaseIndex; }
        }

        internal object __DebugDisplay()
        {
            // The format text is looked up at run time by its numeric key. The resulting printf
            // formatter is then applied to this instance to build the debugger text.
            var format = new PrintfFormat<FSharpFunc<EngineClient, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528));
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EngineClient, string>>(format).Invoke(this);
        }

        public override string ToString()
        {
            var format = new PrintfFormat<FSharpFunc<EngineClient, string>, Unit, string, string, EngineClient>(StringLookup.LookupString(-1667707898));
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EngineClient, string>>(format).Invoke(this);
        }

        private static int CombineHash(int tag, int itemHash)
        {
            // The tag is mixed into the item's hash. For tag 2, (2 << 6) + (2 >> 2) = 128 + 0 =
            // 128, so the result is the constant plus itemHash plus 128. For tag 0 the tag part is
            // 0, so equal environments in different cases still hash apart. In the default
            // unchecked context the sum wraps on overflow.
            return -1640531527 + (itemHash + ((tag << 6) + (tag >> 2)));
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Casts this to the subclass chosen by its tag. Any tag other than 0, 1 or 2 falls to
            // the CLW branch.
            switch (Tag)
            {
                case 0:
                    return CombineHash(0, ((Desktop)this).Env.GetHashCode(comp));
                case 1:
                    return CombineHash(1, ((Launcher)this).Env.GetHashCode(comp));
                case 2:
                    return CombineHash(2, ((Server)this).Env.GetHashCode(comp));
                default:
                    return CombineHash(3, ((CLW)this).Env.GetHashCode(comp));
            }
        }

        /// <summary>
        /// Sealed, and routed through the F# generic equality comparer, so the plain hash and the
        /// comparer-based hash come out the same.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(EngineClient obj, IEqualityComparer comp)
        {
            // A null argument or a different case returns false before any cast. Because each case
            // index belongs to exactly one subclass, a matching index makes casting obj to this
            // subclass valid.
            if (obj == null || CaseIndex != obj.CaseIndex)
            {
                return false;
            }
            switch (Tag)
            {
                case 0:
                    return ((Desktop)this).Env.Equals(((Desktop)obj).Env, comp);
                case 1:
                    return ((Launcher)this).Env.Equals(((Launcher)obj).Env, comp);
                case 2:
                    return ((Server)this).Env.Equals(((Server)obj).Env, comp);
                default:
                    return ((CLW)this).Env.Equals(((CLW)obj).Env, comp);
            }
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // A null argument or an object that is not an EngineClient gives false instead of
            // throwing.
            EngineClient other = obj as EngineClient;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        public bool Equals(EngineClient obj)
        {
            if (obj == null || CaseIndex != obj.CaseIndex)
            {
                return false;
            }
            switch (Tag)
            {
                case 0:
                    // Unlike the overload above, this one uses the environment's own Equals
                    // without an external comparer.
                    return ((Desktop)this).Env.Equals(((Desktop)obj).Env);
                case 1:
                    return ((Launcher)this).Env.Equals(((Launcher)obj).Env);
                case 2:
                    return ((Server)this).Env.Equals(((Server)obj).Env);
                default:
                    return ((CLW)this).Env.Equals(((CLW)obj).Env);
            }
        }

        public sealed override bool Equals(object obj)
        {
            // This routes to the typed Equals, so object-based comparison follows the same rules:
            // the case must match first, then the environment.
            EngineClient other = obj as EngineClient;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class CLW : EngineClient
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly RunEnv Env;

            internal CLW(RunEnv env) : base(3)
            {
                Env = env;
            }

            /// <summary>
            /// Item is the public view of the wrapped value. Env is the field that the base class's
            /// switches read directly.
            /// </summary>
            public RunEnv Item
            {
                get { return Env; }
            }
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Desktop : EngineClient
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly RunEnv Env;

            internal Desktop(RunEnv env) : base(0)
            {
                Env = env;
            }

            public RunEnv Item
            {
                get { return Env; }
            }
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Launcher : EngineClient
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly RunEnv Env;

            internal Launcher(RunEnv env) : base(1)
            {
                Env = env;
            }

            public RunEnv Item
            {
                get { return Env; }
            }
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Server : EngineClient
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ServerRunEnv Env;

            internal Server(ServerRunEnv env) : base(2)
            {
                Env = env;
            }

            public ServerRunEnv Item
            {
                get { return Env; }
            }
        }
    }
}
