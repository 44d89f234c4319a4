/*
 * Reads, creates, updates and deletes rows of an Airtable table over its REST API, converting
 * between Morph fields and datasets and Airtable JSON. The constructor builds one shared request
 * service around a single HttpClient, with bearer auth, throttling, retry and error handling. On
 * top of that service it builds a paged query executor, a read pipeline and three outbound
 * pipelines (create, update/replace, delete), and every one of them uses BuildUri. Each public
 * method only assembles QueryArgs (table, token, base id, limit, filter, column mapping) and hands
 * them to one of these pipelines, and BuildUri turns those args into the request URL. Reading goes
 * through ConfigureRecordColumns and MapAnyToFields, which turn each JSON record into typed column
 * cells.
 */
using Morph.CSContracts;
using Morph.DataDrivers.Airtable.Dto;
using Morph.DataDrivers.Common.Converters;
using Morph.DataDrivers.Common.Mapping;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CSContracts = Morph.CSContracts;
using fsc = Morph.FSContracts;

namespace Morph.DataDrivers.Airtable
{
    public class AirtableDriver : IDisposable
    {
        /// <summary>
        /// Supplies the PAT, base id and throttle value. It is read by every method that builds
        /// QueryArgs and is never replaced after construction.
        /// </summary>
        private readonly Morph.CSContracts.DataConnectors.AirtableDataConnector connector;

        public const int AirtablePageSizeMax = 100;

        /// <summary>
        /// Максимальный размер пакета записи или удаления данных.
        /// Airtable поддерживает до 10 записей за один запрос.
        /// </summary>
        public const int OutboundPageSizeMax = 10;
        
        /// <summary>
        /// Базовая часть URI Airtable API.
        /// Конечный URI обязательно должен содержать baseId и tableName/tableId.
        /// </summary>
        public const string AirtableBaseURI = "https://api.airtable.com/v0";
        /// <summary>
        /// Column name under which a record's Airtable "id" is exposed. The create mapper drops it,
        /// the update mapper requires it, and the delete mapper takes its value as the record key.
        /// </summary>
        public const string BuiltinIdColumnName = "_Id";
        /// <summary>
        /// Column name for the record creation timestamp. The create and update mappers skip it, so
        /// it is never sent back in a request body.
        /// </summary>
        public const string BuiltinCreatedColumnName = "_Created";

        /// <summary>
        /// Not readonly so that Dispose can clear it. The shared request service in integratorCore
        /// is built on this instance.
        /// </summary>
        private HttpClient httpClient;

        /// <summary>
        /// Read pipeline made of queryExecutor plus the column rules from ConfigureRecordColumns.
        /// All table reads and column profiling go through it.
        /// </summary>
        private readonly FieldReader readPipeline;
        /// <summary>
        /// The three outbound pipelines are built once in the constructor and reused by every write
        /// or delete call.
        /// </summary>
        private readonly RequestCommand<JToken, JToken> createPipeline;
        private readonly RequestCommand<JToken, JToken> upsertPipeline;
        private readonly RequestCommand<string, string> deletionPipeline;
        /// <summary>
        /// Kept as a field, apart from readPipeline, so that CheckConnection can issue a bare
        /// headers request through the same paging and URI setup.
        /// </summary>
        private readonly QueryExecutor queryExecutor;
        /// <summary>
        /// Its bearer token provider reads QueryArg.ApiToken from each request's args, which is why
        /// every method below puts connector.PAT into its QueryArgs.
        /// </summary>
        private readonly IntegratorRequestService integratorCore;

