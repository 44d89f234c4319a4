using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Окно выбора файла или папки.
    /// </summary>
    internal sealed class FileBrowserDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector
    {
        private string selectedPath = string.Empty;
        private string description = string.Empty;
        private string emptyMessage = string.Empty;
        private bool showNameField;
        private bool allowEmptySelection;
        private bool allowRootFolder;
        private string initialFileName = string.Empty;
        private FileBrowserBase browser;
        private readonly CancellationTokenSource cancellationSource = new CancellationTokenSource();

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="FileBrowserDialog"/>
        /// </summary>
        public FileBrowserDialog()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        /// <summary>
        /// Путь к файлу или к папке, которую выбрал пользователь.
        /// </summary>
        public string GetSelectedPath()
        {
            return selectedPath;
        }

        public void SetSelectedPath(string _)
        {
            selectedPath = _;
        }

        /// <summary>
        /// Текст пояснения для всего окна.
        /// </summary>
        public string GetDescription()
        {
            return description;
        }

        public void SetDescription(string _)
        {
            description = _;
        }

        /// <summary>
        /// Текст сообщения, которое показывается, если ничего не выбрано.
        /// </summary>
        public string GetEmptyMessage()
        {
            return emptyMessage;
        }

        public void SetEmptyMessage(string _)
        {
            emptyMessage = _;
        }

        /// <summary>
        /// Указывает, нужно ли показывать текстовые поля для ввода имени файла или папки.
        /// </summary>
        public bool GetShowNameField()
        {
            return showNameField;
        }

        public void SetShowNameField(bool _)
        {
            showNameField = _;
        }

        public bool GetAllowEmptySelection()
        {
            return allowEmptySelection;
        }

        public void SetAllowEmptySelection(bool _)
        {
            allowEmptySelection = _;
        }

        /// <summary>
        /// Разрешает закрыть окно, если выбрана корневая папка.
        /// </summary>
        public bool GetAllowRootFolder()
        {
            return allowRootFolder;
        }

        public void SetAllowRootFolder(bool _)
        {
            allowRootFolder = _;
        }

        /// <summary>
        /// Имя, которое подставляется в поле имени при открытии окна.
        /// </summary>
        public string GetInitialFileName()
        {
            return initialFileName;
        }

        public void SetInitialFileName(string _)
        {
            initialFileName = _;
        }

        /// <summary>
        /// Средство навигации по файлам и папкам.
        /// </summary>
        public FileBrowserBase GetBrowser()
        {
            return browser;
        }

        public void SetBrowser(FileBrowserBase _)
        {
            browser = _;
        }

        private async void OnLoaded(object _, RoutedEventArgs __)
        {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);

            UpdateNameFieldVisibility();

            BrowserControl.Focus();
            BrowserControl.obk(cancellationSource.Token);

            if (GetBrowser() != null)
            {
                if (string.IsNullOrEmpty(GetSelectedPath()))
                {
                    await BrowserControl.oat(GetBrowser());
                }
                else
                {
                    await BrowserControl.oav(GetBrowser(), GetSelectedPath());
                }
            }

            if (!string.IsNullOrEmpty(GetDescription()))
            {
                DescriptionText.Text = GetDescription();
            }

            if (GetShowNameField())
            {
                NameBox.Text = GetInitialFileName();
            }
        }

        protected override void OnInitialized(EventArgs _)
        {
            base.OnInitialized(_);

            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        private void UpdateNameFieldVisibility()
        {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(GetShowNameField(),
                                                         NameLabel, NameBox, PathLabel, PathBox);

            BrowserControl.Margin = GetShowNameField() ? new Thickness(10) : new Thickness(10, 10, 10, 0);
        }

        protected override void OnClosing(CancelEventArgs _)
        {
            cancellationSource.Cancel();

            base.OnClosing(_);
        }

        private void dje_zU8V895323NMP4PSKBUN4A_ejd(object _, EventArgs __)
        {
            if (!GetShowNameField())
            {
                return;
            }

            NameBox.TextChanged -= dje_z9CRZF8X767PRG9Q_ejd;

            if (BrowserControl.obh() != null)
            {
                NameBox.Text = ((FileBrowserItem)BrowserControl.obh()).Name;
                PathBox.Text = ((FileBrowserItem)BrowserControl.obh()).FullPath;
            }
            else
            {
                NameBox.Text = string.Empty;
                PathBox.Text = string.Empty;
            }

            NameBox.TextChanged += dje_z9CRZF8X767PRG9Q_ejd;
        }

        private void dje_zLN5S74GND7ZZD4PN533UC_ejd(object _, FailureEventArgs __)
        {
            ErrorLogger.hqu(__.hvc(),
                            __.hve() ?? string.Empty);
            MessageDialog.lro(StringTable.bgw(1647190733) + (__.hve() ?? string.Empty).ToLower() +
                              StringTable.bgw(1647190744) + __.hvc().Message,
                              this);
        }

        private void dje_z9CRZF8X767PRG9Q_ejd(object _, TextChangedEventArgs __)
        {
            string name = NameBox.Text.Trim();

            if (BrowserControl.obh() != null)
            {
                string path = ((FileBrowserItem)BrowserControl.obh()).Path;

                if (!string.IsNullOrEmpty(path))
                {
                    path += StringTable.bgw(1647273215);
                }

                PathBox.Text = path + name;
            }
            else if (BrowserControl.obi() != null)
            {
                if (BrowserControl.obi().IsRoot)
                {
                    PathBox.Text = name;
                }
                else
                {
                    PathBox.Text = ((FileBrowserItem)BrowserControl.obi()).FullPath + StringTable.bgw(1647273215) + name;
                }
            }
            else
            {
                PathBox.Text = string.Empty;
            }
        }

        private void OnOkClick(object _, RoutedEventArgs __)
        {
            if (GetShowNameField())
            {
                SetSelectedPath(PathBox.Text);
                Tag = null;
            }
            else if (BrowserControl.obg() != null)
            {
                if (GetAllowEmptySelection() && BrowserControl.obh() == null)
                {
                    SetSelectedPath(null);
                    Tag = null;
                }
                else
                {
                    SetSelectedPath(BrowserControl.obg().FullPath);
                    Tag = BrowserControl.obg().Tag;
                }
            }

            else
            {
                SetSelectedPath(null);
                Tag = null;
            }

            if (!string.IsNullOrEmpty(GetSelectedPath()))
            {
                this.DialogResult = true;
            }
            else if (BrowserControl.obg() is Folder
                && BrowserControl.obg().ParentFolder == null
                && GetAllowRootFolder())
            {
                DialogResult = true;
            }
            else
            {
                string message;

                if (!string.IsNullOrEmpty(GetEmptyMessage()))
                {
                    message = GetEmptyMessage();
                }
                else if (GetAllowEmptySelection())
                {
                    message = StringTable.bgw(1647283869);
                }
                else
                {
                    message = StringTable.bgw(1647190742);
                }

                MessageDialog.lro(message, this);
            }
        }

        /// <summary>
        /// Корневой путь навигации.
        /// </summary>
        public string GetRootPath()
        {
            return BrowserControl.oap();
        }

        public void SetRootPath(string _)
        {
            BrowserControl.oaq(_);
        }

        /// <summary>
        /// Фильтр отображаемых файлов.
        /// </summary>
        public string GetFilter()
        {
            return BrowserControl.oar();
        }

        public void SetFilter(string _)
        {
            BrowserControl.oas(_);
        }

        private static bool ShowDialog(FileBrowserBase browser,
                                       ref string path,
                                       out object tag,
                                       string title,
                                       string description,
                                       string emptyMessage,
                                       bool   showNameField,
                                       bool   allowEmptySelection,
                                       bool   allowRootFolder,
                                       string initialFileName,
                                       string rootPath,
                                       string filter,
                                       Window owner)
        {
            var dialog = new FileBrowserDialog();
            dialog.SetBrowser(browser);
            dialog.SetSelectedPath(path);
            dialog.SetDescription(description);
            dialog.SetEmptyMessage(emptyMessage);
            dialog.SetShowNameField(showNameField);
            dialog.SetAllowEmptySelection(allowEmptySelection);
            dialog.SetAllowRootFolder(allowRootFolder);
            dialog.SetInitialFileName(initialFileName);
            dialog.Owner = owner;

            if (!string.IsNullOrEmpty(title))
            {
                dialog.Title = title;
            }

            if (!string.IsNullOrEmpty(rootPath))
            {
                dialog.SetRootPath(rootPath);
            }

            if (!string.IsNullOrEmpty(filter))
            {
                dialog.SetFilter(filter);
            }

            bool result = dialog.ShowDialog().Value;

            if (result)
            {
                path = dialog.GetSelectedPath();
                tag = dialog.Tag;
                return result;
            }

            path = null;
            tag = null;
            return result;
        }

        /// <summary>
        ///         Отображает диалоговое окно для выбора файла или папки.
        /// </summary>
        /// <param name="browser">
        ///         Средство навигации по файлам и папкам.
        /// </param>
        /// <param name="path">
        ///         Начальный путь.
        /// </param>
        /// <param name="title">
        ///         Текст в рамке окна.
        /// </param>
        /// <param name="description">
        ///         Текст пояснения для всего окна.
        /// </param>
        /// <param name="emptyMessage">
        ///         Сообщение, если ничего не выбрано.
        /// </param>
        /// <param name="showNameField">
        ///         Показывает текстовые поля для имени файла или папки.
        /// </param>
        /// <param name="allowEmptySelection">
        ///         Разрешает пустой выбор.
        /// </param>
        /// <param name="allowRootFolder">
        ///         Разрешает закрыть окно при выбранной корневой папке.
        /// </param>
        /// <param name="initialFileName">
        ///         Имя, которое подставляется в поле имени.
        /// </param>
        /// <param name="owner">
        ///         Окно родительской формы.
        /// </param>
        /// <returns>
        ///         Выбранный путь или null, если окно закрыто без выбора.
        /// </returns>
        public static string ShowDialog(FileBrowserBase browser,
                                        string path,
                                        string title,
                                        string description,
                                        string emptyMessage,
                                        bool   showNameField,
                                        bool   allowEmptySelection,
                                        bool   allowRootFolder,
                                        string initialFileName,
                                        Window owner)
        {
            string result = path;
            object tag;

            if (!ShowDialog(browser,
                            ref result,
                            out tag,
                            title,
                            description,
                            emptyMessage,
                            showNameField,
                            allowEmptySelection,
                            allowRootFolder,
                            initialFileName,
                            string.Empty,
                            string.Empty,
                            owner))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Отображает диалоговое окно для выбора файла или папки.
        /// </summary>
        /// <param name="browser">
        /// Средство навигации по файлам и папкам.
        /// </param>
        /// <param name="tag">
        /// Данные, связанные с выбранным элементом.
        /// </param>
        /// <param name="path">
        /// Начальный путь.
        /// </param>
        /// <param name="title">
        /// Текст в рамке окна.
        /// </param>
        /// <param name="description">
        /// Текст пояснения для всего окна.
        /// </param>
        /// <param name="emptyMessage">
        /// Сообщение, если ничего не выбрано.
        /// </param>
        /// <param name="showNameField">
        /// Показывает текстовые поля для имени файла или папки.
        /// </param>
        /// <param name="allowEmptySelection">
        /// Разрешает пустой выбор.
        /// </param>
        /// <param name="allowRootFolder">
        /// Разрешает закрыть окно при выбранной корневой папке.
        /// </param>
        /// <param name="initialFileName">
        /// Имя, которое подставляется в поле имени.
        /// </param>
        /// <param name="rootPath">
        /// Корневой путь навигации.
        /// </param>
        /// <param name="filter">
        /// Фильтр отображаемых файлов.
        /// </param>
        /// <param name="owner">
        /// Окно родительской формы.
        /// </param>
        public static string ShowDialog(FileBrowserBase browser,
                                        out object         tag,
                                        string             path,
                                        string             title,
                                        string             description,
                                        string             emptyMessage,
                                        bool               showNameField,
                                        bool               allowEmptySelection,
                                        bool               allowRootFolder,
                                        string             initialFileName,
                                        string             rootPath,
                                        string             filter,
                                        Window             owner)
        {
            string result = path;

            if (!ShowDialog(browser,
                            ref result,
                            out tag,
                            title,
                            description,
                            emptyMessage,
                            showNameField,
                            allowEmptySelection,
                            allowRootFolder,
                            initialFileName,
                            rootPath,
                            filter,
                            owner))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        ///InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.bgw(1647190770), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                this.DescriptionText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 2:
                this.BrowserControl = ((BrowserControl)(target));
                return;
            case 3:
                this.NameLabel = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 4:
                this.NameBox = ((InputTextBox)(target));
                return;
            case 5:
                this.PathLabel = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 6:
                this.PathBox = ((InputTextBox)(target));
                return;
            case 7:
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
                return;
            }
            this._contentLoaded = true;
        }
        internal System.Windows.Controls.TextBlock DescriptionText;
        internal BrowserControl BrowserControl;
        internal System.Windows.Controls.TextBlock NameLabel;
        internal InputTextBox NameBox;
        internal System.Windows.Controls.TextBlock PathLabel;
        internal InputTextBox PathBox;
        private bool _contentLoaded;
    }
}
