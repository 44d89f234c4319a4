using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Xunit;

namespace Morph.Tests.Engine;

// The Google Analytics import as the dispatch runs it. The drivers reach Google's fixed addresses only, so the run
// is taken as far as the connector's sign-in: a connector never authorized stops it before any request.
public class GoogleAnalyticsImportRunnerTests
{
    [Theory]
    [InlineData(GoogleAnalyticsServiceVersion.UniversalAnalyticsV3)]
    [InlineData(GoogleAnalyticsServiceVersion.AnalyticsV4)]
    public void Import_runs_the_driver_of_the_connector_version_which_needs_a_signed_in_connector(GoogleAnalyticsServiceVersion version)
    {
        var action = new ImportGoogleAnalyticsAction
        {
            StartDate = new TypifiedDate { Type = TypifiedDateType.Date, DateValue = new DateTime(2024, 3, 1) },
            EndDate = new TypifiedDate { Type = TypifiedDateType.Date, DateValue = new DateTime(2024, 3, 2) },
        };
        action.Metrics.Add("ga:sessions");
        var connector = new GoogleAnalyticsDataConnector { ServiceVersion = version, ViewId = "123", PropertyId = "456" };
        var context = ConnectorRunnerTests.Place(action, action, connector);

        var error = Assert.Throws<Exception>(() => DispatchedRunnerTests.Dispatch(action, context));

        // The OAuth2 sign-in of the driver's request service, which finds no session on the connector.
        Assert.Equal("Something wrong: session is null!", error.Message);
    }

    // The Search Console import (ImportGoogleSearchConsoleAction) goes the same way to its driver's sign-in.
    [Fact]
    public void Search_console_import_runs_its_driver_which_needs_a_signed_in_connector()
    {
        var action = new ImportGoogleSearchConsoleAction { SiteUrl = new TypifiedText { Value = "https://example.com/" } };
        action.FromDate.Type = action.ToDate.Type = CalendarDateType.Today;
        var context = ConnectorRunnerTests.Place(action, action, new GoogleSearchConsoleDataConnector());

        var error = Assert.Throws<Exception>(() => DispatchedRunnerTests.Dispatch(action, context));

        Assert.Equal("Something wrong: session is null!", error.Message);
    }
}
