/*
 * String constants for the three outcomes of placing an order. Each value is exactly the same text
 * as its constant name, so any comparison must use that exact spelling.
 */
namespace Morph.DataDrivers.BridaRen.Dto;

/// <summary>
/// One of: "PlacedAutomaticaly" | "EmailVerificationRequired" | "SentForManualProcessing".
/// </summary>
public static class OrderPlacementResultTypeDto
{
    public const string PlacedAutomaticaly = "PlacedAutomaticaly";
    public const string EmailVerificationRequired = "EmailVerificationRequired";
    public const string SentForManualProcessing = "SentForManualProcessing";
}
