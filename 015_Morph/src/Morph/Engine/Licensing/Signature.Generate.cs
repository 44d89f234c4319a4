// Morph.Engine.Licensing.Signature.Generate, as the desktop's licence manager calls it (LicenseManager.GetSignature:
// the signature the licence set-up shows, the purchase and the AI service take). The module itself
// (Licensing/Signature.cs) is kept out under the licensing rule: Generate makes the environment key through
// LicenseKeys2.BuildEnvironmentKey, which has no body in the tree and is not written. No key is made here: Generate
// refuses.
using System;

namespace Morph.Engine.Licensing
{
  public static class Signature {
    public static string Generate(Morph.FSContracts.LicensingTypes.EnvironmentInfo envInfo) =>
      throw new NotSupportedException("The environment key (the licence signature) is not made in this build.");
  }
}
