/*
 * Defines a hidden action that holds an optional data connector and a polymorphic payload, either
 * Salesforce or Sharepoint settings, stored as JSON inside the action's XML. Payload properties
 * raise PropertyChanged only on a real change, and the action raises it when the payload is
 * replaced. The JSON includes type names so the concrete payload class is restored, and a binder
 * rejects any type that does not derive from TestPayload. Clone and DeepEquals both work through a
 * JSON serialisation. Save writes the connector only when it is not empty and the payload only
 * when it is non-null, and Read accepts either one being absent.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using System.Linq;


namespace Morph.CSContracts.Actions
{
	[HiddenFeature]
	[Attributes.DisplayName("Test action B")]
	[HelpTopic("testb")]
	[MiniHelp("Test action B.")]
	[ActionCategory("Create", new string[] { "Generate" })]
	public class TestBAction : ActionBase, INotifyPropertyChanged, IActionWithDataConnector
	{
		#region Payloads

		// Base for the payload classes; it provides change notification and the JSON load, save,
		// copy and compare helpers that the subclasses inherit.
		public abstract class TestPayload : INotifyPropertyChanged
		{

			#region INotifyPropertyChanged

			public event PropertyChangedEventHandler PropertyChanged;

			protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			#endregion

			#region JSON Payloads Helpers

			/// <summary>
			/// One settings object is shared by LoadFrom, SaveTo, Clone and DeepEquals, so all four
			/// read and write the same type-tagged format.
			/// </summary>
			private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
			{
				// two classes (Sharepoint and Salesforce) that inherit from TestPayload use similar properties.
				// serializing JSON with type name handling, allows application to differ what is what when same (names) properties are present in both json and two local classes.
				TypeNameHandling = TypeNameHandling.All,
				SerializationBinder = new PayloadBinder()
			};

			private sealed class PayloadBinder : ISerializationBinder
			{
				private static readonly DefaultSerializationBinder DefaultBinder = new DefaultSerializationBinder();

				public Type BindToType(string assemblyName, string typeName)
				{
					// The default binder resolves the name first; the result is then checked
					// against TestPayload. For example, a type name resolving to System.String
					// throws JsonSerializationException.
					Type type = DefaultBinder.BindToType(assemblyName, typeName);
					if (!typeof(TestPayload).IsAssignableFrom(type))
						throw new JsonSerializationException("Unexpected payload type.");
					return type;
				}

				public void BindToName(Type serializedType, out string assemblyName, out string typeName)
				{
					// Outgoing type names are written exactly as the default binder produces them.
					DefaultBinder.BindToName(serializedType, out assemblyName, out typeName);
				}
			}
			
			public static TestPayload LoadFrom(XElement data)
			{
				// Looks for a child element named "TestPayload"; a missing or blank element gives
				// null, which leaves the action without a payload.
				var jsonElement = data.Element(nameof(TestPayload));
				if (jsonElement == null || string.IsNullOrWhiteSpace(jsonElement.Value))
					return null;
				
				// The as-cast turns a non-TestPayload result into null.
				return JsonConvert.DeserializeObject(jsonElement.Value, JsonSerializerSettings) as TestPayload;
			}
			public void SaveTo(XElement data)
			{
				// The JSON is stored as the element's text, so XML escaping is applied by
				// XElement.
				data.Add(new XElement(nameof(TestPayload)) { Value = JsonConvert.SerializeObject(this, Formatting.None, JsonSerializerSettings) });
			}
			
			public TestPayload Clone()
			{
				// Makes a deep copy through a JSON round trip; the embedded type name makes the
				// result the same subclass as this instance.
				var serializedPayload = JsonConvert.SerializeObject(this, JsonSerializerSettings);
				return JsonConvert.DeserializeObject<TestPayload>(serializedPayload, JsonSerializerSettings);
			} // method Clone

			public bool DeepEquals(object obj)
			{
				// A same-reference check returns early; otherwise the serialised JSON strings are
				// compared ordinally.
				if (ReferenceEquals(this, obj)) return true;
				if (obj == null) return false;

				// The JSON includes type names, so a Salesforce and a Sharepoint payload never
				// compare equal even when their shared property values match.
				var thisPayload = JsonConvert.SerializeObject(this, JsonSerializerSettings);
				var objPayload = JsonConvert.SerializeObject(obj, JsonSerializerSettings);
				
				return string.Equals(thisPayload, objPayload, StringComparison.Ordinal);
			}

			#endregion
		}

		public class Salesforce : TestPayload
		{
			/// <summary>
			/// Each access builds a new instance, so callers never share the defaults object.
			/// </summary>
			public static Salesforce Defaults => new()
			{
				IdFieldName = "SalesforceId",
				ObjectName = "DummySalesforceObject",
				SalesforceAction = SfAction.Insert

			};

			private string _objectName;
			private string _idFieldName;
			private SfAction _salesforceAction;


			#region Public Properties

			[JsonProperty]
			public string ObjectName
			{
				get => _objectName;
				set
				{
					// The equality guard suppresses PropertyChanged when the same value is
					// assigned again; the two setters below follow the same pattern.
					if (Equals(_objectName, value))
					{
						return;
					}
					_objectName = value;
					OnPropertyChanged(nameof(ObjectName));
				}
			}
			[JsonProperty]
			public string IdFieldName
			{
				get => _idFieldName;
				set
				{
					if (Equals(_idFieldName, value))
					{
						return;
					}
					_idFieldName = value;
					OnPropertyChanged(nameof(IdFieldName));
				}
			}

			[JsonProperty]
			public SfAction SalesforceAction
			{
				get => _salesforceAction;
				set
				{
					if (Equals(_salesforceAction, value))
					{
						return;
					}
					_salesforceAction = value;
					OnPropertyChanged(nameof(SalesforceAction));
				}

			}

			#endregion

			
			public enum SfAction
			{
				Insert,
				Update,
				Delete
			}
		}

		public class Sharepoint : TestPayload
		{
			private SpAction _action;
			private string _listName;
			private string _idColumnName;

			/// <summary>
			/// Declared as TestPayload; it gives a Sharepoint with all default values, so Action is
			/// ListImportWithId and RequiresIdColumn is false.
			/// </summary>
			public static TestPayload Defaults => new Sharepoint();

			#region Public Properties

			[JsonProperty]
			public SpAction Action
			{
				get => _action;
				set
				{
					if (Equals(_action, value)) { return; }
					_action = value;
					OnPropertyChanged(nameof(Action));
					// RequiresIdColumn is derived from Action, so listeners are told about it on
					// every Action change.
					OnPropertyChanged(nameof(RequiresIdColumn));
				}
			}

			/// <summary>
			/// For example, ListUpdateItems or ListDeleteItems give true, while ListTruncate,
			/// ListInsertItems and ListImportWithId give false.
			/// </summary>
			public bool RequiresIdColumn => _action == SpAction.ListDeleteItems || _action == SpAction.ListUpdateItems;

			[JsonProperty]
			public string ListName
			{
				get => _listName;
				set
				{
					if (Equals(_listName, value))
					{
						return;
					}
					_listName = value;
					OnPropertyChanged(nameof(ListName));
				}
			}

			[JsonProperty]
			public string IdColumnName
			{
				get => _idColumnName;
				set
				{
					if (Equals(_idColumnName, value))
					{
						return;
					}
					_idColumnName = value;
					OnPropertyChanged(nameof(IdColumnName));
				}
			}

			#endregion

			public enum SpAction
			{
				ListImportWithId,
				ListTruncate,
				ListInsertItems,
				ListUpdateItems,
				ListDeleteItems
			}
		}
		
		#endregion
		
		#region Fields
		
		private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
		// Null until a payload is assigned or read; Save and Clone both accept null.
		private TestPayload _payload;

		#endregion

		#region Constructors
		
		public TestBAction()
			: base(1, 1)
		{
			this.IsEdited = true;
		} // constructor

		#endregion

		#region Public Properties

		public TestPayload ActionPayload
		{
			get { return _payload; }
			set
			{
				// TestPayload does not override Equals, so this compares references; assigning an
				// equal but separate copy still raises PropertyChanged.
				if (Equals(value, _payload))
				{
					return;
				}
				_payload = value;
				OnPropertyChanged(nameof(ActionPayload));
			}
		}

		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return _dataConnectorDefinition; }
			set { _dataConnectorDefinition = value; }
		}
		
		/// <summary>
		/// Assigns a new reference to the same data connector.
		/// </summary>
		public void SetDataConnectorReference(string name, bool isShared)
		{
			this.DataConnectorDefinition.SetReference(name, isShared);
		}
		
		public DependencyKind DependencyKind => DependencyKind.Outbound;

		#endregion

		#region ActionBase Overrides

		public override string Description
		{
			get
			{
				return "Testing B...";
			}
		}

		public override bool CausesSideEffects => true;


		public override void ReadOverride(XElement data)
		{
			// The connector is read only when its element exists, which matches Save skipping an
			// empty definition.
			if (data.Element("DataConnectorDefinition") != null)
				this.DataConnectorDefinition.Read(data.Element("DataConnectorDefinition")!);
			
			// The payload is always replaced, and becomes null when the element is missing or
			// blank.
			ActionPayload = TestPayload.LoadFrom(data);

		} // method Read

		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			
			// An empty connector definition is left out of the XML.
			if (!DataConnectorDefinition.IsEmpty)
				res.Add(this.DataConnectorDefinition.Save("DataConnectorDefinition"));

			// A null payload writes nothing, and ReadOverride then restores null.
			ActionPayload?.SaveTo(res);

			return res;
		} // method Save

		public override ActionBase Clone()
		{
			TestBAction res = base.Clone<TestBAction>();

			res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
			// A null payload stays null; otherwise the copy is a separate object, so the setter on
			// res raises PropertyChanged.
			res.ActionPayload = this.ActionPayload?.Clone();
			
			return res;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText($"Testing B...");
		} // method GenerateDocumentation

		// Raised for changes to ActionPayload only; edits inside the payload raise the payload's
		// own event.
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	} // class TestBAction
} // Morph.CSContracts.Actions
