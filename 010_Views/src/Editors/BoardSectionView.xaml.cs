using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Boards.Metric;
using Morph.CSContracts.Boards.SpeedDial;
using Morph.CSContracts.Boards.Table;
using Morph.CSContracts.Boards.Text;
using Morph.CSContracts.Util;

namespace Editors
{
	internal sealed partial class BoardSectionView : UserControl
	{
		/// <summary>
		/// The board this section is in
		/// </summary>
		private Board board;

		/// <summary>
		/// The view that displays this section
		/// </summary>
		private SectionView sectionView;

		/// <summary>
		/// This value is applied as Width in the parameterless constructor, so changing it after
		/// construction has no effect on views already created.
		/// </summary>
		public double DefaultWidth = 954;

		/// <summary>
		/// The section this displayer is displaying
		/// </summary>
		private BoardSection section;

		/// <summary>
		/// Whether the edit button is enabled
		/// </summary>
		private bool editable;

		public BoardSectionView()
		{
			InitializeComponent();
			Width = DefaultWidth;
		}

		public BoardSectionView(BoardSection section, Board board)
			: this()
		{
			// The board is set before the section. Nothing is displayed until RefreshSection is
			// called.
			SetBoard(board);
			SetSection(section);
		}

		public Board GetBoard()
		{
			return board;
		}

		public void SetBoard(Board value)
		{
			board = value;
		}

		/// <summary>
		/// Refreshes the display of this displayer, and it's section
		/// </summary>
		public void RefreshSection()
		{
			// Both the board and the section are required. If either is missing, the title, the
			// inner view and the buttons are left as they were.
			if (GetBoard() != null && GetSection() != null)
			{
				TitleText.Text = GetSection().DisplayName;

				//Update the section's displayer
				UpdateSectionView();
				UpdateButtons();
			}
		}

		/// <summary>
		/// Only notifies the current inner view. Unlike RefreshSection, it does not rebuild the
		/// view when the section has been replaced.
		/// </summary>
		public void RefreshContent()
		{
			sectionView?.OnRefreshed();
		}

		/// <summary>
		/// Updates the view used to display this section
		/// </summary>
		private void UpdateSectionView()
		{
			// The old view is unhooked and removed before a new one is built, so a replaced view
			// cannot keep raising edit or change events through this control.
			if (sectionView != null)
			{
				sectionView.RemoveEditRequestedHandler(SectionView_EditRequested);
				sectionView.RemoveSectionChangedHandler(SectionView_SectionChanged);
				LayoutGrid.Children.Remove(sectionView);
			}

			sectionView = null;
			// Every refresh creates a new view, even for the same section. A section type that no
			// case matches leaves no inner view, and the button panel stays hidden.
			switch (GetSection())
			{
				case TextSection _:
					sectionView = new TextSectionView((TextSection)GetSection());
					break;
				case MetricSection _:
					//Open a metric editor
					sectionView = new MetricSectionView((MetricSection)GetSection(), GetBoard());
					break;
				case SpeedDialSection _:
					//Open a speed dial editor
					sectionView = new SpeedDialSectionView((SpeedDialSection)GetSection(), GetBoard());
					break;
				case TableSection _:
					sectionView = new TableSectionView((TableSection)GetSection(), GetBoard());
					break;
				case ChartsSection _:
					sectionView = new ChartsSectionView((ChartsSection)GetSection(), GetBoard());
					break;
				case IssuesSection _:
					sectionView = new IssuesSectionControl((IssuesSection)GetSection(), GetBoard());
					break;
				case UnknownBoardSection _:
					sectionView = new UnknownSectionView((UnknownBoardSection)GetSection(), GetBoard());
					break;
			}

			if (sectionView != null)
			{
				// The view is hooked up and placed in the grid before its load starts, so events
				// raised during loading already reach this control.
				sectionView.Margin = new Thickness(1);
				sectionView.AddEditRequestedHandler(SectionView_EditRequested);
				sectionView.AddSectionChangedHandler(SectionView_SectionChanged);
				WpfUtil.AddToGrid(sectionView, LayoutGrid, 0, 1, 1, 1);
				sectionView.LoadSectionAsync();
			}
		}

		/// <summary>
		/// The section view requests editing of this section
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void SectionView_EditRequested(object sender, EventArgs e)
		{
			OnEditRequested(e);
		}

		/// <summary>
		/// The section view reports a change of this section
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void SectionView_SectionChanged(object sender, EventArgs e)
		{
			OnSectionChanged(e);
		}

		/// <summary>
		/// A request to move the section to the next position
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			// The button is also disabled by UpdateButtons, but the check is repeated because the
			// section order may have changed since the buttons were last updated.
			if (CanMoveNext())
			{
				OnNextRequested(EventArgs.Empty);
			}
		}

		/// <summary>
		/// A request to move the section to the previous position
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void PreviousButton_Click(object sender, RoutedEventArgs e)
		{
			if (CanMovePrevious())
			{
				OnPreviousRequested(EventArgs.Empty);
			}
		}

		/// <summary>
		/// A request to go edit this board section
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void EditButton_Click(object sender, RoutedEventArgs e)
		{
			OnEditRequested(EventArgs.Empty);
		}

