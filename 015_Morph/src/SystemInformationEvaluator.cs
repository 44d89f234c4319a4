/*
 * Builds the single-row result of the system information action. Each item that IsRequested
 * reports as requested is written into one ProtoRecord under a fixed field name, in a fixed order.
 * The record's fields then go through act.NewFields into an ActionResult with empty message and
 * warning arrays.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using static Morph.CSContracts.SystemInformation;

internal static partial class SystemInformationEvaluator
{
    /// <summary>
    /// Wraps ProtoRecord.Add as an F# function that stores a cell under fieldName.
    /// </summary>
    internal static FSharpFunc<Cell, Unit> CreateCellSetter(ProtoRecord record, string fieldName) =>
        FuncConvert.FromAction((Cell cell) => record.Add(fieldName, cell));

    internal static FSharpFunc<string, Unit> CreateTextSetter(ProtoRecord record, string fieldName) =>
        FuncConvert.FromAction((string text) => record.Add(fieldName, text));

    /// <summary>
    /// Performs the System Information action, which produces a single row.
    /// </summary>
    internal static ActionResult EvaluateSystemInformation(EvaluationContext ctxt, SystemInformationAction act)
    {
        var p = new ProtoRecord();
        // Lazy, so the domain and user name are read only if the username or server address item
        // needs them, and then only once.
        var user = new Lazy<string>(() => Environment.UserDomainName + @"\" + Environment.UserName);

        if (IsRequested(act, Username))
            CreateTextSetter(p, "username").Invoke(user.Value);

        if (IsRequested(act, CurrentServerAddress))
        {
            var cell = ctxt.RunSessionConfig.Client is EngineClient.Server server ?
                server.Item.Address is FSharpOption<string> i ?
                    Cell.NewText(i.Value) : Cell.Nothing :
                Cell.NewText(user.Value);
            CreateCellSetter(p, "current_server_address").Invoke(cell);
        }

        if (IsRequested(act, AvailableMemory))
        {
            // AvailPhys is divided by 1024*1024 and rounded to a whole number, e.g. 3,221,225,472
            // bytes gives 3072. If the lookup fails, an error cell is stored instead.
            var gm = new PlatformMemoryInfoRetriever().TryGetMemoryInfo(out var mi);
            var c = gm ?
                Cell.NewNumber(Math.Round(Convert.ToDecimal(mi.AvailPhys) / (1024 * 1024), 0)) :
                Cell.NewError("unable to retrieve the physical memory info");
            CreateCellSetter(p, "available_memory_MB").Invoke(c);
        }

        if (IsRequested(act, Hostname))
            CreateTextSetter(p, "hostname").Invoke(Environment.MachineName);

        if (IsRequested(act, Timezone))
        {
            // The offset is taken at the current instant, so daylight saving is included. TimeSpan
            // text looks like "02:00:00" or "-05:00:00".
            var cult = System.TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
            CreateCellSetter(p, "timezone").Invoke(Cell.NewText(cult.ToString()));
        }

        if (IsRequested(act, TempDir))
            CreateCellSetter(p, "temp_directory").Invoke(Cell.NewText(System.IO.Path.GetTempPath()));

        if (IsRequested(act, EngineVersion))
            CreateCellSetter(p, "engine_version").Invoke(Cell.NewText(ctxt.EngineVersion));

        return new ActionResult(act.NewFields(p.ToFields()), Array.Empty<string>(), Array.Empty<Warning>(), null);
    }
}
