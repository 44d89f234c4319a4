/*
 * Orders, hashes and tests equality for the two OData endpoint request records. Create requests
 * are ordered by endpointName, urlPath, dataFilePath, columns and state. Update requests add
 * endpointId in front and versionCondition at the end, and their names and paths are plain strings
 * rather than options. Each compare method returns the first non-zero field result unchanged, so
 * callers should test only its sign. The WithComparer variants pass the supplied IComparer to the
 * generic comparisons, while string fields always use ordinal comparison whatever comparer is
 * given.
 */
namespace App.Connectors {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::Microsoft.FSharp.Core;
    using global::Morph.Server.FSLogic.Models.CustomApiServer;
    
    internal static class ODataEndpointRequestComparer {
        /// <summary>
        /// Uses F# GenericComparer for every non-string field, and there None sorts before any Some
        /// value. For example, a request with no endpointName comes before one whose endpointName
        /// is Some "A", and urlPath is not even looked at.
        /// </summary>
        internal static int CompareCreateRequests(Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.CreateODataEndpointRequest @this, Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.CreateODataEndpointRequest obj, Microsoft.FSharp.Core.Unit unitVar) {
            int num = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.endpointName, obj.endpointName);
            if (num < 0) {
                return num;
            }
            else if (0 < num) {
                return num;
            }
            else {
                // urlPath is reached only when both endpointName values are equal, which includes
                // both being None.
                int num2 = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.urlPath, obj.urlPath);
                if (num2 < 0) {
                    return num2;
                }
                else if (0 < num2) {
                    return num2;
                }
                else {
                    int num3;
                    // String.CompareOrdinal compares UTF-16 code units and puts null before any
                    // string. So "B" sorts before "a" (66 < 97), and the result may be any
                    // negative or positive number, not just -1 or 1.
                    num3 = System.String.CompareOrdinal(@this.dataFilePath, obj.dataFilePath);
                    if (num3 < 0) {
                        return num3;
                    }
                    else if (0 < num3) {
                        return num3;
                    }
                    else {
                        // Column arrays use F# structural comparison: a shorter array sorts first,
                        // and arrays of equal length are compared element by element.
                        int num4 = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn[]>(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.columns, obj.columns);
                        if (num4 < 0) {
                            return num4;
                        }
                        else if (0 < num4) {
                            return num4;
                        }
                        else {
                            // This is the last tie-breaker; if state also matches, 0 means the two
                            // requests agree on every compared field.
                            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.CustomApiServer.CustomApiEndpointToggle>>(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.state, obj.state);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Follows the same five-field order as CompareCreateRequests, and only the comparer
        /// differs, so both methods have to change together to keep their orderings consistent.
        /// </summary>
        internal static int CompareCreateRequestsWithComparer(System.Collections.IComparer comp, Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.CreateODataEndpointRequest @this, Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.CreateODataEndpointRequest objTemp, Microsoft.FSharp.Core.Unit unitVar) {
            int num = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.endpointName, objTemp.endpointName);
            if (num < 0) {
                return num;
            }
            else if (0 < num) {
                return num;
            }
            else {
                int num2 = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(comp, @this.urlPath, objTemp.urlPath);
                if (num2 < 0) {
                    return num2;
                }
                else if (0 < num2) {
                    return num2;
                }
                else {
                    // The supplied comparer is not used here, so dataFilePath stays ordinal under
                    // any comparer.
                    int num3 = System.String.CompareOrdinal(@this.dataFilePath, objTemp.dataFilePath);
                    if (num3 < 0) {
                        return num3;
                    }
                    else if (0 < num3) {
                        return num3;
                    }
                    else {
                        int num4 = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn[]>(comp, @this.columns, objTemp.columns);
                        if (num4 < 0) {
                            return num4;
                        }
                        else if (0 < num4) {
                            return num4;
                        }
                        else {
                            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.CustomApiServer.CustomApiEndpointToggle>>(comp, @this.state, objTemp.state);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Orders update requests by endpointId, endpointName, urlPath, dataFilePath, columns, state
        /// and versionCondition; the first field that differs decides the result.
        /// </summary>
        internal static int CompareUpdateRequests(Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.UpdateODataEndpointRequest @this, Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.UpdateODataEndpointRequest obj, Microsoft.FSharp.Core.Unit unitVar) {
            int num;
            // endpointId is compared first, so requests for different endpoints are ordered by id
            // alone, whatever their other fields hold.
            num = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.endpointId, obj.endpointId);
            // endpointName and urlPath are chained through num instead of nested branches. Each is
            // compared only while all earlier fields tie, and one sign test at the next step then
            // returns the first difference.
            if (num == 0) {
                num = System.String.CompareOrdinal(@this.endpointName, obj.endpointName);
            }
            if (num == 0) {
                num = System.String.CompareOrdinal(@this.urlPath, obj.urlPath);
            }
            if (num < 0) {
                return num;
            }
            else if (0 < num) {
                return num;
            }
            else {
                // From here on the method uses the same early-return pattern as the create
                // comparison, with the plain string dataFilePath compared ordinally.
                int num_1 = System.String.CompareOrdinal(@this.dataFilePath, obj.dataFilePath);
                if (num_1 < 0) {
                    return num_1;
                }
                else if (0 < num_1) {
                    return num_1;
                }
                else {
                    // Columns break ties only once endpointId, endpointName, urlPath and
                    // dataFilePath all match.
                    int num_2 = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn[]>(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.columns, obj.columns);
                    if (num_2 < 0) {
                        return num_2;
                    }
                    else if (0 < num_2) {
                        return num_2;
                    }
                    else {
                        // Unlike in the create request, state is not an option here, so its own
                        // CompareTo is called directly with GenericComparer.
                        IComparer comp_2 = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        int num_3;
                        Morph.Server.FSLogic.Models.CustomApiServer.CustomApiEndpointToggle this_1 = @this.state;
                        Morph.Server.FSLogic.Models.CustomApiServer.CustomApiEndpointToggle obj_1 = obj.state;
                        num_3 = this_1.CompareTo(obj_1, comp_2);
                        if (num_3 < 0) {
                            return num_3;
                        }
                        else if (0 < num_3) {
                            return num_3;
                        }
                        else {
                            IComparer comp_3 = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                            // versionCondition decides only when every earlier field ties, and its
                            // CompareTo result is returned as is, so 0 here means full agreement.
                            return @this.versionCondition.CompareTo(obj.versionCondition, comp_3);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same field order as CompareUpdateRequests, with the supplied comparer passed to endpointId,
        /// columns, state and versionCondition.
        /// </summary>
        internal static int CompareUpdateRequestsWithComparer(System.Collections.IComparer comp, Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.UpdateODataEndpointRequest @this, Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.UpdateODataEndpointRequest objTemp, Microsoft.FSharp.Core.Unit unitVar) {
            // endpointId uses comp, but endpointName and urlPath below still use CompareOrdinal,
            // so a case-insensitive comparer would not make the names "A" and "a" compare equal.
            int num = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.endpointId, objTemp.endpointId);
            if (num == 0) {
                num = System.String.CompareOrdinal(@this.endpointName, objTemp.endpointName);
            }
            if (num == 0) {
                num = System.String.CompareOrdinal(@this.urlPath, objTemp.urlPath);
            }
            // This is the shared sign test for the three chained fields; a non-zero num here is
            // returned as is.
            if (num < 0) {
                return num;
            }
            else if (0 < num) {
                return num;
            }
            else {
                int num_1 = System.String.CompareOrdinal(@this.dataFilePath, objTemp.dataFilePath);
                if (num_1 < 0) {
                    return num_1;
                }
                else if (0 < num_1) {
                    return num_1;
                }
                else {
                    int num_2 = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn[]>(comp, @this.columns, objTemp.columns);
                    if (num_2 < 0) {
                        return num_2;
                    }
                    else if (0 < num_2) {
                        return num_2;
                    }
                    else {
                        int num_3;
                        Morph.Server.FSLogic.Models.CustomApiServer.CustomApiEndpointToggle this_1 = @this.state;
                        Morph.Server.FSLogic.Models.CustomApiServer.CustomApiEndpointToggle obj = objTemp.state;
                        // state and versionCondition receive comp itself, whereas
                        // CompareUpdateRequests gives them GenericComparer.
                        num_3 = this_1.CompareTo(obj, comp);
                        if (num_3 < 0) {
                            return num_3;
                        }
                        else if (0 < num_3) {
                            return num_3;
                        }
                        else {
                            return @this.versionCondition.CompareTo(objTemp.versionCondition, comp);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Mixes in versionCondition, state, columns, dataFilePath, urlPath, endpointName and
        /// endpointId in that order, which is the reverse of the comparison order. It uses the same
        /// step as the other request hashes, num = -1640531527 + fieldHash + (num &lt;&lt; 6) +
        /// (num &gt;&gt; 2). Every field that UpdateODataEndpointRequestEquals checks is mixed in,
        /// so equal requests hash alike.
        /// </summary>
        internal static int HashUpdateODataEndpointRequest(System.Collections.IEqualityComparer comp, Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.UpdateODataEndpointRequest @this, Microsoft.FSharp.Core.Unit unitVar) {
            int num = 0;
            num = -1640531527 + (@this.versionCondition.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (@this.state.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            // Column arrays are hashed structurally through comp, matching the structural array
            // equality used by the Equals method.
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn[]>(comp, @this.columns) + ((num << 6) + (num >> 2)));
            int num_1 = -1640531527;
            // Null strings count as 0 and non-null strings use string.GetHashCode, so the comparer
            // never affects the three string fields. Since String.Equals is ordinal, equal strings
            // give equal hashes.
            string obj = @this.dataFilePath;
            int num_2;
            if (null == obj) {
                num_2 = 0;
            }
            else {
                num_2 = obj.GetHashCode();
            }
            num = num_1 + (num_2 + ((num << 6) + (num >> 2)));
            int num_3 = -1640531527;
            obj = @this.urlPath;
            int num_4;
            if (null == obj) {
                num_4 = 0;
            }
            else {
                num_4 = obj.GetHashCode();
            }
            num = num_3 + (num_4 + ((num << 6) + (num >> 2)));
            int num_5 = -1640531527;
            obj = @this.endpointName;
            int num_6;
            if (null == obj) {
                num_6 = 0;
            }
            else {
                num_6 = obj.GetHashCode();
            }
            num = num_5 + (num_6 + ((num << 6) + (num >> 2)));
            // endpointId enters the hash, as in the ordering, which matches Equals checking
            // endpointId.
            num = -1640531527 + (@this.endpointId.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return num;
        }
        
        /// <summary>
        /// Two requests are equal only when every field matches; CompareUpdateRequests also
        /// takes every field into account.
        /// </summary>
        internal static bool UpdateODataEndpointRequestEquals(Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.UpdateODataEndpointRequest @this, Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.UpdateODataEndpointRequest obj, System.Collections.IEqualityComparer comp, Microsoft.FSharp.Core.Unit unitVar) {
            // A null obj returns false straight away. Otherwise the fields are checked in
            // comparison order, and the first mismatch returns false.
            if (obj == null) {
                return false;
            }
            else if (@this.endpointId.Equals(obj.endpointId, comp)) {
                if (System.String.Equals(@this.endpointName, obj.endpointName)) {
                    if (System.String.Equals(@this.urlPath, obj.urlPath)) {
                        // dataFilePath is checked with ordinal String.Equals, which agrees with
                        // the CompareOrdinal ordering: equal here means comparing as 0 there.
                        if (System.String.Equals(@this.dataFilePath, obj.dataFilePath)) {
                            // Columns have to match element by element through comp, and arrays of
                            // different lengths are unequal.
                            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.Server.FSLogic.Models.CustomApiServer.ODataColumn[]>(comp, @this.columns, obj.columns)) {
                                if (@this.state.Equals(obj.state, comp)) {
                                    // versionCondition is the final check and its result is
                                    // returned directly, so true here means all seven fields
                                    // matched.
                                    return @this.versionCondition.Equals(obj.versionCondition, comp);
                                }
                                else {
                                    return false;
                                }
                            }
                            else {
                                return false;
                            }
                        }
                        else {
                            return false;
                        }
                    }
                    else {
                        return false;
                    }
                }
                else {
                    return false;
                }
            }
            else {
                return false;
            }
        }
    }
}
