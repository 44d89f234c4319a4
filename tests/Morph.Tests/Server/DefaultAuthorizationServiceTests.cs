using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Authorization;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Xunit;

namespace Morph.Tests.Server;

// The authorization service asks every handler in turn and folds their verdicts: success when each
// requirement was answered and none failed; otherwise a failure listing the unanswered requirements
// (with the not-met reason) or, when all were answered, the explicit failures.
public class DefaultAuthorizationServiceTests
{
    private sealed class Requirement : IAuthorizationRequirement
    {
        public Requirement(string name) => this.Name = name;
        public string Name { get; }
    }

    private sealed class ContextFactory : IAuthorizationHandlerContextFactory
    {
        public AuthorizationHandlerContext CreateContext(IEnumerable<IAuthorizationRequirement> requirements, InitiatorContext initiatorContext, FSharpOption<object> resource) =>
            new AuthorizationHandlerContext { requirements = requirements.ToArray(), resource = resource };
    }

    private sealed class Handler : IAuthorizationHandler
    {
        private readonly IAuthorizationRequirement[] succeeded;
        private readonly (IAuthorizationRequirement, string)[] failed;

        public Handler(IAuthorizationRequirement[] succeeded, params (IAuthorizationRequirement, string)[] failed)
        {
            this.succeeded = succeeded;
            this.failed = failed;
        }

        public Task<AuthorizationHandlerResult> HandleAsync(AuthorizationHandlerContext context) =>
            Task.FromResult(new AuthorizationHandlerResult(
                ListModule.OfSeq(this.succeeded),
                ListModule.OfSeq(this.failed.Select(f => Tuple.Create(f.Item1, new AuthorizationFailureReason(f.Item2))))));
    }

    private static Task<AuthorizationResult> Authorize(IAuthorizationRequirement[] requirements, params IAuthorizationHandler[] handlers) =>
        new DefaultAuthorizationService(null, new ContextFactory(), handlers, null)
            .AuthorizeAsync(null, new object(), requirements);

    [Fact]
    public async Task Requirements_every_handler_answered_without_failure_are_authorized()
    {
        var read = new Requirement("read");
        var write = new Requirement("write");

        var result = await Authorize(new IAuthorizationRequirement[] { read, write },
            new Handler(new IAuthorizationRequirement[] { read }),
            new Handler(new IAuthorizationRequirement[] { write }));

        Assert.True(result.Succeeded);
    }

    [Fact]
    public async Task An_unanswered_requirement_is_reported_alone_with_the_not_met_reason()
    {
        var read = new Requirement("read");
        var write = new Requirement("write");
        var delete = new Requirement("delete");

        var result = await Authorize(new IAuthorizationRequirement[] { read, write, delete },
            new Handler(new IAuthorizationRequirement[] { read }, (write, "no write permission")));

        var failure = Assert.IsType<AuthorizationResult.Failure>(result);
        var line = Assert.Single(failure.Item);
        Assert.Same(delete, line.Item1);
        Assert.IsType<AuthorizationFailureNotMetReason>(line.Item2);
    }

    [Fact]
    public async Task A_failure_of_one_handler_outweighs_another_handlers_success()
    {
        var write = new Requirement("write");

        var result = await Authorize(new IAuthorizationRequirement[] { write },
            new Handler(new IAuthorizationRequirement[] { write }),
            new Handler(Array.Empty<IAuthorizationRequirement>(), (write, "space is read-only")));

        Assert.False(result.Succeeded);
        Assert.Equal(new[] { "space is read-only" }, result.GetFailureReasons().Select(r => r.Message));
    }
}
