/*
 * Routes Google Analytics column lookups, column-compatibility checks and connection tests to one
 * of two backend drivers, picked from the connector's service version. UseConnectorAsync must
 * succeed first; otherwise every other call fails in EnsureBackendConfigured. Every public call
 * except Dispose waits on one semaphore, so switching connectors never overlaps a running query.
 * Each call re-checks that the stored driver type still matches the stored connector's version
 * before it dispatches with a type switch.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Analytics.Dto;

namespace Morph.DataDrivers.GoogleApi.Analytics
{
    /// <summary>
    ///  Обертка для обоих вариантов google-аналитики.
    /// </summary>
    public class GoogleAnalyticsAggregator : IDisposable
    {
        /// <summary>
        /// The last connector passed to UseConnectorAsync. It stays set even when building its
        /// driver fails, and Dispose does not clear it.
        /// </summary>
        private GoogleAnalyticsDataConnector? connector;
        /// <summary>
        /// The active backend, or null before the first successful UseConnectorAsync, after a
        /// failed build and after Dispose. Every method dispatches only on the two concrete driver
        /// types.
        /// </summary>
        private GoogleAnalyticsDriverBase? driver;

        /// <summary>
        /// Семафор для синхронизации операций.
        /// Данный класс может вызываться из разных потоков.
        /// </summary>
        private readonly SemaphoreSlim loginSyncer = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Reads both fields without the semaphore. It is true only after a driver was built for
        /// the stored connector and not yet disposed.
        /// </summary>
        public bool IsAvailable => driver != null && connector != null;

        /// <summary>
        ///  Содаем контекст для дальнейшей работы.
        /// </summary>
        public async Task UseConnectorAsync(GoogleAnalyticsDataConnector connector, CancellationToken token)
        {
            if (connector == null)
            {
                throw new ArgumentNullException("connector");
            }

            // Fast path that skips the semaphore when this connector is already active with a live
            // driver.
            if (this.connector == connector && driver != null)
            {
                return;
            }

            // The wait sits outside the try block, so a cancelled wait throws without reaching the
            // Release in finally, which matches a semaphore that was never taken.
            await loginSyncer.WaitAsync(token);
            try
            {
                // Under the lock the same check runs again, so a caller that lost the race to the
                // same connector returns without building a second driver.
                if (this.connector == connector && driver != null)
                {
                    return;
                }

                // The connector is stored before the driver is built. If the constructor throws,
                // or the version is unknown, no driver is left, so the aggregator is unavailable
                // and the next call with that connector builds its driver again.
                this.connector = connector;
                // The previous driver is disposed and dropped before the replacement is made, so
                // the two backends never live side by side.
                driver?.Dispose();
                driver = null;

                // The version alone chooses the backend. For example, AnalyticsV4 builds a
                // GoogleAnalyticsV4Driver from the same connector.
                switch (connector.ServiceVersion)
                {
                    case GoogleAnalyticsServiceVersion.UniversalAnalyticsV3:
                        driver = new GoogleUniversalAnalyticsDriver(connector);
                        break;

                    case GoogleAnalyticsServiceVersion.AnalyticsV4:
                        driver = new GoogleAnalyticsV4Driver(connector);
                        break;

                    default:
                        // Thrown inside the try block, so finally still releases the semaphore,
                        // leaving the connector stored and the driver null.
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                loginSyncer.Release();
            }
        }


        /// <summary>
        ///  Провайдер метрик
        /// </summary>
        public async Task<GaColumnBase[]> GetMetrics(CancellationToken token)
        {
            // Holding the semaphore for the whole driver call keeps a concurrent UseConnectorAsync
            // from disposing this driver mid-request.
            await loginSyncer.WaitAsync(token);
            try
            {
                EnsureBackendConfigured();


                switch (driver)
                {
                    case GoogleUniversalAnalyticsDriver ua:
                        // The UA driver returns metrics and dimensions in one list, so metrics are
                        // picked by IsMetric and then sorted by DisplayName. OfType converts the
                        // typed array to the base column type.
                        var uaColumns = (await ua.GetAllColumns(token)).Where(a => a.IsMetric).OrderBy(a => a.DisplayName).ToArray();
                        return uaColumns.OfType<GaColumnBase>().ToArray();

                    case GoogleAnalyticsV4Driver a4:
                        // The GA4 driver has a dedicated metrics query, so only the sort is
                        // applied here.
                        var ga4Columns = (await a4.GetAvailableMetrics(token)).OrderBy(a => a.DisplayName).ToArray();
                        return ga4Columns.OfType<GaColumnBase>().ToArray();

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                loginSyncer.Release();
            }
        }

        /// <summary>
        ///  Провайдер измерений
        /// </summary>
        public async Task<GaColumnBase[]> GetDimensions(CancellationToken token)
        {
            await loginSyncer.WaitAsync(token);

            try
            {
                EnsureBackendConfigured();

                switch (driver)
                {
                    case GoogleUniversalAnalyticsDriver ua:
                        // Same as GetMetrics, but filtering the shared UA column list by
                        // IsDimension.
                        var uaColumns = (await ua.GetAllColumns(token)).Where(a => a.IsDimension).OrderBy(a => a.DisplayName).ToArray();
                        return uaColumns.OfType<GaColumnBase>().ToArray();

                    case GoogleAnalyticsV4Driver a4:
                        var ga4Columns = (await a4.GetAvailableDimensions(token)).OrderBy(a => a.DisplayName).ToArray();
                        return ga4Columns.OfType<GaColumnBase>().ToArray();

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                loginSyncer.Release();
            }
        }

        /// <summary>
        /// Throws unless both fields are set and the driver type agrees with the connector's
        /// current ServiceVersion. Both are assigned together under the semaphore, so a mismatch
        /// means the connector now reports a different version than the one its driver was built
        /// from. For example, a UA driver paired with a connector now reading AnalyticsV4 fails
        /// here. The fast path in UseConnectorAsync would not rebuild it.
        /// </summary>
        private void EnsureBackendConfigured()
        {
            if (connector == null || driver == null)
            {
                throw new Exception("[eda1967b-11cc-4a6d-bbc6-d460fc3ff0c1] Backend not configured in GoogleAnalyticsAggregator");
            }

            switch (driver)
            {
                case GoogleUniversalAnalyticsDriver ga3 when connector.ServiceVersion == GoogleAnalyticsServiceVersion.AnalyticsV4:
                    throw new Exception("[7bc74ce5-f9d2-4e5e-bf78-7e122b922880] GoogleUniversalAnalyticsDriver is not configured in GoogleAnalyticsAggregator");
                case GoogleAnalyticsV4Driver ga4 when connector.ServiceVersion == GoogleAnalyticsServiceVersion.UniversalAnalyticsV3:
                    throw new Exception("[8f7cb1a5-e47c-4ebc-be2f-a257ddd7dc35] GoogleAnalyticsV4Driver is not configured in GoogleAnalyticsAggregator");

                // Matching driver and version pairs fall through without error.
                case GoogleUniversalAnalyticsDriver:
                case GoogleAnalyticsV4Driver:
                    break;

                default:
                    // Any other driver type is rejected.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Запрос на совместимость столбцов.
        /// </summary>
        public async Task<ColumnCheckResult> CheckMetricCombination(StringCollection metrics, StringCollection dimensions, CancellationToken token)
        {
            await loginSyncer.WaitAsync(token);

            try
            {
                EnsureBackendConfigured();
                switch (driver)
                {
                    case GoogleUniversalAnalyticsDriver:
                        var hintProvider = new GoogleAnalyticsHintProvider();
                        // The UA branch ignores the driver instance. It passes metric and
                        // dimension names as one sequence to a fresh hint provider, which returns
                        // null when no conflict is found, otherwise a pair of names.
                        var invalidColumns = await hintProvider.GetInvalidMetricCombination(metrics.Concat(dimensions), token);

                        if (invalidColumns == null)
                        {
                            return ColumnCheckResult.AllOk();
                        }
                        else
                        {
                            // The conflicting pair becomes a two-element name array, and the
                            // result reports that specific column names are available.
                            return ColumnCheckResult.IncompatibleColumns([invalidColumns.Item1, invalidColumns.Item2]);
                        }

                    case GoogleAnalyticsV4Driver v4Driver:

                        // GA4 reports only success plus a message, so a failure becomes OtherError
                        // carrying that message and no column names.
                        var result = await v4Driver.GetIncompatibleColumns(metrics, dimensions, token);
                        return result.Success ? ColumnCheckResult.AllOk() : ColumnCheckResult.OtherError(result.Message);

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                loginSyncer.Release();
            }
        }


        /// <summary>
        /// Runs the active driver's own test under the semaphore, after the same configuration
        /// check as the other calls. Any driver exception propagates to the caller.
        /// </summary>
        public async Task Test(CancellationToken token)
        {
            await loginSyncer.WaitAsync(token);
            try
            {
                EnsureBackendConfigured();
                switch (driver)
                {
                    case GoogleUniversalAnalyticsDriver ua3:
                        await ua3.Test(token);
                        break;

                    case GoogleAnalyticsV4Driver a4:
                        await a4.Test(token);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                loginSyncer.Release();
            }
        }


        /// <summary>
        /// Does not take the semaphore and does not dispose it. The connector reference stays set,
        /// so IsAvailable turns false, and a later UseConnectorAsync with the same connector
        /// rebuilds the driver because the locked check also asks for a driver.
        /// </summary>
        public void Dispose()
        {
            driver?.Dispose();
            driver = null;
        }


        /// <summary>
        /// Результат работы метода Check Metric Combination
        /// </summary>
        public class ColumnCheckResult
        {
            /// <summary>
            /// The constructor is private, so results come only from the three factories. AllOk is
            /// success with no names and an empty cause. IncompatibleColumns is failure with names
            /// flagged as available. OtherError is failure with a text cause and no names.
            /// </summary>
            private readonly bool success;
            private readonly bool areSpecificColumnNamesAvailable;
            private readonly string[] columnNames;
            private readonly string customErrorCause;



            private ColumnCheckResult(bool success, bool areSpecificColumnNamesAvailable, string[] columnNames, string cause)
            {
                this.areSpecificColumnNamesAvailable = areSpecificColumnNamesAvailable;
                this.success = success;
                this.columnNames = columnNames;
                this.customErrorCause = cause;
            }

            public bool Success => success;
            public bool AreSpecificColumnNamesAvailable => areSpecificColumnNamesAvailable;
            public string[] ColumnNames => columnNames;
            public string CustomErrorCause => customErrorCause;

            public static ColumnCheckResult AllOk() => new
                ColumnCheckResult(true, false, Array.Empty<string>(), string.Empty);

            /// <summary>
            /// The caller's array is stored as given, and ColumnNames returns that same reference.
            /// </summary>
            public static ColumnCheckResult IncompatibleColumns(string[] columnNames) => new
                     ColumnCheckResult(false, true, columnNames, string.Empty);

            public static ColumnCheckResult OtherError(string cause) => new
                   ColumnCheckResult(false, false, Array.Empty<string>(), cause);


        }
    }
}
