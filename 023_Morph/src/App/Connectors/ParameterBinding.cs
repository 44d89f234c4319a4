/*
 * Provides F# function objects that turn HTTP method bindings and parameter bindings into XML
 * elements and back, plus a structural hash for ParameterBindingSource union values. Each
 * converter is stateless and exposes a single shared Instance. The ToXml side fixes the element
 * name ("Method" or "ParameterBinding"), and the reverse side hands the element to the type's
 * NewFromXml. The hasher switches on the union tag, seeds each handled case with its own constant
 * and mixes in that case's single field.
 */
namespace App.Connectors {
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::Microsoft.FSharp.Core;
    using global::Morph.Server.FSLogic.Models.CustomApiServer;
    
    /// <summary>
    /// Holds both directions for HttpActionMethodBindingConfiguration: one writes a Method element,
    /// and the other parses an element back.
    /// </summary>
    internal static class HttpActionMethodBindingConverters {
        [global::System.Serializable()]
        internal sealed class MethodBindingToXmlConverter : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.CustomApiServer.HttpActionMethodBindingConfiguration, global::System.Xml.Linq.XElement> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal MethodBindingToXmlConverter() {
            }
            
            public override global::System.Xml.Linq.XElement Invoke(Morph.Server.FSLogic.Models.CustomApiServer.HttpActionMethodBindingConfiguration x) {
                // The element name is fixed here, so anything that reads these elements has to
                // look for Method elements.
                return x.ToXml("Method");
            }
            
            /// <summary>
            /// The converter is stateless, so this single instance can be shared by every caller;
            /// the same holds for the other Instance fields here.
            /// </summary>
            internal static readonly HttpActionMethodBindingConverters.MethodBindingToXmlConverter Instance = new HttpActionMethodBindingConverters.MethodBindingToXmlConverter();
        }
        
        [global::System.Serializable()]
        internal sealed class XmlToMethodBindingConverter : Microsoft.FSharp.Core.FSharpFunc<global::System.Xml.Linq.XElement, Morph.Server.FSLogic.Models.CustomApiServer.HttpActionMethodBindingConfiguration> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal XmlToMethodBindingConverter() {
            }
            
            public override Morph.Server.FSLogic.Models.CustomApiServer.HttpActionMethodBindingConfiguration Invoke(global::System.Xml.Linq.XElement x) {
                // Parsing is left entirely to NewFromXml, and this wrapper adds no checks of its
                // own.
                return Morph.Server.FSLogic.Models.CustomApiServer.HttpActionMethodBindingConfiguration.NewFromXml(x);
            }
            
