/*
 * Wraps an already built HttpContent as an integrator command; CreateCommandContent returns that
 * same stored instance on each call, and CanRetry reports a flag fixed at construction that
 * defaults to true.
 */
using System;
using System.Net.Http;

using Morph.CSContracts.Util;
using Morph.DataDrivers.Integrators;

internal sealed class ContentCommand : IntegratorCommandObject {

    private readonly HttpContent commandContent;

    private readonly bool canRetry;

    public ContentCommand(HttpContent commandContent, bool canRetry = true) {
        this.commandContent = commandContent ?? throw new ArgumentNullException(nameof(commandContent));
        this.canRetry = canRetry;
    }

    public override bool CanRetry {
        get {
            return canRetry;
        }
    }

    public override HttpContent CreateCommandContent() {
        return commandContent;
    }
}
