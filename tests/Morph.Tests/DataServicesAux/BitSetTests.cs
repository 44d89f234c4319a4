using Morph.DataServices.Aux;
using Xunit;

namespace Morph.Tests.DataServicesAux;

public class BitSetTests
{
    // 40 bits take two words, read as one 64-bit pair; the bits past 40 that the all-set start left
    // in the second word are no flags.
    [Fact]
    public void Any_is_false_once_every_flag_is_cleared()
    {
        var flags = new BitSet(40, true);
        for (int i = 0; i < 40; i++)
            flags[i] = false;

        Assert.False(flags.Any());
    }
}
