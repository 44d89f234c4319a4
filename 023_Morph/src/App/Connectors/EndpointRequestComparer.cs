/*
 * Provides structural hashing and equality for UpdateEndpointRequest records. The hash folds seven
 * fields into one int, and Equals compares the same seven fields, stopping at the first mismatch,
 * so equal requests always hash alike. Strings are compared with String.Equals and hashed with
 * string.GetHashCode, while the other fields use the same IEqualityComparer in both methods.
 */
namespace App.Connectors {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::Microsoft.FSharp.Core;
    using global::Morph.Server.FSLogic.Models.CustomApiServer;
    
    internal static class EndpointRequestComparer {
        internal static int HashUpdateEndpointRequest(System.Collections.IEqualityComparer comp, Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.UpdateEndpointRequest @this, Microsoft.FSharp.Core.Unit unitVar) {
            int num = 0;
            // Each step computes num = -1640531527 + fieldHash + (num << 6) + (num >> 2) and wraps
            // on overflow in an unchecked context. Starting from 0, useLifecycleEvents = true
            // gives -1640531527 + 1 + 0 = -1640531526. Because each step mixes in the previous
            // value, reordering the fields changes every hash.
            num = -1640531527 + ((@this.useLifecycleEvents ? 1 : 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (@this.versionCondition.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (@this.state.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.Server.FSLogic.Models.CustomApiServer.ApiEndpointHandlerConfiguration>(comp, @this.handler) + ((num << 6) + (num >> 2)));
            int num_1 = -1640531527;
            // A null string hashes as 0, and non-null strings use their own GetHashCode, so comp
            // has no effect on urlPath or endpointName.
            string obj = @this.urlPath;
            int num_2;
            if (null == obj) {
                num_2 = 0;
            }
            else {
                num_2 = obj.GetHashCode();
            }
            num = num_1 + (num_2 + ((num << 6) + (num >> 2)));
            int num_3 = -1640531527;
            obj = @this.endpointName;
            int num_4;
            if (null == obj) {
                num_4 = 0;
            }
            else {
                num_4 = obj.GetHashCode();
            }
            num = num_3 + (num_4 + ((num << 6) + (num >> 2)));
            num = -1640531527 + (@this.endpointId.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return num;
        }
        
        /// <summary>
        /// Returns false for a null obj. Otherwise it checks endpointId, endpointName, urlPath,
        /// handler, state, versionCondition and finally useLifecycleEvents, which is the reverse of
        /// the order the hash mixes them in, and it returns false at the first field that differs.
        /// </summary>
        internal static bool UpdateEndpointRequestEquals(Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.UpdateEndpointRequest @this, Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels.UpdateEndpointRequest obj, System.Collections.IEqualityComparer comp, Microsoft.FSharp.Core.Unit unitVar) {
            if (obj == null) {
                return false;
            }
            else if (@this.endpointId.Equals(obj.endpointId, comp)) {
                // String.Equals is ordinal and treats two nulls as equal, which agrees with both
                // null strings hashing to 0.
                if (System.String.Equals(@this.endpointName, obj.endpointName)) {
                    if (System.String.Equals(@this.urlPath, obj.urlPath)) {
                        if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.Server.FSLogic.Models.CustomApiServer.ApiEndpointHandlerConfiguration>(comp, @this.handler, obj.handler)) {
                            if (@this.state.Equals(obj.state, comp)) {
                                if (@this.versionCondition.Equals(obj.versionCondition, comp)) {
                                    return @this.useLifecycleEvents == obj.useLifecycleEvents;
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