        /// <summary>
        /// Validation runs before the HttpClient is created, so a connector with a blank token or
        /// base id fails without allocating a client.
        /// </summary>
        public AirtableDriver(Morph.CSContracts.DataConnectors.AirtableDataConnector connector)
        {
            // A null connector is rejected before any other check.
            this.connector = connector ?? throw new ArgumentNullException(nameof(connector));

            // Нельзя использовать пустую строку, требуется непустой токен.
            if (string.IsNullOrWhiteSpace(connector.PAT)) throw new Exception("Personal Access Token не может быть пустым");

            // Нельзя использовать пустую строку, требуется непустой ID.
            if (string.IsNullOrWhiteSpace(connector.BaseId)) throw new Exception("ID базы не может быть пустым");

            // Создаём контекст соединения по HTTP.
            httpClient = new HttpClient();
            
            // Базовый контекст для работы сборок в ED.
            integratorCore = IntegratorRequestService
                .ForClient(httpClient)
                .ConfigureAuth(a => a.UseBearerTokenProvider(q => q.GetRequired(QueryArg.ApiToken)))
                .WithThrottle(connector.Throttle.Value)
                .UsingFallbackRetryStrategy(2000, 1000, 3)
                .WithErrorService(new ApiErrorService());

            // Исполнитель запросов с постраничной вычиткой по offset.
            queryExecutor = QueryExecutor.Create(integratorCore)
                                         .UsingUriBuilder(BuildUri)
                                         .UsingPaging((context, json) => json.Value<string>("offset") != null,
                                                      (context, json) => context.QueryArgs[QueryArg.Start] = json.Value<string>("offset"));

            // Конвейер чтения данных включает готовый шаг загрузки/чтения записей таблицы.
            readPipeline = FieldReader.Create(queryExecutor).AddField(StringResolver.Lookup(-1523344522), ConfigureRecordColumns);

            // Конвейер создания записей.
            var createJsonMapper = RowObjectMapper<JToken, JToken>.Create((context, name, value) => new JProperty(name, value))
                                                                  .SkipInputColumn(name => name == BuiltinCreatedColumnName)
                                                                  .SkipInputColumn(name => name == BuiltinIdColumnName)
                                                                  .ThenMapRowTo((context, properties) => new JObject { ["fields"] = new JObject(properties), })
                                                                  .ThenMapObjectTo((context, records) => new JsonCommand(new JObject
                                                                  {
                                                                      [StringResolver.Lookup(-1523343947)] = context.GetQueryArgs().Contains(QueryArg.Cast),
                                                                      [StringResolver.Lookup(-1523343964)] = new JArray(records),
                                                                  }));

            // Sends batches of at most OutboundPageSizeMax rows with only the default strategy;
            // unlike update and delete it has no fallback. Each row becomes {"fields": {...}}
            // without _Id and _Created, so a row with _Id=rec1 and Name=A sends only fields.Name.
            createPipeline = IntegratorRequestBuilder
                             .Create(integratorCore)
                             .UsingMapper(createJsonMapper)
                             .UsingBatchingStrategy(strategy => strategy.UsingDefaultStrategy(OutboundPageSizeMax))
                             .UsingUriBuilder(BuildUri);

            // Конвейер перезаписи данных.
            var destructiveJsonMapper = RowObjectMapper<JToken, JToken>.Create((context, name, value) => new JProperty(name, value))
                                                                       .SkipInputColumn(name => name == BuiltinCreatedColumnName)
                                                                       .ThenMapRowTo((context, properties) =>
                                                                       {
                                                                           // The properties are materialized once, so the id
                                                                           // search and the Except below work on the same token
                                                                           // instances.
                                                                           JToken[] items = properties.ToArray();
                                                                           JProperty idProperty = items.OfType<JProperty>().FirstOrDefault(p => p.Name == BuiltinIdColumnName);
                                                                           // A row without an _Id column cannot address an
                                                                           // existing record, so mapping the row throws with
                                                                           // the looked-up message.
                                                                           if (idProperty == null) throw new Exception(StringResolver.Lookup(-1523343978));

                                                                           // Every property except the id becomes a field. For
                                                                           // example, _Id=rec1 and Name=A produce
                                                                           // {"id":"rec1","fields":{"Name":"A"}}, and _Created
                                                                           // was already skipped by the mapper.
                                                                           var fields = items.Except(new JToken[] { idProperty });
                                                                           return new JObject(new JProperty("id", idProperty.Value)) { ["fields"] = new JObject(fields), };
                                                                       })
                                                                       .ThenMapObjectTo((context, records) => new JsonCommand(new JObject
                                                                       {
                                                                           [StringResolver.Lookup(-1523343947)] = context.GetQueryArgs().Contains(QueryArg.Cast),
                                                                           [StringResolver.Lookup(-1523343964)] = new JArray(records),
                                                                       }));

            // Same URI builder as the create pipeline, but batching goes through
            // ConfigureUpdateBatching, which adds a fallback strategy on top of the default one.
            upsertPipeline = IntegratorRequestBuilder
                             .Create(integratorCore)
                             .UsingMapper(destructiveJsonMapper)
                             .UsingBatchingStrategy(ConfigureUpdateBatching)
                             .UsingUriBuilder(BuildUri);
            
            // Конвейер удаления записей таблицы. 
            var simpleMapper = RowObjectMapper<string, string>.Create((context, name, value) =>
                                                              {
                                                                  // Only the _Id column yields a value; every other
                                                                  // column maps to null and is passed over by the row
                                                                  // step below.
                                                                  object id = name == BuiltinIdColumnName ? value : null;
                                                                  return id?.ToString();
                                                              })
                                                              .ThenMapRowTo((context, values) => values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v))
                                                                                                 ?? throw new Exception(StringResolver.Lookup(-1523344077)))
                                                              .ThenMapObjectTo((context, ids) => new QueryCommand("records[]", ids));

