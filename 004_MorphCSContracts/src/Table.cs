/*
 * Models one table as an ordered chain of actions, together with its position and size, a note,
 * result columns and an analysis view of charts and cross-tables. The first action is the table's
 * source and the last one supplies its output, so the source, output and validity properties read
 * from the two ends of Actions. Read restores the table from XML, and ReadReferences then resolves
 * references to tables that were not yet available during reading. Save writes the table back and
 * refreshes ResultColumns when this is its module's result table. GenerateDocumentation turns each
 * action into a numbered step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.CSContracts;


namespace Morph.CSContracts
{
	public class Table : ModelObject, IXmlPersistable
	{
		/// <summary>
		/// Chains to the named constructor with an empty name, so the default size,
		/// ActionCollection and AnalysisView are still set up; TableCollection.Read uses this
		/// constructor before Read fills in the name.
		/// </summary>
		public Table()
			: this(String.Empty)
		{ }

		public Table(String name)
		{
			Name = name;
			// These defaults apply to new tables only: Read overwrites Width and Height from the
			// stored attributes, and uses 0 rather than 500 and 300 when an attribute is missing.
			Width = 500;
			Height = 300;

            // Assigned through the property so that the view's Table back-reference points at this
            // table.
            AnalysisView = new AnalysisView();

			Actions = new ActionCollection(this);
		} //Table

		#region Name
		private String _name = String.Empty;

		public override String Name
		{
			get { return _name; }
			set { _name = value; }
		}
		#endregion

		#region Left

		private Double _left;

		public Double Left
		{
			get { return _left; }
			set { _left = value; }
		}
		#endregion

		#region Top

		private Double _top;

		public Double Top
		{
			get { return _top; }
			set { _top = value; }
		}
		#endregion

		#region Width

		private Double _width;

		public override Double Width
		{
			get { return _width; }
			set { _width = value; }
		}
		#endregion

		#region Height

		private Double _height;

		public override Double Height
		{
			get { return _height; }
			set { _height = value; }
		}
		#endregion

		#region State

		private TableState _state;

		public override TableState State
		{
			get { return _state; }
			set { _state = value; }
		}
		#endregion

		#region Note

		private String _note = String.Empty;

		public String Note
		{
			get { return _note; }
			set { _note = value; }
		}
		#endregion

		#region ResultColumns

		private ResultColumnCollection _resultColumns = new ResultColumnCollection();

		public ResultColumnCollection ResultColumns
		{
			get { return _resultColumns; }
			set { _resultColumns = value; }
		}
		#endregion

		#region Actions

		private ActionCollection _actions;

		public override ActionCollection Actions
		{
			get { return _actions; }
			set { _actions = value; }
		}
		#endregion

		#region ActiveAction
		private ActionBase _activeAction;

		public ActionBase ActiveAction
		{
			get { return _activeAction; }
			set { _activeAction = value; }
		}
		#endregion

		#region ActiveAnalysisObject
		private AnalysisObject _activeAnalysisObject;

		public AnalysisObject ActiveAnalysisObject
		{
			get { return _activeAnalysisObject; }
			set { _activeAnalysisObject = value; }
		}
		#endregion

		#region Group
		private Group _group;

		public Group Group
		{
			get { return _group; }
			set { _group = value; }
		}
		#endregion

		#region Output
		/// <summary>
		/// Builds a new wrapper on every access; the wrapper looks up the table's last action each
		/// time rather than holding a copy.
		/// </summary>
		public TableMetaDataset Output
		{
			get { return new TableMetaDataset(this); }
		}
		#endregion

		public Table SourceTable
		{
			get
			{
                return SourceAction?.FirstInput?.Table;
			}
		} //SourceTable

		public Int32 ActiveActionIndex
		{
			get
			{
				// Returns -1 when nothing is active; Save writes this index only when ActiveAction
				// is set, and Read maps it back into Actions.
				if (ActiveAction == null)
				{
					return -1;
				}

				return Actions.IndexOf(ActiveAction);
			} //get
		}  //ActiveActionIndex

		public Boolean IsOutputValid
		{
			get
			{
                // Only the last action's output decides; an empty or null action list counts as
                // invalid.
                return !CollectionUtil.IsListNullOrEmpty(Actions) && Actions[Actions.Count - 1].IsOutputValid;
			}
		} //IsOutputValid

        public Boolean IsSandbox
        {
            get
            {
                // False for an empty list, since FirstOrDefault yields null and null never passes
                // a type test.
                return SourceAction is SandboxAction;
            }
        }

        public ActionBase SourceAction
        {
            get
            {
                return Actions.FirstOrDefault();
            }
        }

		public ActionBase LastAction
		{
			get
			{
				return CollectionUtil.IsListNullOrEmpty(Actions)
					? null
					: Actions[Actions.Count - 1];
			}
		}
		public Boolean AllActionsCalculated
		{
			get
			{
				// All returns true on an empty sequence, so with no actions both
				// AllActionsCalculated and AllActionsUncalculated are true.
				return Actions.All(i => i.State == ActionState.Calculated);
			}
		}
		public Boolean AllActionsUncalculated
		{
			get
			{
				return Actions.All(i => i.State == ActionState.None);
			}
		}
		public IEnumerable<ActionBase> UncalculatedActions
		{
			get
			{
				return Actions.Where(a => a.State == ActionState.None);
			}
		}

		public Project Project
		{
			get
			{
				return Group?.Project;
			}
		} //Project

		public Module Module
		{
			get
			{
				return Group?.Module;
			}
		}

		private ActionBase _skippedAfter;

		/// <summary>
		/// Store the action that the table is skipped after.
		/// </summary>
		public ActionBase SkippedAfter
		{
			get { return this._skippedAfter; }
			set { this._skippedAfter = value; }
		}

		/// <summary>
		/// When true, the table is skipped at runtime.
		/// </summary>
		private Boolean _isSkipped;

		/// <summary>
		/// When true, the table is skipped at runtime.
		/// </summary>
		public Boolean IsSkipped
		{
			get
			{
				return _isSkipped;
			} //get
			set
			{
				// Assigning the same value returns early, so IsSkippedChanged is raised only on a
				// real change.
				if (_isSkipped == value)
				{
					return;
				} //if

				_isSkipped = value;

				OnIsSkippedChanged(EventArgs.Empty);
			} //set
		} //IsSkipped

		/// <summary>
		/// The analysis view, containing chart objects and cross-tables.
		/// </summary>
		private AnalysisView _analysisView;

		/// <summary>
		/// The analysis view, containing chart objects and cross-tables.
		/// </summary>
		public AnalysisView AnalysisView
		{
			get
			{
				return _analysisView;
			} //get
			set
			{
				_analysisView = value;

				// Null is accepted and stored; only a non-null view gets its Table set, and a view
				// that is replaced is not detached.
				if (_analysisView == null)
				{
					return;
				} //if

				_analysisView.Table = this;
			} //set
		} //AnalysisView

		/// <summary>
		/// Reads distant references, i.e. that would refer to a certain table, but cannot because at reading time, it is not available.
		/// </summary>
		public	void ReadReferences()
		{
			Actions.ReadReferences();
		}
		/// <summary>
		/// Load the actions of the this table, from the provided XML element.
		/// </summary>
		public void Read(XElement data)
		{
			Name = data.Attribute("Name").Value;
			// Positions and sizes round-trip as integers because Save casts them to Int32, so
			// fractions are lost; for example, a Left of 12.7 is saved as 12.
			Left = data.GetXAttributeIntValue("Left", 0);
			Top = data.GetXAttributeIntValue("Top", 0);
			Width = data.GetXAttributeIntValue("Width", 0);
			Height = data.GetXAttributeIntValue("Height", 0);

			// Only Minimized is persisted; any other State is saved as IsMinimized false and read
			// back as Normal.
			State = data.GetXAttributeBoolValue("IsMinimized", false) ? TableState.Minimized : TableState.Normal;

			this.Note = data.GetXAttributeValue("Note", true, false);
			
			// Actions must be loaded before the ActiveAction index below can be resolved against
			// them.
			Actions.Read(data.Element("Actions"));

			int activeActionIndex = data.GetXAttributeIntValue("ActiveAction", 0);

			// A stored index outside the loaded actions falls back to the first action, when there
			// is one.
			if (NumberUtil.IsBetween(activeActionIndex, 0, Actions.Count - 1))
			{
				ActiveAction = Actions[activeActionIndex];
			}
			else
			{
				if (Actions.Count > 0)
				{
					ActiveAction = Actions[0];
				} //if
			} //if

			// The active analysis object is resolved by name only after the view itself has been
			// read.
			if (data.Element("AnalysisView") != null)
			{
				AnalysisView.Read(data.Element("AnalysisView"), false);

				String activeAnalysisObjectName = data.GetXAttributeValue("ActiveAnalysisObject", true, false);

				if (!String.IsNullOrEmpty(activeAnalysisObjectName))
				{
					ActiveAnalysisObject = AnalysisView.AnalysisObjects.FindByKey(activeAnalysisObjectName);	
				} //if
			} //if

			ResultColumns.Read(data.Element("ResultColumns"));
		} //Read

		public XElement Save(String name)
		{
			XElement res = new XElement(name,
				XmlUtil.CreateAttribute("Name", Name),
				XmlUtil.CreateAttribute("Left", (Int32) Left),
				XmlUtil.CreateAttribute("Top", (Int32) Top),
				XmlUtil.CreateAttribute("Width", (Int32) Width),
				XmlUtil.CreateAttribute("Height", (Int32) Height),
				XmlUtil.CreateAttribute("IsMinimized", State == TableState.Minimized));

			XmlUtil.AddStringAttributeIfNotEmpty(res, "Note", Note, false);

			res.Add(Actions.Save("Actions"));

			if (ActiveAction != null)
			{
				res.Add(XmlUtil.CreateAttribute("ActiveAction", ActiveActionIndex));
			} //if

			// ViewMode is derived from the type of the active analysis object and defaults to
			// Table; Read does not load it back.
			var tableViewMode = TableViewMode.Table;

			if (AnalysisView != null)
			{
				res.Add(AnalysisView.Save("AnalysisView", false));

				if (ActiveAnalysisObject != null)
				{
					res.Add(XmlUtil.CreateAttribute("ActiveAnalysisObject", ActiveAnalysisObject.Name));

					if (ActiveAnalysisObject is AnalysisChart)
					{
						tableViewMode = TableViewMode.Chart;
					} //if
					else if (ActiveAnalysisObject is AnalysisCrossTable)
					{
						tableViewMode = TableViewMode.CrossTable;
					} //else if
				} //if
			} //if

			res.Add(XmlUtil.CreateAttribute("ViewMode", tableViewMode));

			// Group and its Module must be set at this point. Only the module's result table saves
			// columns. When the last action has valid output, the columns are rebuilt from its
			// first output's field names; otherwise the columns already held are kept. An empty
			// list is not written.
			if (Group.Module.ResultTable?.Value == this)
			{
				if (LastAction?.IsOutputValid ?? false)
				{
					ResultColumns.Clear();
					ResultColumns.AddRange(LastAction.FirstOutput.Dataset.FieldNames.Select(fieldName => new ResultColumn(fieldName)));
				} //if

				if (!CollectionUtil.IsListNullOrEmpty(ResultColumns))
				{
					res.Add(ResultColumns.Save("ResultColumns"));
				} //if
			} //if

			return res;
		} //Save

		public Table Clone()
		{
			// The copy carries only Name, the actions (re-owned by the copy) and a cloned analysis
			// view; position, size, note, state, group and the active selections keep the
			// constructor defaults.
			Table res = new Table();

			res.Name = Name;

			res.Actions = Actions.Clone(res);

            res.AnalysisView = AnalysisView.Clone();

			return res;
		} //Clone

		public override String ToString()
		{
			return Name;
		} //ToString

		public String GroupName
		{
			get
			{
				return (Group == null) ? String.Empty : Group.Name;
			}
		} //GroupName

		public String ObjectTypeName
		{
			get
			{
				if (ActiveAnalysisObject is AnalysisChart)
				{
					return "chart";
				} //if

				if (ActiveAnalysisObject is AnalysisCrossTable)
				{
					return "cross-table";
				} //if

				return "Table";
			} //get
		} //ObjectTypeName

		public String ObjectTypeDisplayName
		{
			get
			{
				if (ActiveAnalysisObject is AnalysisChart)
				{
					return "chart";
				} //if

				if (ActiveAnalysisObject is AnalysisCrossTable)
				{
					return "Cross-Table";
				} //if

				return "Table";
			} //get
		} //ObjectTypeDisplayName

		public String DisplayName
		{
			get
			{
				if (ActiveAnalysisObject == null)
				{
					return Name;
				} //if

				// For example, a table Sales with an active chart Trend gives "Sales - Trend".
				return Name + " - " + ActiveAnalysisObject.Name;
			} //get
		} //DisplayName

		public Section GenerateDocumentation(Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			var tableSection = new Section("table", "Table: " + Name);
			tableSection.Title.AddTableName(Name);

			if (!String.IsNullOrEmpty(Note))
			{
				tableSection.SetAnnotation(Note);
			} //if

			int stepNo = 0;

			foreach (var action in Actions)
			{
				var validationResult = action.ValidateProperties();

				Error[] errors = null;

				if (OptionExt.IsSome(validationResult))
				{
					// Errors deriving from ActionErrorBase are dropped, so only the remaining
					// property errors mark a step invalid; having no validation result at all also
					// counts as valid.
					errors = validationResult.Value.Where(error => !(error is ActionErrorBase)).ToArray();
				} //if

				var isValid = CollectionUtil.IsListNullOrEmpty(errors);

                var step = new Step(++stepNo, MorphUtil.IsPersistentlyDisabled(action.EnabledState), isValid);

                tableSection.Items.Add(step);

                if (isValid)
				{
					// An exception raised while documenting a valid action is recorded in that
					// action's step instead of aborting the whole section.
					try
					{
						action.GenerateDocumentation(step, appendices, sharedDataConnectors);
					}
					catch (Exception x)
					{
						action.GenerateDocumentation(step, x);
					} //catch
				} //if
				else
				{
					action.GenerateDocumentation(step, errors);
				} //if
				
				if (!String.IsNullOrEmpty(action.Note))
				{
					step.SetAnnotation(action.Note);
				} //if
			} //foreach

			return tableSection;
		}

		#region Events
		public event EventHandler IsSkippedChanged;

		protected virtual void OnIsSkippedChanged(EventArgs e)
		{
			IsSkippedChanged?.Invoke(this, e);
		} //OnIsSkippedChanged
		#endregion
	} //Table
}
