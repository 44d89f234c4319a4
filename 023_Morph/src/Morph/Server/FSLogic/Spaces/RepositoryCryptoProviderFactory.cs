using System;
using System.Security.Cryptography;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.RepositoryProviders.CryptoProviders;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using static Microsoft.FSharp.Core.Operators;

using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Spaces;

namespace Morph.Server.FSLogic.Spaces
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class RepositoryCryptoProviderFactory
  {
    internal ICryptor cryptor;

    public RepositoryCryptoProviderFactory(ICryptor cryptor)
    {
      this.cryptor = cryptor;
    }

    public FSharpOption<IRepositoryCryptoProvider> Build(RepositoryEncryptionConfig cfg)
    {
      switch (cfg.Tag)
      {
        case RepositoryEncryptionConfig.Tags.Passphrase:
          {
            var data = ((RepositoryEncryptionConfig.Passphrase)cfg)._value;
            return FSharpOption<IRepositoryCryptoProvider>.Some(new PassphraseRepositoryCryptoProvider(data, cryptor.Salt));
          }
        // Encryption still waiting for assignment cannot produce a provider and throws.
        case RepositoryEncryptionConfig.Tags.ToAssign:
          throw new NotSupportedException();
        case RepositoryEncryptionConfig.Tags.None:
          // With no passphrase the repository is locked with the server's own salt, so it still
          // gets a provider.
          return FSharpOption<IRepositoryCryptoProvider>.Some(new ServerLockRepositoryCryptoProvider(cryptor.Salt));
        default:
          // Null is the F# representation of None here.
          return null;
      }
    }

    public FSharpOption<IRepositoryCryptoProvider> TryBuildFromProviderType(string providerType)
    {
      if (string.IsNullOrWhiteSpace(providerType))
      {
        return null;
      }
      else
      {
        // Only the server-lock type can be rebuilt from its type name; it compares ordinally and
        // case-sensitively, and every other type gives None.
        if (string.Equals(providerType, ServerLockRepositoryCryptoProvider.ProviderType))
        {
          return FSharpOption<IRepositoryCryptoProvider>.Some(new ServerLockRepositoryCryptoProvider(cryptor.Salt));
        }
        else
        {
          return null;
        }
      }
    }
  }
}
