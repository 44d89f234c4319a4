/*
 * Turns a text column of JSON arrays into one row per array element, renames or replaces nodes
 * inside JSON text, maps Dataverse attribute type names to OData column types, and obtains or
 * revokes Azure AD tokens for a Dataverse connector. The split driver walks every row of one field
 * and appends each element to a single proto column. For each value appended it records the source
 * row index, so all other fields can be row-selected to line up with the new column. Each modifier
 * stores its argument in an instance field before calling Modify, and its overrides read that
 * field. The authenticator takes scopes from the request when it has any, and otherwise from the
 * connector.
 */
namespace Morph.DataDrivers.Json {
    /// <summary>
    /// Keeps the dataset, the target column name, the field resolved from that name, and a callback
    /// that receives the newly built field before it is put into the output.
    /// </summary>
    public class JsonSplitArrayDriver {
        private readonly Morph.FSContracts.Dataset dataset;
        private readonly string columnName;
        private readonly Morph.FSContracts.Field field;
        private readonly System.Func<Morph.FSContracts.Field, Morph.FSContracts.Field> registerInvolvedField;
        public JsonSplitArrayDriver(Morph.FSContracts.Dataset dataset, string columnName, System.Func<Morph.FSContracts.Field, Morph.FSContracts.Field> registerInvolvedField) {
            if (dataset is null) {
                throw new System.ArgumentNullException(StringResolver.Lookup(-1523435665));
            }
            // The name must be non-empty before it is used to look up the field below.
            Morph.CSContracts.Util.StringUtil.EnsureNonEmptyStringArgument(columnName, StringResolver.Lookup(-1523331997));
            if (registerInvolvedField == null) {
                throw new System.ArgumentNullException(StringResolver.Lookup(-1523435678));
            }
            this.dataset = dataset;
            this.columnName = columnName;
            // The field is resolved once here, and Execute reads it for every row.
            field = this.dataset.GetField(columnName);
            this.registerInvolvedField = registerInvolvedField;
        }
        /// <summary>
        /// Example: rows "[1,2]", "[]" and "[3]" put 1, 2, an empty value and 3 into the proto
        /// column, and rowIndices becomes 0,0,1,2. SelectRows then repeats row 0 in every field,
        /// and the split column takes the place of the original field.
        /// </summary>
        public Morph.FSContracts.Field[] Execute(System.Threading.CancellationToken cancellationToken) {
            int rowIndex, count;
            // The proto column takes the source column's name and meta column, and it collects
            // values across all rows.
            Morph.FSContracts.ProtoColumn protoColumn = new Morph.FSContracts.ProtoColumn(columnName, field.MetaColumn);
            System.Collections.Generic.List<int> rowIndices = new System.Collections.Generic.List<int>();
            Morph.FSContracts.Cell.Text textCell;
            for (rowIndex = 0; rowIndex < field.Length; rowIndex++) {
                // Cancellation is checked once per row, and the filter on the catch lets
                // OperationCanceledException pass through unwrapped.
                cancellationToken.ThrowIfCancellationRequested();
                try {
                    textCell = field[rowIndex] as Morph.FSContracts.Cell.Text;
                    // Any cell that is not a text cell fails the row.
                    if (textCell is null) {
                        throw new System.Exception(StringResolver.Lookup(-1523434107));
                    }
                    count = SplitArray(textCell.Item, protoColumn);
                    // Guarantees that every source row contributes at least one row index, so no
                    // row is dropped from the output.
                    if (count == 0) {
                        count = 1;
                    }
                    // Adds one copy of the row index for each value appended, so row 4 holding
                    // three elements adds 4,4,4.
                    rowIndices.AddRange(System.Linq.Enumerable.Repeat<int>(rowIndex, count));
                } catch (System.Exception ex) when (!(ex is System.OperationCanceledException)) {
                    // Any other failure, including a parse error, is rethrown together with the
                    // row index where it happened.
                    throw new JsonSplitArrayException(rowIndex, ex);
                }
            }
            // Picks rows by index from every dataset field; an index repeated in the list repeats
            // that row.
            Morph.FSContracts.Field[] fields = Morph.DataServices.DatasetModule.SelectRows(rowIndices.ToArray(), cancellationToken, dataset.Fields);
            // The field built from the proto column passes through the callback, and the
            // callback's result replaces the matching field in the expanded set.
            return Morph.DataServices.DatasetModule.ReplaceField(registerInvolvedField.Invoke(protoColumn.ToField()), fields);
        }
        /// <summary>
        /// Returns how many values this row added to the column. "[1,{\"a\":2}]" adds 1 and the
        /// object's JSON text, so it returns 2.
        /// </summary>
        private int SplitArray(string json, Morph.FSContracts.ProtoColumn column) {
            int initialLength;
            System.Text.Json.JsonElement root = JsonElementHelpers.ParseJson(json, true);
            // An object or scalar at the root fails the row; only arrays can be split.
            if (root.ValueKind != System.Text.Json.JsonValueKind.Array) {
                throw new System.Exception(StringResolver.Lookup(-1523435687));
            }
            // The length counts values from all earlier rows too, so the count for this row is
            // measured against the baseline taken before its elements are added.
            Morph.DataServices.Aux.Containers.ColumnAssembler assembler = column;
            initialLength = assembler.Length;
            foreach (System.Text.Json.JsonElement element in root.EnumerateArray()) {
                AddElement(element, column);
            }
            // For an empty array, an empty value is added so the row still has a value in the
            // column.
            if (initialLength == assembler.Length) {
                assembler.AddNothing();
            }
            return assembler.Length - initialLength;
        }
        /// <summary>
        /// Nested objects and arrays are stored as their JSON text, while scalar elements go
        /// through JsonValueConverter.
        /// </summary>
        private void AddElement(System.Text.Json.JsonElement element, Morph.FSContracts.ProtoColumn column) {
            System.Text.Json.JsonValueKind kind = element.ValueKind;
            if (kind == System.Text.Json.JsonValueKind.Object || kind == System.Text.Json.JsonValueKind.Array) {
                Morph.DataServices.Aux.Containers.ColumnAssembler assembler = column;
                assembler.Add(JsonElementHelpers.GetJson(element, true));
                return;
            }
            Morph.DataDrivers.Common.Converters.JsonValueConverter.AddJsonElement(column, element, false);
        }
    }
}
namespace Morph.DataDrivers.Json {
    /// <summary>
    /// Renames the property at a property path, and refuses a new name that a sibling property
    /// already uses.
    /// </summary>
    public class RenameNodeModifier : BaseModifier {
        private string newNodeName;
        /// <summary>
        /// Parses the path text and then delegates to the constructor that takes a parsed path.
        /// </summary>
        public RenameNodeModifier(string propertyJsonPath, bool failOnMissingJsonPath) : this(Morph.DataDrivers.Json.JsonPath.SimpleJsonPath.Parse(propertyJsonPath), failOnMissingJsonPath) {
        }
        public RenameNodeModifier(Morph.DataDrivers.Json.JsonPath.SimpleJsonPath propertyJsonPath, bool failOnMissingJsonPath) : base(propertyJsonPath, false, failOnMissingJsonPath) {
            if (propertyJsonPath == null) {
                throw new System.ArgumentNullException(StringResolver.Lookup(-1523436031));
            }
            // Only a path that ends in a property is accepted, since only a property has a name to
            // change.
            if (!propertyJsonPath.IsPropertyPath) {
                throw new System.Exception(StringResolver.Lookup(-1523436044));
            }
        }
        /// <summary>
        /// The name must be non-null and non-empty. It is kept in a field rather than passed along,
        /// because the overrides below read it while Modify runs.
        /// </summary>
        public string RenameNode(string sourceJson, string newNodeName) {
            if (newNodeName == null) {
                throw new System.ArgumentNullException(StringResolver.Lookup(-1523436112));
            }
            if (newNodeName == string.Empty) {
                throw new System.Exception(StringResolver.Lookup(-1523436121));
            }
            this.newNodeName = newNodeName;
            return Modify(sourceJson);
        }
        /// <summary>
        /// Writes the matching property under the new name and returns true.
        /// </summary>
        protected override bool _HandleMatchingProperty(System.Text.Json.JsonProperty property, JsonElementWriter writer) {
            writer.WriteRenamedObjectProperty(property, newNodeName);
            return true;
        }
        /// <summary>
        /// Throws if a sibling already has the new name, since renaming would otherwise leave two
        /// properties with the same name; returns false for every other sibling.
        /// </summary>
        protected override bool _HandleSiblingOfMatchingProperty(System.Text.Json.JsonProperty property, JsonElementWriter writer) {
            if (property.Name == newNodeName) {
                throw new System.Exception(StringResolver.Lookup(-1523436148) + Morph.CSContracts.Util.StringUtil.InDoubleQuotes(newNodeName) + StringResolver.Lookup(-1523436174));
            }
            return false;
        }
    }
    /// <summary>
    /// Replaces the element at the given path with the value of a cell.
    /// </summary>
    public class ReplaceNodeModifier : BaseModifier {
        private Morph.FSContracts.Cell newValue;
        public ReplaceNodeModifier(string parentJsonPath, bool insertOadatesAsDates, bool failOnMissingJsonPath) : base(parentJsonPath, insertOadatesAsDates, failOnMissingJsonPath) {
            if (parentJsonPath == null) {
                throw new System.ArgumentNullException(StringResolver.Lookup(-1523436218));
            }
        }
        /// <summary>
        /// The cell is stored before Modify runs because the override writes it.
        /// </summary>
        public string ReplaceNode(string sourceJson, Morph.FSContracts.Cell newValue) {
            if (newValue is null) {
                throw new System.ArgumentNullException(StringResolver.Lookup(-1523436227));
            }
            this.newValue = newValue;
            return Modify(sourceJson);
        }
        /// <summary>
        /// Writes the stored cell in place of the matching element and returns true.
        /// </summary>
        protected override bool _HandleMatchingElement(System.Text.Json.JsonElement element, JsonElementWriter writer) {
            writer.WriteNewValue(newValue);
            return true;
        }
    }
}
namespace Morph.DataDrivers.MicrosoftDataverse {
    /// <summary>
    /// Maps Dataverse attribute type names to OData column types.
    /// </summary>
    public static class DataverseTypeMapper {
        /// <summary>
        /// Keys are compared with OrdinalIgnoreCase. The ten entries map pairs of names onto
        /// String, Decimal and Boolean.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Morph.CSContracts.Actions.ODataColumnType> attributeTypes = new System.Collections.Generic.Dictionary<string, Morph.CSContracts.Actions.ODataColumnType>(System.StringComparer.OrdinalIgnoreCase) {{
    StringResolver.Lookup(-1523436240),
    Morph.CSContracts.Actions.ODataColumnType.Int32
},{
    StringResolver.Lookup(-1523436258),
    Morph.CSContracts.Actions.ODataColumnType.String
},{
    StringResolver.Lookup(-1523436273),
    Morph.CSContracts.Actions.ODataColumnType.String
},{
    StringResolver.Lookup(-1523436290),
    Morph.CSContracts.Actions.ODataColumnType.DateTime
},{
    StringResolver.Lookup(-1523436307),
    Morph.CSContracts.Actions.ODataColumnType.Decimal
},{
    StringResolver.Lookup(-1523436325),
    Morph.CSContracts.Actions.ODataColumnType.Double
},{
    StringResolver.Lookup(-1523436344),
    Morph.CSContracts.Actions.ODataColumnType.Guid
},{
    StringResolver.Lookup(-1523436359),
    Morph.CSContracts.Actions.ODataColumnType.Decimal
},{
    StringResolver.Lookup(-1523436377),
    Morph.CSContracts.Actions.ODataColumnType.Boolean
},{
    StringResolver.Lookup(-1523436406),
    Morph.CSContracts.Actions.ODataColumnType.Boolean
}};
        /// <summary>
        /// Returns the enum's default value for a blank or unknown name.
        /// </summary>
        public static Morph.CSContracts.Actions.ODataColumnType ToODataType(string dataverseAttributeType, string format = null) {
            if (string.IsNullOrWhiteSpace(dataverseAttributeType)) {
                return default(Morph.CSContracts.Actions.ODataColumnType);
            }
            // The date-time name is checked before the dictionary lookup, so that a matching
            // format gives Date. A blank or different format falls through to DateTime.
            if (dataverseAttributeType.Equals(StringResolver.Lookup(-1523436290), System.StringComparison.OrdinalIgnoreCase)) {
                if (!string.IsNullOrWhiteSpace(format) && format.Equals(StringResolver.Lookup(-1523436421), System.StringComparison.OrdinalIgnoreCase)) {
                    return Morph.CSContracts.Actions.ODataColumnType.Date;
                }
                return Morph.CSContracts.Actions.ODataColumnType.DateTime;
            }
            Morph.CSContracts.Actions.ODataColumnType columnType;
            if (!attributeTypes.TryGetValue(dataverseAttributeType, out columnType)) {
                return default(Morph.CSContracts.Actions.ODataColumnType);
            }
            return columnType;
        }
    }
    public static class MicrosoftDataverseAuthenticator {
        /// <summary>
        /// Client-credentials flow using the request's client id and secret.
        /// </summary>
        public static async System.Threading.Tasks.Task<Morph.DataDrivers.Common.Azure.Model.AzureAdAuthenticationResult> AuthenticateClientCredentialsAsync(Morph.CSContracts.DataConnectors.MicrosoftDataverseDataConnector microsoftDataverseDataConnector, Morph.DataDrivers.Common.Azure.Model.AzureAdAuthenticationRequest request, System.Threading.CancellationToken token) {
            token.ThrowIfCancellationRequested();
            Morph.DataDrivers.Common.Azure.Model.AzureAdAuthenticationRequest.ValidateRequest(request);
            string[] requestScopes = request.Scopes;
            bool hasScopes = requestScopes != null && ArrayHelpers.HasItems<string>(requestScopes);
            string[] scopes = hasScopes ? request.Scopes : microsoftDataverseDataConnector.Scopes;
            string tenant;
            // The tenant must be given explicitly: a blank value, or either of two resolved
            // values, is rejected. The interactive flow below uses the first of those two as its
            // default.
            if (!string.IsNullOrWhiteSpace(request.Tenant) && !(request.Tenant == StringResolver.Lookup(-1523347651)) && !(request.Tenant == StringResolver.Lookup(-1523436438))) {
                tenant = request.Tenant;
            } else {
                throw new System.Exception(StringResolver.Lookup(-1523436458));
            }
            // The authenticator is disposed only after its MsalString has been copied into the
            // result.
            using (Morph.DataDrivers.Common.Azure.AzureAppSecretAuthenticator authenticator = new Morph.DataDrivers.Common.Azure.AzureAppSecretAuthenticator(request.ClientId, request.ClientSecret, tenant, scopes, null)) {
                string accessToken = await authenticator.AuthorizeAsync(token);
                // No signed-in account exists in this flow, so the user principal name is a fixed
                // resolved string. IssueDate is local time.
                return new Morph.DataDrivers.Common.Azure.Model.AzureAdAuthenticationResult() {
                    MsalString = authenticator.MsalString, AccessToken = accessToken, ClientId = request.ClientId, Scopes = scopes, Tenant = tenant, UserPrincipalName = StringResolver.Lookup(-1523436532), IssueDate = System.DateTime.Now
                };
            }
        }
        /// <summary>
        /// Same scope fallback as above. A blank tenant defaults to the value the
        /// client-credentials flow rejects, and the user name comes from the returned account.
        /// </summary>
        public static async System.Threading.Tasks.Task<Morph.DataDrivers.Common.Azure.Model.AzureAdAuthenticationResult> AuthenticateInteractiveAsync(Morph.CSContracts.DataConnectors.MicrosoftDataverseDataConnector microsoftDataverseDataConnector, Morph.DataDrivers.Common.Azure.Model.AzureAdAuthenticationRequest request, Morph.DataDrivers.Common.Azure.IAzureInteractiveAuthFeature interactiveAuthFeature, System.Threading.CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();
            Morph.DataDrivers.Common.Azure.Model.AzureAdAuthenticationRequest.ValidateRequest(request);
            string[] requestScopes = request.Scopes;
            bool hasScopes = requestScopes != null && ArrayHelpers.HasItems<string>(requestScopes);
            string[] scopes = hasScopes ? request.Scopes : microsoftDataverseDataConnector.Scopes;
            string tenant = string.IsNullOrWhiteSpace(request.Tenant) ? StringResolver.Lookup(-1523347651) : request.Tenant;
            Morph.DataDrivers.Common.Azure.AzureAuthResultWithMsal result = await interactiveAuthFeature.AuthenticateInteractiveAsync(request.ClientId, tenant, scopes, cancellationToken);
            return new Morph.DataDrivers.Common.Azure.Model.AzureAdAuthenticationResult() {
                MsalString = result.MsalString, AccessToken = result.AzureResult.AccessToken, UserPrincipalName = result.AzureResult.Account.Username, ClientId = request.ClientId, Scopes = scopes, Tenant = tenant, IssueDate = System.DateTime.Now
            };
        }
        /// <summary>
        /// Gives the same default tenant as the interactive flow for a blank value.
        /// </summary>
        private static string GetTenantOrDefault(string tenant) {
            if (string.IsNullOrWhiteSpace(tenant)) {
                return StringResolver.Lookup(-1523347651);
            }
            return tenant;
        }
        /// <summary>
        /// Builds an authenticator from the connector's stored state, revokes the token, then
        /// disposes the authenticator.
        /// </summary>
        public static async System.Threading.Tasks.Task RevokeTokenAsync(Morph.CSContracts.DataConnectors.MicrosoftDataverseDataConnector connector) {
            using (Morph.DataDrivers.Common.Azure.IAzureAuthenticator authenticator = MicrosoftDataverseAuthenticator.BuildFrom(connector)) {
                await authenticator.RevokeTokenAsync();
            }
        }
        /// <summary>
        /// Uses only the connector's saved scopes, tenant (defaulted if blank) and MsalString. The
        /// state broker wraps the connector itself.
        /// </summary>
        public static Morph.DataDrivers.Common.Azure.IAzureAuthenticator BuildFrom(Morph.CSContracts.DataConnectors.MicrosoftDataverseDataConnector microsoftDataverseConnector) {
            if (microsoftDataverseConnector is null) {
                throw new System.ArgumentNullException(StringResolver.Lookup(-1523436556));
            }
            string[] scopes = microsoftDataverseConnector.Scopes;
            string tenant = GetTenantOrDefault(microsoftDataverseConnector.Tenant);
            Morph.DataDrivers.Common.Azure.MsalMutableStateBroker stateBroker = new Morph.DataDrivers.Common.Azure.MsalMutableStateBroker(microsoftDataverseConnector);
            return new Morph.DataDrivers.Common.Azure.AzureInteractiveAuthenticator(microsoftDataverseConnector.ClientId, tenant, scopes, stateBroker) { MsalString = microsoftDataverseConnector.MsalString }
            ;
        }
        /// <summary>
        /// Opens a driver for the connector, runs its connection test, then disposes the driver;
        /// failures propagate to the caller.
        /// </summary>
        public static async System.Threading.Tasks.Task TestConnectionAsync(Morph.CSContracts.DataConnectors.MicrosoftDataverseDataConnector connector, System.Threading.CancellationToken token) {
            using (MicrosoftDataverseDriver driver = new MicrosoftDataverseDriver(connector)) {
                await driver.TestConnectionAsync(token);
            }
        }
    }
}
