/*
 * Holds the settings for a Pushover connector: whether a custom API key is in use and the key
 * itself. GetApiKey hands that key to callers. The two settings travel together through Read, Save
 * and Clone as the XML attributes ApiKey and UseApiKey. Each instance also keeps its own lazily
 * created throttle, which none of those three methods copies.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Represents Pushover data connector
    /// </summary>
    [DisplayName("Pushover")]
    [DataConnectorClass("Pushover", "Pushover connector", "", true)]
    [SystemAttribute(KnownSystem.Pushover)]
    [UiOwner(CodeOwners.Eugene_Zaltezo)]
    [LogicOwner(CodeOwners.Eugene_Zaltezo)]
    public class PushoverDataConnector : DataConnectorBase
    {
        /// <summary>
        /// Class name
        /// </summary>
        public const string ClassName = "Pushover";
        
        /// <summary>
        /// Starts true, matching the default that Read uses when the UseApiKey attribute is absent.
        /// </summary>
        private bool useCustomApiKey = true;
        private string customApiKey = string.Empty;

        private readonly Lazy<IThrottle> throttle = new Lazy<IThrottle>(() => new SimpleThrottle());

        /// <inheritdoc />
        public PushoverDataConnector() { }

        /// <summary>
        /// Whether to use custom API key
        /// </summary>
        public bool UseCustomApiKey { get => useCustomApiKey; set => useCustomApiKey = value; }
        /// <summary>
        /// Custom API key
        /// </summary>
        public string CustomApiKey { get => customApiKey; set => customApiKey = value; }
        /// <summary>
        /// Returns the API key to be used with Pushover API
        /// </summary>
        public string GetApiKey()
        {
            // No built-in key exists, so turning the custom key off makes every call throw instead
            // of returning a fallback key.
            if (!UseCustomApiKey)
                throw new Exception("Default application API key is not available. Enable custom API key.");

            // Null, empty and whitespace-only keys are all rejected here, so any key this method
            // returns has at least one visible character.
            if (string.IsNullOrWhiteSpace(CustomApiKey))
                throw new Exception("Custom API key is not provided. Specify API key.");
            
            return CustomApiKey;
        }

        /// <summary>
        /// DataConnector request throttle.
        /// </summary>
        public Lazy<IThrottle> Throttle => throttle;

        /// <inheritdoc />
        public override void Read(XElement data)
        {
            base.Read(data);

            CustomApiKey = data.XReadStringAttr("ApiKey");
            // A missing UseApiKey attribute reads as true, so XML that carries only ApiKey still
            // ends up using that key.
            UseCustomApiKey = XmlUtil.GetXAttributeBoolValue(data, "UseApiKey", true);
        }

        /// <inheritdoc />
        public override XElement Save(string name)
        {
            XElement xml = base.Save(name);

            xml.XWriteStringAttr("ApiKey", CustomApiKey);
            xml.AddAttribute("UseApiKey", UseCustomApiKey);
            
            return xml;
        }

        /// <inheritdoc />
        public override DataConnectorBase Clone()
        {
            // Only the two key settings are copied onto the clone here; the throttle is not
            // copied.
            var clonedConnector = base.Clone<PushoverDataConnector>();
            clonedConnector.UseCustomApiKey = UseCustomApiKey;
            clonedConnector.CustomApiKey = CustomApiKey;
            
            return clonedConnector;
        }
    }
}
