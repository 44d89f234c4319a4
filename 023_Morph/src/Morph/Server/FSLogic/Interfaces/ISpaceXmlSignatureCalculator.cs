/*
 * Declares computing and verifying a signature over an XDocument, plus a recalculation that
 * returns void and works on the passed document itself.
 */
using System.Xml.Linq;
using Morph.Server.FSLogic.SpaceConfigConversion;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISpaceXmlSignatureCalculator
{
    XmlSignature CalculateSignature(XDocument xdoc);

    XmlSignatureVerificationResult VerifySignature(XDocument xdoc);

    void RecalculateSignature(XDocument xdoc);
}
