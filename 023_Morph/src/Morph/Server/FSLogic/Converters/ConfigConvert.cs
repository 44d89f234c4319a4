/*
 * Upgrades a space config XML root in place. It adds default TaskAccess and WebFilesAccess values,
 * moves the WebFilesAccesMode value into WebFilesAccess, and wraps the Authentication child under
 * Configured with a Type attribute. The factory rethrows conversion failures with both versions.
 */
using Morph.Scheduler.Converter;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Converters
{
    [Serializable]
    public class SpaceConfigV2Strategy : ConversionStrategyBase
    {
        public override XElement Convert(XElement configRoot)
        {
            // A missing TaskAccess defaults to full access, and an existing value is kept.
            if (configRoot.Element(XName.Get("TaskAccess")) == null)
                configRoot.Add(new XElement(XName.Get("TaskAccess"), TaskAccessMode.FullAccess.ToString()));

            // The old value moves to WebFilesAccess and the old element is removed.
            var opAccess = configRoot.Element(XName.Get("WebFilesAccesMode"));
            if (opAccess != null)
            {
                var opAccess2 = new XElement(XName.Get("WebFilesAccess"), opAccess.Value);
                configRoot.Add(opAccess2);
                opAccess.Remove();
            }
            else
            {
                configRoot.Add(new XElement(XName.Get("WebFilesAccess"), WebFilesAccessMode.FullAccess.ToString()));
            }

            var authElm = configRoot.Element(XName.Get("Authentication"));
            // A missing Authentication element gets a NoAuthentication child, so the next steps
            // always have a child to move.
            if (authElm == null)
                configRoot.Add(authElm = new XElement(XName.Get("Authentication"), new XElement(XName.Get("NoAuthentication"))));

            var newAuthElm = new XElement(XName.Get("Authentication"));
            var authConfigured = new XElement(XName.Get("Configured"));
            // For example, <Authentication><NoAuthentication/></Authentication> becomes
            // <Authentication
            // Type="NoAuthentication"><Configured><NoAuthentication/></Configured></Authentication>.
            var singleAuthChildren = authElm.Descendants().First();
            var authAttr = new XAttribute(XName.Get("Type"), singleAuthChildren.Name.LocalName);
            newAuthElm.Add(authAttr);
            authConfigured.Add(singleAuthChildren);
            newAuthElm.Add(authConfigured);
            configRoot.Add(newAuthElm);
            authElm.Remove();
            return configRoot;
        }
    }


    [Serializable]
    public class SpaceConfigConversionFactory : DocumentConversionPipelineBase
    {
        public override void HandleError(XElement rootXml, Exception ex, int ver, int activeVersion)
        {
            // Only the inner message is kept in the new exception.
            throw new Exception(string.Format("Unable to convert space.config.xml version {0} into {1}: {2}", ver, activeVersion, ex.Message));
        }
    }
}
