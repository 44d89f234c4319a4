/*
 * Lexicographic ordering, hashing and equality for three F# record sections from
 * Morph.Server.FSLogic.Models. Each compare method walks a fixed list of fields and returns the
 * first nonzero result, so an earlier field always outranks the fields after it. Plain strings
 * compare ordinally, option strings go through F# generic comparison or equality, and int and long
 * fields are reduced to -1, 0 or 1. The run-session payload ordering is split across two chained
 * methods, and the first hands its last field result to the second as n. The hash methods fold the
 * fields in reverse order through one shared mixing step, so the first field is mixed in last.
 */
using System;

namespace App.Connectors {
    internal static class SectionComparison {
        /// <summary>
        /// Orders initiator-context sections by gdb, gdc, gdd, gde and then gdf. The option fields
        /// use the default F# generic comparer, and gda is not read by either compare method. A
        /// full tie falls through every field and returns 0 from the last one.
        /// </summary>
        internal static global::System.Int32 CompareInitiatorContext(global::Morph.Server.FSLogic.Models.SerializedInitiatorContextSection @this, global::Morph.Server.FSLogic.Models.SerializedInitiatorContextSection obj, global::Microsoft.FSharp.Core.Unit unitVar) {
            int a;
            global::System.Collections.IComparer b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            // Ordinal comparison works on UTF-16 code units with no culture rules. A null string
            // sorts before any non-null one, and two nulls compare equal.
            a = string.CompareOrdinal(@this.gdb, obj.gdb);
            if (a < 0) {
                return a;
            }
            // Any nonzero result ends the comparison here, whatever its sign. Only a tie falls
            // through to the next field, and each field below repeats this pattern.
            if (a > 0) {
                return a;
            }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            int c = string.CompareOrdinal(@this.gdc, obj.gdc);
            if (c < 0) {
                return c;
            }
            if (c > 0) {
                return c;
            }
            // gdd is an F# string option. Under generic comparison None sorts before Some, and two
            // Some values compare by their strings.
            int d = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.gdd, obj.gdd);
            if (d < 0) {
                return d;
            }
            if (d > 0) {
                return d;
            }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            int e = string.CompareOrdinal(@this.gde, obj.gde);
            if (e < 0) {
                return e;
            }
            if (e > 0) {
                return e;
            }
            // The last field's result is returned as it is, so two sections equal in all five
            // compared fields give 0.
            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.gdf, obj.gdf);
        }
        /// <summary>
        /// Uses the same field order as CompareInitiatorContext, but the option fields gdd and gdf
        /// go through the supplied comp rather than the default generic comparer. The plain strings
        /// still compare ordinally whatever comp is.
        /// </summary>
        internal static global::System.Int32 CompareInitiatorContextUsing(global::System.Collections.IComparer comp, global::Morph.Server.FSLogic.Models.SerializedInitiatorContextSection @this, global::Morph.Server.FSLogic.Models.SerializedInitiatorContextSection objTemp, global::Microsoft.FSharp.Core.Unit unitVar) {
            int a = string.CompareOrdinal(@this.gdb, objTemp.gdb);
            if (a < 0) {
                return a;
            }
            if (a > 0) {
                return a;
            }
            // A tie on gdb leaves gdc to decide.
            int b = string.CompareOrdinal(@this.gdc, objTemp.gdc);
            if (b < 0) {
                return b;
            }
            if (b > 0) {
                return b;
            }
            // This is the first place comp is used. Here it drives the comparison of the two
            // option values.
            int c = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdd, objTemp.gdd);
            if (c < 0) {
                return c;
            }
            if (c > 0) {
                return c;
            }
            // gde compares ordinally after the gdd tie. Only gdf remains after this.
            int d = string.CompareOrdinal(@this.gde, objTemp.gde);
            if (d < 0) {
                return d;
            }
            if (d > 0) {
                return d;
            }
            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdf, objTemp.gdf);
        }
        /// <summary>
        /// Hashes all six fields, from gdf down to gda, with a = K + (h + ((a &lt;&lt; 6) + (a
        /// &gt;&gt; 2))) using the same constant K at each step. With a starting at 0, the first
        /// step gives K + hash(gdf). Each later step shifts the running value before adding, so
        /// swapping two field values usually changes the result.
        /// </summary>
        internal static global::System.Int32 HashInitiatorContext(global::System.Collections.IEqualityComparer comp, global::Morph.Server.FSLogic.Models.SerializedInitiatorContextSection @this, global::Microsoft.FSharp.Core.Unit unitVar) {
            int a = 0;
            // Option fields are hashed through comp. The plain strings below use their own
            // GetHashCode and bypass comp.
            a = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdf) + ((a << 6) + (a >> 2)));
            int c = -1640531527;
            string b = @this.gde;
            int d;
            // A null string contributes 0, so it mixes exactly like a string whose hash code is 0.
            if (b == null) {
                d = 0;
            } else {
                d = ((object)b).GetHashCode();
            }
            a = c + (d + ((a << 6) + (a >> 2)));
            a = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdd) + ((a << 6) + (a >> 2)));
            int e = -1640531527;
            b = @this.gdc;
            int f;
            if (b == null) {
                f = 0;
            } else {
                f = ((object)b).GetHashCode();
            }
            a = e + (f + ((a << 6) + (a >> 2)));
            int g = -1640531527;
            b = @this.gdb;
            int h;
            if (b == null) {
                h = 0;
            } else {
                h = ((object)b).GetHashCode();
            }
            a = g + (h + ((a << 6) + (a >> 2)));
            int i = -1640531527;
            // gda enters the hash last. It is the only field here that the two compare methods do
            // not read.
            b = @this.gda;
            int j;
            if (b == null) {
                j = 0;
            } else {
                j = ((object)b).GetHashCode();
            }
            a = i + (j + ((a << 6) + (a >> 2)));
            return a;
        }

        /// <summary>
        /// Orders event-metadata sections by gdg (long), then gdh and gdi (ordinal strings), then
        /// gdj (int), then gdk (DateTime), and stops at the first field that differs.
        /// </summary>
        internal static global::System.Int32 CompareEventMetadata(global::Morph.Server.FSLogic.Models.EventMetadataSection @this, global::Morph.Server.FSLogic.Models.EventMetadataSection obj, global::Microsoft.FSharp.Core.Unit unitVar) {
            int a;
            global::System.Collections.IComparer b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            long c = @this.gdg;
            long d = obj.gdg;
            // The two-flag subtraction always gives -1, 0 or 1 and cannot overflow, unlike c - d.
            // For example, c = long.MaxValue and d = -1 would wrap c - d negative. With c = 3 and
            // d = 7 this gives 0 - 1 = -1.
            a = (c > d ? 1 : 0) - (c < d ? 1 : 0);
            if (a < 0) {
                return a;
            }
            if (a > 0) {
                return a;
            }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            int e = string.CompareOrdinal(@this.gdh, obj.gdh);
            if (e < 0) {
                return e;
            }
            if (e > 0) {
                return e;
            }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            // gdi only decides when gdg and gdh tie.
            int f = string.CompareOrdinal(@this.gdi, obj.gdi);
            if (f < 0) {
                return f;
            }
            if (f > 0) {
                return f;
            }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            int g;
            int h = @this.gdj;
            int i = obj.gdj;
            // The same overflow-free sign trick is applied to the int field gdj.
            g = (h > i ? 1 : 0) - (h < i ? 1 : 0);
            if (g < 0) {
                return g;
            }
            if (g > 0) {
                return g;
            }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            // DateTime.Compare orders by Ticks alone, so two values with equal ticks but different
            // Kind compare as 0.
            return DateTime.Compare(@this.gdk, obj.gdk);
        }
        /// <summary>
        /// Follows the same order and logic as CompareEventMetadata, so both give the same result
        /// for the same pair. None of these field types go through an IComparer, which is why this
        /// variant takes no comparer.
        /// </summary>
        internal static global::System.Int32 CompareEventMetadataUsing(global::Morph.Server.FSLogic.Models.EventMetadataSection @this, global::Morph.Server.FSLogic.Models.EventMetadataSection objTemp, global::Microsoft.FSharp.Core.Unit unitVar) {
            int a;
            long b = @this.gdg;
            long c = objTemp.gdg;
            a = (b > c ? 1 : 0) - (b < c ? 1 : 0);
            if (a < 0) {
                return a;
            }
            if (a > 0) {
                return a;
            }
            // Ordinal string steps match those in CompareEventMetadata.
            int d = string.CompareOrdinal(@this.gdh, objTemp.gdh);
            if (d < 0) {
                return d;
            }
            if (d > 0) {
                return d;
            }
            int e = string.CompareOrdinal(@this.gdi, objTemp.gdi);
            if (e < 0) {
                return e;
            }
            if (e > 0) {
                return e;
            }
            int f;
            int g = @this.gdj;
            int h = objTemp.gdj;
            f = (g > h ? 1 : 0) - (g < h ? 1 : 0);
            if (f < 0) {
                return f;
            }
            if (f > 0) {
                return f;
            }
            // The DateTime tie-break is the final field, so a full tie returns 0.
            return DateTime.Compare(@this.gdk, objTemp.gdk);
        }
        /// <summary>
        /// This is the second half of CompareRunSessionPayloads, and n carries that method's gdu
        /// result. A positive n is returned at once, and zero or negative falls through to gdv,
        /// gdw, gdx and gdy. From CompareRunSessionPayloads, n is only ever 0 or 1 here. For
        /// example, gdu 5 against 3 gives n = 1, which comes straight back.
        /// </summary>
        internal static global::System.Int32 CompareRunSessionPayloadFields(global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection @this, global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection obj, global::System.Int32 n, global::Microsoft.FSharp.Core.Unit unitVar) {
            if (n > 0) {
                return n;
            }
            int a;
            global::System.Collections.IComparer b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            int c = @this.gdv;
            int d = obj.gdv;
            // The variable c is reused further down for the gdw result.
            a = (c > d ? 1 : 0) - (c < d ? 1 : 0);
            if (a < 0) {
                return a;
            }
            if (a > 0) {
                return a;
            }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            long e = @this.gdw;
            long f = obj.gdw;
            c = (e > f ? 1 : 0) - (e < f ? 1 : 0);
            if (c < 0) {
                return c;
            }
            if (c > 0) {
                return c;
            }
            // gdx is an option compared with the default generic comparer, so None sorts before
            // Some.
            d = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.gdx, obj.gdx);
            if (d < 0) {
                return d;
            }
            if (d > 0) {
                return d;
            }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            // DateTime.Compare ignores Kind and compares ticks, and it gives the final answer when
            // everything before it ties.
            return DateTime.Compare(@this.gdy, obj.gdy);
        }
        /// <summary>
        /// Orders run-session payloads by gdr, gds, gdt and gdu here, then by gdv, gdw, gdx and gdy
        /// through CompareRunSessionPayloadFields. gdp and gdq are not read. A positive incoming n
        /// is returned before any field is looked at.
        /// </summary>
        internal static global::System.Int32 CompareRunSessionPayloads(global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection @this, global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection obj, global::System.Int32 n, global::Microsoft.FSharp.Core.Unit unitVar) {
            if (n > 0) {
                return n;
            }
            int a;
            global::System.Collections.IComparer b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            a = string.CompareOrdinal(@this.gdr, obj.gdr);
            if (a < 0) {
                return a;
            }
            if (a > 0) {
                return a;
            }
            // gds and gdt are options and go through the default generic comparer.
            int c = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.gds, obj.gds);
            if (c < 0) {
                return c;
            }
            if (c > 0) {
                return c;
            }
            int d = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.gdt, obj.gdt);
            if (d < 0) {
                return d;
            }
            if (d > 0) {
                return d;
            }
            b = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            int e;
            int f = @this.gdu;
            int g = obj.gdu;
            e = (f > g ? 1 : 0) - (f < g ? 1 : 0);
            // Only the negative gdu case returns here. A tie or a positive result is passed on as
            // n: 1 comes back unchanged, and 0 lets the remaining fields decide.
            if (e < 0) {
                return e;
            }
            return CompareRunSessionPayloadFields(@this, obj, e, null);
        }
        /// <summary>
        /// This is the comparer-taking counterpart of CompareRunSessionPayloadFields, but it has no
        /// n. It compares gdu itself first, then gdv and gdw as signs, gdx through comp, and gdy as
        /// a DateTime.
        /// </summary>
        internal static global::System.Int32 CompareRunSessionPayloadFieldsUsing(global::System.Collections.IComparer comp, global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection @this, global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection objTemp, global::Microsoft.FSharp.Core.Unit unitVar) {
            int a;
            int b = @this.gdu;
            int c = objTemp.gdu;
            a = (b > c ? 1 : 0) - (b < c ? 1 : 0);
            if (a < 0) {
                return a;
            }
            if (a > 0) {
                return a;
            }
            // c and b are reassigned here. c now holds this.gdv, and b holds the gdv result.
            c = @this.gdv;
            int d = objTemp.gdv;
            b = (c > d ? 1 : 0) - (c < d ? 1 : 0);
            if (b < 0) {
                return b;
            }
            if (b > 0) {
                return b;
            }
            long e = @this.gdw;
            long f = objTemp.gdw;
            // c is reused again, this time for the long gdw result.
            c = (e > f ? 1 : 0) - (e < f ? 1 : 0);
            if (c < 0) {
                return c;
            }
            if (c > 0) {
                return c;
            }
            // The option field gdx is compared through the caller's comp.
            d = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdx, objTemp.gdx);
            if (d < 0) {
                return d;
            }
            if (d > 0) {
                return d;
            }
            return DateTime.Compare(@this.gdy, objTemp.gdy);
        }
        /// <summary>
        /// Compares with comp in the order gdq, gdr, gds, gdt, then hands over to
        /// CompareRunSessionPayloadFieldsUsing for gdu onward. Unlike CompareRunSessionPayloads, it
        /// reads gdq and passes no partial result along. n is only tested on entry.
        /// </summary>
        internal static global::System.Int32 CompareRunSessionPayloadsUsing(global::System.Collections.IComparer comp, global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection @this, global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection objTemp, global::System.Int32 n, global::Microsoft.FSharp.Core.Unit unitVar) {
            if (n > 0) {
                return n;
            }
            int a = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdq, objTemp.gdq);
            if (a < 0) {
                return a;
            }
            if (a > 0) {
                return a;
            }
            // gdr is a plain string, so it stays ordinal and ignores comp.
            int b = string.CompareOrdinal(@this.gdr, objTemp.gdr);
            if (b < 0) {
                return b;
            }
            if (b > 0) {
                return b;
            }
            int c = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gds, objTemp.gds);
            if (c < 0) {
                return c;
            }
            if (c > 0) {
                return c;
            }
            int d = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdt, objTemp.gdt);
            if (d < 0) {
                return d;
            }
            if (d > 0) {
                return d;
            }
            // null is the F# unit value passed for the unitVar parameter.
            return CompareRunSessionPayloadFieldsUsing(comp, @this, objTemp, null);
        }
        /// <summary>
        /// Hashes all ten fields from gdy back to gdp with the same mixing step as
        /// HashInitiatorContext. DateTime and option fields go through comp, int fields are added
        /// as they are, and the two plain strings use GetHashCode, with null counted as 0.
        /// </summary>
        internal static global::System.Int32 HashRunSessionPayload(global::System.Collections.IEqualityComparer comp, global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection @this, global::Microsoft.FSharp.Core.Unit unitVar) {
            int a = 0;
            a = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.DateTime>(comp, @this.gdy) + ((a << 6) + (a >> 2)));
            a = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdx) + ((a << 6) + (a >> 2)));
            int d = -1640531527;
            long b = @this.gdw;
            // The long is folded to 32 bits by XOR-ing its low and high halves. For example, gdw =
            // 0x100000001 gives 1 ^ 1 = 0, so it mixes exactly like gdw = 0.
            a = d + (((int)b ^ (int)(b >> 32)) + ((a << 6) + (a >> 2)));
            // An int field is its own hash, so it is added straight into the mix.
            a = -1640531527 + (@this.gdv + ((a << 6) + (a >> 2)));
            a = -1640531527 + (@this.gdu + ((a << 6) + (a >> 2)));
            a = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdt) + ((a << 6) + (a >> 2)));
            a = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gds) + ((a << 6) + (a >> 2)));
            int e = -1640531527;
            string c = @this.gdr;
            int f;
            if (c == null) {
                f = 0;
            } else {
                f = ((object)c).GetHashCode();
            }
            // gdr's string hash, or 0 for null, is mixed in after the option fields.
            a = e + (f + ((a << 6) + (a >> 2)));
            a = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdq) + ((a << 6) + (a >> 2)));
            int g = -1640531527;
            c = @this.gdp;
            int h;
            if (c == null) {
                h = 0;
            } else {
                h = ((object)c).GetHashCode();
            }
            // gdp, the first field, is mixed in last and produces the final hash.
            a = g + (h + ((a << 6) + (a >> 2)));
            return a;
        }
        /// <summary>
        /// Equality through comp. It checks gdp through gdy, so records that differ only in gdp
        /// compare unequal here. The strings use ordinal string.Equals, which treats two nulls as
        /// equal.
        /// </summary>
        internal static global::System.Boolean EqualRunSessionPayloadsUsing(global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection @this, global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection obj, global::System.Collections.IEqualityComparer comp, global::Microsoft.FSharp.Core.Unit unitVar) {
            // The nested checks stop at the first mismatch and return false, so the later fields
            // are not read once one differs. Only the option fields consult comp.
            if (string.Equals(@this.gdp, obj.gdp) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdq, obj.gdq)) {
                if (string.Equals(@this.gdr, obj.gdr)) {
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gds, obj.gds)) {
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdt, obj.gdt)) {
                            // The int and long fields compare with == and need no comparer.
                            if (@this.gdu == obj.gdu) {
                                if (@this.gdv == obj.gdv) {
                                    if (@this.gdw == obj.gdw) {
                                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.gdx, obj.gdx)) {
                                            // DateTime.Equals compares ticks, so Kind is ignored
                                            // here as well.
                                            return DateTime.Equals(@this.gdy, obj.gdy);
                                        } else {
                                            return false;
                                        }
                                    } else {
                                        return false;
                                    }
                                } else {
                                    return false;
                                }
                            } else {
                                return false;
                            }
                        } else {
                            return false;
                        }
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
            } else {
                return false;
            }
        }
        /// <summary>
        /// Makes the same checks in the same order as EqualRunSessionPayloadsUsing, but the option
        /// fields use F# generic equality with no comparer argument.
        /// </summary>
        internal static global::System.Boolean EqualRunSessionPayloads(global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection @this, global::Morph.Server.FSLogic.Models.RunSessionFinishedEventPayloadSection obj, global::Microsoft.FSharp.Core.Unit unitVar) {
            if (string.Equals(@this.gdp, obj.gdp)) {
                // Two None values are equal, and Some values match when their strings are equal.
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(@this.gdq, obj.gdq)) {
                    if (string.Equals(@this.gdr, obj.gdr)) {
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(@this.gds, obj.gds)) {
                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(@this.gdt, obj.gdt)) {
                                if (@this.gdu == obj.gdu) {
                                    if (@this.gdv == obj.gdv) {
                                        if (@this.gdw == obj.gdw) {
                                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(@this.gdx, obj.gdx)) {
                                                return global::System.DateTime.Equals(@this.gdy, obj.gdy);
                                            } else {
                                                return false;
                                            }
                                        } else {
                                            return false;
                                        }
                                    } else {
                                        return false;
                                    }
                                } else {
                                    return false;
                                }
                            } else {
                                return false;
                            }
                        } else {
                            return false;
                        }
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
            } else {
                return false;
            }
        }
    }
}
