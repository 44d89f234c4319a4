using System;
using Microsoft.FSharp.Core;
using Morph.Server.Dto.V1.WebAutomation.WebTaskExecutions;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;
using Xunit;

namespace Morph.Tests.Server;

// The state of a web task run as the API shows it: the failures of a run (with or without a journal entry) and
// of the gateway all come out as Failed, a journal entry by its id, none as an empty id.
public class WebTaskExecutionStateDtoTests
{
    [Fact]
    public void Failures_are_shown_as_failed_with_their_journal_entry()
    {
        var finished = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        var noJournal = WebTaskExecutionStateDtoMapper.ToDto(WebTaskExecutionState.NewFailed(
            new WebTaskExecutionFailed(FSharpOption<long>.None, Array.Empty<MorphError>(), finished)));
        var failed = Assert.IsType<WebTaskExecutionStateDataDto.Failed>(noJournal.Data);
        Assert.Equal("", failed.JournalEntryId);
        Assert.Equal(finished, failed.FinishTimestamp);

        var validation = WebTaskExecutionStateDtoMapper.ToDto(WebTaskExecutionState.NewValidationFailed(
            new WebTaskValidationFailed(42, Array.Empty<MorphParameterError>(), finished)));
        Assert.Equal("42", Assert.IsType<WebTaskExecutionStateDataDto.Failed>(validation.Data).JournalEntryId);

        var gateway = WebTaskExecutionStateDtoMapper.ToDto(WebTaskExecutionState.NewGatewayFinalFailed("state Deleted"));
        Assert.Null(Assert.IsType<WebTaskExecutionStateDataDto.Failed>(gateway.Data).FinishTimestamp);

        var success = WebTaskExecutionStateDtoMapper.ToDto(WebTaskExecutionState.NewSuccess(
            new WebTaskExecutionStateSuccess(finished, 7)));
        Assert.Equal("success", success.Type);
    }
}
