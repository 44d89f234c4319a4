using System;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing;
using Morph.FSContracts.LicensingTypes;
using Morph.Tests.Engine;
using Xunit;

namespace Morph.Tests.Desktop;

// The desktop's licensing as its LicenseManager (010, WPF) calls the engine: the signature of its environment
// (Signature.Generate: the text the licence set-up shows and the purchase, the trial request and the AI service send)
// and the check its headless run stops on (010 LicenseInfo.IsFreeVersion over the engine's licensing service).
[Collection("Licensing service")]
public class DesktopLicenceTests
{
    private static EnvironmentInfo Desktop(string account) =>
        EnvironmentInfo.NewDesktop(new DesktopEnvironmentInfo(account, "ACME", new Version(1, 0), string.Empty, FSharpOption<string>.None, "PC-1"));

    [Fact]
    public void A_desktop_signature_is_the_same_twice_and_differs_for_another_account()
    {
        string signature = Signature.Generate(Desktop("anna"));

        Assert.Equal(signature, Signature.Generate(Desktop("anna")));
        Assert.NotEqual(signature, Signature.Generate(Desktop("bert")));
    }

    [Fact]
    public void The_desktop_check_stops_without_a_key_and_with_its_signature_given_as_the_key()
    {
        var environment = Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo("1.0.0.0", string.Empty);

        var withoutKey = new Morph.Licensing.LicenseInfo(LicensingServiceTests.Apply(environment, LicenseConfiguration.NoLicense));
        var signatureAsKey = new Morph.Licensing.LicenseInfo(
            LicensingServiceTests.Apply(environment, LicenseConfiguration.NewKeyFileContent(Signature.Generate(environment))));

        Assert.True(withoutKey.IsFreeVersion());
        Assert.True(signatureAsKey.IsFreeVersion());
    }
}
