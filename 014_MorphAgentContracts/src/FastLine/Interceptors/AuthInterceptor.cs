namespace Morph.AgentContracts.FastLine.Interceptors;

/// <summary>
/// Refuses a connection whose session token the validator does not accept; an accepted token names the remote
/// entity, which is kept in <see cref="FastLineConnectionContext.RemoteEntityId"/>. Runs before the other
/// interceptors.
/// </summary>
public sealed class AuthInterceptor : IFastLineInterceptor
{
    /// <summary>The context property under which the server keeps the raw token of the first frame.</summary>
    internal const string TokenProperty = "__token";

    private readonly ITokenValidator _validator;

    public AuthInterceptor(ITokenValidator validator)
    {
        _validator = validator ?? throw new ArgumentNullException(nameof(validator));
    }

    /// <inheritdoc />
    public int Order => -1000;

    /// <inheritdoc />
    public ValueTask<bool> OnHeaderFixedReceivedAsync(FastLineConnectionContext context, CancellationToken ct)
    {
        if (!context.TryGetProperty<byte[]>(TokenProperty, out var token) || token is null)
            return ValueTask.FromResult(false);

        var entityId = _validator.Validate(token);
        if (string.IsNullOrEmpty(entityId))
            return ValueTask.FromResult(false);

        context.RemoteEntityId = entityId;
        return ValueTask.FromResult(true);
    }
}
