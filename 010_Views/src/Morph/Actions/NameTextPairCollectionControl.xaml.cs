using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Controls;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Views;

namespace Morph.Actions;

///<summary>
/// UserControl for editing a NameTextPairCollection. The label for the name part can be set
///by setting the HeaderName property. The label for the text part can be set by
///setting the HeaderValue property. The AddButtonText may be used to provide
///a custom text for the Add-Button.
///The available MetaDataset is used to display the columns of the MetaDataset
///as suggestions when assigning a name.
///</summary>
internal partial class NameTextPairCollectionControl : UserControl
{
    public NameTextPairCollectionControl()
    {
        InitializeComponent();

        // Once row containers exist, each row's ParameterEditor2 can be found and set up. Before
        // that, the per-row lookup has nothing to find.
        ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
        // Adding or removing items changes the count, and the count decides whether the reorder
        // button is enabled.
        ((INotifyCollectionChanged)ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
    }

    #region Events

    /// <summary>
    /// An event that is fired when a property of the control was changed by the user
    /// </summary>
    public event EventHandler? PropertyChanged;

    #endregion

    #region Public members

    public ActionContainer? Container { get; set; }
    public string TextTypeText { get; set; } = string.Empty;
    public string ListTypeText { get; set; } = string.Empty;
    public IEnumerable<string> TextValues { get; set; } = new List<string>();
    public MetaDataset? MetaDataset { get; set; }
    public bool AllowList { get; set; }
    public bool AllowFirstValue { get; set; }

    public NameTextPairCollection? Items
    {
        // The setter stores the given collection itself as ItemsSource, so the getter returns that
        // same instance.
        get => (NameTextPairCollection?)ctlItems.ItemsSource;
        set
        {
            // For an unknown reason, the grid is only updated the second
            // time the itemssource is set:
            ctlItems.ItemsSource = null;
            ctlItems.ItemsSource = value;

            // Replacing the whole source raises no Add or Remove, so the reorder button is updated
            // here directly.
            SetAvailabilityOfControls();
        }
    }

    public string AddButtonText
    {
        get => btnAdd.Text;
        set => btnAdd.Text = value;
    }

    /// <summary>
    /// The reorder button's tooltip text
    /// </summary>
    public string? ReorderButtonText
    {
        get => btnReorder.ToolTip as string;
        set => btnReorder.ToolTip = value;
    }

    public string HeaderName
    {
        get => tbHeaderName.Text;
        set => tbHeaderName.Text = value;
    }

    public string HeaderValue
    {
        get => tbHeaderValue.Text;
        set => tbHeaderValue.Text = value;
    }

    /// <summary>
    /// Validates that all properties of the items have been set. If not, shows a message
    /// box with a meaningful error message and focuses on the first incomplete property.
    /// </summary>
    /// <returns>true/false</returns>
    public bool Validate(Action? beforeMessageCallback = null)
    {
        // Stops at the first incomplete pair, and checks its name before its text. An empty
        // collection is valid and returns true.
        foreach (NameTextPair nameTargetPair in Items)
        {
            if (string.IsNullOrWhiteSpace(nameTargetPair.Name))
            {
                // The callback runs before the cell lookup and the message box. This lets the
                // caller bring the grid into view first.
                beforeMessageCallback?.Invoke();
                WpfHelpers.ScrollToItem(ctlItems, nameTargetPair, "Name");
                MessageDialogs.ShowError(Localizer.Localize("*Name is required"), this);
                return false;
            }

            // Only constant texts need a value. Other text types pass with an empty value.
            if (nameTargetPair.Text.Type == TypifiedTextType.Constant &&
                string.IsNullOrWhiteSpace(nameTargetPair.Text.Value))
            {
                beforeMessageCallback?.Invoke();
                WpfHelpers.ScrollToItem(ctlItems, nameTargetPair, "TextType");
                MessageDialogs.ShowError(Localizer.Localize("*Text is required"), this);
                return false;
            }
        }

        return true;
    }

    #endregion

    #region Private methods

    private void ctlItems_ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
    {
        if (ctlItems.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
        {
            // Every row is set up again each time generation finishes, including rows that were
            // set up before.
            foreach (NameTextPair nameTargetPair in ctlItems.Items)
            {
                var ctlText = WpfUtil.FindItemControl<Views.ParameterEditor2>
                    (ctlItems, nameTargetPair, "TextType", true);

                ctlText.SetFilePath(Container?.GetProjectFilePath());

                // When lists are allowed, the list label and values are only set if ListTypeText
                // is not empty.
                if (!AllowList)
                    ctlText.HideListOption();
                else if (!string.IsNullOrEmpty(ListTypeText))
                {
                    ctlText.ListOptionText = ListTypeText;
                    ctlText.SetListValues(TextValues);
                }

                if (!string.IsNullOrEmpty(TextTypeText))
                    ctlText.TextOptionText = TextTypeText;

                if (!AllowFirstValue)
                    ctlText.HideFilterOption();
                else
                    ctlText.LoadColumnNames(Container?.Action?.FirstInput ?? MetaDataset);
            }
        }
    }

    private void ctlItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Move and Replace keep the count the same, so only Add and Remove need to refresh the
        // button.
        if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            SetAvailabilityOfControls();
    }

    private void btnAdd_Click(object sender, RoutedEventArgs e)
    {
        // The container is resized to fit the new row before listeners are told of the change.
        Items.Add(new NameTextPair());
        Container?.Resize();
        OnPropertyChanged(EventArgs.Empty);
    }

    private void btnRemove_Click(object sender, RoutedEventArgs e)
    {
        var ctl = (Controls.ImageButton)sender;

        // Each remove button's Tag holds the pair of its own row.
        Items.Remove((NameTextPair)ctl.Tag);
        Container?.Resize();
        OnPropertyChanged(EventArgs.Empty);
    }

    private void btnReorder_Click(object sender, RoutedEventArgs e)
    {
        // Try to reorder the items
        if (ListReorderDialog<NameTextPair>.Show(Items, "*Reorder", null, ReorderButtonText, null, null,
            Window.GetWindow(this)))
        {
            // Only notify that there has been a change if the collection has been reordered
            OnPropertyChanged(EventArgs.Empty);
        }
    }

    private void txtName_TextChanged(object sender, TextChangedEventArgs e)
    {
        OnPropertyChanged(EventArgs.Empty);
    }

    private void ctlText_TypeOrValueChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(EventArgs.Empty);
    }

    private void SetAvailabilityOfControls()
    {
        // The reorder button is disabled if there are less than two items
        btnReorder.IsEnabled = ctlItems.Items.Count > 1;
    }

    protected virtual void OnPropertyChanged(EventArgs e)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, e);
    }
    #endregion
}