            internal static readonly HttpActionMethodBindingConverters.XmlToMethodBindingConverter Instance = new HttpActionMethodBindingConverters.XmlToMethodBindingConverter();
        }
    }
    
    /// <summary>
    /// Follows the same pattern for ParameterBinding values, with ParameterBinding as the element
    /// name.
    /// </summary>
    internal static class ParameterBindingConverters {
        [global::System.Serializable()]
        internal sealed class ParameterBindingToXmlConverter : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.CustomApiServer.ParameterBinding, global::System.Xml.Linq.XElement> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ParameterBindingToXmlConverter() {
            }
            
            public override global::System.Xml.Linq.XElement Invoke(Morph.Server.FSLogic.Models.CustomApiServer.ParameterBinding x) {
                return x.ToXml("ParameterBinding");
            }
            
            internal static readonly ParameterBindingConverters.ParameterBindingToXmlConverter Instance = new ParameterBindingConverters.ParameterBindingToXmlConverter();
        }
        
        [global::System.Serializable()]
        internal sealed class XmlToParameterBindingConverter : Microsoft.FSharp.Core.FSharpFunc<global::System.Xml.Linq.XElement, Morph.Server.FSLogic.Models.CustomApiServer.ParameterBinding> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal XmlToParameterBindingConverter() {
            }
            
            /// <summary>
            /// Delegates parsing the same way as the method binding converter, through
            /// ParameterBinding.NewFromXml.
            /// </summary>
            public override Morph.Server.FSLogic.Models.CustomApiServer.ParameterBinding Invoke(global::System.Xml.Linq.XElement x) {
                return Morph.Server.FSLogic.Models.CustomApiServer.ParameterBinding.NewFromXml(x);
            }
            
            internal static readonly ParameterBindingConverters.XmlToParameterBindingConverter Instance = new ParameterBindingConverters.XmlToParameterBindingConverter();
        }
    }
    
    internal static class ParameterBindingSourceHasher {
        /// <summary>
        /// Each handled case starts from its own seed (1, 2, 7 or 9) and mixes in one field with
        /// num = -1640531527 + fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2). The seeds make
        /// equal field values hash differently across cases. With a null string, UrlQueryParameter
        /// gives -1640531527 + 0 + 64 + 0 = -1640531463, while RequestHeader gives -1640531527 + 0
        /// + 128 + 0 = -1640531399.
        /// </summary>
        internal static int ComputeHash(System.Collections.IEqualityComparer comp, Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource @this, Microsoft.FSharp.Core.Unit unitVar) {
            int num = 0;
            // The switch uses the public Tag, while the fallback returns _tag. Each handled case
            // returns inside its own block, so no case falls into another.
            switch (@this.Tag) {
                case Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.Tags.UrlQueryParameter: {
                        Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.UrlQueryParameter _ParameterBindingSource = ((Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.UrlQueryParameter)@this);
                        num = 1;
                        int num_1 = -1640531527;
                        string obj = _ParameterBindingSource._queryParameterName;
                        int num_2;
                        // A null query parameter name hashes as 0, and non-null names use
                        // string.GetHashCode, so comp has no effect on this case.
                        if (null == obj) {
                            num_2 = 0;
                        }
                        else {
                            num_2 = obj.GetHashCode();
                        }
                        num = num_1 + (num_2 + ((num << 6) + (num >> 2)));
                        return num;
                    }
                case Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.Tags.RequestHeader: {
                        Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.RequestHeader _ParameterBindingSource_1 = ((Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.RequestHeader)@this);
                        // RequestHeader hashes its header name exactly as UrlQueryParameter hashes
                        // its query name and differs only by the seed 2.
                        num = 2;
                        int num_3 = -1640531527;
                        string obj_1 = _ParameterBindingSource_1._headerName;
                        int num_4;
                        if (null == obj_1) {
                            num_4 = 0;
                        }
                        else {
                            num_4 = obj_1.GetHashCode();
                        }
                        num = num_3 + (num_4 + ((num << 6) + (num >> 2)));
                        return num;
                    }
                case Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.Tags.CustomValue: {
                        Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.CustomValue _ParameterBindingSource_2 = ((Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.CustomValue)@this);
                        // CustomValue seeds with 7, so (7 << 6) + (7 >> 2) = 448 + 1 = 449 is
                        // added before the value's hash.
                        num = 7;
                        int num_5 = -1640531527;
                        string obj_2 = _ParameterBindingSource_2._value;
                        int num_6;
                        if (null == obj_2) {
                            num_6 = 0;
                        }
                        else {
                            num_6 = obj_2.GetHashCode();
                        }
                        num = num_5 + (num_6 + ((num << 6) + (num >> 2)));
                        return num;
                    }
                case Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.Tags.UnknownSource: {
                        Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.UnknownSource _ParameterBindingSource_3 = ((Morph.Server.FSLogic.Models.CustomApiServer.ParameterBindingSource.UnknownSource)@this);
                        num = 9;
                        // UnknownSource hashes its XElement content through F# generic hashing
                        // with comp, and the seed 9 contributes 576 + 2 = 578.
                        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Xml.Linq.XElement>(comp, _ParameterBindingSource_3._content) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                default: {
                        // Any other case returns its _tag field unmixed, so no field data enters
                        // its hash.
                        return @this._tag;
                    }
            }
        }
    }
}
