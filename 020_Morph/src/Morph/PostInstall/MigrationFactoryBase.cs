/*
 * Brings a settings XDocument up to activeVersion by applying one MigrationStrategyBase per
 * version step, in order, from the converters map keyed by target version. For example, a document
 * at Version 3 with activeVersion 6 runs the converters for 4, 5 and 6, in that order. A document
 * at or above activeVersion is returned untouched. A failed step goes to the subclass's
 * HandleError, and the loop then moves on to the next step unless HandleError throws.
 */
using Morph.Scheduler;
using Morph.Scheduler.Converter;
using System;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.PostInstall
{
    [Serializable]
    public abstract partial class MigrationFactoryBase
    {
        internal string rootName;
        internal FSharpFunc<Unit, MigrationLogger> migrationLoggerFactory;
        internal int activeVersion;
        internal FSharpMap<int,MigrationStrategyBase> converters;

        public abstract void HandleError(XElement rootXml, Exception ex, int version, int activeVersions);

        public XDocument Convert(XDocument inputDocument)
        {
            var root = inputDocument.Element(XName.Get(rootName));

            int docVersion = System.Convert.ToInt32(root.Attribute(XName.Get("Version")).Value);
            if (docVersion != activeVersion)
            {
                // F# represents unit as null, so this creates one logger that every step shares.
                var migrationLogger = migrationLoggerFactory.Invoke(null);

                for (int v = docVersion; v < activeVersion; v++)
                {
                    try
                    {
                        var convVersion = v + 1;
                        // TryFind returns an F# option whose None is null, so a missing step is
                        // detected by this null check.
                        var converterLookup = this.converters.TryFind(convVersion);
                        if (converterLookup != null)
                        {
                            var converter = converterLookup.Value;
                            try
                            {
                                // The attribute is raised before the converter runs, so it already
                                // holds the new number even if that step fails.
                                root.Attribute(XName.Get("Version")).Value = System.Convert.ToString(convVersion);
                                var result = converter.Convert(migrationLogger, root);
                                if (result.IsOk)
                                {
                                    root = result.ResultValue;
                                    migrationLogger.RotateLog();
                                }
                                else { 
                                    var error = result.ErrorValue;
                                    migrationLogger.stopLog.Log(LogRecordType.Error, error);
                                    // This exception is caught just below, logged a second time by
                                    // its message, and rethrown to the outer handler.
                                    throw new Exception($"Convertion to {convVersion} failed");
                                }
                            }
                            catch (Exception e)
                            {
                                migrationLogger.stopLog.Log(LogRecordType.Error, e.Message);
                                throw;
                            }
                        }
                        else
                        {
                            throw new Exception($"converter into V{convVersion} not found");
                        }
                    }
                    catch (Exception ex)
                    {
                        // v is the version the failed step started from; the loop continues with v
                        // + 1 once HandleError returns.
                        HandleError(root, ex, v, activeVersion);
                    }
                }
                return inputDocument;
            }
            else
            {
                return inputDocument;
            }
        }
    }
}
