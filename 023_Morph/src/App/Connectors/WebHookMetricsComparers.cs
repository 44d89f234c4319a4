/*
 * Orders webhook endpoint metrics records and their authentication settings. The two metrics
 * comparers walk integer and generic fields in a fixed priority and return at the first field that
 * differs. The comparer variant starts from gno and passes the caller's IComparer into nested
 * values, while CompareMetrics starts at gnp and uses the FSharp.Core generic comparer. The two
 * authentication comparers rank the union cases first and compare the strings inside matching
 * cases ordinally only when the ranks are equal. No state is shared between the methods.
 */
namespace App.Connectors
{
    using System.Collections;
    using Microsoft.FSharp.Core;
    using Morph.Server.FSLogic.Models.WebHookGateway;
    using static Microsoft.FSharp.Core.LanguagePrimitives;

    internal static class WebHookMetricsComparers
    {
        /// <summary>
        /// A positive n is returned unchanged before any field is read; zero or a negative n falls
        /// through to the field comparison. Example: with n = 0 and gnp 3 against 5, the method
        /// returns -1 without looking at gnq, gnr or gns.
        /// </summary>
        internal static int CompareMetrics(WebHookEndpointMetrics @this, WebHookEndpointMetrics obj, int n, Unit unitVar)
        {
            int num;

            if (n > 0)
            {
                return n;
            }

            int num2;
            num2 = @this.gnp;

            int num3;
            num3 = obj.gnp;

            // Comparing with > and < instead of subtracting keeps the result within -1..1 and
            // cannot overflow, even for int.MinValue against 1.
            if (num2 > num3)
            {
                num = 1;
            }
            else if (num2 < num3)
            {
                num = -1;
            }
            else
            {
                num = 0;
            }

            if (num < 0)
            {
                return num;
            }

            if (num > 0)
            {
                return num;
            }

            int num4;
            // LanguagePrimitives.GenericComparer applies F# structural ordering to whatever gnq
            // holds, so structured values are ordered by their contents.
            num4 = HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, @this.gnq, obj.gnq);

            if (num4 < 0)
            {
                return num4;
            }

            if (num4 > 0)
            {
                return num4;
            }

            int num5;
            num5 = HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, @this.gnr, obj.gnr);

            if (num5 < 0)
            {
                return num5;
            }

            if (num5 > 0)
            {
                return num5;
            }

            // The last key decides ties; if gns is also equal, all four keys matched and the
            // result is 0.
            int num6;
            num6 = @this.gns;

            int num7;
            num7 = obj.gns;

            if (num6 > num7)
            {
                return 1;
            }

            if (num6 < num7)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Same chain as CompareMetrics but with gno as the first key and no n shortcut. gno, gnp
        /// and gns are compared as ints, and gnq and gnr go through comp. Two records that differ
        /// only in gno are therefore equal under CompareMetrics but unequal here.
        /// </summary>
        internal static int CompareMetricsWithComparer(IComparer comp, WebHookEndpointMetrics @this, WebHookEndpointMetrics objTemp, Unit unitVar)
        {
            int num;

            int num2;
            num2 = @this.gno;

            int num3;
            num3 = objTemp.gno;

            if (num2 > num3)
            {
                num = 1;
            }
            else if (num2 < num3)
            {
                num = -1;
            }
            else
            {
                num = 0;
            }

            if (num < 0)
            {
                return num;
            }

            if (num > 0)
            {
                return num;
            }

            // num2 and num3 are reused from here on, first for gnp and then for the results of the
            // comp-based comparisons, so their meaning changes partway through the method.
            num2 = @this.gnp;

            num3 = objTemp.gnp;

            int num4;
            if (num2 > num3)
            {
                num4 = 1;
            }
            else if (num2 < num3)
            {
                num4 = -1;
            }
            else
            {
                num4 = 0;
            }

            if (num4 < 0)
            {
                return num4;
            }

            if (num4 > 0)
            {
                return num4;
            }

            // Passing comp instead of the generic comparer lets a caller-supplied IComparer decide
            // how the values inside gnq and gnr are ordered.
            num2 = HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.gnq, objTemp.gnq);

            if (num2 < 0)
            {
                return num2;
            }

            if (num2 > 0)
            {
                return num2;
            }

