using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.MutableStates
{
    /// <summary>
    /// A mutable state that holds the data of a <see cref="IMsalDataConnector"/>.
    /// </summary>
    [MutableStateTypeId("msal")]
    public class MsalMutableState : MutableState
    {
        private string _msalString;
        private DateTime? _issueDate;

        /// <summary>
        /// Constructs a <see cref="MsalMutableState"/> object.
        /// </summary>
        public MsalMutableState()
        {
        }

        /// <summary>
        /// Gets or sets the value of the <c>MsalString</c> property of an instance of <see cref="IMsalDataConnector"/>.
        /// </summary>
        public string MsalString
        {
            get
            {
                return _msalString;
            }
            set
            {
                // object.Equals treats two nulls as equal. LastUpdated moves only on a real
                // change, so assigning the same string again keeps the saved time.
                if (object.Equals(_msalString, value))
                {
                    return;
                }

                LastUpdated = DateTime.UtcNow;
                _msalString = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the <c>IssueDate</c> property of an instance of <see cref="IMsalDataConnector"/>.
        /// </summary>
        public DateTime? IssueDate
        {
            get
            {
                return _issueDate;
            }
            set
            {
                // Calling Equals on a null Nullable is allowed. DateTime equality compares ticks
                // and ignores Kind, so the same tick count with a different Kind counts as
                // unchanged and LastUpdated is not bumped.
                if (value.Equals(_issueDate))
                {
                    return;
                }

                LastUpdated = DateTime.UtcNow;
                _issueDate = value;
            }
        }

        /// <summary>
        /// Reads this <see cref="MutableState"/> object from data stored in a <see cref="DataConnectorBase"/> object.
        /// </summary>
        /// <param name="dataConnector">The <see cref="DataConnectorBase"/> object where <see cref="MutableState"/> data
        /// is read.</param>
        public override void ReadFromConnector(DataConnectorBase dataConnector)
        {
            base.ReadFromConnector(dataConnector);

            // A connector that is not an IMsalDataConnector leaves both values as they are rather
            // than clearing them.
            if (!(dataConnector is IMsalDataConnector connector))
            {
                return;
            }

            // These assignments go through the setters, so LastUpdated becomes now whenever the
            // connector's values differ from the current ones.
            MsalString = connector.MsalString;
            IssueDate = connector.IssueDate;
        }

        /// <inheritdoc/>
        protected override XElement SaveInternal(
            string name)
        {
            var element = new XElement(name);

            // A null or empty string writes no element. ReadInternal reads a missing element as an
            // empty string, so null does not survive a save and read.
            XmlUtil.AddStringElementIfNotEmpty(element, "MsalString", MsalString);

            if (IssueDate != null)
            {
                // The "o" format writes the Kind designator (a trailing Z for UTC), so the kind is
                // kept in the saved text.
                element.Add(XmlUtil.CreateAttribute("IssueDate", IssueDate.Value.ToString("o")));
            }

            return element;
        }

        /// <inheritdoc/>
        protected override void ReadInternal(
            XElement data)
        {
            // ReadInternal may be given null. The current values are then kept.
            if (data is null)
            {
                return;
            }

            // The setters bump LastUpdated here. Read overwrites it afterwards with the saved
            // attribute when one is present.
            MsalString = XmlUtil.GetXElementValue(data, "MsalString", string.Empty);
            IssueDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, "IssueDate");
        }

        /// <inheritdoc/>
        protected override MutableState CloneInternal()
        {
            // Object initializers run in order. LastUpdated is assigned last so it overrides the
            // bumps made by the two setters above.
            var clone = new MsalMutableState
            {
                MsalString = MsalString,
                IssueDate = IssueDate,
                LastUpdated = LastUpdated,
            };

            return clone;
        }
    }

    /// <summary>
    /// Represents the saved state elements for connectors, such as cookies, session state, etc.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <strong>Thread safety: </strong> all instances of this class are not thread-safe.
    /// </para>
    /// </remarks>
    public abstract class MutableState
    {
        /// <summary>
        /// The name of the xml attribute used to identify the <see cref="MutableState.RowVersion"/>.
        /// </summary>
        public const string RowVersionXmlAttributeName = "RowVersion";

        /// <summary>
        /// The name of the xml attribute used to identify the <see cref="MutableState.LastUpdated"/>.
        /// </summary>
        public const string LastUpdatedXmlAttributeName = "LastUpdated";

        /// <summary>
        /// Every new instance starts with its creation time and a fresh random row version. Read
        /// and Clone replace both.
        /// </summary>
        private DateTime _lastUpdated = DateTime.UtcNow;
        private MutableStateRowVersion _rowVersion = MutableStateRowVersion.New();

        /// <summary>
        /// Constructs a <see cref="MutableState"/> object.
        /// </summary>
        protected MutableState()
        {
        }

        /// <summary>
        /// Gets or sets the last updated time.
        /// </summary>
        public DateTime LastUpdated
        {
            get
            {
                return _lastUpdated;
            }

            set
            {
                _lastUpdated = value;
            }
        }

        /// <summary>
        /// Gets or sets the row version.
        /// </summary>
        /// <remarks>
        /// The row version should always be updated when any state property changes.
        /// </remarks>
        public MutableStateRowVersion RowVersion
        {
            // Property setters never change the row version. Only New, Parse, Read and the clone
            // methods assign one.
            get
            {
                return _rowVersion;
            }

            set
            {
                _rowVersion = value;
            }
        }

        /// <summary>
        /// Saves this <see cref="MutableState"/> object as an XML element.
        /// </summary>
        /// <param name="name">The name of the emitted element.</param>
        /// <returns>The emitted XML element.</returns>
        public XElement Save(string name)
        {
            // SaveInternal must return a non-null element that does not already carry these two
            // attributes. XElement.Add throws on a duplicate attribute name.
            var element = SaveInternal(name);
            // The invariant-culture "o" format pairs with the RoundtripKind parse in Read, so a
            // UTC time reads back as UTC.
            element.Add(XmlUtil.CreateAttribute(LastUpdatedXmlAttributeName, LastUpdated.ToString("o", CultureInfo.InvariantCulture)));

            element.Add(RowVersion.Serialize(RowVersionXmlAttributeName));

            return element;
        }

        /// <summary>
        /// Reads the state of this object from an XML element.
        /// </summary>
        public void Read(XElement data)
        {
            // Subclass data is read first because its setters bump LastUpdated to the current
            // time. The saved attribute below then replaces that value.
            ReadInternal(data);

            var xLastUpdated = data.Attribute(LastUpdatedXmlAttributeName);
            // If the attribute is missing or fails to parse, LastUpdated keeps whatever the
            // setters left, which can be the time of reading.
            if (xLastUpdated != null
                && DateTime.TryParse(
                    xLastUpdated.Value,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind,
                    out var lastUpdated))
            {
                LastUpdated = lastUpdated;
            }

            var xRowVersion = data.Attribute(RowVersionXmlAttributeName);
            if (xRowVersion != null)
            {
                // The attribute holds the bare value. The "rv1" prefix belongs only to the string
                // form handled by Parse(string).
                RowVersion = MutableStateRowVersion.Parse(xRowVersion);
            }
            else
            {
                // The state is saved in an older format that does not have a row version.
                RowVersion = MutableStateRowVersion.Empty;
            }
        }

        /// <summary>
        /// Reads this <see cref="MutableState"/> object from data stored in the given
        /// <see cref="DataConnectorBase"/> object.
        /// </summary>
        /// <param name="dataConnector">The <see cref="DataConnectorBase"/> object from which <see cref="MutableState"/>
        /// data should be read.</param>
        public virtual void ReadFromConnector(DataConnectorBase dataConnector)
        {
        }

        /// <summary>
        /// Returns a copy of this mutable state but with a different row version.
        /// </summary>
        /// <remarks>
        /// Use this method to clone the structure, but mutate it after.
        /// </remarks>
        public MutableState CloneWithNewVersion()
        {
            // LastUpdated is whatever CloneInternal copied. Only the row version is renewed, so
            // the copy is seen as out of sync with any saved XML of the source.
            var cloned = CloneInternal();
            cloned.RowVersion = MutableStateRowVersion.New();
            return cloned;
        }

        /// <summary>
        /// Returns a copy of this mutable state.
        /// </summary>
        public MutableState Clone()
        {
            // Time and version are copied after CloneInternal, so the copy has the same row
            // version as its source.
            var cloned = CloneInternal();
            cloned.LastUpdated = LastUpdated;
            cloned.RowVersion = RowVersion;

            return cloned;
        }

        /// <summary>
        /// Saves this <see cref="MutableState"/> object as an XML element.
        /// </summary>
        /// <param name="name">The name of the emitted element.</param>
        /// <returns>The emitted XML element.</returns>
        /// <remarks>
        /// Implementators must not change the object state directly, instead use the <see cref="Save(string)"/> method.
        /// </remarks>
        protected abstract XElement SaveInternal(string name);

        /// <summary>
        /// Reads the state of this object from an XML element.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Implementators must not change the object state directly, instead use the <see cref="Read"/> method.
        /// </para>
        /// <para>
        /// The XML element might be null.
        /// </para>
        /// </remarks>
        protected abstract void ReadInternal(XElement data);

        /// <summary>
        /// Clones this <see cref="MutableState"/> object.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Implementators must not change the object state directly, instead use the <see cref="Clone"/> method.
        /// </para>
        /// </remarks>
        protected abstract MutableState CloneInternal();
    }

    /// <summary>
    /// Represents a row version for use in <see cref="MutableState"/>.
    /// </summary>
    /// <remarks>
    /// The concept of row version is similar to SQL Server row version (or SQL Server timestamp which is actually a misnomer).
    /// We use it to detect when a mutable state and its xml serialized version is out of sync.
    /// </remarks>
    public struct MutableStateRowVersion
    {
        /// <summary>
        /// Gets an empty row version.
        /// </summary>
        public static MutableStateRowVersion Empty => new MutableStateRowVersion { Value = string.Empty, };

        /// <summary>
        ///Gets the value for the row version. This is a free-form string.
        /// </summary>
        public string Value { readonly get; set; }

        /// <summary>
        /// Creates a new row version.
        /// </summary>
        public static MutableStateRowVersion New()
        {
            // The "D" format is hex digits in hyphenated groups, with no dots.
            return new MutableStateRowVersion
            {
                Value = Guid.NewGuid().ToString("D", CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// Parses a row version from the specified XML attribute.
        /// </summary>
        /// <param name="rowVersion">The attribute representing a row version.</param>
        public static MutableStateRowVersion Parse(XAttribute rowVersion)
        {
            return new MutableStateRowVersion
            {
                Value = rowVersion.Value,
            };
        }

        /// <summary>
        /// Parses a row version from the specified serialized string.
        /// </summary>
        public static MutableStateRowVersion Parse(string serialized)
        {
            // Null, empty or whitespace input gives Empty instead of throwing. This mirrors
            // SerializeToString, which writes empty for such values.
            if (string.IsNullOrWhiteSpace(serialized))
            {
                return Empty;
            }

            var parts = StringUtil.SplitAndUnescape(serialized, '.').ToArray();

            // The input must split into exactly the "rv1" tag and one value. A different tag or
            // any other number of parts throws ArgumentException.
            if (parts.Length != 2 || parts[0] != "rv1")
            {
                throw new ArgumentException("The specified string is not a valid row version.");
            }

            return new MutableStateRowVersion
            {
                Value = parts[1],
            };
        }

        /// <summary>
        /// Serializes this row version as an XML attribute with the specified name.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        public XAttribute Serialize(string attributeName)
        {
            if (attributeName == null)
            {
                throw new ArgumentNullException("attributeName");
            }

            // default(MutableStateRowVersion) has a null Value. It is written as an empty
            // attribute, which reads back with the same value as Empty.
            return new XAttribute(attributeName, Value ?? string.Empty);
        }

        /// <summary>
        /// Serializes this row version into a string.
        /// </summary>
        /// <remarks>
        /// Returns an empty string if the row version is empty.
        /// </remarks>
        public string SerializeToString()
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                return string.Empty;
            }

            // The output is the "rv1" tag and the value joined by '.', escaped by StringUtil so
            // Parse(string) can split it back into exactly two parts.
            return StringUtil.JoinAndEscape('.', new[] { "rv1", Value });
        }

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        public override string ToString()
        {
            // Returns null for a default-constructed struct.
            return Value;
        }
    }

    /// <summary>
    /// Handles serialization of <see cref="MutableState"/> objects as XML.
    /// </summary>
    public static class MutableStateSerializer
    {
        #region private members

        /// <summary>
        /// Filled by the static constructor and later on demand. Concurrent collections are used
        /// because registration can happen from any thread that asks for a type id.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, string> _typeIdFromType;
        private static readonly ConcurrentDictionary<string, Func<MutableState>> _factoryFunctionFromTypeId;
        private static readonly ConcurrentBag<string> _validationErrors;
        private static readonly object _registrationLock = new object();

        #endregion
        #region construction

        /// <summary>
        /// Only types in this assembly are scanned; others register on first lookup. Errors are
        /// collected rather than thrown because an exception from a static constructor leaves the
        /// class unusable for the whole process. EnsureValid reports them.
        /// </summary>
        static MutableStateSerializer()
        {
            _validationErrors = new ConcurrentBag<string>();

            var mutableStateTypes = typeof(MutableState)
                .Assembly
                .GetTypes()
                .Where(t => !t.IsAbstract && typeof(MutableState).IsAssignableFrom(t))
                .ToArray();

            _typeIdFromType = new ConcurrentDictionary<Type, string>();
            _factoryFunctionFromTypeId = new ConcurrentDictionary<string, Func<MutableState>>();

            foreach (var t in mutableStateTypes)
            {
                TryRegisterStateType(t, collectErrors: true);
            }
        }

        /// <summary>
        /// Throws an exception if any validation issues were encountered when registering state types.
        /// </summary>
        /// <exception cref="Exception">If any state type is not valid.</exception>
        public static void EnsureValid()
        {
            if (_validationErrors.Any())
            {
                throw new Exception($"The following state types are not valid: {string.Join(", ", _validationErrors)}");
            }
        }

        private static string TryRegisterStateType(
            Type type,
            bool collectErrors)
        {
            // inherit is false and the attribute is not inherited, so a subclass of a registered
            // state needs its own attribute.
            var attr = type
                .GetCustomAttributes(typeof(MutableStateTypeIdAttribute), false)
                .OfType<MutableStateTypeIdAttribute>()
                .FirstOrDefault();

            if (attr is null)
            {
                var error = $"Missing required MutableStateTypeId attribute for type {type}";
                if (!collectErrors)
                {
                    throw new Exception(error);
                }

                _validationErrors.Add(error);
                return null;
            }

            var constructor = type.GetConstructor(Type.EmptyTypes);
            if (constructor is null)
            {
                var error = $"The type {type} doesn't have a default constructor";

                if (!collectErrors)
                {
                    throw new Exception(error);
                }

                _validationErrors.Add(error);
                return null;
            }

            // The constructor is compiled once into a delegate, so each creation is a delegate
            // call rather than a reflective invoke.
            var createExpression = Expression.New(constructor);
            var lambdaCreate = Expression.Lambda<Func<MutableState>>(createExpression).Compile();

            // The first type to claim an id keeps it. GetTypes returns types in no guaranteed
            // order, so with a duplicate id, which type wins is not fixed.
            var added = _factoryFunctionFromTypeId.TryAdd(attr.StateTypeId, lambdaCreate);
            if (!added)
            {
                var error = $"The state type for the mutable state type {type}" +
                    $" is already registered" +
                    $" (all mutable state types must have a state type identifier that is unique for that type).";

                if (!collectErrors)
                {
                    throw new Exception(error);
                }

                _validationErrors.Add(error);
                return null;
            }

            _typeIdFromType.AddOrUpdate(type, attr.StateTypeId, (_, _1) => attr.StateTypeId);

            return attr.StateTypeId;
        }
        #endregion

        /// <summary>
        /// Gets the state type identifier for a type inherited from <see cref="MutableState"/>.
        /// </summary>
        /// <typeparam name="TMutableState">The type of the mutable state type for which to return the state type identifier.</typeparam>
        /// <returns>The state type identifier.</returns>
        public static string GetStateTypeId<TMutableState>() where TMutableState : MutableState
        {
            // Types outside this assembly are registered here on first use. Any registration error
            // throws instead of being collected.
            return TryRegisterStateType(typeof(TMutableState));
        }

        /// <summary>
        /// Gets the state type identifier for a type inherited from <see cref="MutableState"/>.
        /// </summary>
        /// <param name="type">The mutable state type.</param>
        /// <returns>The state type identifier.</returns>
        internal static string TryRegisterStateType(Type type)
        {
            // A cached id is returned without repeating the checks.
            if (_typeIdFromType.TryGetValue(type, out var stateTypeId))
            {
                return stateTypeId;
            }

            lock (_registrationLock)
            {
                if (_typeIdFromType.TryGetValue(type, out stateTypeId))
                {
                    return stateTypeId;
                }

                return TryRegisterStateType(type, collectErrors: false);
            }
        }

        /// <summary>
        /// Gets the state type identifier given an instance of a <see cref="MutableState"/>.
        /// </summary>
        /// <param name="mutableState">An instance of a mutable state for which to get the state type identifier.</param>
        /// <returns>The state type identifier.</returns>
        public static string GetStateTypeId(MutableState mutableState)
        {
            if (mutableState is null)
            {
                return null;
            }

            if (mutableState is BoxedMutableState boxedMutableState)
            {
                // A boxed state reports the id it was created under, not an id looked up from its
                // CLR type.
                return boxedMutableState.ExpectedTypeid;
            }

            return TryRegisterStateType(mutableState.GetType());
        }

        /// <summary>
        /// Creates a mutable state object by deserializing it from the given XML element and associating it with the specified
        /// <see cref="MutableState"/> type identifier.
        /// </summary>
        /// <param name="stateTypeId">Identifies the type of mutable state to be created from the given XML data.</param>
        /// <param name="data">The XML object containing the data to be deserialized using the <see cref="MutableState.Read"/> method.</param>
        /// <returns>A new <see cref="BoxedMutableState"/> object.</returns>
        /// <remarks>
        /// <para>
        /// This method never returns null.
        /// </para>
        /// </remarks>
        public static MutableState CreateBoxedMutableState(string stateTypeId, XElement data)
        {
            // The raw XML text is kept together with the id it was created under.
            var state = new BoxedMutableState
            {
                ExpectedTypeid = stateTypeId,
                BoxedPayloadXml = data.ToString(),
            };

            state.Read(data);

            return state;
        }

        /// <summary>
        /// Tries to create a mutable state object by deserializing it from the given XML element and associating it with
        /// the specified <see cref="MutableState"/> type identifier.
        /// </summary>
        /// <param name="state">The resulting mutable state after deserializing it. Can be null if the method fails.</param>
        /// <param name="stateTypeId">Identifies the type of mutable state to be deserialized from the given XML object.</param>
        /// <param name="data">The XML object containing the data to be deserialized using the <see cref="MutableState.Read"/> method.</param>
        /// <returns>True if the method succeeds; false otherwise.</returns>
        public static bool TryCreateState(
            out MutableState state,
            string stateTypeId,
            XElement data)
        {
            // An unknown id is not a failure. The data is boxed and the method still returns true.
            if (!_factoryFunctionFromTypeId.TryGetValue(stateTypeId, out var factory))
            {
                state = MutableStateSerializer.CreateBoxedMutableState(stateTypeId, data);
                return true;
            }

            // The new instance has a fresh row version and the current time. Read replaces them
            // with the saved values, or with Empty for the version.
            state = factory();
            if (state is null)
            {
                return false;
            }

            state.Read(data);
            return true;
        }

        /// <summary>
        /// Serializes the given <see cref="MutableState"/> object as an XML string.
        /// </summary>
        /// <param name="state">The state to be serialized.</param>
        /// <returns>An XML string containing the serialized state.</returns>
        public static string SerializeState(MutableState state)
        {
            if (state is null)
            {
                return null;
            }

            if (state is BoxedMutableState boxedState)
            {
                return boxedState.SerializeAsBoxed();
            }

            // The root element is named after the CLR type, for example "MsalMutableState". Read
            // does not check the element name, and no type id is written here.
            var stateXml = state.Save(state.GetType().Name);
            return new XDocument(stateXml).ToString();
        }
    }

    /// <summary>
    /// Identifies a <see cref="MutableState"/> object type by a unique ID.
    /// </summary>
    /// <remarks>
    /// Each <see cref="MutableState"/> derived class must have this attribute.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class MutableStateTypeIdAttribute : Attribute
    {
        private readonly string _stateTypeId;

        /// <summary>
        /// Constructs a <see cref="MutableStateTypeIdAttribute"/> object.
        /// </summary>
        /// <param name="stateTypeId">The state type identifier.</param>
        public MutableStateTypeIdAttribute(string stateTypeId)
        {
            _stateTypeId = stateTypeId;
        }

        /// <summary>
        /// Gets the state type identifier.
        /// </summary>
        public string StateTypeId
        {
            get
            {
                return _stateTypeId;
            }
        }
    }

    /// <summary>
    /// A mutable state that holds the data of a <c>Morph.CSContracts.OAuth2.OAuth2SessionToken</c>.
    /// </summary>
    [MutableStateTypeId("oauth2session")]
    public class OAuth2SessionState : MutableState
    {
        private Morph.CSContracts.OAuth2.OAuth2SessionToken _sessionToken;

        /// <summary>
        /// Constructs a <see cref="OAuth2SessionState"/> object.
        /// </summary>
        public OAuth2SessionState()
        {
        }

        /// <summary>
        /// Gets or sets the value of the <c>SessionToken</c> property of an instance of <c>OAuth2SessionToken</c>.
        /// </summary>
        public Morph.CSContracts.OAuth2.OAuth2SessionToken SessionToken
        {
            get
            {
                return _sessionToken;
            }
            set
            {
                // object.Equals defers to the token's own Equals, so what counts as unchanged
                // depends on that type.
                if (object.Equals(_sessionToken, value))
                {
                    return;
                }

                LastUpdated = DateTime.UtcNow;
                _sessionToken = value;
            }
        }

        /// <inheritdoc/>
        protected override XElement SaveInternal(
            string name)
        {
            // A null token still yields an element, so Save can add the LastUpdated and RowVersion
            // attributes.
            return SessionToken?.Save(name) ?? new XElement(name);
        }

        /// <inheritdoc/>
        protected override void ReadInternal(
            XElement data)
        {
            if (data is null)
            {
                return;
            }

            // A new token is assigned first, which bumps LastUpdated, and is then filled in place.
            // Read restores the saved time afterwards.
            SessionToken = new Morph.CSContracts.OAuth2.OAuth2SessionToken();
            SessionToken.Read(data);
        }

        /// <inheritdoc/>
        protected override MutableState CloneInternal()
        {
            var clone = new OAuth2SessionState
            {
                SessionToken = SessionToken?.Clone(),
            };

            return clone;
        }

        /// <summary>
        /// Creates an instance of the <see cref="OAuth2SessionState"/> class from a OAuth2 token.
        /// </summary>
        /// <returns>The <see cref="OAuth2SessionState"/> object holding the token.</returns>
        public static OAuth2SessionState FromToken(Morph.CSContracts.OAuth2.OAuth2SessionToken token)
        {
            return new()
            {
                SessionToken = token,
            };
        }
    }

    public class ShareMemoryRememberRequest
    {
        public string Key { get; set; }

        public Morph.FSContracts.Cell Value { get; set; }

        public Morph.CSContracts.MutableStateProvider.OverwriteBehavior OverwriteBehavior { get; set; }
    }

    public class SharedMemoryListRecord
    {
        public SharedMemoryListRecord(string key, Morph.FSContracts.Cell value, string author, DateTime? modified)
        {
            Key = key;
            Value = value;
            Author = author;
            Modified = modified;
        }

        public string Key { get; set; }

        public Morph.FSContracts.Cell Value { get; set; }

        public string Author { get; set; }

        public DateTime? Modified { get; set; }
    }

    /// <summary>
    /// A mutable state shared between all graphs in a shared memory connection.
    /// </summary>
    [MutableStateTypeId("memory")]
    public class SharedMemoryState : MutableState
    {
        private FSContracts.Cell _value;
        private string _author;

        public SharedMemoryState()
        {
        }

        public string Author => _author;

        /// <inheritdoc/>
        protected override XElement SaveInternal(
            string name)
        {
            var element = new XElement(name);

            var valueType = ValueType.Nothing;
            string strValue = null;

            // Null and Nothing both save as Nothing: no ValueType attribute and no Value element.
            if (_value is null || _value.IsNothing)
            {
                valueType = ValueType.Nothing;
            }
            else
            {
                switch (_value)
                {
                    case var x when x is Cell.Boolean boolean:
                        valueType = ValueType.Boolean;
                        strValue = boolean.Item
                            ? "true"
                            : "false";

                        break;

                    case var x when x is Cell.Error error:
                        valueType = ValueType.Error;
                        strValue = error.Item;
                        break;

                    case var x when x is Cell.Number number:
                        valueType = ValueType.Number;
                        // A decimal keeps its scale. For example, 1.50m saves as "1.50" and reads
                        // back as 1.50.
                        strValue = number.Item.ToString(CultureInfo.InvariantCulture);
                        break;

                    case var x when x is Cell.Text text:
                        valueType = ValueType.Text;
                        strValue = text.Item;
                        break;

                    default:
                        // Any other Cell case aborts the whole save.
                        throw new ArgumentOutOfRangeException("Cell is not a supported type");
                }
            }

            // Default values are omitted. An empty Text saves as ValueType Text with no Value
            // element, and ReadInternal's empty-string default turns it back into empty Text.
            XmlUtil.AddEnumAttributeIfNotDefault(element, "ValueType", valueType, ValueType.Nothing);
            XmlUtil.AddStringElementIfNotEmpty(element, "Value", strValue);
            XmlUtil.AddStringElementIfNotEmpty(element, "Author", _author);

            return element;
        }

        /// <inheritdoc/>
        protected override void ReadInternal(
            XElement data)
        {
            if (data is null)
            {
                return;
            }

            _author = XmlUtil.GetXElementValue(data, "Author", string.Empty);

            var valueType = XmlUtil.GetXAttributeEnumValue(data, "ValueType", ValueType.Nothing);
            var strValue = XmlUtil.GetXElementValue(data, "Value", string.Empty);

            switch (valueType)
            {
                case ValueType.Boolean:
                    // Only the exact lowercase "true" reads as true. Anything else, including
                    // "True", reads as false.
                    _value = Cell.NewBoolean(string.Equals(strValue, "true", StringComparison.InvariantCulture));
                    break;

                case ValueType.Error:
                    _value = Cell.NewError(strValue);
                    break;

                case ValueType.Number:
                    // A Number with a missing or malformed value throws FormatException; it does
                    // not fall back to Nothing.
                    _value = Cell.NewNumber(decimal.Parse(strValue, CultureInfo.InvariantCulture));
                    break;

                case ValueType.Text:
                    _value = Cell.NewText(strValue);
                    break;

                case ValueType.Nothing:
                // Any kind not listed above reads as Nothing.
                default:
                    _value = Cell.Nothing;
                    break;
            }
        }

        /// <inheritdoc/>
        protected override MutableState CloneInternal()
        {
            // Cell is an immutable F# union, so sharing the reference is enough.
            var clone = new SharedMemoryState
            {
                _value = _value,
                _author = _author,
                LastUpdated = LastUpdated,
            };

            return clone;
        }

        public static SharedMemoryState FromCell(Cell value, string author)
        {
            // LastUpdated stays at creation time and the row version is a fresh one.
            return new SharedMemoryState { _value = value, _author = author };
        }

        public Cell ToCell()
        {
            return _value ?? Cell.Nothing;
        }

        /// <summary>
        /// Saved XML records these members through XmlUtil. Renaming or reordering them can change
        /// how existing saved states read back.
        /// </summary>
        private enum ValueType
        {
            Nothing,
            Boolean,
            Error,
            Number,
            Text,
        }
    }

    /// <summary>
    /// A mutable state that holds the data of a <see cref="TableauServerDataConnector"/> object.
    /// </summary>
    [MutableStateTypeId("tableau")]
    public class TableauServerMutableState : MutableState
    {
        private TableauAuthData _authData;

        /// <summary>
        /// Constructs a <see cref="TableauServerMutableState"/> object.
        /// </summary>
        public TableauServerMutableState()
        {
        }

        /// <summary>
        /// Gets the Tableau authentication data.
        /// </summary>
        public TableauAuthData AuthData => _authData;

        private void SetAuthData(TableauAuthData authData)
        {
            _authData = authData;
        }

        /// <inheritdoc/>
        protected override XElement SaveInternal(
            string name)
        {
            var element = new XElement(name);

            if (AuthData is not null)
            {
                XmlUtil.AddStringElementIfNotEmpty(element, "AuthToken", AuthData.AuthToken);
                XmlUtil.AddStringElementIfNotEmpty(element, "SiteId", AuthData.SiteId);
                // SiteContentUrl is written even when empty, because its presence is what
                // ReadInternal uses to tell stored auth data from none. The other fields are
                // skipped when empty.
                XmlUtil.AddStringElementIfNotNull(element, "SiteContentUrl", AuthData.SiteContentUrl);
                XmlUtil.AddStringElementIfNotEmpty(element, "UserId", AuthData.UserId);
            }

            return element;
        }

        /// <inheritdoc/>
        protected override void ReadInternal(
            XElement data)
        {
            if (data is null)
            {
                SetAuthData(null);
                return;
            }

            // A missing SiteContentUrl means no auth data, whatever the other elements hold.
            var siteContentUrl = XmlUtil.GetXElementValue(data, "SiteContentUrl", null);
            if (siteContentUrl == null)
            {
                SetAuthData(null);
                return;
            }

            // Other fields default to empty strings when absent.
            SetAuthData(new TableauAuthData(
                XmlUtil.GetXElementValue(data, "AuthToken", string.Empty),
                XmlUtil.GetXElementValue(data, "SiteId", string.Empty),
                siteContentUrl,
                XmlUtil.GetXElementValue(data, "UserId", string.Empty)));
        }

        /// <inheritdoc/>
        protected override MutableState CloneInternal()
        {
            var clone = new TableauServerMutableState();
            // SetAuthData never touches LastUpdated, so this copied time is the only one the clone
            // gets from here.
            clone.SetAuthData(AuthData?.Clone());
            clone.LastUpdated = LastUpdated;
            return clone;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="TableauServerMutableState"/> class from Tableau authentication data.
        /// </summary>
        /// <param name="authData">The Tableau authentication data.</param>
        /// <returns>The newly created mutable state.</returns>
        public static TableauServerMutableState FromAuthData(TableauAuthData authData)
        {
            if (authData is null)
            {
                throw new ArgumentNullException("authData");
            }

            var state = new TableauServerMutableState();
            state.SetAuthData(authData);

            return state;
        }
    }

    /// <summary>
    /// A mutable state that holds the data of a <see cref="TransientDataConnector"/> object.
    /// </summary>
    [MutableStateTypeId("transient")]
    public class TransientMutableState : MutableState
    {
        private object _payload;

        /// <summary>
        /// Constructs a <see cref="TransientMutableState"/> object.
        /// </summary>
        public TransientMutableState()
        {
        }

        /// <summary>
        /// Gets or sets the payload contained by this mutable state.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Note that the payload is not part of the XML serialization of this mutable state object. This means that
        /// this property makes sense only for in-memory orchestractions and connections.
        /// </para>
        /// </remarks>
        public object Payload
        {
            get
            {
                return _payload;
            }

            set
            {
                _payload = value;
            }
        }

        /// <inheritdoc/>
        protected override XElement SaveInternal(
            string name)
        {
            // The payload is never written. A state that is saved and read back therefore has a
            // null payload.
            return new XElement(name);
        }

        /// <inheritdoc/>
        protected override void ReadInternal(
            XElement data)
        {
        }

        /// <inheritdoc/>
        protected override MutableState CloneInternal()
        {
            // The payload reference is shared, not copied, so changes to a mutable payload are
            // seen through both states.
            var clone = new TransientMutableState
            {
                Payload = Payload,
                LastUpdated = LastUpdated,
            };

            return clone;
        }
    }
}
