using System;
using Morph.Engine.Licensing.Types;
using Xunit;

namespace Morph.Tests.Engine;

// The global namespace LicensingHelpers (015) would hide the class of that name.
using LicensingHelpers = Morph.Engine.Licensing.LicensingHelpers;

// LicensingHelpers.GetExpirationDate gives the day a licence runs out (the desktop licence info, the server's
// expiry notice); only the licence kinds that carry a date have one.
public class LicenceExpiryTests
{
    private static LicenseResultForClients Licence(LicenseDetails details) =>
        LicenseResultForClients.NewLicense(new LicenseInfo(new CustomerInfo("7", "Acme", "it@acme.test", false), details, null, false));

    [Fact]
    public void The_expiry_day_comes_from_the_licence_kinds_that_carry_one()
    {
        var day = new DateTime(2027, 3, 1);

        Assert.Equal(day, LicensingHelpers.GetExpirationDate(Licence(LicenseDetails.NewProfessional(day))).Value);
        Assert.Equal(day, LicensingHelpers.GetExpirationDate(Licence(LicenseDetails.NewCommandLine(CommandLineWorkerRestriction.NewExpirtationDate(day)))).Value);
        Assert.Null(LicensingHelpers.GetExpirationDate(Licence(LicenseDetails.NewPlus(new Version(5, 0)))));
        Assert.Null(LicensingHelpers.GetExpirationDate(Licence(LicenseDetails.NewCommandLine(CommandLineWorkerRestriction.NewMaxVersion(new Version(5, 0))))));
        Assert.Equal("Acme", LicensingHelpers.GetCustomerInfo(Licence(LicenseDetails.NewProfessional(day))).Name);
    }
}
