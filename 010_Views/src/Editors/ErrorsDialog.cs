using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Morph.CSContracts.Configuration;
using Morph.Engine;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Editors {
	internal sealed class ErrorsDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector {
		private IEnumerable<Error> errors;
		private IEnumerable<Warning> warnings;
		private bool selectWarningsTab;
		private string contextName = string.Empty;
		private bool showSummary;
		private Project project;
		internal MatchIndicator summaryView;
		internal System.Windows.Controls.TabControl resultTabs;
		internal System.Windows.Controls.TabItem errorsTab;
		internal ActionErrorReporter errorsList;
		internal System.Windows.Controls.TabItem warningsTab;
		internal WarningPresenterFactory warningsList;
		internal HintPanel overflowNote;
		internal ButtonControl notesView;
		internal System.Windows.Controls.Button closeButton;

		public ErrorsDialog() {
			InitializeComponent();
			Loaded += OnLoaded;
		}

		public IEnumerable<Error> GetErrors() {
			return errors;
		}
		private void SetErrors(IEnumerable<Error> e) {
			errors = e;
		}

		public IEnumerable<Warning> GetWarnings() {
			return warnings;
		}
		private void SetWarnings(IEnumerable<Warning> e) {
			warnings = e;
		}

		public bool GetSelectWarningsTab() {
			return selectWarningsTab;
		}
		private void SetSelectWarningsTab(bool e) {
			selectWarningsTab = e;
		}

		public bool GetShowSummary() {
			return showSummary;
		}
		private void SetShowSummary(bool e) {
			showSummary = e;
		}

		public Project GetProject() {
			return project;
		}
		private void SetProject(Project e) {
			project = e;
		}

		public string GetContextName() {
			return contextName;
		}
		public void SetContextName(string e) {
			contextName = e;
		}

		protected override void OnInitialized(EventArgs e) {
			base.OnInitialized(e);

			ResizeMode = ResizeMode.CanResizeWithGrip;
			SizeToContent = SizeToContent.Manual;
			LoadLocationAndSize();
		}

		protected override void OnClosing(CancelEventArgs e) {
			SaveLocationAndSize();
			base.OnClosing(e);
		}

		private void OnLoaded(object e, RoutedEventArgs s) {
			this.RemoveWindowMinimizeButton();
			this.RemoveWindowMaximizeButton();

			if (!GetErrors().IsEnumerableNullOrEmpty()) {
				var errorCount = GetErrors().Count();

				this.errorsList.SetProject(GetProject());
				this.errorsList.SetContextName(GetContextName());
				this.errorsList.SetItems(GetErrors().Reverse());

				this.errorsTab.Header = string.Format(StringTable.Get(1647213925), errorCount);
				this.summaryView.Text = StringTable.Get(1647213962) + errorCount.QuantityString(StringTable.Get(1647214011)) + StringTable.Get(1647214007);
				this.summaryView.Image = AppHost.GetErrorIcon();
			}
			else {
				WpfUtil.SetVisibility(false, new UIElement[] { this.errorsTab });
				this.resultTabs.SelectedItem = this.warningsTab;
			}

			if (!GetWarnings().IsEnumerableNullOrEmpty()) {
				var warningCount = GetWarnings().Count();

				this.warningsList.SetProject(GetProject());
				this.warningsList.SetContextName(GetContextName());
				this.warningsList.SetItems(GetWarnings().Take(99));

				this.warningsTab.Header = StringTable.Get(1647214022) + warningCount.FormatNumberWithPlus(99) + StringTable.Get(1647299638);

				if (warningCount > 99) {
					this.overflowNote.Text = string.Format(StringTable.Get(1647251272), warningCount - 99);
					WpfUtil.SetVisibility(true, new UIElement[] { this.overflowNote });
				}
				else {
					WpfUtil.SetVisibility(false, new UIElement[] { this.overflowNote });
				}

				if (GetSelectWarningsTab()) {
					this.resultTabs.SelectedItem = this.warningsTab;
				}

				if (GetErrors().IsEnumerableNullOrEmpty()) {
					var wording = warningCount == 1 ? StringTable.Get(1647214048) : StringTable.Get(1647214037);
					this.summaryView.Text = StringTable.Get(1647214066) + warningCount.QuantityString(StringTable.Get(1647214124)) + StringTable.Get(1647306615) + wording + StringTable.Get(1647214142);
					this.summaryView.Image = ImageLoader.LoadImage(StringTable.Get(1647279965));
				}
			}
			else {
				WpfUtil.SetVisibility(false, new UIElement[] { this.warningsTab });
			}

			WpfUtil.SetVisibility(GetShowSummary(), new UIElement[] { this.summaryView });
		}

		private void OnNavigateToAction(object e, ObjectEventArgs<Morph.CSContracts.Actions.ActionBase> s) {
			if (AppHost.GetNavigator().ExtensionsMode) {
				Hide();
			}
			else {
				if (AppHost.GetMainWindow().IsStartScreenShown) {
					Hide();
					AppHost.GetMainWindow().HideStartScreen(true);
				}
			}

			if (AppHost.GetNavigator().NavigateToAction(s.Object)) {
				Close();
			}
		}

		private void OnNavigateToModule(object e, ObjectEventArgs<Morph.CSContracts.Module> s) {
			if (AppHost.GetNavigator().ExtensionsMode) {
				Hide();
			}
			else {
				if (AppHost.GetMainWindow().IsStartScreenShown) {
					Hide();
					AppHost.GetMainWindow().HideStartScreen(true);
				}
			}

			AppHost.GetMainWindow().ModuleBar.SelectModule(s.Object);
			Close();
		}

		private void OnOpenLink(object e, ObjectEventArgs<Tuple<string, string>> s) {
			AppHost.OpenLink(s.Object.Item1, s.Object.Item2);
		}

		private void OnOpenModule(object e, ObjectEventArgs<Tuple<string, Morph.CSContracts.InputState.InputState>> s) {
			Close();
			AppHost.GetMainWindow().OpenModule(s.Object.Item1, s.Object.Item2);
		}

		private void OnCopyClick(object e, RoutedEventArgs s) {
			var error = resultTabs.SelectedItem == errorsTab ? errorsList.GetSelectedText() : warningsList.GetSelectedText();

			if (!string.IsNullOrEmpty(error)) {
				ClipboardHelper.SetText(error);
			}
		}

		private void OnCloseClick(object e, RoutedEventArgs s) {
			Close();
		}

		private void LoadLocationAndSize() {
			ConfigurationUtil.ReadWindowLocationAndSize(this, AppHost.GetSettings().ErrorsDialogLocationAndSize, false);
		}

		private void SaveLocationAndSize() {
			ConfigurationUtil.SaveWindowLocationAndSize(this, AppHost.GetSettings().ErrorsDialogLocationAndSize);
		}

		private bool contentLoaded;

		public static void ShowForModule(Module e, bool s, bool v, Project x, string y, string @as) {
			var model = new Model(e);
			var errors = ModelServices.CollectErrors(model);
			ShowResults(errors, ModelServices.CollectWarnings(model), s, v, x, y, @as);
		}

		public static void ShowResults(IEnumerable<Error> e, IEnumerable<Warning> s, bool v, bool x, Project y, string @as, string by) {
			var resultsDlg = new ErrorsDialog();
			resultsDlg.SetErrors(e);
			resultsDlg.SetWarnings(s);
			resultsDlg.SetSelectWarningsTab(v);
			resultsDlg.SetShowSummary(x);
			resultsDlg.SetProject(y);
			resultsDlg.SetContextName(@as);

			if (!string.IsNullOrEmpty(by)) {
				resultsDlg.Title = by;
			}

			resultsDlg.ShowDialog();
		}

		public static void ShowError(Error e, Project s, string v, bool x) {
			ShowResults(new[] { e }, null, false, x, s, v, StringTable.Get(1647214206));
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent() {
			if (this.contentLoaded) {
				return;
			}

			this.contentLoaded = true;
			var resourceLocater = new Uri(
				StringTable.Get(1647214210),
				UriKind.Relative);

			Application.LoadComponent(this, resourceLocater);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateEventHandler(Type e, string s) {
			return Delegate.CreateDelegate(e, this, s);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int e, object s) {
			switch (e) {
				case 1:
					this.summaryView = (MatchIndicator) s;
					return;
				case 2:
					this.resultTabs = (System.Windows.Controls.TabControl) s;
					return;
				case 3:
					this.errorsTab = (System.Windows.Controls.TabItem) s;
					return;
				case 4:
					this.errorsList = (ActionErrorReporter) s;
					return;
				case 5:
					this.warningsTab = (System.Windows.Controls.TabItem) s;
					return;
				case 6:
					this.warningsList = (WarningPresenterFactory) s;
					return;
				case 7:
					this.overflowNote = (HintPanel) s;
					return;
				case 8:
					this.notesView = (ButtonControl) s;
					return;
				case 9:
					this.closeButton = (System.Windows.Controls.Button) s;
					this.closeButton.Click += OnCloseClick;
					return;
				default:
					this.contentLoaded = true;
					return;
			}
		}
	}
}
