/*
 * Converts web-task parameter bindings for use with F# collection functions. One converter picks a
 * binding's parameter name only for one kind of binding source, one writes a binding to an XML
 * element, and one reads a binding back from an element. Each converter is a stateless class whose
 * single shared instance is set up by its static constructor.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;
using System.Xml.Linq;


namespace FunctionAdapters
{
    static class WebTaskBindingMapping
    {
        [Serializable]
        internal sealed class BindingParameterNameSelector : FSharpFunc<WebTaskParameterBinding, FSharpOption<string>>
        {
            internal static readonly BindingParameterNameSelector SelectName;
            
            [DebuggerNonUserCode]
            internal BindingParameterNameSelector()
            {
            }

            public override FSharpOption<string> Invoke(WebTaskParameterBinding binding)
            {
                // Tag is the case index of the bindingSource union, and only case 5 yields Some
                // with the parameter name. Every other case yields null, which F# reads as None,
                // so choosing over a list of bindings keeps the names of that one case alone.
                return binding.bindingSource.Tag == 5 ? FSharpOption<string>.Some(binding.parameter.name) : (FSharpOption<string>)null;
            }

            static BindingParameterNameSelector()
            {
                SelectName = new BindingParameterNameSelector();
            }
        }
        [Serializable]
        internal sealed class BindingToXmlConverter : FSharpFunc<WebTaskParameterBinding, XElement>
        {
            internal static readonly BindingToXmlConverter ToXmlElement;
            
            [DebuggerNonUserCode]
            internal BindingToXmlConverter()
            {
            }

            public override XElement Invoke(WebTaskParameterBinding binding)
            {
                // Every element produced here is named Binding, whatever the binding contains.
                return binding.ToXml("Binding");
            }

            static BindingToXmlConverter()
            {
                ToXmlElement = new BindingToXmlConverter();
            }
        }
        [Serializable]
        internal sealed class XmlToBindingConverter : FSharpFunc<XElement, WebTaskParameterBinding>
        {
            internal static readonly XmlToBindingConverter FromXmlElement;
            
            [DebuggerNonUserCode]
            internal XmlToBindingConverter()
            {
            }

            public override WebTaskParameterBinding Invoke(XElement arg00)
            {
                // The element is handed to NewFromXml unchanged, with no check of its name at this
                // point.
                return WebTaskParameterBinding.NewFromXml(arg00);
            }

            static XmlToBindingConverter()
            {
                FromXmlElement = new XmlToBindingConverter();
            }
        }
    }
}
