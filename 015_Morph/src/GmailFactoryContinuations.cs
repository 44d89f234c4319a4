/*
 * Wraps a new GmailEmailServiceFactory, built from a driver, label query and label, in an
 * already-completed Ply.
 */
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;

internal static partial class GmailFactoryContinuations
{
    internal static Ply.Ply<GmailEmailServiceFactory> CreateLabelPly(GmailDriver driver, GmailLabelQuery request, GmLabel label)
    {
        return new Ply.Ply<GmailEmailServiceFactory>(new GmailEmailServiceFactory(driver, request, label));
    }
}
