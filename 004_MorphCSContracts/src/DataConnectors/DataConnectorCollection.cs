using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.Contracts.Resources;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Connectors are keyed by Name. A null Project marks a shared collection, and InsertItem
    /// copies Project onto every connector that is added.
    /// </summary>
    public class DataConnectorCollection : KeyedCollection<string, DataConnectorBase>
    {
        private Project _project; // if null, this is a shared collection of data connectors

        /// <summary>
        /// Runtime-only credential capsule statuses. The design-time constructor leaves this
        /// empty; the executor hands in a guarded clone (<see cref="WithRuntimeGuard"/>) whose
        /// <see cref="FindByKey"/> fails fast for Capsule connectors without a valid capsule.
        /// </summary>
        private IReadOnlyDictionary<Guid, RuntimeConnectorCredentialStatus> _runtimeCredentialStatuses
            = EmptyRuntimeCredentialStatuses;

        /// <summary>
        /// Whether this collection carries runtime credential guarding (set only by
        /// <see cref="WithRuntimeGuard"/>'s clone) and therefore fail-fasts lookups of connectors
        /// whose Capsule credential were not supplied. Design-time/serialization clones
        /// (<see cref="Clone"/>) never guard.
        /// </summary>
        private bool _isGuarded;

        /// <summary>
        /// One empty dictionary instance is shared by every collection that has no runtime
        /// statuses, so RuntimeCredentialStatuses is never null.
        /// </summary>
        private static readonly IReadOnlyDictionary<Guid, RuntimeConnectorCredentialStatus> EmptyRuntimeCredentialStatuses
            = new Dictionary<Guid, RuntimeConnectorCredentialStatus>();

        public DataConnectorCollection() : base()
        {
        }

        /// <summary>
        /// Creates a data connector collection associated with a project.
        /// </summary>
        /// <param name="proj">Project that uses this collection. If null, the collection is used as shared data connectors.</param>
        public DataConnectorCollection(Project proj) : this()
        {
            Project = proj;
        }

        /// <summary>
        /// Creates a data connector collection from a number of specified data connectors.
        /// </summary>
        /// <param name="items">Data connectors to add to collection.</param>
        public DataConnectorCollection(IEnumerable<DataConnectorBase> items) : this()
        {
            // Each item goes through InsertItem, so a duplicate name throws. Each item's Project
            // is also set to this collection's Project, which is still null at this point.
            foreach (var item in items) Add(item);
        }

        /// <summary>
        /// Creates a data connector collection from a number of specified data connectors and runtime
        /// credential statuses (see <see cref="RuntimeConnectorCredentialStatus"/>).
        /// </summary>
        public DataConnectorCollection(IEnumerable<DataConnectorBase> items, IReadOnlyDictionary<Guid, RuntimeConnectorCredentialStatus> runtimeCredentialStatuses) : this(items)
        {
            // A null argument becomes the shared empty dictionary, which keeps the property
            // non-null for TryGetValue and Count.
            RuntimeCredentialStatuses = runtimeCredentialStatuses ?? EmptyRuntimeCredentialStatuses;
        }

        public Project Project
        {
            get { return _project; }
            private set { _project = value; }
        }

        /// <summary>
        /// Per-connector-id runtime credential status. Never null (see the field default above).
        /// </summary>
        public IReadOnlyDictionary<Guid, RuntimeConnectorCredentialStatus> RuntimeCredentialStatuses
        {
            get { return _runtimeCredentialStatuses; }
            private set { _runtimeCredentialStatuses = value; }
        }

        /// <summary>
        /// True only for clones produced by <see cref="WithRuntimeGuard"/>.
        /// </summary>
        public bool IsGuarded
        {
            get { return _isGuarded; }
        }

        public virtual bool KeyExists(string key)
        {
            // The null check comes first because KeyedCollection.Contains throws
            // ArgumentNullException on a null key.
            return key != null && Contains(key);
        }

        public virtual DataConnectorBase FindByKey(string key)
        {
            // A missing or null key yields null instead of throwing, as the indexer would.
            if (key == null || !Contains(key)) return null;
            DataConnectorBase connector = this[key];
            RuntimeConnectorCredentialStatus status;
            // Only guarded collections throw, and only for connectors that have a status entry
            // marked unavailable. Connectors with no entry resolve normally.
            if (IsGuarded
                && RuntimeCredentialStatuses.TryGetValue(connector.Id, out status)
                && !status.IsAvailable)
            {
                // Fail fast: a Capsule connector without a runtime-valid capsule must never be
                // resolved for execution (property access / read / write).
                throw new CredentialCapsuleUnavailableException(status);
            }
            return connector;
        }

        /// <summary>
        /// True unless this collection carries a runtime status marking the connector unusable.
        /// Components use it to drop unresolvable connectors from selectable lists without
        /// touching the stored project data.
        /// </summary>
        public bool IsRuntimeAvailable(DataConnectorBase connector)
        {
            RuntimeConnectorCredentialStatus status;
            // A null connector is reported as unavailable. A connector with no status entry counts
            // as available.
            return connector != null
                && (!RuntimeCredentialStatuses.TryGetValue(connector.Id, out status) || status.IsAvailable);
        }

        /// <summary>
        /// Returns a guarded runtime clone of this collection: same connectors, this collection's
        /// <see cref="RuntimeConnectorCredentialStatus"/> plugged in and <see cref="FindByKey"/>
        /// fail-fast enabled. An already guarded collection or one without statuses is returned unchanged.
        /// </summary>
        public DataConnectorCollection WithRuntimeGuard()
        {
            // Without statuses the guard could never fire, so no copy is made.
            if (IsGuarded || RuntimeCredentialStatuses.Count == 0) return this;
            // The copy holds the same connector instances and the same status dictionary
            // reference; only the guard flag differs.
            var guarded = new DataConnectorCollection(this, RuntimeCredentialStatuses);
            guarded._isGuarded = true;
            return guarded;
        }

        /// <summary>
        /// Returns null when the key is absent, but throws when the connector exists with a
        /// different type.
        /// </summary>
        public virtual T FindByKey<T>(string key) where T : DataConnectorBase
        {
            DataConnectorBase conn = FindByKey(key);
            if (conn == null) return null;
            T typedConn = conn as T;
            if (typedConn != null) return typedConn;
            throw new Exception(TxtResources.data_connector_ + key + TxtResources.is_not_of_the_specified_type);
        }

        /// <summary>
        /// Unlike FindByKey&lt;T&gt;, an absent key throws here.
        /// </summary>
        public virtual T GetByKey<T>(string key) where T : DataConnectorBase
        {
            T dataConnector = FindByKey<T>(key);
            if (dataConnector == null)
            {
                throw new Exception(TxtResources.data_connector_ + key + TxtResources.does_not_exist_in_this_collection);
            }
            return dataConnector;
        }

        public virtual IEnumerable<string> Names
        {
            get { return this.Select(c => c.Name); }
        }
        /// <summary>
        /// Ordinal, case-sensitive match on the class name string.
        /// </summary>
        public virtual IEnumerable<DataConnectorBase> OfClass(string className)
        {
            return this.Where(dc => dc.Class == className);
        }

        /// <summary>
        /// Includes subclasses of t. OfExactType and OfExactTypes match the runtime type only.
        /// </summary>
        public IEnumerable<DataConnectorBase> OfType(Type t)
        {
            return this.Where(c => t.IsInstanceOfType(c));
        }

        public IEnumerable<DataConnectorBase> OfExactType(Type t)
        {
            return this.Where(c => c.GetType() == t);
        }

        public IEnumerable<DataConnectorBase> OfExactTypes(Type[] types)
        {
            return this.Where(c => types.Contains(c.GetType()));
        }

        /// <summary>
        /// Reads a data connector collection from XML.
        /// </summary>
        public void Read(XElement data)
        {
            foreach (XElement elem in data.Elements())
            {
                // The element name selects the concrete connector type, and Save writes the
                // runtime type name as that element name. Items are appended to the current
                // contents, so a name already present throws.
                DataConnectorBase dataConn = DataConnectorBase.Create(elem.Name.ToString(), Guid.Empty);
                dataConn.Read(elem);
                this.Add(dataConn);
            }
        }

        /// <summary>
        /// Saves a data connector collection to XML.
        /// </summary>
        public XElement Save(string name)
        {
            XElement elem = new XElement(name);
            foreach (DataConnectorBase dataConn in this)
            {
                // Naming the element after the runtime type is what lets Read recreate the same
                // connector class.
                elem.Add(dataConn.Save(dataConn.GetType().Name));
            }
            return elem;
        }

        protected override string GetKeyForItem(DataConnectorBase item)
        {
            // The lookup key is taken when the item is inserted. Renaming a connector in place
            // without Update leaves its stored key stale.
            return item.Name;
        }

        /// <summary>
        /// Inserts an item in the collection at the specified index.
        /// </summary>
        /// <param name="index">The index position at which the item has to be inserted.</param>
        /// <param name="item">The item to insert into the collection.</param>
        protected override void InsertItem(int index, DataConnectorBase item)
        {
            // Names must be unique across the collection, and a null name is treated as not yet
            // present.
            if (KeyExists(item.Name))
            {
                throw new Exception(TxtResources.data_connector_name_must_be_unique_);
            }

            item.Project = Project; // take note: setting project for this data connector

            base.InsertItem(index, item);
        }

        public virtual void Update(string oldName, DataConnectorBase item)
        {
            // Keeping the same name skips the uniqueness check, because the old entry is removed
            // before Add.
            if (oldName != item.Name)
            {
                if (KeyExists(item.Name))
                {
                    throw new Exception(TxtResources.data_connector_name_must_be_unique_);
                }
            }

            // The old entry must be gone before Add, otherwise InsertItem would reject an
            // unchanged name as a duplicate.
            if (this[oldName] != null) Remove(oldName);

            ReflectionUtil.InvokePrivateInstanceMethod(this, TxtResources._SendReset, this.GetType().BaseType, new object[] { oldName });
            Add(item);
        }

        /// <summary>
        /// Connectors are cloned one by one and the status dictionary is passed by reference. The
        /// constructor never sets the guard flag.
        /// </summary>
        public virtual DataConnectorCollection Clone()
        {
            // A clone never carries the fail-fast guard: it is a design/serialization vehicle.
            var clone = new DataConnectorCollection(Project) { RuntimeCredentialStatuses = RuntimeCredentialStatuses };
            foreach (var c in this) clone.Add(c.Clone());
            return clone;
        }

        public bool IsShared
        {
            get { return Project == null; }
        }

        public virtual Section GenerateDocumentation(Project proj)
        {
            var sec = new Section((IsShared ? TxtResources.shared_data_connectors_ : TxtResources.embedded_data_connectors_) + TxtResources.data_connectors_title, null);

            DataConnectorBase dc;

            IEnumerable<DataConnectorBase> dataConnCollection = null;

            if (IsShared)
            {
                // Deduplicates connectors that are referenced by several actions, using the
                // connectors' own equality.
                var sharedDcNamesToDoc = new HashSet<DataConnectorBase>();
                dataConnCollection = new List<DataConnectorBase>();

                foreach (var action in proj.AllActions.Where(a => a is IActionWithDataConnector))
                {
                    var actionWithDataConnector = (IActionWithDataConnector)action;
                    if (actionWithDataConnector.DataConnectorDefinition != null && !actionWithDataConnector.DataConnectorDefinition.IsEmpty && actionWithDataConnector.DataConnectorDefinition.IsShared)
                    {
                        dc = null;
                        try
                        {
                            // The shared lookup uses this collection, the embedded lookup uses the
                            // project's collection, and parameters come from the action's module.
                            dc = actionWithDataConnector.DataConnectorDefinition.GetDataConnector(this, proj.DataConnectors, action.Module.Parameters);
                        }
                        catch (Exception ex)
                        {
                            // A connector that cannot be resolved is documented as a
                            // NullDataConnector carrying the error message, so one bad reference
                            // does not abort the whole section.
                            dc = new NullDataConnector(actionWithDataConnector.DataConnectorDefinition.Name, ex.Message);
                        }

                        // Only connectors reporting IsShared are documented in the shared section.
                        if (dc != null && dc.IsShared)
                        {
                            if (!sharedDcNamesToDoc.Contains(dc)) sharedDcNamesToDoc.Add(dc);
                        }
                    }
                }

                dataConnCollection = sharedDcNamesToDoc;
            }
            else
            {
                dataConnCollection = this;
            }

            // The shared variant counts only connectors used by actions, so it can be empty even
            // when this collection is not.
            if (!dataConnCollection.Any())
            {
                if (IsShared)
                {

                    sec.AddParagraph(TxtResources.no_shared_data_connectors_found_in_the_project_);
                }
                else
                {
                    sec.AddParagraph(TxtResources.no_embedded_data_connectors_found_in_the_project_);
                }
            }
            else
            {
                if (IsShared)
                {
                    sec.AddParagraph(TxtResources.the_following_data_connectors_are_defined_in_the_project_________but_are_only_shown_if_used_within_an_action_);
                }
                else
                {
                    sec.AddParagraph(TxtResources.the_following_data_connectors_are_defined_in_the_project_);
                }

                var name = IsShared ? TxtResources.shared_data_connector_ : TxtResources.embedded_data_connector_;

                int index = 1;
                // Sorted by name, with subsections numbered from 1 in that order.
                foreach (var dataConn in dataConnCollection.OrderBy(dc_ => dc_.Name))
                {
                    var subSec = new Subsection(index++, name + TxtResources._space + dataConn.Name);
                    sec.Items.Add(subSec);
                    dataConn.GenerateDocumentation(subSec);
                }
            }
            return sec;
        }
    }
}
