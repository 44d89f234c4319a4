/*
 * Edits a list of column mappings, each a NamePair whose Name1 is a source column and Name2 a
 * target column, shown as rows in PairList. Column choices come from a calculated meta dataset's
 * field names when there is one, and otherwise from the column lists set directly; the combo boxes
 * of each row are filled once WPF has generated the row containers. Every setter that changes the
 * pairs or the column choices re-evaluates the add button, which stays enabled only while more
 * pairs can fit. Adding, removing or reselecting a row raises MappingChanged, and ValidateMappings
 * checks the rows before the mapping is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.Actions;
using Morph.CSContracts.Util;
using System.Windows;
using System.Collections.Specialized;
using Morph;
using Morph.CSContracts;
using Morph.Controls;

namespace Views
{
	/// <summary>
	/// Interaction logic for MappingGrid.xaml
	/// </summary>
	internal sealed partial class MappingGrid : UserControl
	{
		public MappingGrid()
		{
			this.InitializeComponent();

			// To set up ability to automatically select proper combo box
			this.PairList.ItemContainerGenerator.StatusChanged += PairList_ContainersGenerated;


			// Determine if the mapping rows have changed.  If the input datasets
			// have changed we don't really have a way to know unfortunately
			((INotifyCollectionChanged)this.PairList.Items).CollectionChanged += delegate (object e, NotifyCollectionChangedEventArgs v)
			{
				// Only Add and Remove are handled; other actions, such as the Reset from replacing
				// ItemsSource, are skipped, so SetPairs refreshes the button itself.
				if (HelperUtil.IsOneOf(v.Action, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove))
				{
					RefreshAddButtonState();
				}
			};
		}

		/// <summary>
		/// Optional; when null, adding or removing rows skips the resize.
		/// </summary>
		private ActionContainer _hostPanel;
		public ActionContainer GetHostPanel()
		{
			return _hostPanel;
		}

		public void SetHostPanel(ActionContainer value)
		{
			_hostPanel = value;
		}

		/// <summary>
		/// Fills the column combo boxes of every row once the
		/// row containers have been generated.
		/// </summary>
		void PairList_ContainersGenerated(object sender, EventArgs e)
		{
			// StatusChanged fires for every generator status change, but rows can be searched only
			// once the containers exist.
			if (this.PairList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				foreach (NamePair np in this.PairList.Items)
				{
					MissableComboBox mcb1 = WpfUtil.FindItemControl<MissableComboBox>(this.PairList, np, "idOutColInputColumn", true);
					if (!CollectionUtil.IsListNullOrEmpty(GetSourceNames()))
					{
						mcb1.Initialize(this.GetSourceNames(), np.Name1);
					}
					else
					{
						// With no source names the combo gets a one-item list holding the current
						// value, so a pair with Name1 "Id" still shows "Id" as selected.
						mcb1.Initialize(new string[] { np.Name1 }, np.Name1);
					}

					MissableComboBox mcb2 = WpfUtil.FindItemControl<MissableComboBox>(this.PairList, np, "idOutColInputColumn2", true);
					if (!CollectionUtil.IsListNullOrEmpty(GetTargetNames()))
					{
						mcb2.Initialize(this.GetTargetNames(), np.Name2);
					}
					else
					{
						mcb2.Initialize(new string[] { np.Name2 }, np.Name2);
					}
				}
			}
		}

		public void RefreshAddButtonState()
		{
			// Setup add button
			if (GetPairs() != null && // there is a mapping collection
				!CollectionUtil.IsListNullOrEmpty(GetSourceNames()) && // and datasets with things in them
				!CollectionUtil.IsListNullOrEmpty(GetTargetNames()) &&
				GetPairs().Count < Math.Min(GetSourceNames().Count(), GetTargetNames().Count())) // and there's space for mappings
            {
				// For example, with 3 source names, 5 target names and 2 pairs, 2 < min(3, 5)
				// enables the button; a third pair disables it, as does a null pair collection or
				// an empty name list.
				this.AddPairButton.IsEnabled = true;
            }
			else
			{
				this.AddPairButton.IsEnabled = false;
			}
		}

        public MetaDataset GetSourceMetaDataset()
        {
            return _sourceMetaDataset;
        }

        public void SetSourceMetaDataset(MetaDataset value)
        {
            _sourceMetaDataset = value;
            RefreshAddButtonState();
        }

        public MetaDataset GetTargetMetaDataset()
        {
            return _targetMetaDataset;
        }

        public void SetTargetMetaDataset(MetaDataset value)
        {
            _targetMetaDataset = value;
            RefreshAddButtonState();
        }

		public string GetSourceName()
        {
            return _sourceName;
        }

		public void SetSourceName(string value)
        {
            _sourceName = value;
			// Only the label is abbreviated, to the limit of 20 passed here; the field keeps the
			// full name, and the add button does not depend on it.
			this.SourceNameLabel.Text = StringUtil.AbbreviateWithEllipsis(_sourceName, 20);
        }

		public List<string> GetSourceColumns()
		{
			return _sourceColumns;
		}

		public void SetSourceColumns(List<string> value)
		{
			_sourceColumns = value;
			RefreshAddButtonState();
		}

		public List<string> GetTargetColumns()
		{
			return _targetColumns;
		}

		public void SetTargetColumns(List<string> value)
		{
			_targetColumns = value;
			RefreshAddButtonState();
		}

		public List<string> GetSourceNames()
		{
			// Field names of a calculated dataset take precedence and come back as a new list on
			// each call; otherwise the stored column list itself is returned, and it may be null.
			if (MetaDataset.IsCalculated(_sourceMetaDataset))
			{
				return _sourceMetaDataset.Dataset.FieldNames.ToList();
			}
			else
			{
				return _sourceColumns;
			}
		}

		public List<string> GetTargetNames()
		{
			if (MetaDataset.IsCalculated(_targetMetaDataset))
			{
				return _targetMetaDataset.Dataset.FieldNames.ToList();
			}
			else
			{
				return _targetColumns;
			}
		}

        public void AutoMatchColumns()
        {
            if (CollectionUtil.IsListNullOrEmpty(GetSourceNames())
                || CollectionUtil.IsListNullOrEmpty(GetTargetNames()))
            {
                // With either side empty or null the existing pairs are kept.
                return;
            }

            this.SetPairs(MorphUtil.InitializeMatchingColumns(GetSourceNames(), GetTargetNames()));
            RefreshAddButtonState();
        }

        public bool ValidateMappings()
        {
            // A null or empty pair collection fails before any row is checked, with focus moved to
            // the add button.
            if (CollectionUtil.IsListNullOrEmpty(this.GetPairs()))
            {
                this.AddPairButton.Focus();
                MessageService.ShowError(Strings.MustSupplyAtLeastOneMappingError, null);
                return false;
            }

            foreach (NamePair np in this.PairList.Items)
            {
                if (string.IsNullOrWhiteSpace(np.Name1))
                {
                    ItemHighlighter.Highlight(this.PairList, np, "idOutColInputColumn");
                    MessageService.ShowError(Strings.MustSupplyInColumnError, null);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(np.Name2))
                {
                    ItemHighlighter.Highlight(this.PairList, np, "idOutColInputColumn2");
                    MessageService.ShowError(Strings.MustSupplyInColumnError2, null);
                    return false;
                }

                // These checks over all pairs run inside the row loop, after the blank checks for
                // the current row; the lambda maps a source column name to the combo of the first
                // pair holding it, so duplicate names resolve to the earliest row.
                if (!ValidationHelper.ValidateAll(this.GetPairs().Select(by => by.Name1), item =>
                    {
                        NamePair np2 = this.GetPairs().First(by => by.Name1 == item);
                        return WpfUtil.FindItemControl<MissableComboBox>(this.PairList, np2, "idOutColInputColumn", false);
                    }, Strings.ReferencedColumnCantBeFound, null))
                {
                    return false;
                }

                if (!ValidationHelper.ValidateAll(this.GetPairs().Select(by => by.Name2), this.GetControlContainerForReferencedColumn, Strings.ReferencedColumnCantBeFound, null))
                {
                    return false;
                }
            }

            return true;
        }

        private Control GetControlContainerForReferencedColumn(string item)
        {
            // The item always comes from a pair's Name2, so First finds a match; duplicates
            // resolve to the first row.
            NamePair np2 = this.GetPairs().First(by => (by.Name2 == item));
            return WpfUtil.FindItemControl<MissableComboBox>(this.PairList, np2, "idOutColInputColumn2", false);
        }

        public NamePairCollection GetPairs()
        {
            // Returns null before any pairs are set.
            return (NamePairCollection)this.PairList.ItemsSource;
        }

        public void SetPairs(NamePairCollection value)
        {
            // Use binding machinery on the ItemsSource
            // this allows the mappings grid to 
            // remain updated.
            this.PairList.ItemsSource = null;
            // Clearing ItemsSource first forces the rows to regenerate even when the same
            // collection instance is passed again, which in turn refills the combo boxes through
            // PairList_ContainersGenerated.
            this.PairList.ItemsSource = value;
            RefreshAddButtonState();
        }

		private void missableComboBox1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			RaiseMappingChanged(System.EventArgs.Empty);
		}

		private void missableComboBox2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			RaiseMappingChanged(System.EventArgs.Empty);
		}

		/// <summary>
		/// This adds a new row to the mapping grid
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void addButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            // GetPairs is non-null here whenever the button is enabled, since
            // RefreshAddButtonState disables it for a null collection.
            this.GetPairs().Add(new NamePair());
            RaiseMappingChanged(System.EventArgs.Empty);
			if (GetHostPanel() != null)
			{
				GetHostPanel().Resize();
			}
        }

		/// <summary>
		/// This removes rows
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void removeButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			ImageButton b = ((ImageButton)(sender));
			// Each row's remove button carries that row's NamePair in its Tag.
			this.GetPairs().Remove((NamePair)(b.Tag));

			// Raise mapping event since the # of mappings has changed
			RaiseMappingChanged(System.EventArgs.Empty);

			if (GetHostPanel() != null)
			{
				GetHostPanel().Resize();
			}
		}

		#region Fields

		private MetaDataset _sourceMetaDataset;
		private MetaDataset _targetMetaDataset;
		private string _sourceName;
		private List<string> _sourceColumns = null;
		private List<string> _targetColumns = null;

		#endregion

		#region Events

		/// <summary>
		/// Subscribers are managed through AddMappingChanged and RemoveMappingChanged rather than a
		/// public event.
		/// </summary>
		private System.EventHandler _mappingChanged;

		public void AddMappingChanged(System.EventHandler value)
		{
			_mappingChanged += value;
		}

		public void RemoveMappingChanged(System.EventHandler value)
		{
			_mappingChanged -= value;
		}

		private void RaiseMappingChanged(System.EventArgs e)
		{
			_mappingChanged?.Invoke(this, e);
		}

		#endregion
	}
}
