/*
 * Edits a facet that filters a column by text length. BindAsync binds the base, creates a length
 * facet view through the dataset service when none is passed in, and then binds Model to that view
 * along with the column and presentation settings. Most queries and actions are passed on to
 * Model. The status banner shows either the current selection summary or the total character
 * count. Events from the child controls are raised again through the base class's On* methods, and
 * Refresh queues a reload on the UI thread.
 */
using System;
using System.Threading.Tasks;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Localization;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for TextLengthFacetEditor.xaml
    /// </summary>
    internal sealed partial class TextLengthFacetEditor : FacetColumnControl
    {
        public TextLengthFacetEditor()
        {
            InitializeComponent();
        }

        //PROPERTIES
        public new TextLengthFacetView GetFacetView()
        {
            return (TextLengthFacetView)base.GetFacetView();
        }

        //***************  METHODS  ***********************************

        public override async Task BindAsync(string datasetId, int fromLength, MetaColumn metaColumn,
            FacetViewBase facetViewBase, FacetPresentationInfo facetPresentationInfo, DatasetFacetService datasetFacetService)
        {
            await base.BindAsync(datasetId, fromLength, metaColumn, facetViewBase, facetPresentationInfo, datasetFacetService);

            if (facetViewBase == null)
            {
                // Runs before the await, so Model's enabled state follows whatever view the base
                // holds while the new view is being created.
                UpdateEnabledState();
                // The view is built starting from fromLength, and it must be stored before
                // Model.Bind reads it through GetFacetView below.
                this.SetFacetView(await this.GetDatasetService().CreateTextLengthFacetViewAsync(fromLength));
            }

            // Runs again so the controls are enabled once a view is present, whether it was passed
            // in or just created.
            this.UpdateEnabledState();

            //Update details
            this.Model.Bind(this.GetFacetView(), metaColumn);
            this.SetDefaultPresentationInfo(facetPresentationInfo);
            this.UpdateUI();//This will update controls regarding clear filter and updated count
        }

        public override void Apply()
        {
            this.Model.RefreshGrid();
            this.UpdateUI();
        }

        public override void OnActivated()
        {
            base.OnActivated();
            this.Model.ClearGrid();
        }

        public override void Refresh()
        {
            // BeginInvoke only queues the reload, so Refresh returns before Model has refreshed or
            // the status has changed.
            this.Dispatcher.BeginInvoke(new Action(this.RefreshFacetList));
        }

        public override bool CanApply()
        {
            return this.Model.IsFiltered();
        }

        public override bool IsFiltered()
        {
            // Both IsFiltered and HasSelection feed the Status banner in UpdateUI as its first two
            // arguments.
            return this.Model.HasAppliedSelection();
        }

        public override bool HasSelection()
        {
            return this.Model.HasChanges();
        }

        public override string GetTitle()
        {
            // The "_n_ characters" template is used for the title, while UpdateUI passes just
            // "characters" for the banner.
            string currentFacetValuesText = this.Model.FormatSelectionSummary("_n_ characters");
            if (!string.IsNullOrEmpty(currentFacetValuesText))
            {
                return currentFacetValuesText;
            }
            else
            {
                return "{No length was selected}";
            }
        }
        #region Private methods

        /// <summary>
        /// Shows the selection summary, or the total number of characters such as '119 chars', in the status banner.
        /// </summary>
        private void UpdateUI()
        {
            // When there is no view, or it is invalid or still updating, the banner keeps its
            // previous message.
            if (base.GetFacetView() != null && !base.GetFacetView().IsInvalid && !base.GetFacetView().IsUpdating)
            {
                if (this.IsFiltered())
                {
                    this.Status.ShowMessage(this.IsFiltered(), this.HasSelection(), this.Model.FormatSelectionSummary("characters"), null);
                }
                else
                {
                    // The total is Length minus one, clamped at zero. A Length of 50 shows "49
                    // chars", and a Length of 0 gives -1, which shows "0 chars".
                    int total = this.GetFacetView().Length - 1;
                    if (total < 0) { total = 0; }
                    string totalText = string.Format(Localizer.Localize("{0} chars"), total.ToString());
                    this.Status.ShowMessage(this.IsFiltered(), this.HasSelection(), totalText, null);
                }
            }
        }

        private void UpdateEnabledState()
        {
            WpfUtil.EnableControls(base.GetFacetView() != null, this.Model);
        }

        //**********************  EVENT CALLBACKS   ********************
        private void FacetListUserControlFacetViewChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void FacetListUserControlExpanded(object sender, EventArgs e)
        {
            OnExpanded(e);
        }

        private void FacetListUserControlSaved(object sender, EventArgs e)
        {
            // Saved is raised first and Collapsed second, so Saved listeners see the editor before
            // it collapses.
            OnSaved(e);
            OnCollapsed(e);
        }
        
        private void FacetViewUserControlListFacetViewChanged(object sender, EventArgs e)
        {
            OnValueChanged(e);
        }

        private void FacetListUserControlSelectionChanged(object sender, EventArgs e)
        {
            OnSelectionChanged(e);
        }
        /// <summary>
        /// Forward the event somewhere else
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FacetListUserControlClearSelectedButtonClick(object sender, EventArgs e)
        {
            // Raises the event with EventArgs.Empty instead of the incoming event arguments.
            OnClearSelectionButtonClick(EventArgs.Empty);
        }
        #endregion
        public override FacetPresentationInfo GetDefaultPresentationInfo()
        {
            return this.Model.GetPresentationInfo();
        }

        public override void SetDefaultPresentationInfo(FacetPresentationInfo presentationInfo)
        {
            this.Model.ApplyPresentationInfo(presentationInfo);
        }

        public override MetaColumn GetMetaColumn()
        {
            return base.GetMetaColumn();
        }

        public override void SetMetaColumn(MetaColumn metaColumn)
        {
            base.SetMetaColumn(metaColumn);
            this.Model.SetMetaColumn(metaColumn);
        }

        public override bool IsEnabled()
        {
            return this.Model.HasSelection();
        }

        public override void CopySelectedCells()
        {
            this.Model.ShowSelectedCells();
        }

        private void RefreshFacetList()
        {
            // Reloads Model first so that UpdateUI reads the refreshed state.
            this.Model.Refresh();
            this.UpdateUI();
        }
    }
}
