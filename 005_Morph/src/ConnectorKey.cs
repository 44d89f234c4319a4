/// <summary>
/// Immutable three-part connector lookup key.
/// </summary>
/// <param name="FirstPart">First part of the key.</param>
/// <param name="SecondPart">Second part of the key.</param>
/// <param name="ThirdPart">Third part of the key.</param>
internal readonly record struct ConnectorKey(string FirstPart, string SecondPart, string ThirdPart);
