namespace Morph.DataDrivers.ExtendedMorphSdk.Mappers;

/// <summary>
/// Date-time formats the client writes into DTOs.
/// </summary>
public static class DefaultRoundTripDatetimeFormat
{
    /// <summary>
    /// UTC with seven fraction digits and a 'Z' suffix, which AsOptionalUtc reads back unchanged.
    /// </summary>
    public const string DefaultUtcFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffff'Z'";
}
