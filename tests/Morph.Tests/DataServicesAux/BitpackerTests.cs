using Morph.DataServices.Aux;
using Xunit;

namespace Morph.Tests.DataServicesAux;

public class BitpackerTests
{
    // Each width has a packing and an unpacking routine of its own; 64 values make one batch.
    [Fact]
    public void Packs_and_unpacks_every_bit_width()
    {
        for (byte width = 1; width <= 31; width++)
        {
            var values = new int[128];
            var random = new System.Random(width);
            long limit = 1L << width;
            for (int i = 0; i < values.Length; i++)
                values[i] = (int)random.NextInt64(limit);
            var packed = new ulong[values.Length * width / 64];
            Bitpacker.Compress(values, packed, width);
            var unpacked = new int[values.Length];
            Bitpacker.BatchUnpackExact(packed, unpacked, width);
            Assert.True(values.AsSpan().SequenceEqual(unpacked), $"bit width {width}");
        }
    }

    [Fact]
    public void Refuses_a_destination_too_small()
    {
        Assert.Throws<System.ArgumentException>(() => Bitpacker.Compress(new int[64], new ulong[4], 5));
    }
}
