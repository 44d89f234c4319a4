// Morph.Engine.Licensing.Signature.Generate, moved here unchanged from the module Licensing/Signature.cs, whose Parse and
// Validate (the signature parsing and checking of Morph.Engine.cs) stay out of the build: the desktop's licence manager
// calls it (LicenseManager.GetSignature: the signature the licence set-up shows, the purchase and the AI service take).
// It gives the environment's identity text (LicenseKeys2.BuildEnvironmentKey: the account, domain and machine hashes);
// it makes no licence key.
using System;

namespace Morph.Engine.Licensing
{
  public static partial class Signature {
    public static string Generate(Morph.FSContracts.LicensingTypes.EnvironmentInfo envInfo) => LicenseKeys2.BuildEnvironmentKey(envInfo);
  }
}
