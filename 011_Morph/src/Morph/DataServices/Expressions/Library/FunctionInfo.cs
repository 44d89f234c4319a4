/*
 * Represents a function reference as one of two cases: Regular, which carries a FunctionMetadata,
 * and Special, which carries a SpecialFunction value. Callers build instances through NewRegular
 * or NewSpecial. They tell the cases apart with IsRegular, IsSpecial, Tag or a type test, then
 * read the payload through that case's Item property. Text for ToString and the debugger comes
 * from F# structured "%+A" formatting of the whole value.
 */
using System;
using Morph.FSContracts;
using System.Linq.Expressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Expressions.Library
{
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class FunctionInfo
    {
        /// <summary>
        /// Internal, so code outside this assembly cannot derive further cases and must go through
        /// NewRegular or NewSpecial.
        /// </summary>
        [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes, typeof(FunctionInfo))]
        internal FunctionInfo()
        {
        }

        /// <summary>
        /// Wraps the metadata in the Regular case, storing the item as given with no null check.
        /// </summary>
        public static FunctionInfo NewRegular(FunctionMetadata item)
        {
            return new FunctionInfo.Regular(item);
        }

        public bool IsRegular
        {
            get
            {
                return this is FunctionInfo.Regular;
            }
        }

        /// <summary>
        /// Wraps the value in the Special case, storing it as given with no check.
        /// </summary>
        public static FunctionInfo NewSpecial(SpecialFunction item)
        {
            return new FunctionInfo.Special(item);
        }

        public bool IsSpecial
        {
            get
            {
                return this is FunctionInfo.Special;
            }
        }

        /// <summary>
        /// Numeric case index that tests only for Special: NewSpecial(x).Tag is 1, and every other
        /// instance, such as NewRegular(m), gives 0.
        /// </summary>
        public int Tag
        {
            get
            {
                return this is FunctionInfo.Special ? 1 : 0;
            }
        }

        /// <summary>
        /// Backs the DebuggerDisplay attribute on this type and both case classes, so the debugger
        /// shows the case and its payload as one formatted line.
        /// </summary>
        [SpecialName]
        internal object __DebugDisplay()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FunctionInfo, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<FunctionInfo, string>, Unit, string, string, string>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Uses the same "%+A" formatting as the debugger display, so logged text and the debugger
        /// view match.
        /// </summary>
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FunctionInfo, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<FunctionInfo, string>, Unit, string, string, FunctionInfo>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Case holding a SpecialFunction; its field is hidden from the debugger, and the value is
        /// exposed through Item and the SpecialDebugView proxy.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(FunctionInfo.SpecialDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Special : FunctionInfo
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly SpecialFunction item;

            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FunctionInfo))]
            internal Special(SpecialFunction item)
            {
                this.item = item;
            }

            public SpecialFunction Item
            {
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case holding a FunctionMetadata; its field is hidden from the debugger, and the value is
        /// exposed through Item and the RegularDebugView proxy.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(FunctionInfo.RegularDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Regular : FunctionInfo
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FunctionMetadata item;

            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FunctionInfo))]
            internal Regular(FunctionMetadata item)
            {
                this.item = item;
            }

            public FunctionMetadata Item
            {
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Debugger proxy for Special: the debugger shows this object in place of the case instance
        /// and keeps the wrapped instance in a hidden field.
        /// </summary>
        [SpecialName]
        internal sealed class SpecialDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FunctionInfo.Special special;

            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FunctionInfo))]
            public SpecialDebugView(FunctionInfo.Special arg)
            {
                this.special = arg;
            }
        }

        /// <summary>
        /// Debugger proxy for Regular, built the same way as SpecialDebugView.
        /// </summary>
        [SpecialName]
        internal sealed class RegularDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FunctionInfo.Regular regular;

            [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FunctionInfo))]
            public RegularDebugView(FunctionInfo.Regular arg)
            {
                this.regular = arg;
            }
        }
    }
}
