/*
 * Registers the code pages encoding provider with Encoding; the atomic flag swap makes repeated or
 * concurrent Initialize calls return early.
 */
namespace Morph.DataDrivers;

using System.Text;

public static class DataDriversBootstrap
{
    private static int isInitialized;

    public static void Initialize()
    {
        if (Interlocked.Exchange(ref isInitialized, 1) == 1)
            return;

        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }
}
