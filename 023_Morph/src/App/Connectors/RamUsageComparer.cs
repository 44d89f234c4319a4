/*
 * Orders two RAM usage values field by field, hap first, then haq, then har, and returns at the
 * first field that differs. Compare always uses F#'s LanguagePrimitives.GenericComparer, while
 * CompareWithComparer uses the comparer the caller passes in; otherwise both follow the same
 * steps. The comparer is consulted only for the double fields, and only when <, > and == all fail,
 * which for doubles happens when either side is NaN. The result is -1, 0 or 1 unless that NaN path
 * decides it.
 */
using System.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
namespace App.Connectors
{
    internal static class RamUsageComparer
    {
        /// <summary>
        /// Example: with equal hap values, haq 1.5 against 2.0 gives -1, and har is never examined.
        /// </summary>
        internal static int Compare(ComputerRAMUsage @this, ComputerRAMUsage obj, Unit unitVar)
        {
            var num = 0;
            IComparer genericComparer = LanguagePrimitives.GenericComparer;
            var hap = @this.hap;
            var hap2 = obj.hap;
            // Subtracting the two boolean results yields 1, -1 or 0; for example, hap 5 against 3
            // gives 1 - 0 = 1.
            num = ((hap > hap2) ? 1 : 0) - ((hap < hap2) ? 1 : 0);
            int result;
            // A non-zero result on any field decides the order, and only a tie moves on to the
            // next field.
            if (num < 0)
            {
                result = num;
            }
            else
            {
                if (num > 0)
                {
                    result = num;
                }
                else
                {
                    genericComparer = LanguagePrimitives.GenericComparer;
                    // haq is read into a double, so the comparisons below follow floating-point
                    // rules.
                    double value = @this.haq;
                    double value2 = obj.haq;
                    int num2;
                    if (value < value2)
                    {
                        num2 = -1;
                    }
                    else
                    {
                        if (value > value2)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            // Reached only after < and > have both failed. Equality here is a true
                            // tie, while NaN on either side falls through to the generic
                            // comparison.
                            if (value == value2)
                            {
                                num2 = 0;
                            }
                            else
                            {
                                num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, value, value2);
                            }
                        }
                    }

                    // num is reused to carry the haq outcome into the same tie check that was
                    // applied to hap.
                    num = num2;
                    if (num < 0)
                    {
                        result = num;
                    }
                    else
                    {
                        if (num > 0)
                        {
                            result = num;
                        }
                        else
                        {
                            // har is the last field, so its outcome is returned directly with no
                            // further tie-break, and all-equal fields give 0.
                            genericComparer = LanguagePrimitives.GenericComparer;
                            value = @this.har;
                            value2 = obj.har;
                            if (value < value2)
                            {
                                result = -1;
                            }
                            else
                            {
                                if (value > value2)
                                {
                                    result = 1;
                                }
                                else
                                {
                                    if (value == value2)
                                    {
                                        result = 0;
                                    }
                                    else
                                    {
                                        // Only NaN on either side reaches this call.
                                        result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, value, value2);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same ordering as Compare, but the passed comparer decides the NaN cases, so the two can
        /// differ only when haq or har is NaN.
        /// </summary>
        internal static int CompareWithComparer(IComparer comp, ComputerRAMUsage @this, ComputerRAMUsage objTemp, Unit unitVar)
        {
            var num = 0;
            var hap = @this.hap;
            var hap2 = objTemp.hap;
            // hap is compared with plain operators and never through comp.
            num = ((hap > hap2) ? 1 : 0) - ((hap < hap2) ? 1 : 0);
            int result;
            if (num < 0)
            {
                result = num;
            }
            else
            {
                if (num > 0)
                {
                    result = num;
                }
                else
                {
                    double value = @this.haq;
                    double value2 = objTemp.haq;
                    int num2;
                    if (value < value2)
                    {
                        num2 = -1;
                    }
                    else
                    {
                        if (value > value2)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            if (value == value2)
                            {
                                num2 = 0;
                            }
                            else
                            {
                                // comp is used here, and again at the har step, only when the
                                // values are unordered.
                                num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, value, value2);
                            }
                        }
                    }

                    num = num2;
                    if (num < 0)
                    {
                        result = num;
                    }
                    else
                    {
                        if (num > 0)
                        {
                            result = num;
                        }
                        else
                        {
                            value = @this.har;
                            value2 = objTemp.har;
                            if (value < value2)
                            {
                                result = -1;
                            }
                            else
                            {
                                if (value > value2)
                                {
                                    result = 1;
                                }
                                else
                                {
                                    if (value == value2)
                                    {
                                        result = 0;
                                    }
                                    else
                                    {
                                        result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, value, value2);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Returns the first non-zero field outcome, or the har outcome when the earlier fields
            // tie.
            return result;
        }
    }
}
