using System;
using System.Linq;
using System.Xml.Linq;
using System.Security.Cryptography;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using static Microsoft.FSharp.Core.Operators;

using Morph.Server.FSLogic.Models;

using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Spaces
{
  /// <summary>
  /// Read the space access settings from the given XML.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public sealed class ServerSpaceAccessConfigReader : IServerSpaceAccessConfigReader
  {
    internal IServerLogger serverLogger;

    internal ICryptor cryptor;

    public ServerSpaceAccessConfigReader(IServerLogger serverLogger, ICryptor cryptor)
    {
      this.serverLogger = serverLogger;
      this.cryptor = cryptor;
    }


    /// <summary>
    /// Maps one child element of "Configured" to an access mode by its element name; old and new
    /// names are accepted alike.
    /// </summary>
    internal SpaceAuthentication InternalFromXml(string spaceName ,XElement auth)
    {
      var authType = auth.Name.LocalName;
      switch (authType)
      {
        case "NoAuthentication":
        case "Anonymous":
          return new AnonymousSpaceAuthentication(Helpers.Helper.xattrbool(auth, "Enabled"));
        case "BasicAuthentication":
        case "PwdProtected":
          SpaceAuthentication authentication;
          try
          {
            authentication = PwdProtectedAuthentication.FromXml(auth, cryptor);
          }
          catch (Exception err)
          {
            // The stored password cannot be read: replace it with a new random password

            switch (err)
            {
              // A CryptographicException means the stored value was encrypted under different
              // settings, so only a plain error is logged; any other failure is logged with the
              // exception.
              case CryptographicException cryptoEx:
                this.serverLogger.LogError($"Password for space {spaceName} was created with a different configuration file. Space is no longer accessible with that password. The password can still be changed in space settings.");
                break;
              default:
                this.serverLogger.LogException(err, $"Something went wrong when trying to load an authentication settings for space {spaceName}. Space is no longer accessible with that password. The password can still be changed in space settings.");
                break;
            }

            // The replacement is a random GUID nobody knows, so the space stays locked until an
            // admin sets a new password instead of failing the whole config load.
            authentication = new PwdProtectedAuthentication(Guid.NewGuid().ToString(), DateTime.UtcNow, false);
          }
          return authentication;
        // Windows authentication is no longer supported as such and becomes password protection
        // with a random password.
        case "WindowsAuthentication":
          var newGuid = Guid.NewGuid();
          return new PwdProtectedAuthentication(newGuid.ToString(), DateTime.UtcNow, false);
        // Unknown element names abort reading the whole space config, since the exception escapes
        // the mapping below.
        default:
          throw new NotSupportedException($"Unsupported space authentication type: {authType}");
      }
    }

    public ServerSpaceAccessConfig NewFromXml(string spaceName, XElement data)
    {
      if (string.IsNullOrWhiteSpace(spaceName))
      {
        throw new ArgumentException("SpaceName is empty string", nameof(spaceName));
      }
      // A missing element or missing "Configured" section yields a config with no access modes
      // rather than an error.
      if (!(data is null))
      {
        var config = data.Element(XName.Get("Configured"));
        if (!(config is null))
        {
          var auths = config.Elements();
          // Every child element is read eagerly into an array, so a throw from any one element
          // stops the whole read.
          var configured = ArrayModule.OfSeq(SeqModule.Map(FuncConvert.FromFunc<XElement, SpaceAuthentication>(auth => InternalFromXml(spaceName, auth)), auths));
          return new ServerSpaceAccessConfig(configured);
        }
        else
        {
          return new ServerSpaceAccessConfig(Array.Empty<SpaceAuthentication>());
        }
      }
      else
      {
        return new ServerSpaceAccessConfig(Array.Empty<SpaceAuthentication>());
      }
    }
  }

}
