using System;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Actions.HttpResponse;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The action that constructs fields required for an HTTP response of the API Server.
    /// </summary>
    [DisplayName("Construct HTTP response")]
    [HelpTopic("constructhttpresponse")]
    [MiniHelp("Construct fields required for an HTTP response of the API Server.")]
    [ActionCategory("Transform", new[] { "Web" })]
    [SystemAttribute(KnownSystem.WebApi, KnownSystem.TordaNixServer)]
    public class ConstructHttpResponseAction : ActionBase, IActionWithCommands
    {
        // Always points at one of the four variant objects below. Only the ResponseType setter
        // re-points it, so it is never null once the constructor has run.
        HttpResponseBase response;

        // All four variants live for the whole life of the action, so switching ResponseType back
        // and forth keeps each variant's own settings in memory.
        HttpResponseSuccess responseSuccess;
        HttpResponseFileDownload responseFileDownload;
        HttpResponseRedirect responseRedirect;
        HttpResponseError responseError;

        HttpResponseType responseType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstructHttpResponseAction"/> class.
        /// </summary>
        public ConstructHttpResponseAction()
            : base(1, 1)
        {
            // The variants must exist before ResponseType is assigned, because the setter copies
            // one of them into Response. Assigning the type first would leave Response null.
            ResponseSuccess = new HttpResponseSuccess(this);
            ResponseFileDownload = new HttpResponseFileDownload(this);
            ResponseRedirect = new HttpResponseRedirect(this);
            ResponseError = new HttpResponseError(this);

            // Assigning through the property, not the field, is what selects the initial Response.
            // Every later call that dereferences response depends on this.
            ResponseType = HttpResponseType.Success;
        }

        /// <summary>
        /// Gets the kind of the dependency.
        /// </summary>
        /// <value>The kind of the dependency.</value>
        public DependencyKind DependencyKind { get { return DependencyKind.Outbound; } }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>The response.</value>
        public HttpResponseBase Response { get { return response; } set { response = value; } }
        
        // The setter is private so that only the constructor and Clone can replace a variant.
        // Replacing one would leave Response pointing at the old object until ResponseType is
        // assigned again.
        public HttpResponseSuccess ResponseSuccess
        {
            get { return responseSuccess; }
            private set { responseSuccess = value; }
        }

        public HttpResponseFileDownload ResponseFileDownload
        {
            get { return responseFileDownload; }
            private set { responseFileDownload = value; }
        }

        public HttpResponseRedirect ResponseRedirect
        {
            get { return responseRedirect; }
            private set { responseRedirect = value; }
        }

        public HttpResponseError ResponseError
        {
            get { return responseError; }
            private set { responseError = value; }
        }

        /// <summary>
        /// Allows an action to validate its properties.
        /// Should be overriden if the action has property validation.
        /// The base implementation should NOT be called.
        /// </summary>
        /// <param name="res">The <see cref="ErrorCollection"/> to add errors to.</param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Only the active variant is validated. Settings held by the inactive variants cannot
            // make the action invalid.
            response.ValidateProperties(res, Module.Parameters);
        }

        /// <summary>
        /// Gets the description of the action.
        /// </summary>
        public override string Description
        {
            get
            {
                // No description is produced for an invalid configuration, so callers must handle
                // null.
                if (!ArePropertiesValid)
                {            
                    return null;
                }

                return response.GetDescription();
            }
        }

        /// <summary>
        /// Collects the parameter names used in the current action.
        /// </summary>
        public override void CollectParameterNames()
        {
            response.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Collects the column names used in a concrete action (but not in its inputs' calculations!)
        /// </summary>
        public override void CollectColumnNames()
        {
            response.CollectColumnNames(RefColumnNames);
        }

        /// <summary>
        /// Called by <see cref="SerializationBase.Read" />.
        /// Should be overriden to perform actual reading of the serialized items.
        /// The base implementation should NOT be called.
        /// </summary>
        /// <param name="data"></param>
        public override void ReadOverride(XElement data)
        {
            // ResponseType has to be read before the response element. Setting it re-points
            // response at the matching variant, so the element is read into that variant. A
            // missing attribute falls back to Success.
            ResponseType = Util.XmlUtil.GetXAttributeEnumValue<HttpResponseType>(data, XmlProperties.ResponseType, HttpResponseType.Success);

            response.Read(data.Element(XmlProperties.Response));
        }

        /// <summary>
        /// Called by <see cref="SerializationBase.Save" />.
        /// Should be overriden to perform serialization.
        /// The base implementation should be called first.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);

            // Only the active variant is written. After a save and reload, the other three
            // variants come back with the defaults from the constructor.
            data.Add(Util.XmlUtil.CreateAttribute(XmlProperties.ResponseType, ResponseType),
                     response.Save(XmlProperties.Response));

            return data;
        }

        public override ActionBase Clone()
        {
            // Each variant is cloned separately so the copy does not share variant objects with
            // this instance.
            var aaToReturn = Clone<ConstructHttpResponseAction>();

            aaToReturn.ResponseSuccess = (HttpResponseSuccess)ResponseSuccess.Clone(aaToReturn);
            aaToReturn.ResponseFileDownload = (HttpResponseFileDownload)ResponseFileDownload.Clone(aaToReturn);
            aaToReturn.ResponseRedirect = (HttpResponseRedirect)ResponseRedirect.Clone(aaToReturn);
            aaToReturn.ResponseError = (HttpResponseError)ResponseError.Clone(aaToReturn);

            // ResponseType is assigned after the variants are replaced. The setter then points the
            // clone's Response at its own cloned variant rather than at one belonging to this
            // instance.
            aaToReturn.ResponseType = ResponseType;

            return aaToReturn;
        }

        /// <summary>
        /// Gets the documentation of the action.
        /// </summary>
        /// <param name="step"><see cref="Step"/> to add documentation to.</param>
        /// <param name="appendices">Documentation <see cref="Appendices"/>. Used to store additional information, that is not documented directly in <paramref name="step"/></param>.
        /// <param name="sharedDataConnectors"><see cref="DataConnectorCollection"/> with all shared data connectors of the module.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            response.GenerateDocumentation(step);
        }

        /// <summary>
        /// Defines, which response is constructed.
        /// </summary>
        public HttpResponseType ResponseType
        {
            get { return responseType; }
            set
            {
                responseType = value;

                // There is no default branch. A value outside these four updates responseType but
                // leaves Response on the previously selected variant.
                switch (responseType)
                {
                    case HttpResponseType.Success:
                        Response = ResponseSuccess;
                        break;
                    case HttpResponseType.FileDownload:
                        Response = ResponseFileDownload;
                        break;
                    case HttpResponseType.Redirect:
                        Response = ResponseRedirect;
                        break;
                    case HttpResponseType.Error:
                        Response = ResponseError;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the command.
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        public void SetCommand(Type commandType)
        {
            // GetResponseType throws for an unrecognised type before anything is assigned, so
            // ResponseType stays unchanged in that case.
            ResponseType = GetResponseType(commandType);
        }

        /// <summary>
        /// Gets the command's display name.
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        /// <returns>Command's display name.</returns>
        public string GetCommandDisplayName(Type commandType)
        {
            // The display name is the description of the matching enum member. An unknown type
            // throws here as well.
            return Util.EnumUtil.GetEnumDescription(GetResponseType(commandType));
        }

        /// <summary>
        /// Gets the <see cref="HttpResponseType"/> of the response of given type.
        /// </summary>
        /// <param name="commandType">Type of the response command.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Unknown HTTP response type.</exception>
        public static HttpResponseType GetResponseType(Type commandType)
        {
            // The match is on the exact type. A type derived from one of the four variants is not
            // recognised and ends in the ArgumentException.
            if (commandType == typeof(HttpResponseSuccess))
            {
                return HttpResponseType.Success;
            }

            if (commandType == typeof(HttpResponseFileDownload))
            {
                return HttpResponseType.FileDownload;
            }

            if (commandType == typeof(HttpResponseRedirect))
            {
                return HttpResponseType.Redirect;
            }

            if (commandType == typeof(HttpResponseError))
            {
                return HttpResponseType.Error;
            }

            throw new ArgumentException("Unknown HTTP response type.");
        }
    }
}
