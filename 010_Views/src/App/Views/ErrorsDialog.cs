namespace App.Views
{
    internal sealed class ErrorsDialog
        : DialogWindowBase,
          System.Windows.Markup.IComponentConnector
    {
        public ErrorsDialog()
        {
            InitializeComponent();

            Loaded += new System.Windows.RoutedEventHandler(ErrorsDialog_Loaded);
        }

        #region Properties

        public System.Collections.Generic.IEnumerable<Morph.CSContracts.Errors.Error> GetErrors()
        {
            return errors;
        }

        private void SetErrors(System.Collections.Generic.IEnumerable<Morph.CSContracts.Errors.Error> value)
        {
            errors = value;
        }

        // ReSharper disable once StyleCop.SA1650
        private System.Collections.Generic.IEnumerable<Morph.CSContracts.Errors.Error> errors;

        public System.Collections.Generic.IEnumerable<Morph.CSContracts.Errors.Warning> GetWarnings()
        {
            return warnings;
        }

        private void SetWarnings(System.Collections.Generic.IEnumerable<Morph.CSContracts.Errors.Warning> value)
        {
            warnings = value;
        }

        private System.Collections.Generic.IEnumerable<Morph.CSContracts.Errors.Warning> warnings;

        public bool GetStartOnWarnings()
        {
            return startOnWarnings;
        }

        private void SetStartOnWarnings(bool value)
        {
            startOnWarnings = value;
        }

        private bool startOnWarnings;

        public bool GetShowBanner()
        {
            return showBanner;
        }

        private void SetShowBanner(bool value)
        {
            showBanner = value;
        }

        private bool showBanner;

        public Morph.CSContracts.Project GetProject()
        {
            return project;
        }

        private void SetProject(Morph.CSContracts.Project value)
        {
            project = value;
        }

        private Morph.CSContracts.Project project;

        public string GetContext()
        {
            return context;
        }
        public void SetContext(string value)
        {
            context = value;
        }

        #endregion

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            SizeToContent = System.Windows.SizeToContent.Manual;
            ReadLocationAndSize();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SaveLocationAndSize();

            base.OnClosing(e);
        }

        #region Event Handlers

        private void ErrorsDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);

            bool hasErrors = !Morph.CSContracts.Util.CollectionUtil.IsEnumerableNullOrEmpty(GetErrors());
            if (hasErrors)
            {
                int errorCount = System.Linq.Enumerable.Count(GetErrors());
                errorsList.SetProject(GetProject());
                errorsList.SetContext(GetContext());
                errorsList.SetItems(System.Linq.Enumerable.Reverse(GetErrors()));
                errorsTab.Header = string.Format(StringResources.GetString(1620382143), errorCount);
                messageBanner.Text = StringResources.GetString(1620382114) +
                           Morph.CSContracts.Util.ContractsUtil.QuantityString(
                               errorCount, StringResources.GetString(1620382077)) + StringResources.GetString(1620382057);
                messageBanner.Image = AppContext2.GetErrorImage();
            }
            else
            {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, errorsTab);
                tabControl.SelectedItem = warningsTab;
            }

            if (!Morph.CSContracts.Util.CollectionUtil.IsEnumerableNullOrEmpty(GetWarnings()))
            {
                int warningCount = System.Linq.Enumerable.Count(GetWarnings());
                warningsList.SetProject(GetProject());
                warningsList.SetContext(GetContext());
                warningsList.SetItems(System.Linq.Enumerable.Take(GetWarnings(), 99));
                warningsTab.Header = StringResources.GetString(1620381982) +
                             Morph.CSContracts.Util.ContractsUtil.FormatNumberWithPlus(warningCount, 99) +
                             StringResources.GetString(1620345063);
                if (warningCount > 99)
                {
                    overflowLabel.Text = string.Format(StringResources.GetString(1620324549), warningCount - 99);
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(true, overflowLabel);
                }
                else
                {
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(false, overflowLabel);
                }

                // show warnings tab if asked
                if (GetStartOnWarnings())
                {
                    tabControl.SelectedItem = warningsTab;
                }

                if (!hasErrors)
                {
                    string verb = warningCount == 1 ? StringResources.GetString(1620382008) : StringResources.GetString(1620381967);
                    messageBanner.Text = StringResources.GetString(1620381994) +
                               Morph.CSContracts.Util.ContractsUtil.QuantityString(
                                   warningCount, StringResources.GetString(1620382404)) + StringResources.GetString(1620355980) + verb +
                               StringResources.GetString(1620382454);
                    messageBanner.Image = ImageResources.GetImage(StringResources.GetString(1620323088));
                }
            }
            else
            {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, warningsTab);
            }

            Morph.CSContracts.Util.WpfUtil.SetVisibility(GetShowBanner(), messageBanner);
        }

        private void dje_z72WRTNYUJDKAHY3MEDMKEJZDZKWQ_ejd(object sender,
            Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Actions.ActionBase> e)
        {
            if (AppContext2.GetActionManager().IsExecuting())
            {
                Hide();
            }
            else if (AppContext2.GetMainWindow().IsShowingDialog())
            {
                Hide();
                AppContext2.GetMainWindow().SetPendingReturn(true);
            }

            if (AppContext2.GetActionManager().Execute(e.Object))
            {
                Close();
            }
        }

        private void dje_zM5SZ5BBLE3M5DQHK79GV94G95EMA_ejd(object sender,
            Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Module> e)
        {
            if (AppContext2.GetActionManager().IsExecuting())
            {
                Hide();
            }
            else if (AppContext2.GetMainWindow().IsShowingDialog())
            {
                Hide();
                AppContext2.GetMainWindow().SetPendingReturn(true);
            }

            AppContext2.GetMainWindow().GetModuleNavigator().OpenModule(e.Object);
            Close();
        }

        private void dje_z7QMFV8KL2UCTL7MNW9MZKV6NB8ZA_ejd(
            object sender,
            Morph.CSContracts.ObjectEventArgs<System.Tuple<string, string>> e)
        {
            AppContext2.ShowHelp(e.Object.Item1, e.Object.Item2);
        }

        private void dje_zMW7KEACYRNW2R5UHYCJ4JEEAQNCQ_ejd(object sender,
            Morph.CSContracts.ObjectEventArgs<System.Tuple<string, Morph.CSContracts.InputState.InputState>> e)
        {
            Close();
            AppContext2.GetMainWindow().RunAction(e.Object.Item1, e.Object.Item2);
        }

        private void dje_zE7RWJ76HZHAQ3VA6L562C_ejd(object sender,
            System.Windows.RoutedEventArgs e)
        {
            string text
                = tabControl.SelectedItem == errorsTab ? errorsList.GetSelectedText() : warningsList.GetSelectedText();
            if (!string.IsNullOrEmpty(text))
            {
                ClipboardHelper.SetText(text);
            }
        }

        private void CloseButton_Click(object sender,
            System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        private void ReadLocationAndSize()
        {
            Morph.CSContracts.Configuration.ConfigurationUtil.
                ReadWindowLocationAndSize(this,
                    AppContext2.GetSettings().ErrorsDialogLocationAndSize,
                    false);
        }

        private void SaveLocationAndSize()
        {
            Morph.CSContracts.Configuration.ConfigurationUtil.
                SaveWindowLocationAndSize(this,
                    AppContext2.GetSettings().ErrorsDialogLocationAndSize);
        }

        public static void ShowForModule(
            Morph.CSContracts.Module module,
            bool startOnWarnings, bool showBanner,
            Morph.CSContracts.Project project, string context, string title)
        {
            Morph.Engine.Model model = new Morph.Engine.Model(module);

            Morph.CSContracts.Errors.Error[] errors =
                Morph.Engine.ModelServices.CollectErrors(model);
            Morph.CSContracts.Errors.Warning[] warnings =
                Morph.Engine.ModelServices.CollectWarnings(model);

            ShowResults(errors, warnings, startOnWarnings, showBanner, project, context, title);
        }

        public static void ShowResults(
            System.Collections.Generic.IEnumerable<Morph.CSContracts.Errors.Error> errors,
            System.Collections.Generic.IEnumerable<Morph.CSContracts.Errors.Warning> warnings,
            bool startOnWarnings, bool showBanner,
            Morph.CSContracts.Project project, string context,
            string title)
        {
            ErrorsDialog dialog = new ErrorsDialog();
            dialog.SetErrors(errors);
            dialog.SetWarnings(warnings);
            dialog.SetStartOnWarnings(startOnWarnings);
            dialog.SetShowBanner(showBanner);
            dialog.SetProject(project);
            dialog.SetContext(context);

            if(!string.IsNullOrEmpty(title))
            {
                dialog.Title = title;
            }
            
            dialog.ShowDialog();
        }

        public static void ShowError(Morph.CSContracts.Errors.Error error,
            Morph.CSContracts.Project project, string context, bool showBanner)
        {
            ShowResults(new[] { error }, null, false, showBanner, project, context, StringResources.GetString(1620382390));
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;
            System.Uri
                resourceLocater =
                    new System.Uri(
                        StringResources.GetString(1620382298),
                        System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0"),
         System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId,
            object target)
        {
            switch (connectionId)
            {
                case 1:
                    messageBanner = (ImageViewBase)target;
                    break;
                case 2:
                    tabControl = (System.Windows.Controls.TabControl)target;
                    break;
                case 3:
                    errorsTab = (System.Windows.Controls.TabItem)target;
                    break;
                case 4:
                    errorsList = (ErrorListControl)target;
                    break;
                case 5:
                    warningsTab = (System.Windows.Controls.TabItem)target;
                    break;
                case 6:
                    warningsList = (WarningListControl)target;
                    break;
                case 7:
                    overflowLabel = (BorderedImageView)target;
                    break;
                case 8:
                    actionButton = (ImageButton)target;
                    break;
                case 9:
                    closeButton = (System.Windows.Controls.Button)target;
                    closeButton.Click += new System.Windows.RoutedEventHandler(CloseButton_Click);
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }

        #region Fields

        internal ImageViewBase messageBanner;
        internal System.Windows.Controls.TabControl tabControl;
        internal System.Windows.Controls.TabItem errorsTab;
        internal ErrorListControl errorsList;
        internal System.Windows.Controls.TabItem warningsTab;
        internal WarningListControl warningsList;
        internal BorderedImageView overflowLabel;
        internal ImageButton actionButton;
        internal System.Windows.Controls.Button closeButton;
        private bool contentLoaded;

        private string context = string.Empty;

        #endregion
    }
}
