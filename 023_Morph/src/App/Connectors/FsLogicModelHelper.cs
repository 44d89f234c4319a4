/*
 * Orders RepositoryCachingDetails values by their fields, and sets IdPType's XML attribute name in
 * a static initializer. Both comparison methods check the same five fields in the same order and
 * return at the first nonzero result. The order is fns as DateTime, fnt and fnu ordinally, fnv
 * numerically, and then fnw by F# generic comparison. The two methods differ only in the comparer
 * used for fnw: one uses F#'s default generic comparer and the other uses the caller's comparer.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace App.Connectors
{
    internal static class RepositoryCachingDetailsComparer
    {
        internal static int CompareCachingDetails(RepositoryCachingDetails @this, RepositoryCachingDetails obj, Unit unitVar)
        {
            int r;
            IComparer comparer = LanguagePrimitives.GenericComparer;
            r = DateTime.Compare(@this.fns, obj.fns);
            if (r < 0) return r;
            if (r > 0) return r;
            // CompareOrdinal compares char codes, so "B" sorts before "a" and the current culture
            // has no effect on the order.
            r = String.CompareOrdinal(@this.fnt, obj.fnt);
            if (r < 0) return r;
            if (r > 0) return r;
            r = String.CompareOrdinal(@this.fnu, obj.fnu);
            if (r < 0) return r;
            if (r > 0) return r;
            // Subtracting two 0/1 flags gives exactly -1, 0 or 1. For example, fnv 5 against 3
            // gives 1 - 0 = 1.
            r = (@this.fnv > obj.fnv ? 1 : 0) - (@this.fnv < obj.fnv ? 1 : 0);
            if (r < 0) return r;
            if (r > 0) return r;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comparer, @this.fnw, obj.fnw);
        }

        internal static int CompareCachingDetailsWithComparer(IComparer comp, RepositoryCachingDetails @this, RepositoryCachingDetails objTemp, Unit unitVar)
        {
            int r;
            r = DateTime.Compare(@this.fns, objTemp.fns);
            if (r < 0) return r;
            if (r > 0) return r;
            r = String.CompareOrdinal(@this.fnt, objTemp.fnt);
            if (r < 0) return r;
            if (r > 0) return r;
            r = String.CompareOrdinal(@this.fnu, objTemp.fnu);
            if (r < 0) return r;
            if (r > 0) return r;
            r = (@this.fnv > objTemp.fnv ? 1 : 0) - (@this.fnv < objTemp.fnv ? 1 : 0);
            if (r < 0) return r;
            if (r > 0) return r;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.fnw, objTemp.fnw);
        }
    }

    internal static class IdPTypeSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static int IdPTypeInitialized;

        /// <summary>
        /// Runs before the first access to IdPTypeInitialized, so IdPType gets its attribute name
        /// only once something touches this class.
        /// </summary>
        static IdPTypeSettings()
        {
            IdPType.xmlAttributeName = "Type";
            IdPType.InitStage = 0;
        }
    }
}