            num3 = HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.gnr, objTemp.gnr);

            if (num3 < 0)
            {
                return num3;
            }

            if (num3 > 0)
            {
                return num3;
            }

            int num5;
            num5 = @this.gns;

            int num6;
            num6 = objTemp.gns;

            if (num5 > num6)
            {
                return 1;
            }

            if (num5 < num6)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// A null obj makes the method return 1. Otherwise each side is ranked ByUrlParameter 2,
        /// ByHeader 1 and any other case 0, and different ranks return their difference. For
        /// example, ByUrlParameter against a rank-0 case returns 2 - 0 = 2, and ByHeader against
        /// ByUrlParameter returns 1 - 2 = -1.
        /// </summary>
        internal static int CompareAuthentication(EndpointAuthentication @this, EndpointAuthentication obj, Unit unitVar)
        {
            int num;

            if (obj != null)
            {
                EndpointAuthentication thisAuthentication;
                thisAuthentication = @this;

                int num2;
                if (thisAuthentication is EndpointAuthentication.ByUrlParameter)
                {
                    num2 = 2;
                }
                else if (thisAuthentication is EndpointAuthentication.ByHeader)
                {
                    num2 = 1;
                }
                else
                {
                    num2 = 0;
                }

                EndpointAuthentication objAuthentication;
                objAuthentication = obj;

                int num3;
                if (objAuthentication is EndpointAuthentication.ByUrlParameter)
                {
                    num3 = 2;
                }
                else if (objAuthentication is EndpointAuthentication.ByHeader)
                {
                    num3 = 1;
                }
                else
                {
                    num3 = 0;
                }

                // Within a shared rank, ByHeader compares the header name and then the value,
                // ByUrlParameter compares the parameter name and then the value, and the rank-0
                // cases are treated as equal without reading any field.
                if (num2 == num3)
                {
                    if (@this is EndpointAuthentication.ByHeader)
                    {
                        EndpointAuthentication.ByHeader thisHeader;
                        thisHeader = (EndpointAuthentication.ByHeader)@this;

                        EndpointAuthentication.ByHeader objHeader;
                        objHeader = (EndpointAuthentication.ByHeader)obj;

                        // Ordinal comparison orders by UTF-16 code units, so it is
                        // culture-independent and case-sensitive; "X-Key" sorts before "x-key".
                        num = string.CompareOrdinal(thisHeader._headerName, objHeader._headerName);

                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        return string.CompareOrdinal(thisHeader._headerValue, objHeader._headerValue);
                    }

                    if (@this is EndpointAuthentication.ByUrlParameter)
                    {
                        EndpointAuthentication.ByUrlParameter thisParameter;
                        thisParameter = (EndpointAuthentication.ByUrlParameter)@this;

                        EndpointAuthentication.ByUrlParameter objParameter;
                        objParameter = (EndpointAuthentication.ByUrlParameter)obj;

                        num = string.CompareOrdinal(thisParameter._parameterName, objParameter._parameterName);

                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        return string.CompareOrdinal(thisParameter._parameterValue, objParameter._parameterValue);
                    }

                    // Same-rank values of the fallback case end here as equal.
                    return 0;
                }

                // Ranks only span 0 to 2, so this difference stays within -2..2.
                return num2 - num3;
            }

            return 1;
        }

        /// <summary>
        /// Boxed form of CompareAuthentication. The null check runs on obj, while the ranking,
        /// casts and string reads all use objTemp, so both arguments are expected to hold the same
        /// value. A null obj returns 1 regardless of objTemp.
        /// </summary>
        internal static int CompareAuthenticationBoxed(EndpointAuthentication @this, object obj, EndpointAuthentication objTemp, Unit unitVar)
        {
            int num;

            if (obj != null)
            {
                EndpointAuthentication thisAuthentication;
                thisAuthentication = @this;

                int num2;
                if (thisAuthentication is EndpointAuthentication.ByUrlParameter)
                {
                    num2 = 2;
                }
                else if (thisAuthentication is EndpointAuthentication.ByHeader)
                {
                    num2 = 1;
                }
                else
                {
                    num2 = 0;
                }

                EndpointAuthentication objAuthentication;
                objAuthentication = objTemp;

                int num3;
                if (objAuthentication is EndpointAuthentication.ByUrlParameter)
                {
                    num3 = 2;
                }
                else if (objAuthentication is EndpointAuthentication.ByHeader)
                {
                    num3 = 1;
                }
                else
                {
                    num3 = 0;
                }

                if (num2 == num3)
                {
                    if (@this is EndpointAuthentication.ByHeader)
                    {
                        EndpointAuthentication.ByHeader thisHeader;
                        thisHeader = (EndpointAuthentication.ByHeader)@this;

                        EndpointAuthentication.ByHeader objHeader;
                        objHeader = (EndpointAuthentication.ByHeader)objTemp;

                        // Same ordinal name-then-value order as the unboxed version, read from
                        // objTemp.
                        num = string.CompareOrdinal(thisHeader._headerName, objHeader._headerName);

                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        return string.CompareOrdinal(thisHeader._headerValue, objHeader._headerValue);
                    }

                    if (@this is EndpointAuthentication.ByUrlParameter)
                    {
                        EndpointAuthentication.ByUrlParameter thisParameter;
                        thisParameter = (EndpointAuthentication.ByUrlParameter)@this;

                        EndpointAuthentication.ByUrlParameter objParameter;
                        objParameter = (EndpointAuthentication.ByUrlParameter)objTemp;

                        num = string.CompareOrdinal(thisParameter._parameterName, objParameter._parameterName);

                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        return string.CompareOrdinal(thisParameter._parameterValue, objParameter._parameterValue);
                    }

                    // Ends the same way as the unboxed version when both sides share the fallback
                    // rank.
                    return 0;
                }

                return num2 - num3;
            }

            // A null obj gives 1, the same result as CompareAuthentication.
            return 1;
        }
    }
}
