/*
 * Answers a system-information action by gathering only the facts whose flags the action carries,
 * each into one named entry of a fresh ProtoRecord, then returning a copy of the action whose
 * fields come from that record. Set and SetText wrap the record and an entry name in small F#
 * function objects whose Invoke adds the value, so every entry goes through record.Add. The record
 * is created anew for each call, so nothing is shared between calls.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.Engine.Types;
using Morph.FSContracts;

namespace Morph.Engine 
{
    static partial class SystemInformation
    {
        static FSharpFunc<Cell,Unit> Set(ProtoRecord @record, string name)
            => new recordCellFunc(@record, name);
        static FSharpFunc<string,Unit> SetText(ProtoRecord @record, string name)
            => new recordTextFunc(@record, name);


        [CompilationArgumentCounts(new [] { 1, 1 })]
        internal static ActionResult actionResult(EvaluationContext eCtxt, SystemInformationAction systemInformationAction)
        {
            ProtoRecord @record = new ProtoRecord();
            // Built only on first Value, so the domain-and-user lookup runs at most once per call,
            // is shared by the user-name entry and the non-server domain entry, and is skipped
            // when neither is asked for.
            Lazy<string> randd = new Lazy<string>(() => Environment.UserDomainName + fp.cja(-1604462849) + Environment.UserName);
            string _;
            if (Has(systemInformationAction, CSContracts.SystemInformation.UserName)) {
                _ = randd.Value;
                SetText(@record, fp.cja(-1604495434)).Invoke(_);
            }
            if (Has(systemInformationAction, CSContracts.SystemInformation.UserDomainName))
            {
                EngineClient engineClient = eCtxt._appEnv.EngineClient;
                // On a server client the entry holds the default compilation server's value when
                // one is set and Nothing when it is null; on any other client it reuses the same
                // domain-and-user text as the user-name entry.
                Cell cell =
                    engineClient.IsServer
                        ? ((EngineClient.Server) engineClient).Item.DefaultCompilationServer==null
                            ? Cell.Nothing
                            : Cell.NewText(((EngineClient.Server) engineClient).Item.DefaultCompilationServer.Value)
                        : Cell.NewText(randd.Value);
                Cell _2 = cell;
                Set(@record, fp.cja(-1604497344)).Invoke(_2);
            }
            if (Has(systemInformationAction, CSContracts.SystemInformation.AvailablePhysicalMemoryInMb))
            {
                PlatformMemoryInfoRetriever platformMemoryInfoRetriever=new PlatformMemoryInfoRetriever();
                bool retrieved = platformMemoryInfoRetriever.TryGetMemoryInfo(out var mMemInfo);
                // Bytes divided by 1048576 give mebibytes rounded to a whole number, e.g.
                // 3221225472 bytes gives 3072; when retrieval fails the entry becomes an error
                // cell rather than being left out.
                Cell cell2 =
                    retrieved
                        ?Cell.NewNumber(Math.Round(Convert.ToDecimal(mMemInfo.AvailPhys)/1048576m,0)):
                        Cell.NewError(fp.cja(-1604497317));
                Cell _3 = cell2;
                Set(@record, fp.cja(-1604497285)).Invoke(_3);
            }
            if (Has(systemInformationAction, CSContracts.SystemInformation.MachineName))
            {
                _ = Environment.MachineName;
                SetText(@record, fp.cja(-1604497386)).Invoke(_);
            }
            if (Has(systemInformationAction, CSContracts.SystemInformation.TimeZone))
            {
                // The offset is taken for the current instant, so it follows daylight saving;
                // TimeSpan's default text gives e.g. 05:30:00 or -05:00:00.
                TimeSpan utcOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
                Set(@record, fp.cja(-1604497371)).Invoke(Cell.NewText(utcOffset.ToString()));
            }
            if (Has(systemInformationAction, CSContracts.SystemInformation.TemporaryPath))
            {
                Cell _4 = Cell.NewText(System.IO.Path.GetTempPath());
                Set(@record, fp.cja(-1604497358)).Invoke(_4);
            }
            // The result carries an empty string array, no warnings and null for its last
            // argument.
            ActionResult result = new ActionResult(((ActionBase) systemInformationAction).NewFields(@record.ToFields()), new string[0], new Warning[0], null);
            return result;
        }

        private sealed class recordCellFunc:FSharpFunc<Cell,Unit>
        {
            public readonly ProtoRecord record;
            public readonly string name;
            internal recordCellFunc(ProtoRecord record, string name)
            {
                this.record = record;
                this.name = name;
            }
            public override Unit Invoke(Cell x)
            {
                record.Add(name,x);
                // F# represents the unit value as null, so returning null is the expected result.
                return null;
            }
        }
        private sealed class recordTextFunc:FSharpFunc<string,Unit>
        {
            public readonly ProtoRecord record;
            public readonly string name;
            internal recordTextFunc(ProtoRecord record, string name)
            {
                this.record = record;
                this.name = name;
            }
            public override Unit Invoke(string x)
            {
                record.Add(name,x);
                return null;
            }
        }
    }
}
