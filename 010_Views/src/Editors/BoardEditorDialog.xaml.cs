/*
 * A modal dialog that builds a new Board from a trimmed name and a checklist of section kinds.
 * EditBoard opens it and returns the board only if the user confirmed; otherwise it returns null.
 * Button_Write_OnClick validates the name, creates the board and adds one section per checked
 * item. The labels given to the checklist in the constructor must match the strings that
 * Button_Write_OnClick tests for.
 */
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Boards.Metric;
using Morph.CSContracts.Boards.SpeedDial;
using Morph.CSContracts.Boards.Table;
using Morph.CSContracts.Boards.Text;
using Morph.CSContracts.Util;
using System;
using System.Windows;

namespace Editors {
    /// <summary>
    /// Interaction logic for BoardEditorDialog.xaml
    /// </summary>
    internal sealed partial class BoardEditorDialog : DialogWindowBase {
        /// <summary>
        /// Stays null until Button_Write_OnClick succeeds, so GetBoard returns null before a
        /// successful write.
        /// </summary>
        private Board board;

        public BoardEditorDialog() {
            InitializeComponent();

            // These labels are also the keys that Button_Write_OnClick tests for, so renaming one
            // here without changing it there silently drops that section.
            sectionSelector.AddItems(new string[] {
                                                        "Metric",
                                                        "Speed Dial",
                                                        "Table",
                                                        "Charts",
                                                        "Text",
                                                        "Issues"
                                                        });
        }

        public Board GetBoard() {
            return this.board;
        }

        public void SetBoard(Board value) {
            this.board = value;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // Switching to manual sizing keeps the window at its set size rather than resizing to
            // fit its content.
            this.SizeToContent = SizeToContent.Manual;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);
        }

        private bool CanWrite() {
            // A false result makes Button_Write_OnClick return before DialogResult is set, so no
            // board is built and the dialog stays open.
            if (!nameTextBox.ValidateFilenameAndFilePath(Morph.Resources.MainWindow.MainView.BoardOptions.Header, false, null)) return false;
            return true;
        }

        private void Button_Write_OnClick(object sender, RoutedEventArgs e) {
            if (!CanWrite()) return;
            string displayName = GetBoardDisplayName();
            // Both fields use the trimmed name, for example "  Sales  " becomes "Sales" for
            // DisplayName and BoardCode.
            this.SetBoard(new Board() {
                                              DisplayName = displayName,
                                              BoardCode = displayName
                                          });

            // Sections are added in this fixed order, whatever order the user checked them in, and
            // each one gets its label as its DisplayName.
            if (this.sectionSelector.GetCheckedItems().Contains("Metric"))
                this.GetBoard().Sections.Add(new MetricSection() { DisplayName = "Metric" });

            if (this.sectionSelector.GetCheckedItems().Contains("Speed Dial"))
                this.GetBoard().Sections.Add(new SpeedDialSection() { DisplayName = "Speed Dial" });

            if (this.sectionSelector.GetCheckedItems().Contains("Table"))
                this.GetBoard().Sections.Add(new TableSection() { DisplayName = "Table" });

            if (this.sectionSelector.GetCheckedItems().Contains("Charts"))
                this.GetBoard().Sections.Add(new ChartsSection() { DisplayName = "Charts" });

            if (this.sectionSelector.GetCheckedItems().Contains("Text"))
                this.GetBoard().Sections.Add(new TextSection() { DisplayName = "Text" });

            if (this.sectionSelector.GetCheckedItems().Contains("Issues"))
                this.GetBoard().Sections.Add(new IssuesSection() { DisplayName = "Issues" });

            // Setting DialogResult closes the modal window and makes ShowDialog in EditBoard
            // return true.
            this.DialogResult = true;
        }

        private string GetBoardDisplayName() {
            return this.nameTextBox.Text.Trim();
        }

        private void SetBoardDisplayName(string value) {
            this.nameTextBox.Text = value;
        }

        public static Board EditBoard(Window owner) {
            var result = true;
            var newPortDialog = new BoardEditorDialog() { Owner = owner };
            var showDialogResult = newPortDialog.ShowDialog();
            // ShowDialog returns bool?, so a false or null result, such as when the window is
            // closed without writing, gives null here.
            if (showDialogResult == result) {
                return newPortDialog.GetBoard();
            }
            return null;
        }
    }
}
