/*
 * Two edit controls for incoming-webhook commands. The confirm control offers a message-id column
 * chosen from the known columns of the action's first input, plus a confirmation option. The
 * receive control edits a message limit, several include flags, a request body type and a folder
 * path. The body type applies only while the request body box is checked, and the folder only when
 * that type is SaveToFile. SetAvailabilityOfControls shows or hides these fields to match, and
 * GetPropertyChanges and Apply follow the same gating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Commands;

internal partial class IncomingWebhooksCommandConfirmControl
{
    public IncomingWebhooksCommandConfirmControl(IncomingWebhooksCommandBase command)
        : base(command)
    {
        InitializeComponent();
        rsMessagesConfirmationOption.SetEnumOptionsExcept<WebhookMessagesConfirmationOption>(null);
    }


    public IncomingWebhooksCommandConfirm CastedCommand => (IncomingWebhooksCommandConfirm)GetCommand();

    
    public override void ShowPropertiesOverride()
    {
        // The prevalidation label is shown only when the action's first input is not calculated.
        WpfUtil.SetVisibility(!CastedCommand.Action.IsFirstInputCalculated, lblPrevalidation);

        // The stored column name is passed both to the known-name lookup and as the item to
        // select.
        cboMessageIdsColumnName.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(CastedCommand.Action.FirstInput, CastedCommand.MessageIdsColumnName), CastedCommand.MessageIdsColumnName, false);
        MessagesConfirmationOption = CastedCommand.MessagesConfirmationOption;
    }

    
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (MessageIdsColumnName != CastedCommand.MessageIdsColumnName)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.MessageIdsColumnName), CastedCommand.MessageIdsColumnName, MessageIdsColumnName);

        if (MessagesConfirmationOption != CastedCommand.MessagesConfirmationOption)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.MessagesConfirmationOption), CastedCommand.MessagesConfirmationOption, MessagesConfirmationOption);
    }

    
    public override void Apply()
    {
        CastedCommand.MessageIdsColumnName = MessageIdsColumnName;
        CastedCommand.MessagesConfirmationOption = MessagesConfirmationOption;
    }

    
    /// <summary>
    /// Read-only: the combo is filled and selected only by LoadItemsFromStrings in
    /// ShowPropertiesOverride.
    /// </summary>
    private string MessageIdsColumnName => cboMessageIdsColumnName.SelectedValue;

    private WebhookMessagesConfirmationOption MessagesConfirmationOption
    {
        get => (WebhookMessagesConfirmationOption)rsMessagesConfirmationOption.SelectedIndex;
        set => rsMessagesConfirmationOption.SelectedIndex = (int)value;
    }
}



internal partial class IncomingWebhooksCommandReceiveControl
{
    public IncomingWebhooksCommandReceiveControl(IncomingWebhooksCommandBase command)
        : base(command)
    {
        InitializeComponent();
        cboMaxMessages.ItemsSource = CollectionUtil.IntList(1, 10, 1);
        // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
        rsRequestBodyType.SetEnumOptionsExcept<WebhookRequestBodyType>(null);
    }


    public IncomingWebhooksCommandReceive CastedCommand => (IncomingWebhooksCommandReceive)GetCommand();

    
    public override void ShowPropertiesOverride()
    {
        MaxMessages = CastedCommand.MaxMessages;
        DontDeleteMessages = CastedCommand.DontDeleteMessages;
        RequestBody = CastedCommand.RequestBody;
        Headers = CastedCommand.Headers;
        UrlParameters = CastedCommand.UrlParameters;
        Metadata = CastedCommand.Metadata;
        RequestBodyType = CastedCommand.RequestBodyType;
        // FolderPath is read from a Clone of the command's path here, and Apply stores another
        // Clone.
        FolderPath = CastedCommand.FolderPath.Clone();

        // Called after every field is loaded, because the event handlers below ignore changes made
        // while IsRefreshing is set.
        SetAvailabilityOfControls();
    }

    
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (MaxMessages != CastedCommand.MaxMessages)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.MaxMessages), CastedCommand.MaxMessages, MaxMessages);

        if (DontDeleteMessages != CastedCommand.DontDeleteMessages)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.DontDeleteMessages), CastedCommand.DontDeleteMessages, DontDeleteMessages);

        if (RequestBody != CastedCommand.RequestBody)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.RequestBody), CastedCommand.RequestBody, RequestBody);

        if (Headers != CastedCommand.Headers)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.Headers), CastedCommand.Headers, Headers);
        
        if (UrlParameters != CastedCommand.UrlParameters)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.UrlParameters), CastedCommand.UrlParameters, UrlParameters);
        
        if (Metadata != CastedCommand.Metadata)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.Metadata), CastedCommand.Metadata, Metadata);

        // Body type and folder are compared only when the request body is checked; for example,
        // with the box unchecked, a changed type adds no entry.
        if (RequestBody)
        {
            if (RequestBodyType != CastedCommand.RequestBodyType)
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.RequestBodyType), CastedCommand.RequestBodyType, RequestBodyType);

            // The folder matters only for SaveToFile, so under any other type a differing folder
            // is not reported.
            if (RequestBodyType == WebhookRequestBodyType.SaveToFile)
            {
                if (!FolderPath.Equals(CastedCommand.FolderPath))
                    propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.FolderPath), CastedCommand.FolderPath, FolderPath);
            }
        }
    }

    
    public override void Apply()
    {
        CastedCommand.MaxMessages = MaxMessages;
        CastedCommand.DontDeleteMessages = DontDeleteMessages;
        CastedCommand.RequestBody = RequestBody;
        CastedCommand.Headers = Headers;
        CastedCommand.UrlParameters = UrlParameters;
        CastedCommand.Metadata = Metadata;

        // This uses the same gating as GetPropertyChanges: with the request body unchecked, the
        // command keeps its previous RequestBodyType and FolderPath rather than having them
        // cleared.
        if (RequestBody)
        {
            CastedCommand.RequestBodyType = RequestBodyType;

            if (RequestBodyType == WebhookRequestBodyType.SaveToFile) 
                CastedCommand.FolderPath = FolderPath.Clone();
        }
    }

    
    private void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(RequestBody, tbRequestBody, rsRequestBodyType);
        // The folder grid needs both conditions: for example, with RequestBody true and SaveToFile
        // selected it shows, but with RequestBody false it stays hidden whatever the type is.
        WpfUtil.SetVisibility(RequestBody && RequestBodyType == WebhookRequestBodyType.SaveToFile, gridFolderPath);
        // Showing or hiding fields changes the control's layout, so the container is resized after
        // each visibility change.
        GetActionContainer().Resize();
    }

    
    private int MaxMessages
    {
        // With nothing selected, SelectedValue is null and Convert.ToInt32 returns 0, which is
        // outside the offered list.
        get => Convert.ToInt32(cboMaxMessages.SelectedValue);
        set => cboMaxMessages.SelectedValue = value;
    }

    private bool DontDeleteMessages
    {
        // Nullable.Value throws if the box is in the indeterminate state, so these getters assume
        // every checkbox holds true or false; the same holds for the checkboxes below.
        get => chkDontDeleteMessages.IsChecked.Value;
        set => chkDontDeleteMessages.IsChecked = value;
    }

    private bool RequestBody
    {
        get => chkRequestBody.IsChecked.Value;
        set => chkRequestBody.IsChecked = value;
    }

    private bool Headers
    {
        get => chkHeaders.IsChecked.Value;
        set => chkHeaders.IsChecked = value;
    }

    private bool UrlParameters
    {
        get => chkUrlParameters.IsChecked.Value;
        set => chkUrlParameters.IsChecked = value;
    }

    private bool Metadata
    {
        get => chkMetadata.IsChecked.Value;
        set => chkMetadata.IsChecked = value;
    }

    private WebhookRequestBodyType RequestBodyType
    {
        get => (WebhookRequestBodyType)rsRequestBodyType.SelectedIndex;
        set => rsRequestBodyType.SelectedIndex = (int)value;
    }

    private TypifiedPath FolderPath
    {
        get => ctlFolderPath.TypifiedPath;
        // The null-conditional chain passes null as the first input when the command or its action
        // is missing.
        set => ctlFolderPath.SetTypifiedPathWithColumnNames(value, CastedCommand?.Action?.FirstInput);
    }

    private void rsRequestBodyType_SelectionChanged(object sender, StringEventArgs e)
    {
        // Changes made while IsRefreshing is set are skipped; ShowPropertiesOverride makes its own
        // call once loading is done.
        if (IsRefreshing)
            return;

        SetAvailabilityOfControls();
    }

    private void chkRequestBody_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
        if (IsRefreshing)
            return;

        SetAvailabilityOfControls();
    }
}