		/// <summary>
		/// A request to delete
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			OnRemoveRequested(EventArgs.Empty);
		}

		/// <summary>
		/// Updates the visibility and state of the buttons
		/// </summary>
		public void UpdateButtons()
		{
			// The button panel is shown only when an inner view exists and reports itself
			// read-only. The move buttons are enabled according to the section's position in the
			// board.
			WpfUtil.SetVisibility(HasVisibleContent(), ButtonPanel);
			WpfUtil.EnableControls(CanMoveNext(), NextButton);
			WpfUtil.EnableControls(CanMovePrevious(), PreviousButton);
		}

		/// <summary>
		/// Is this section currently allowed to move to the previous position?
		/// </summary>
		private bool CanMovePrevious() =>
			GetBoard() is Board && GetBoard().Sections.First() != GetSection();

		/// <summary>
		/// Is this section currently allowed to move to the next position?
		/// </summary>
		private bool CanMoveNext() =>
			GetBoard() is Board && GetBoard().Sections.Last() != GetSection();

		/// <summary>
		/// Should the button panel be shown?
		/// </summary>
		/// <returns>true if shown</returns>
		public bool HasVisibleContent() =>
			sectionView?.IsReadOnly() ?? false;

		/// <summary>
		/// Passes the edit mode to the section view
		/// </summary>
		/// <param name="active">if set to <c>true</c> the edit mode is active.</param>
		public void ApplyEditMode(bool active)
		{
			// UpdateButtons runs even without an inner view, so the panel is hidden in that case.
			if (sectionView != null)
			{
				sectionView.OnIsActiveChanged(active);
			}

			UpdateButtons();
		}

		/// <summary>
		/// Do we currently have a board section view
		/// </summary>
		/// <returns>bool</returns>
		public bool HasSectionView() =>
			sectionView != null;

		/// <summary>
		/// Gets the section this displayer is displaying
		/// </summary>
		/// <returns></returns>
		public BoardSection GetSection()
		{
			return section;
		}

		/// <summary>
		/// Sets the section this displayer is displaying
		/// </summary>
		/// <param name="value"></param>
		public void SetSection(BoardSection value)
		{
			section = value;
		}

		/// <summary>
		/// Gets a value indicating whether the edit button is enabled.
		/// </summary>
		public bool IsEditable()
		{
			return editable;
		}

		/// <summary>
		/// Sets a value indicating whether the edit button is enabled.
		/// </summary>
		public void SetEditable(bool value)
		{
			editable = value;
			// Only enables or disables the button. The button panel's visibility is still
			// controlled by UpdateButtons.
			WpfUtil.EnableControls(editable, EditButton);
		}

		#region Events

		/// <summary>
		/// Fires when the section should move to the previous position
		/// </summary>
		private EventHandler previousRequested;

		/// <summary>
		/// Fires when the section should move to the next position
		/// </summary>
		private EventHandler nextRequested;

		/// <summary>
		/// Fires when the user selects to edit the board section
		/// </summary>
		private EventHandler editRequested;

		/// <summary>
		/// Fires when the sections deletion should be requested
		/// </summary>
		private EventHandler removeRequested;

		/// <summary>
		/// Fires when the section has changed
		/// </summary>
		private EventHandler sectionChanged;

		/// <summary>
		/// Handlers are added to plain delegates, so adding the same handler twice makes it run
		/// twice.
		/// </summary>
		public void AddPreviousRequestedHandler(EventHandler handler)
		{
			previousRequested += handler;
		}

		public void RemovePreviousRequestedHandler(EventHandler handler)
		{
			previousRequested -= handler;
		}

		public void AddNextRequestedHandler(EventHandler handler)
		{
			nextRequested += handler;
		}

		public void RemoveNextRequestedHandler(EventHandler handler)
		{
			nextRequested -= handler;
		}

		public void AddEditRequestedHandler(EventHandler handler)
		{
			editRequested += handler;
		}

		public void RemoveEditRequestedHandler(EventHandler handler)
		{
			editRequested -= handler;
		}

		public void AddRemoveRequestedHandler(EventHandler handler)
		{
			removeRequested += handler;
		}

		public void RemoveRemoveRequestedHandler(EventHandler handler)
		{
			removeRequested -= handler;
		}

		public void AddSectionChangedHandler(EventHandler handler)
		{
			sectionChanged += handler;
		}

		public void RemoveSectionChangedHandler(EventHandler handler)
		{
			sectionChanged -= handler;
		}

		protected void OnPreviousRequested(EventArgs e)
		{
			previousRequested?.Invoke(this, e);
		}

		protected void OnNextRequested(EventArgs e)
		{
			nextRequested?.Invoke(this, e);
		}

		protected void OnEditRequested(EventArgs e)
		{
			editRequested?.Invoke(this, e);
		}

		protected void OnRemoveRequested(EventArgs e)
		{
			removeRequested?.Invoke(this, e);
		}

		protected void OnSectionChanged(EventArgs e)
		{
			sectionChanged?.Invoke(this, e);
		}

		#endregion
	}
}
