/*
 * Computes and checks the signature of a space's XML document. CalculateSignature combines a hash
 * of the document content with the root's version number. VerifySignature compares the signature
 * stored in the root against a freshly computed one, and reports every outcome, exceptions
 * included, as an XmlSignatureVerificationResult.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.SpaceConfigConversion;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Spaces
{
  ///<summary>
  ///  XML Signature计算器
  ///</summary>
  public sealed class SpaceXmlSignatureCalculator :
    XmlSignatureCalculator,
    ISpaceXmlSignatureCalculator
  {
    internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;

    public SpaceXmlSignatureCalculator(IDbSignatureKeyConfiguration dbSignatureKeyConfiguration)
    {
      this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
    }

    public override XmlSignature CalculateSignature(XDocument xdoc)
    {
      SpaceXmlSignatureCalculator _ = this;
      EnsureInitialized();

      var root = _.GetXmlRootOrFail(xdoc);
      var version = _.GetVersionOrFail(root);
      var spaceContentHashInput = _.CalculateContentHash(xdoc);
      var contentHash = spaceContentHashInput.Item;

      return _.CalculateComponentsSignature(new[]
      {
        new XmlFileComponent("contentHash", contentHash),
        new XmlFileComponent("version", version.ToString())
      });
    }

    public XmlSignatureVerificationResult VerifySignature(XDocument xdoc)
    {
      SpaceXmlSignatureCalculator _ = this;
      XmlSignatureVerificationResult tuple;
      try
      {
        EnsureInitialized();
        var root = _.GetXmlRootOrFail(xdoc);
        var version = _.GetVersionOrFail(root);

        // Documents at version 5 or lower are reported as SignatureNotSupported before any stored
        // signature is looked at.
        if (version <= 5)
        {
          tuple = XmlSignatureVerificationResult.SignatureNotSupported;
        }
        else
        {
          var actual = _.GetSignature(root);
          
          // A null option means there is no stored signature, which is reported as a mismatch
          // rather than an error.
          if (actual != null)
          { 
            var expected = this.CalculateSignature(xdoc);
            // F# generic equality compares the stored and recomputed signatures by value; on a
            // match, Valid carries the recomputed signature.
            var match = actual.Value.Equals(expected, LanguagePrimitives.GenericEqualityComparer);
            tuple = match
              ? XmlSignatureVerificationResult.NewValid(expected)
              : XmlSignatureVerificationResult.NewSignatureMismatch("Space Signature mismatch");
          }
          else
          {
            tuple = XmlSignatureVerificationResult.NewSignatureMismatch("Space Signature missing");
          }
        }
      }
      catch (Exception e)
      {
        // Exceptions from any step, including the OrFail helpers, become ExceptionOccured instead
        // of reaching the caller.
        tuple = XmlSignatureVerificationResult.NewExceptionOccured(e);
      }
      return tuple;
    }
  }
}
