namespace Views;

abstract class CatalogCommandsControlBase :
    System.Windows.Controls.UserControl,
    System.Windows.Markup.IComponentConnector
{
    private Morph.CSContracts.Catalog.CatalogItem catalogItem;

    internal System.Windows.Controls.TextBlock EmptyMessageText;
    internal System.Windows.Controls.HeaderedItemsControl CommandList;
    internal System.Windows.Controls.TextBlock CaptionText;
    internal Morph.Controls.ImageButton SortButton;
    internal IconLabel HeaderLabel;
    private bool contentLoaded;

    protected abstract
    System.Collections.Generic.IEnumerable<Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase>
    GetCommands();

    protected abstract
    Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase
    CreateCommand();

    protected abstract void OnCommandAdded(
        Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase command);

    protected abstract void OnCommandRemoved(
        Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase command);

    protected abstract void SetCommands(
        System.Collections.Generic.IEnumerable<Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase>
        commands);

    protected abstract string GetCaption();

    protected abstract string GetHeader();

    protected abstract string GetEmptyMessage();

    public
    CatalogCommandsControlBase()
    {
        InitializeComponent();

        HeaderLabel.Text = GetHeader();
        EmptyMessageText.Text = GetEmptyMessage();
        CaptionText.Text = GetCaption();

        SetCommandItems(
            new System.Collections.ObjectModel.ObservableCollection<CatalogItemCommandViewModel>());
    }

    private void UpdateControls()
    {
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(
            Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(
                ((System.Collections.IList) (GetCommandItems()))), EmptyMessageText);

        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(
            !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(
                ((System.Collections.IList) (GetCommandItems()))), CommandList);

        Morph.Wpf.Common.Utils.WpfUtil.EnableControls((GetCommandItems().Count > 1), SortButton);
    }

    private void
    OnRemoveButtonClick(
        object sender,
        System.Windows.RoutedEventArgs e)
    {
        Morph.Controls.ImageButton button =
            ((Morph.Controls.ImageButton) (sender));

        RemoveCommand((
            (CatalogItemCommandViewModel) (button.Tag)));
    }

    private void
    OnAddButtonClick(
        object sender,
        System.Windows.RoutedEventArgs e)
    {
        AddCommand();
    }

    private void
    OnEditButtonClick(
        object sender,
        System.Windows.RoutedEventArgs e)
    {
        Morph.Controls.ImageButton button =
            ((Morph.Controls.ImageButton) (sender));

        EditCommand((
            (CatalogItemCommandViewModel)
            (button.Tag)));
    }

    private void
    OnSortButtonClick(
        object sender,
        System.Windows.RoutedEventArgs e)
    {
        ReorderCommands();
    }

    private bool ReorderCommands()
    {
        if (
            ListReorderDialog<CatalogItemCommandViewModel>.Reorder(
                GetCommandItems(),
                "Run any pending asynchronous batch operations before saving.",
                null,
                "Pending operations",
                null,
                null,
                System.Windows.Window.GetWindow(this)))
        {
            SetCommands(
                System.Linq.Enumerable.Select(
                    GetCommandItems(),
                    item => item.Command));

            RaiseCommandsChanged();

            return true;
        }

        return false;
    }

    private
        void
        AddCommand()
    {
        Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase command =
            CreateCommand();

        if (
            CatalogCommandDialog.
            ShowEditDialog(
                GetCatalogItem(),
                command,
                true,
                System.Windows.Window.GetWindow(this)))
        {
            OnCommandAdded(command);

            CatalogItemCommandViewModel item = new CatalogItemCommandViewModel(command);

            GetCommandItems().Add(item);

            Morph.Wpf.Common.Utils.WpfUtil.
            ScrollToItem(CommandList, item);

            UpdateControls();

            RaiseCommandsChanged();
        }
    }

    private
        void
        EditCommand(CatalogItemCommandViewModel item)
    {
        if (item.Command.Action ==
            Morph.CSContracts.Catalog.CatalogItemCommandActionType.Unit)
        {
            MessageDialogs.ShowInformation(
                "Sorry, this functionality is under construction.",
                System.Windows.Window.GetWindow(this));

            return;
        }

        if (
            CatalogCommandDialog.
            ShowEditDialog(
                GetCatalogItem(),
                item.Command,
                false,
                System.Windows.Window.GetWindow(this)))
        {
            item.Refresh();

            RaiseCommandsChanged();
        }

        UpdateControls();
    }

    private
        void
        RemoveCommand(CatalogItemCommandViewModel item)
    {
        OnCommandRemoved(item.Command);

        GetCommandItems().Remove(item);

        UpdateControls();

        RaiseCommandsChanged();
    }

    public
    System.Collections.ObjectModel.
    ObservableCollection<CatalogItemCommandViewModel>
    GetCommandItems()
    {
        return CommandList.ItemsSource as
            System.Collections.ObjectModel.
            ObservableCollection<CatalogItemCommandViewModel>;
    }

    public
        void
        SetCommandItems(
            System.Collections.ObjectModel.
            ObservableCollection<CatalogItemCommandViewModel> items)
    {
        CommandList.ItemsSource = items;

        UpdateControls();
    }

    public
    Morph.CSContracts.Catalog.
    CatalogItem
    GetCatalogItem()
        =>
            catalogItem;

    public
        void
        SetCatalogItem(
            Morph.CSContracts.Catalog.CatalogItem item)
    {
        catalogItem = item;

        SetCommandItems(
            catalogItem !=
            null
                ?
                    new
                        System.Collections.ObjectModel.
                        ObservableCollection<CatalogItemCommandViewModel>(
                        System.Linq.Enumerable.Select(
                            GetCommands(),
                            command => new CatalogItemCommandViewModel(
                                command)))
                :
                    new
                        System.Collections.ObjectModel.
                        ObservableCollection<CatalogItemCommandViewModel>());
    }

    public event System.EventHandler CommandsChanged;

    protected
        virtual
        void
        RaiseCommandsChanged(
            System.EventArgs e) =>
            CommandsChanged
                ?.Invoke(
                    this,
                    e);

    protected virtual void RaiseCommandsChanged() => RaiseCommandsChanged(System.EventArgs.Empty);

    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCode(
        "PresentationBuildTasks",
        "10.0.14.0")]
    public
        void
        InitializeComponent()
    {
        if (contentLoaded)
        {
            return;
        }

        contentLoaded =
            true;

        System.Uri resourceLocator =
            new System.Uri(
                "/Morph.Desktop.CommandAction;V6.2.0.4;component/ui/commandaction/parameterui/o" +
                "permultipleitemsparameteruibase.xaml",
                System.UriKind.Relative);

        System.Windows.Application.LoadComponent(this, resourceLocator);
    }

    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCode(
        "PresentationBuildTasks",
        "10.0.14.0")]
    internal
        System.Delegate
        CreateHandler(
            System.Type
                delegateType,
            string
                handler) =>
        System.Delegate.CreateDelegate(
            delegateType,
            this,
            handler);

    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCode(
        "PresentationBuildTasks",
        "10.0.14.0")]
    [System.ComponentModel.EditorBrowsable(
        System.ComponentModel.EditorBrowsableState.Never)]
    void
    System.Windows.Markup.IComponentConnector.Connect(
        int
            connectionId,
        object
            target)
    {
        switch (
        connectionId)
        {
            case 1:
                EmptyMessageText =
                    ((System.Windows.Controls.TextBlock)
                        (target));

                return;

            case 2:
                CommandList =
                    ((System.Windows.Controls.HeaderedItemsControl)
                        (target));

                return;

            case 3:
                CaptionText =
                    ((System.Windows.Controls.TextBlock)
                        (target));

                return;

            case 4:
                SortButton =
                    ((Morph.Controls.ImageButton)
                        (target));

                return;

            case 5:
                HeaderLabel =
                    ((IconLabel)
                        (target));

                return;

            default:
                contentLoaded =
                    true;

                return;
        }
    }
}
