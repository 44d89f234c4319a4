namespace Morph.Filters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using Microsoft.FSharp.Core;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Facets;
    using Morph.CSContracts.Filters;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Wpf.Common.Utils;
    using Views;
    using WpfUtil = Morph.Wpf.Common.Utils.WpfUtil;

    /// <summary>
    /// Interaction logic for FilterControl.xaml
    /// </summary>
    internal partial class FilterControl : UserControl
    {
        #region Private variables

        private DatasetFacetService _facetService = null!;

        private FacetColumnControl? _facetControl = null;

        private bool _isSelected = false;

        private FilterControlState _state;
        private CancellationTokenSource? _ctsProgress = null;

        private Point? _ptStartResize = null;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the MetaColumn.
        /// </summary>
        public MetaColumn? MetaColumn { get; set; } = null;

        /// <summary>
        /// Gets the ColumnName.
        /// </summary>
        public string ColumnName { get; private set; } = string.Empty;

        /// <summary>
        /// Gets the ColumnIndex.
        /// </summary>
        public int ColumnIndex { get; set; } = -1;

        /// <summary>
        /// Gets the unique id of this facet.
        /// </summary>
        public Guid Id { get; private set; } = Guid.NewGuid();

        #endregion

        #region Events

        /// <summary>Occurs when [remove request].</summary>
        public event EventHandler? RemoveRequest;
        /// <summary>Occurs when [select request].</summary>
        public event EventHandler? SelectRequest;
        /// <summary>Occurs when [drag request].</summary>
        public event EventHandler? DragRequest;
        /// <summary>Occurs when [apply request].</summary>
        public event EventHandler? ApplyRequest;
        /// <summary>Occurs when [revert request].</summary>
        public event EventHandler? RevertRequest;
        /// <summary>Occurs when [reset request].</summary>
        public event EventHandler? ResetRequest;
        /// <summary>Occurs when [property changed].</summary>
        public event EventHandler? PropertyChanged;
        /// <summary>Occurs when [resized].</summary>
        public event EventHandler? Resized;
        /// <summary>Occurs when [facet removed].</summary>
        public event ObjectEventHandler<FacetViewBase>? FacetRemoved;

        /// <summary>
        /// Raises the <see cref="RemoveRequest" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void OnRemoveRequest(EventArgs e)
        {
            this.RemoveRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="SelectRequest" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void OnSelectRequest(EventArgs e)
        {
            this.SelectRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="DragRequest" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void OnDragRequest(EventArgs e)
        {
            this.DragRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ApplyRequest" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void OnApplyRequest(EventArgs e)
        {
            this.ApplyRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="RevertRequest" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void OnRevertRequest(EventArgs e)
        {
            this.RevertRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ResetRequest" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void OnResetRequest(EventArgs e)
        {
            this.ResetRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void OnPropertyChanged(EventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="Resized"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void OnResized(EventArgs e)
        {
            this.Resized?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="FacetRemoved"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void OnFacetRemoved(ObjectEventArgs<FacetViewBase> e)
        {
            this.FacetRemoved?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="FacetRemoved"/> event.
        /// </summary>
        /// <param name="facet">The removed facet.</param>
        protected virtual void OnFacetRemoved(FacetViewBase facet)
        {
            this.OnFacetRemoved(new ObjectEventArgs<FacetViewBase>(facet));
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterControl" /> class.
        /// </summary>
        public FilterControl()
        {
            this.InitializeComponent();
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Clicking anywhere in an unselected filter asks the owner to select it. It is raised
            // in the preview pass, before child controls handle the click.
            if (!this.IsSelected)
                this.OnSelectRequest(EventArgs.Empty);

            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Initializes the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="args">(optional) The facet type provider.</param>
        public async Task Initialize(Filter? filter, FacetTypeProvider? args, Dataset? ds, DatasetFacetService facetService)
        {
            this._facetService = facetService;

            // With a null filter, the facet service is still stored but ColumnName and the editor
            // stay as they were.
            if (filter == null)
            {
                this.Clear();
                return;
            }

            this.ColumnName = filter.ColumnName;
            this.titleBar.Title = this.ColumnName;

            // initialize facet control
            FSharpOption<int>? indexOpt = ds?.FindFieldIndex(this.ColumnName);
            // A missing dataset gives a null option and a missing column gives None. Either way
            // the control is marked Invalid, with ColumnIndex -1 and no MetaColumn.
            if (!indexOpt.IsNone())
            {
                var field = ds!.Fields[indexOpt.Value];
                this.MetaColumn = field.MetaColumn;
                this.ColumnIndex = indexOpt.Value;

                this.SetDataset(ds);
            }
            else
            {
                this.MakeUnavailable();
            }

            // The editor is created even when the column is unavailable, so its type and settings
            // stay available for GetFilter.
            await this.CreateFacetControl(args);

            // An unavailable column stays Invalid. Only a valid column moves to Calculated, which
            // shows the editor.
            if (!this.IsInvalid)
                State = FilterControlState.Calculated;
        }

        /// <summary>
        /// Sets the dataset.
        /// </summary>
        /// <param name="ds">The ds.</param>
        public void SetDataset(Dataset? ds)
        {
            if (ds != null)
            {
                var indexOpt = ds?.FindFieldIndex(ColumnName);
                if (!indexOpt.IsNone())
                {
                    this.ColumnIndex = indexOpt.Value;
                    this.MetaColumn = ds.Fields[this.ColumnIndex].MetaColumn;

                    if (this._facetControl != null)
                    {
                        this._facetControl.SetMetaColumn(this.MetaColumn);
                        this._facetControl.Apply();
                    }
                }
                else
                {
                    this.MakeUnavailable();
                }
            }
            else
            {
                this.MakeUnavailable();
            }
        }

        public void Update()
        {
            this._facetControl?.Refresh();
        }

        private void MakeUnavailable()
        {
            State = FilterControlState.Invalid;
            this.ColumnIndex = -1;
            this.MetaColumn = null;
            this._facetControl?.OnActivated();
        }

        public void Clear()
        {
            if (State == FilterControlState.Calculated)
                this._facetControl?.OnActivated();
        }

        /// <summary>
        /// Only the text facet editor supports select operations. Select quietly does nothing for
        /// other editor types.
        /// </summary>
        public bool CanSelect => this._facetControl is FacetFilterView;

        public void Select(SelectOperation op)
        {
            if (this._facetControl is FacetFilterView smartFacet)
                smartFacet.ApplySelectOperation(op);
        }

        /// <summary>
        /// The control counts as invalid when its facet view reports invalid or no column index was
        /// resolved. -1 marks "no column" throughout this class.
        /// </summary>
        public bool IsInvalid => this._facetControl?.GetFacetView().IsInvalid == true || ColumnIndex == -1;

        public bool HasChanges => this._facetControl?.HasSelection() == true;
        public bool HasSelection => this._facetControl?.IsFiltered() == true;
        public bool CanAddAction => this._facetControl?.CanApply() == true;

        public List<ActionBase> ToActions()
        {
            return this.FacetView.CreateConverter().ToActions().ToList();
        }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        /// <returns>Filter.</returns>
        public Filter GetFilter(bool withValues)
        {
            FacetSavedStateBase? view = null;

            if (this.FacetView != null)
            {
                // The saved facet state takes the column name from this control, so the state
                // follows the column it is shown on.
                view = this.FacetView.SerializeFacetState(withValues);

                if (view is ISingleFieldSavedState fld)
                    fld.FieldName = this.ColumnName;
            }

            return new Filter()
            {
                ColumnName = this.ColumnName,
                Width = (int)this.Width,
                FacetData = view,
                PresentationInfo = this._facetControl?.GetDefaultPresentationInfo()
            };
        }

        public FilterColumn GetFilterInfo()
        {
            var info = new FilterColumn(ColumnName, Id, FacetType);
            info.SetIsEnabled(HasSelection);
            info.SetFilterValue(this._facetControl?.GetTitle());
            return info;
        }

        public bool CanCopySelectedCells => this._facetControl?.IsEnabled() == true;

        /// <summary>
        /// Copies the selected cells.
        /// </summary>
        public void CopySelectedCells()
        {
            this._facetControl?.CopySelectedCells();
        }

        /// <summary>
        /// Gets or sets the title context menu.
        /// </summary>
        /// <value>The title context menu.</value>
        public ContextMenu? TitleContextMenu
        {
            get
            {
                return this.titleBar.ContextMenu;
            }
            set
            {
                this.titleBar.ContextMenu = value;
                // A handler is added each time the menu is set, so setting the same menu twice
                // attaches it twice.
                this.titleBar.ContextMenu.Opened += this.titleContextMenu_Opened;
            }
        }
        private void titleContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The Tag lets menu item handlers find the filter whose title opened the menu.
            this.TitleContextMenu!.Tag = this;
        }

        #endregion

        #region Events

        /// <summary>
        /// Handles the MouseDown event of the titleBar control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void titleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Handles the BigMouseMove event of the titleBar control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void titleBar_BigMouseMove(object sender, MouseEventArgs e)
        {
            this.OnDragRequest(e);
        }

        private async void titleBar_FacetTypeChanged(object sender, ObjectEventArgs<FilterFacetType> e)
        {
            await this.SetFacetType(e.Object);
            this.OnPropertyChanged(EventArgs.Empty);
        }

        private void titleBar_RemoveButtonClick(object sender, EventArgs e)
        {
            this.OnRemoveRequest(e);
        }
        #endregion

        #region Type

        public FacetViewBase? FacetView => this._facetControl?.GetFacetView();
        public FilterFacetType FacetType { get; set; }
        public async Task SetFacetType(FilterFacetType facetType)
        {
            await this.CreateFacetControl(new FacetTypeProvider.FixedFacetTypeProvider(facetType));
        }

        private void RemoveOldControl()
        {
            if (this._facetControl != null)
            {
                var facet = this._facetControl.GetFacetView();

                // Each handler removed here matches one added in CreateFacetControl. Both lists
                // must be kept in step, or a discarded editor will still raise requests on this
                // control.
                this._facetControl.RemoveValueChangedHandler(this.ctlFacet_ApplyRequest);
                this._facetControl.RemoveSelectionChangedHandler(this.ctlFacet_RevertRequest);
                this._facetControl.RemoveRefreshedHandler(this.ctlFacet_ResetRequest);
                this._facetControl.RemoveCollapsedHandler(this.ctlFacet_PropertyChanged);
                this._facetControl.RemoveExpandedHandler(this.ctlFacet_Calculating);
                this._facetControl.RemoveSavedHandler(this.ctlFacet_Calculated);

                this.grid.Children.Remove(this._facetControl);
                this._facetControl = null;

                // Raised after the editor is detached and removed from the grid, so listeners see
                // the removed facet view while this control no longer holds it.
                this.OnFacetRemoved(facet);
            }
        }

        private static FacetColumnControl CreateCtrlByType(FilterFacetType type)
        {
            return type switch
            {
                FilterFacetType.Text => new FacetFilterView(),
                FilterFacetType.Number => new ProfilerFacetPanel(),
                FilterFacetType.DateTime => new TimePeriodsFacetEditor(),
                FilterFacetType.Boolean => new ThresholdsFacetPage(),
                FilterFacetType.Records => new TextLengthFacetEditor(),
                FilterFacetType.Expression => new RegexFacetControl(),
                _ => new FacetFilterView()
            };
        }

        private async Task CreateFacetControl(FacetTypeProvider? args)
        {
            // The old editor is always detached and removed first, even when args is null. A null
            // provider therefore leaves this control with no facet editor at all.
            this.RemoveOldControl();
            if (args == null)
                return;

            this._facetControl = CreateCtrlByType(args.GetFacetType());
            this.FacetType = args.GetFacetType();
            this._facetControl.AddValueChangedHandler(this.ctlFacet_ApplyRequest);
            this._facetControl.AddSelectionChangedHandler(this.ctlFacet_RevertRequest);
            this._facetControl.AddRefreshedHandler(this.ctlFacet_ResetRequest);
            this._facetControl.AddCollapsedHandler(this.ctlFacet_PropertyChanged);
            this._facetControl.AddExpandedHandler(this.ctlFacet_Calculating);
            this._facetControl.AddSavedHandler(this.ctlFacet_Calculated);

            WpfUtil.AddToGrid(this._facetControl, grid, 0, 2, 1, 1);
            // A new editor starts visible only when the control is already Calculated. Otherwise
            // the State setter shows it when a Calculated transition happens.
            WpfUtil.SetVisibility(this._state == FilterControlState.Calculated, this._facetControl);

            // initialize with argument
            FacetViewBase? fve = null;
            // Only a view provider carries an existing facet view to restore. Other providers bind
            // with null, which gives a fresh editor.
            var fv = args as FacetTypeProvider.ViewFacetTypeProvider;
            if (fv != null)
                fve = fv.GetFacetView();

            // Binding uses whatever ColumnName, ColumnIndex and MetaColumn are set now. Initialize
            // sets them, or marks the control unavailable, before it calls this method.
            await this._facetControl.BindAsync(this.ColumnName, this.ColumnIndex, this.MetaColumn, fve, args.GetPresentationInfo(), this._facetService);
        }

        private void ctlFacet_ApplyRequest(object? sender, EventArgs e)
        {
            this.OnApplyRequest(e);
        }
        private void ctlFacet_RevertRequest(object? sender, EventArgs e)
        {
            this.OnRevertRequest(e);
        }
        private void ctlFacet_ResetRequest(object? sender, EventArgs e)
        {
            this.OnResetRequest(e);
        }
        private void ctlFacet_PropertyChanged(object? sender, EventArgs e)
        {
            this.OnPropertyChanged(e);
        }
        private void ctlFacet_Calculating(object? sender, EventArgs e)
        {
            this.IsEnabled = false;
            State = FilterControlState.Calculating;
        }
        private void ctlFacet_Calculated(object? sender, EventArgs e)
        {
            this.IsEnabled = true;
            State = FilterControlState.Calculated;
        }
        #endregion

        #region Calculating - progress

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                this._isSelected = value;
                this.titleBar.IsSelected = value;
            }
        }

        /// <summary>
        /// Gets or sets the state of the control.
        /// </summary>
        public FilterControlState State
        {
            get
            {
                return this._state;
            }
            set
            {
                // Setting the same state again does nothing. Without this check, a second
                // Calculating would start another delayed show and overwrite the token source
                // before it was cancelled.
                if (this._state == value) return;
                this._state = value;

                if (this._state == FilterControlState.Calculating)
                {
                    // The facet editor and the unavailable notice are hidden while calculating.
                    // They share grid row 2 with the progress indicator.
                    WpfUtil.SetVisibility(false, this._facetControl, this.lblUnavailable);

                    // Each Calculating entry makes a new token source, so each pending show is
                    // tied to this one calculation. HideProgressIndicator cancels it and sets the
                    // field to null, which stops an earlier delayed show from appearing during a
                    // later run.
                    this._ctsProgress = new CancellationTokenSource();
                    this.ShowProgressIndicator(this._ctsProgress.Token);
                }
                else // calculation has completed
                {
                    this.HideProgressIndicator();
                    // Once calculation ends, exactly one of the panels is shown: the unavailable
                    // notice for Invalid or the facet editor for Calculated. Any other state
                    // leaves both hidden.
                    WpfUtil.SetVisibility(this._state == FilterControlState.Invalid, this.lblUnavailable);
                    WpfUtil.SetVisibility(this._state == FilterControlState.Calculated, this._facetControl);
                }

            }
        }

        /// <summary>
        /// Shows the progress indicator.
        /// </summary>
        private async void ShowProgressIndicator(CancellationToken token)
        {
            try
            {
                // The control is disabled at once, even before the indicator shows, so input
                // during the 100 ms wait is blocked as well. HideProgressIndicator enables it
                // again.
                this.IsEnabled = false;

                // Waits 100 ms before showing the busy indicator, so a calculation that finishes
                // sooner never flashes it. HideProgressIndicator cancels this token, and the wait
                // then ends in OperationCanceledException, which is caught below.
                await Task.Delay(100, token);

                // case when calculation is complete, but this method executes after it is complete
                if (!token.IsCancellationRequested && this._state == FilterControlState.Calculating)
                    WpfUtil.SetVisibility(true, this.ctlProgress);
            }
            catch (OperationCanceledException) { }  // NOP
            catch (Exception) { }
        }

        /// <summary>
        /// Hides the progress indicator.
        /// </summary>
        private void HideProgressIndicator()
        {
			this._ctsProgress?.Cancel();

            this.IsEnabled = true;
            WpfUtil.SetVisibility(false, this.ctlProgress);
            this._ctsProgress = null;
        }
        #endregion

        #region Resize
        private void resizer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this._ptStartResize = e.GetPosition(this);
            // Capturing the mouse keeps move and up events coming after the pointer leaves the
            // 4-pixel handle.
            this.resizer.CaptureMouse();
        }

        private void resizer_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this._ptStartResize.HasValue) return;

            var ptResize = e.GetPosition(this.resizer);

            // At a width limit, moves more than 10 pixels past the handle in the blocked direction
            // are ignored, so the drag start point does not keep moving.
            if (this.Width == this.MinWidth && ptResize.X < -10)
                return;

            if (this.Width == this.MaxWidth && ptResize.X > this.resizer.Width + 10)
                return;

            var ptCurrent = e.GetPosition(this);
            // The change is measured from the last handled position, not the start of the drag.
            // For example, moving from x=200 to x=215 adds 15 to Width.
            var delta = ptCurrent.X - this._ptStartResize.Value.X;
            var width = this.Width + delta;

            // Width is clamped to the range from MinWidth to MaxWidth.
            NumberUtil.MakeBetween(ref width, this.MinWidth, this.MaxWidth);

            this.Width = width;

            // The anchor moves to the current point so the next move adds only its own change.
            this._ptStartResize = e.GetPosition(this);
        }

        private void resizer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.resizer.ReleaseMouseCapture();
            this._ptStartResize = null;

            // Resized is raised once, when the drag ends, and not on every move.
            this.OnResized(EventArgs.Empty);
        }
        #endregion
    }
}
