/*
 * Pairs a display status kind with an optional error message, which defaults to null.
 */
using System.Text.Json;
using System.Threading;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic;
using Serilog;

namespace Morph.Server.Monitor.Services;

internal readonly record struct ServiceStatus(
    ServiceDisplayStatus Kind,
    string ErrorMessage = null
);
