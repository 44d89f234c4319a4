/*
 * Describes a step that starts a flow from an HTTP request received at a custom API endpoint on
 * the hub, identified by an endpoint name and a method. Only SampleType, EndpointName and Method
 * are saved, read and explicitly copied; RequestContainer is kept in memory and starts as None.
 * The description and the documentation are fixed text.
 */
namespace Morph.CSContracts.Actions
{
    using Microsoft.FSharp.Core;
    using Morph.CSContracts;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Capabilities;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using System.Runtime.CompilerServices;
    using System.Xml.Linq;

    /// <summary>
    /// The attributes file the step under Import/API as a data importer tied to the web API and hub
    /// server systems.
    /// </summary>
    [ActionCategory("Import", new string[] { "API" }), DisplayName("Incoming HTTP Request"), HelpTopic("incominghttprequest"), MiniHelp("Receives an HTTP request from a custom API endpoint of TordaNix Hub"), ActionCapability(ActionCapability.ImportData), System(new KnownSystem[] { KnownSystem.WebApi, KnownSystem.TordaNixServer })]
    public class IncomingHttpRequestAction : ActionBase
    {
        private EndpointSampleType sampleType;
        private string endpointName = string.Empty;
        private string method = string.Empty;
        // An F# option; None means no request container is attached.
        private FSharpOption<IncomingRequestContainer> requestContainer = FSharpOption<IncomingRequestContainer>.None;

        public IncomingHttpRequestAction() : base(0, 1)
        {
            this.IsEdited = true;
        }

        public EndpointSampleType SampleType
        {
            get
            {
                return this.sampleType;
            }
            set
            {
                this.sampleType = value;
            }
        }

        public string EndpointName
        {
            get
            {
                return this.endpointName;
            }
            set
            {
                this.endpointName = value;
            }
        }

        public string Method
        {
            get
            {
                return this.method;
            }
            set
            {
                this.method = value;
            }
        }

        public FSharpOption<IncomingRequestContainer> RequestContainer
        {
            get
            {
                return this.requestContainer;
            }
            set
            {
                this.requestContainer = value;
            }
        }

        public override string Description =>
            "Receive incoming HTTP request from TordaNix Hub";

        public override void ReadOverride(XElement data)
        {
            // A missing SampleType falls back to Failed.
            this.SampleType = data.GetXAttributeEnumValue<EndpointSampleType>("SampleType", EndpointSampleType.Failed);
            this.EndpointName = data.GetXAttributeValue("EndpointName", true, false);
            this.Method = data.GetXAttributeValue("Method", true, false);
        }

        public override XElement Save(string name)
        {
            XElement element1 = base.Save(name);
            // Attributes are written under the same names ReadOverride reads.
            element1.Add(new object[] { XmlUtil.CreateAttribute("SampleType", this.SampleType), XmlUtil.CreateAttribute("EndpointName", this.EndpointName), XmlUtil.CreateAttribute("Method", this.Method) });
            return element1;
        }

        public override ActionBase Clone()
        {
            // The three saved settings are copied explicitly onto the clone.
            IncomingHttpRequestAction action = base.Clone<IncomingHttpRequestAction>();
            action.SampleType = this.SampleType;
            action.EndpointName = this.EndpointName;
            action.Method = this.Method;
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText("Receive incoming HTTP request from TordaNix Hub", null);
        }
    }
}