            // Each batch of ids becomes one query command whose ids are carried under the repeated
            // "records[]" parameter. A row whose _Id is blank throws instead of being skipped.
            deletionPipeline = RequestServiceFactory<string>
                             .Create(integratorCore)
                             .UsingMapper(simpleMapper)
                             .UsingBatchingStrategy(ConfigureDeletionBatching)
                             .UsingUriBuilder(BuildUri);
        }

        /// <summary>
        /// Decides when the fallback batching of updates and deletes applies: only for error codes
        /// 422 and 404. Any other code does not trigger the fallback.
        /// </summary>
        private bool DefaultStrategyPredicate(BatchingFallbackContext info)
        {
            return info.ErrorCode == 422 || info.ErrorCode == 404;
        }

        #region Получение списка названий столбцов.
        /// <summary>
        /// Формирует строку запроса для заданной таблицы.
        /// Отправляет GET запрос по настроенному контексту коннектора (уже содержит в себе все авторизации).
        /// </summary>
        public async Task<Tuple<string, DbColumnType>[]> GetColumnsForMapping(string tableName, bool showIdColumn = false, CancellationToken token = default)
        {
            if (tableName is null)
                throw new ArgumentNullException(nameof(tableName));

            // Формирование запроса для получения данных таблицы.
            QueryArgs qArgs = new QueryArgs
            {
                [QueryArg.TableName] = tableName,
                [QueryArg.ApiToken]  = connector.PAT,
                [QueryArg.BaseName]  = connector.BaseId,
                [QueryArg.Limit]     = 99.ToString(),
            };

            // The timestamp column is always excluded here, and the id column appears only when
            // showIdColumn is true.
            var filters = FilterArgs.None;
            var inclusion = new FilterOptions();
            inclusion.SetIncludeSystemTimestamp(false);
            inclusion.SetIncludeSystemId(showIdColumn);
            filters.SetFilteringProperty<FilterOptions>(inclusion);

            // The type hints come from a sample capped by the Limit arg of 99, which BuildUri
            // sends as maxRecords.
            var protoColumns = await readPipeline.GetMappingHintsAsync(qArgs, filters, false, token);

            // Hints that have no match in ToDbColumnType, including Object and None, come back as
            // Unknown.
            return protoColumns.Select(a => Tuple.Create(a.Item1, ToDbColumnType(a.Item2))).ToArray();
        }

        /// <summary>
        /// Unlike GetColumnsForMapping, this method passes true as the third argument and attaches
        /// no FilterOptions.
        /// </summary>
        public async Task<string[]> GetColumnNames(string tableName, CancellationToken token)
        {
            if (tableName is null)
                throw new ArgumentNullException(nameof(tableName));

            // Формирование запроса для получения данных таблицы.
            QueryArgs qArgs = new QueryArgs
            {
                [QueryArg.TableName] = tableName,
                [QueryArg.ApiToken]  = connector.PAT,
                [QueryArg.BaseName]  = connector.BaseId,
                [QueryArg.Limit]     = 99.ToString(),
            };

            var protoColumns = await readPipeline.GetMappingHintsAsync(qArgs, FilterArgs.None, true, token);

            // Only the column names are kept; the type hints are discarded.
            return protoColumns.Select(a => a.Item1).ToArray();
        }
        #endregion

        #region Экспорт данных таблиц.

        /// <summary>
        /// Получение данных таблицы AirTable.
        /// </summary>
        public async Task<fsc.Field[]> GetTableData(
            string tableName,
            int? maxRowCount                  = null,
            string filterExpression           = null,
            IList<string> filteredFieldList   = null,
            bool includeSystemId              = true,
            bool includeSystemTimestamp       = true,
            bool enforceOutputSchema          = false,
            CancellationToken token           = default
        )
        {
            if (tableName is null)
                throw new ArgumentNullException(nameof(tableName), StringResolver.Lookup(-1523344435));

            // Формирование запроса для получения данных таблицы.
            QueryArgs qArgs = new QueryArgs
            {
                [QueryArg.TableName] = tableName,
                [QueryArg.ApiToken]  = connector.PAT,
                [QueryArg.BaseName]  = connector.BaseId,
            };

            // A null maxRowCount sends no maxRecords, so the executor keeps paging for as long as
            // responses carry an offset.
            if (maxRowCount is int top) qArgs[QueryArg.Limit] = top.ToString();

            // A blank filter expression is not sent at all, rather than being sent as an empty
            // formula.
            if (!string.IsNullOrWhiteSpace(filterExpression)) qArgs[QueryArg.Filter] = filterExpression;

            var filters = FilterArgs.None;
            // With a null or empty list no fields[] parameters are added, so the request does not
            // narrow the fields.
            if (filteredFieldList != null && filteredFieldList.Any())
            {
                filters = FilterArgs.UsingColumnNames(filteredFieldList);
            }

            // These flags are read back in ConfigureRecordColumns and decide whether the _Id and
            // _Created columns appear in the result.
            var inclusion = new FilterOptions();
            inclusion.SetIncludeSystemTimestamp(includeSystemTimestamp);
            inclusion.SetIncludeSystemId(includeSystemId);
            filters.SetFilteringProperty<FilterOptions>(inclusion);

            var result = await readPipeline.GetFieldsAsync(qArgs, filters, token).ConfigureAwait(false);

            // The reordered result is returned before the empty-result check below, so a filtered
            // read that matches nothing is not replaced by the bare column profile in this mode.
            if (enforceOutputSchema)
            {
                return await ApplyTargetColumnOrdering(tableName, result, filters, includeSystemId, includeSystemTimestamp, token);
            }

            // Проверяем результат работы. 
            // Если нет результатов и query не пустой - получение данных выполнялось по filterExpression,
            // в этом случае отсутствие результатов фильтрации не ошибка.
            if (result.Length < 1 && qArgs[QueryArg.Filter] != null)
            {
                return await ReadBasicFieldNamesProfile(tableName, filters, token);
            }

            return result;
        }

        /// <summary>
        /// Orders the fields by their position in the base schema. Fields the schema doesn't list
        /// go into the lowest free slots. Example: schema [A,B,C] with raw fields [C,X,A,B] fills
        /// slots {0:A,1:B,2:C}; then X goes to slot 3, giving [A,B,C,X].
        /// </summary>
        private async Task<Field[]> ApplyTargetColumnOrdering(
            string tableName,
            Field[] rawFields,
            FilterArgs filters,
            bool includeSystemId,
            bool includeSystemTimestamp,
            CancellationToken token
        )
        {
            // метадата - позиция=поле
            var schemata = await GetBaseSchema(token);
            // The table is found by name, ignoring case with invariant culture.
            var targetTable = schemata.FirstOrDefault(x => string.Equals(x.Name, tableName, StringComparison.InvariantCultureIgnoreCase));
            // нет такой таблицы или метадата меньше - оставляем позицию возвращенных полей
            if (null == targetTable || targetTable.Fields.Length < 1) return rawFields;
            var temp = new Dictionary<int, Field>();
            // Each schema position gets the raw field with the same name, ignoring case; a
            // position with no such field holds null.
            for (var j = 0; j < targetTable.Fields.Length; j++) temp[j] = rawFields.FirstOrDefault(x => string.Equals(x.Name, targetTable.Fields[j].Name, StringComparison.OrdinalIgnoreCase));
            //Оставшиеся поля добиваем как есть
            var k = 0;
            // Each pass takes the first raw field not yet placed and puts it into the lowest key
            // that is missing or null. The loop ends when as many slots are filled as there are
            // raw fields.
            while (temp.Values.Count(v => v != null) < rawFields.Length)
            {
                var aux = rawFields.First(x => !temp.Values.Any(a => a?.Name == x.Name));
                while (temp.ContainsKey(k) && temp[k] != null) k++;
                temp[k] = aux;
            }

            // Sorting by key restores schema order, with the extra fields after or between the
            // schema positions.
            return temp.OrderBy(x => x.Key).Select(x => x.Value).ToArray();
        }

        private Cell GetDefaultCell(AirtableFieldDescriptor field)
        {
            if (field.TypeCode == "boolean")
            {
                return Cell.NewBoolean(false);
            }

            return Cell.Nothing;
        }

        /// <summary>
        /// Метод получает профиль столбцов указанной таблицы.
        /// Этот метод пробует получить часть данных, чтобы прочесть профиль столбцов.
        /// </summary>
        /// <param name="tableName">Имя таблицы без алресов и схемы.</param>
        /// <param name="filters">Применяемые фильтры для отображения профиля данных.</param>
        /// <param name="token">Отменяет ожидание ответа сервера.</param>
        /// <returns>Возвращает поля в формате <see cref="fsc.Field"/>
        /// с полями, но без данных, как признание результата без строк.</returns>
        private async Task<Field[]> ReadBasicFieldNamesProfile(
            string tableName,
            FilterArgs filters,
            CancellationToken token
        )
        {
            // Формирование запроса для получения столбцов таблицы.
            QueryArgs basicQArgs = new QueryArgs
            {
                [QueryArg.TableName] = tableName,
                [QueryArg.ApiToken] = connector.PAT,
                [QueryArg.BaseName] = connector.BaseId,
                [QueryArg.Limit] = 99.ToString(),
            };

            // The Filter arg is not set here, so up to 99 unfiltered records are read; they serve
            // only to learn the column names.
            var fields = await readPipeline.GetFieldsAsync(basicQArgs, filters, token);

            // Each field is rebuilt from its name alone, which drops all row data.
            return fields.Select(x => new ProtoColumn(x.Name).ToField()).ToArray();
        }

        /// <summary>
        /// Метод пробует определить схему (метадату) базы Airtable.
        /// </summary>
        /// <param name="token">Отменяет ожидание ответа сервера.</param>
        /// <returns>Возвращает объекты метадаты (схемы) базы.</returns>
        public async Task<AirtableTableDescriptor[]> GetBaseSchema(CancellationToken token)
        {
            // BaseId is checked again because it is concatenated straight into the schema URL
            // below.
            if (string.IsNullOrWhiteSpace(connector.BaseId)) throw new Exception("ID базы не может быть пустым");

            // Only the token is set. The URL is built here rather than by BuildUri, so no table or
            // base args are needed.
            var schemaArgs = new QueryArgs
            {
                [QueryArg.ApiToken] = connector.PAT,
            };

            // The URL is two looked-up strings with BaseId between them. The request goes through
            // the same service, so it gets the same auth, throttling and retry.
            var json = await integratorCore.GetRequest(IntegratorContext.Simple(StringResolver.Lookup(-1523344343) + connector.BaseId + StringResolver.Lookup(-1523344389), schemaArgs))
                                           .ExecuteGetJToken(token);

            // Every token that matches the looked-up path is deserialized into one table
            // descriptor.
            return json.SelectTokens(StringResolver.Lookup(-1523344403))
                       .Select(x => x.ToObject<AirtableTableDescriptor>())
                       .ToArray();
        }

        #endregion Получение данных таблицы Airtable.

        #region Запись данных

        /// <summary>
        /// Обновление записей и полей таблицы AirTable.
        /// </summary>
        /// <param name="tableName">Имя таблицы.</param>
        /// <param name="typecast">Автоопределение типа данных.</param>
        /// <param name="destructive">True - удалить все записи таблицы и загрузить новые, false - записи таблицы обновлять. </param>
        /// <param name="dataset">Данные для выгрузки.</param>
        /// <param name="columnMappingMode">Режим сопоставления столбцов.</param>
        /// <param name="columnMappings">Предварительный манифест сопоставлений.</param>
        /// <param name="idColumnName">Ключевое поле для идентификации строк.</param>
        /// <returns>Результат выполнения команды.</returns>
        public async Task<CommandResult> UpdateRecords(string tableName, bool typecast, bool destructive, fsc.Dataset dataset, CSContracts.ExportDbColumnMappingMode columnMappingMode, CSContracts.Actions.NamePairCollection columnMappings, string idColumnName = null, CancellationToken token = default)
        {
            // When idColumnName is given, that source column is renamed to _Id, which the update
            // mapper requires on every row.
            var payload = MapWriteArguments(tableName, typecast, mode: columnMappingMode, predefine: columnMappings, idColumnName: idColumnName);

            // Both branches go through upsertPipeline and its id-bearing mapper: destructive sends
            // through SendPut, otherwise SendCustom is used.
            var result = destructive ? await upsertPipeline.SendPut(payload, dataset, token)
                                     : await upsertPipeline.SendCustom(payload, dataset, token);

            // Если ни одна строка не записалась, сообщаем причины.
            if (result.Warnings.Length != 0 && result.Warnings.Length >= dataset.Length)
            {
                // For example, 4 rows with 4 warnings throw, with repeated messages merged by
                // Distinct. 4 rows with 3 warnings return the result with its warnings.
                throw new Exception(string.Join(Environment.NewLine, result.Warnings.Distinct()));
            }

            return result;
        }

        /// <summary>
        /// Вставка новых записей в таблицу AirTable.
        /// </summary>
        public async Task<CommandResult> CreateRecords(string tableName, bool typecast, fsc.Dataset dataset, CSContracts.ExportDbColumnMappingMode columnMappingMode, CSContracts.Actions.NamePairCollection columnMappings, CancellationToken token = default)
        {
            // No id column is passed, since the create mapper strips _Id anyway.
            var payload = MapWriteArguments(tableName, typecast, columnMappingMode, columnMappings, null);

            return await createPipeline.SendPost(payload, dataset, token);
        }

        /// <summary>
        /// Удаляет записи указанной таблицы.
        /// </summary>
        /// <param name="tableName">Таблица с записями.</param>
        /// <param name="dataset">Данные для удаления.</param>
        /// <param name="idColumnName">Ключевое поле для идентификации строк.</param>
        /// <returns>Результат выполнения команды.</returns>
        public async Task<CommandResult> DeleteRecords(string tableName, fsc.Dataset dataset, string idColumnName = null, CancellationToken token = default)
        {
            // Automatic mode and no typecast are used because only the id column matters to the
            // delete mapper. idColumnName is still renamed to _Id so that the mapper can find it.
            var payload = MapWriteArguments(tableName, false, CSContracts.ExportDbColumnMappingMode.Automatic, null, idColumnName);
            return await deletionPipeline.SendDelete(payload, dataset, token);
        }

        #endregion Запись данных

        private QueryArgs MapWriteArguments(string tableName, bool typecast, CSContracts.ExportDbColumnMappingMode mode, CSContracts.Actions.NamePairCollection predefine, string idColumnName)
        {
            // The looked-up message is the same one GetTableData uses for a missing table name.
            if (tableName is null) throw new ArgumentNullException(nameof(tableName), StringResolver.Lookup(-1523344435));

            // A null collection becomes an empty one, so the AddOrReplace and Select calls below
            // always have a collection to work on.
            predefine = predefine?.Clone() ?? new CSContracts.Actions.NamePairCollection();

            // Формирование запроса для обработки записей в таблице по именам и токену авторизации.
            QueryArgs qArgs = new QueryArgs
            {
                [QueryArg.TableName] = tableName,
                [QueryArg.ApiToken]  = connector.PAT,
                [QueryArg.BaseName]  = connector.BaseId,
            };

            // The create and update bodies test only whether the Cast arg is present, not its
            // value.
            if (typecast) qArgs[QueryArg.Cast] = "true";

            if (!string.IsNullOrWhiteSpace(idColumnName))
            {
                // Maps the caller's key column onto _Id, replacing any earlier pair for that
                // source name.
                predefine.AddOrReplace(idColumnName, BuiltinIdColumnName);
            }

            // Explicit mode passes the pairs to OutputColumnMapping.Explicit; every other mode
            // passes the same pairs to OutputColumnMapping.Override.
            if (mode == CSContracts.ExportDbColumnMappingMode.Explicit)
            {
                qArgs.ColumnMapping = OutputColumnMapping
                    .Explicit(from m in predefine
                              select (m.Name1, m.Name2));
            }
            else
            {
                qArgs.ColumnMapping = OutputColumnMapping
                    .Override(predefine.Select(i => (i.Name1, i.Name2)));
            }

            return qArgs;
        }

        /// <summary>
        /// Метод пробует выполнить запрос к таблице, чтобы проверить соединение с Airtable.
        /// </summary>
        public async Task CheckConnection(string tableName, CancellationToken cancellationToken)
        {
            // Limit "1" becomes maxRecords=1, which keeps the probe to a single record.
            var qArgs = new QueryArgs
            {
                [QueryArg.TableName] = tableName,
                [QueryArg.ApiToken]  = connector.PAT,
                [QueryArg.BaseName]  = connector.BaseId,
                [QueryArg.Limit]     = "1",
            };

            // Nothing is returned; any exception from the request propagates to the caller, which
            // is how a failed connection shows up.
            await queryExecutor.ExecuteHeadersAsync(qArgs, cancellationToken);
        }

        /// <summary>
        /// Handler registered in ConfigureRecordColumns. For each JSON token it adds the value and
        /// a type hint to the named column of the scope.
        /// </summary>
        private Task MapAnyToFields(ColumnScope scope, JsonMappingBuilder.MappingRule rule, JToken token)
        {
            // Поймали ключ.
            string columnName = (token?.Parent as JProperty)?.Name;
            // A token without a property parent falls back to its JSON path as the column name; if
            // both are blank, the token is ignored.
            if (string.IsNullOrWhiteSpace(columnName)) columnName = token?.Path;
            if (string.IsNullOrWhiteSpace(columnName)) return Task.CompletedTask;

            // Игнорируем всякие записи вроде полей.
            if (!scope.GetFilterArgs().Contains(columnName)) return Task.CompletedTask;

            // Token types not listed here, such as Guid, TimeSpan or Bytes, add nothing to the
            // column.
            switch (token.Type)
            {
                // Обычные типы JSON.
                case JTokenType.None:
                case JTokenType.Integer:
                case JTokenType.Float:
                case JTokenType.Boolean:
                case JTokenType.Null:
                case JTokenType.Date:
                case JTokenType.Uri:
                    // Scalars keep their JSON value, and ApplyTypeHint derives the column hint
                    // from that value.
                    JValue jOther = token.Value<JValue>();
                    var cell = scope.GetOrAddColumn(columnName, false);
                    JsonValueConverter.AddJValue(cell, jOther, false);
                    JsonMappingBuilder.ApplyTypeHint(jOther, cell);
                    break;

                // Строки и объекты - сводим к строке.
                case JTokenType.String:
                    // A null string becomes empty, and "<br>" is turned into a newline before the
                    // value is stored.
                    string s = HackAirtableWeirdNewLines(token.Value<string>() ?? string.Empty);
                    scope.GetOrAddColumn(columnName, false).Add(s);
                    scope.GetOrAddColumn(columnName, false).SetTypeHint(Integrators.DynamicProtoColumn.MappingTypeHint.Text);
                    break;
                case JTokenType.Object:
                    // Stores the first of text, name, email or url found in the object, or null
                    // when none exists.
                    string x = GetObjectOutput(token);
                    scope.GetOrAddColumn(columnName, false).Add(x);
                    scope.GetOrAddColumn(columnName, false).SetTypeHint(Integrators.DynamicProtoColumn.MappingTypeHint.Object);
                    break;
                case JTokenType.Array:
                    ProcessArray(scope, columnName, token as JArray);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Joins the string and object elements into one newline-separated cell; elements of any
        /// other type are skipped. The hint follows the last such element, so [obj,"a"] gives
        /// String, and an array with neither stays None.
        /// </summary>
        private void ProcessArray(ColumnScope targetPlan, string name, JArray array)
        {
            var items = new List<string>(array.Count);
            Integrators.DynamicProtoColumn.MappingTypeHint mappingType = Integrators.DynamicProtoColumn.MappingTypeHint.None;
            foreach (var token in array.Children())
            {
                if (token.Type == JTokenType.String)
                {
                    items.Add(token.ToString());
                    mappingType = Integrators.DynamicProtoColumn.MappingTypeHint.String;
                }
                else if (token.Type == JTokenType.Object)
                {
                    items.Add(GetObjectOutput(token));
                    mappingType = Integrators.DynamicProtoColumn.MappingTypeHint.Object;
                }
            }

            // An empty array, or one with no string or object elements, produces an empty string.
            var output = string.Join(Environment.NewLine, items);
            // The filter check comes after the join, so items that are built for a filtered-out
            // column are discarded.
            if (!targetPlan.GetFilterArgs().Contains(name)) return;
            targetPlan.GetOrAddColumn(name, false).Add(output);
            targetPlan.GetOrAddColumn(name, false).SetTypeHint(mappingType);
        }

        /// <summary>
        /// The keys are tried in order and the first non-null one wins: {"name":"A","url":"u"}
        /// gives "A". An object with none of the four keys yields null.
        /// </summary>
        private string GetObjectOutput(JToken token)
        {
            var found = new[] { "text", "name", "email", "url" }
                        .Select(token.SelectToken)
                        .Where(x => x != null)
                        .Select(x => x.ToString())
                        .FirstOrDefault();

            return found;
        }

        private static string HackAirtableWeirdNewLines(string input)
        {
            // A null or empty input returns an empty string, so callers never get null back.
            if (string.IsNullOrEmpty(input)) return string.Empty;

            input = input.Replace("<br>", Environment.NewLine);
            return input;
        }

        private static string BuildUri(IntegratorContext context)
        {
            // Проверка значений для обработки запроса.
            string baseId = context.QueryArgs[QueryArg.BaseName] ?? throw new Exception("baseId не задан для построения запроса.");
            string table  = context.QueryArgs[QueryArg.TableName] ?? throw new Exception("table_name не задан для построения запроса.");

            // Строим начало запроса.
            var builder = new StringBuilder($"{AirtableBaseURI}/{baseId}/" + $"{Uri.EscapeDataString(table)}");

            // Подвязываем остальные данные запроса.
            context.QueryArgs.AppendParameterValuesToQuery(builder
                                                           , (QueryArg.Start, "offset"),
                                                             (QueryArg.Filter, "filterByFormula"),
                                                             (QueryArg.Limit, "maxRecords"));

            // Each selected column adds its own fields[] parameter, so three column names produce
            // three repeated keys.
            if (context.FilterArgs.ColumnNames.Any()) QueryArgs.BuildQueryString(builder, from i in context.FilterArgs.ColumnNames select new KeyValuePair<string, string>("fields[]", i));

            return builder.ToString();
        }


        #region Disposable

        /// <summary>
        /// Clearing the field makes a second Dispose call do nothing.
        /// </summary>
        public void Dispose()
        {
            httpClient?.Dispose();
            httpClient = null;
        }
        #endregion Disposable

        /// <summary>
        /// The record "id" is matched to _Id and the looked-up timestamp key to _Created. Each is
        /// tied by Negate/Where to its FilterOptions flag, which reads as false when no
        /// FilterOptions are attached. The remaining values go to MapAnyToFields under another
        /// looked-up key.
        /// </summary>
        private void ConfigureRecordColumns(ColumnRegistry columns)
        {
            columns.MatchColumn("id", BuiltinIdColumnName)
                   .Negate()
                   .Where(args => args.GetFilteringProperty<FilterOptions>()?.GetIncludeSystemId() ?? false)
                   .MatchColumn(StringResolver.Lookup(-1523344266), BuiltinCreatedColumnName)
                   .Negate()
                   .Where(args => args.GetFilteringProperty<FilterOptions>()?.GetIncludeSystemTimestamp() ?? false)
                   .AddHandler(StringResolver.Lookup(-1523344812), MapAnyToFields);
        }

        /// <summary>
        /// Uses the default batches of up to 10 rows, plus a fallback of the same size that applies
        /// when DefaultStrategyPredicate matches the error code.
        /// </summary>
        private void ConfigureUpdateBatching(BatchingStrategyContext<JToken, JToken> strategy)
        {
            strategy.UsingDefaultStrategy(OutboundPageSizeMax)
                    .AddFallbackStrategy(new BatchingFallbackIntegrator<JToken, JToken>(OutboundPageSizeMax, DefaultStrategyPredicate));
        }

        /// <summary>
        /// Same batching setup as for updates, for the id-only delete requests.
        /// </summary>
        private void ConfigureDeletionBatching(BatchingStrategyContext<string, string> strategy)
        {
            strategy.UsingDefaultStrategy(OutboundPageSizeMax)
                    .AddFallbackStrategy(new BatchingFallbackIntegrator<string, string>(OutboundPageSizeMax, DefaultStrategyPredicate));
        }

        #region Таблица строковых величин для автоопределения типа данных.
        /// <summary>
        /// Возвращает тип данных интегратора для целей сопоставления столбцов при выгрузке в БД.
        /// </summary>
        /// <param name="hint">Тип данных полученный из источника данных.</param>
        /// <returns>Тип данных в терминах системы Morph.</returns>
        internal static CSContracts.DbColumnType ToDbColumnType(DynamicProtoColumn.MappingTypeHint hint)
        {
            // Date and Timespan both map to DateTime; String, Text and Uri all map to Text.
            switch (hint)
            {
                case DynamicProtoColumn.MappingTypeHint.Number:
                    return CSContracts.DbColumnType.Number;
                case DynamicProtoColumn.MappingTypeHint.Boolean:
                    return CSContracts.DbColumnType.Boolean;
                case DynamicProtoColumn.MappingTypeHint.Date:
                case DynamicProtoColumn.MappingTypeHint.Timespan:
                    return CSContracts.DbColumnType.DateTime;
                case DynamicProtoColumn.MappingTypeHint.String:
                case DynamicProtoColumn.MappingTypeHint.Text:
                case DynamicProtoColumn.MappingTypeHint.Uri:
                    return CSContracts.DbColumnType.Text;
                case DynamicProtoColumn.MappingTypeHint.Guid:
                    return CSContracts.DbColumnType.UUID;
                default:
                    return CSContracts.DbColumnType.Unknown;
            }
        }
        #endregion

        /// <summary>
        /// Carries the two inclusion flags through FilterArgs.SetFilteringProperty to
        /// ConfigureRecordColumns. Both flags are false until they are set.
        /// </summary>
        private sealed class FilterOptions
        {
            private bool includeSystemId;
            private bool includeSystemTimestamp;

            public bool GetIncludeSystemId()
            {
                return includeSystemId;
            }

            public void SetIncludeSystemId(bool value)
            {
                includeSystemId = value;
            }

            public bool GetIncludeSystemTimestamp()
            {
                return includeSystemTimestamp;
            }

            public void SetIncludeSystemTimestamp(bool value)
            {
                includeSystemTimestamp = value;
            }
        }
    }
}
