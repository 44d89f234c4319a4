/*
 * Edits a receive command for incoming webhooks: how many messages to take, whether to keep them,
 * which request parts to capture, the body type and an attachment folder. The editor runs a fixed
 * cycle: LoadFromCommand copies the model into the controls, ValidateInput checks them,
 * CollectChanges logs old/new pairs and SaveToCommand writes them back. Each private Get/Set pair
 * touches one control only, so the model is read or written only in those four methods. Body type
 * and folder matter only when the request-body box is checked, and the folder only for
 * MessageAttachments; visibility, logging, validation and saving all follow that nesting.
 */
namespace App.Views
{
    using System;
    using System.Windows;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Util;
    

    /// <summary>
    /// Interaction logic for IncomingWebhookCommandVM.xaml
    /// </summary>
    internal sealed partial class IncomingWebhookCommandVM : CommandEditorBase2
    {
        public IncomingWebhookCommandVM(IncomingWebhooksCommandBase baseBModel) : base(baseBModel)
        {
            InitializeComponent();
            
            // The max-messages combo is limited to the values produced by IntList(1, 10, 1), so a
            // saved count is always one of them when an item is selected.
            MaxMessagesCombo.ItemsSource = CollectionUtil.IntList(1, 10, 1);
        }

        public IncomingWebhooksCommandReceive GetCommand()
        {
            // The cast throws InvalidCastException if the editor was built over a different
            // IncomingWebhooksCommandBase subtype than the receive command.
            return (IncomingWebhooksCommandReceive)GetModel();
        }

        public override void LoadFromCommand()
        {
            SetMaxMessages(GetCommand().MaxMessages);
            SetDontDeleteMessages(GetCommand().DontDeleteMessages);

            SetRequestBody(GetCommand().RequestBody);
            
            SetHeaders(GetCommand().Headers);
            SetUrlParameters(GetCommand().UrlParameters);
            SetMetadata(GetCommand().Metadata);
            
            SetRequestBodyType(GetCommand().RequestBodyType);
            // The control gets a clone rather than the command's own path object; CollectChanges
            // later compares the two with Equals.
            SetFolderPath(GetCommand().FolderPath.Clone());
            
            // Runs last because it reads the request-body check and body-type combo set above; the
            // change handlers skip it while IsLoading is true.
            SetVisibility();
        }

        public override void CollectChanges(ChangeRecorder log)
        {
            if (GetMaxMessages() != GetCommand().MaxMessages)
            {
                log.Add("MaxMessages", GetCommand().MaxMessages, GetMaxMessages());
            }
            
            if (GetDontDeleteMessages() != GetCommand().DontDeleteMessages)
            {
                log.Add("DontDeleteMessages", GetCommand().DontDeleteMessages, GetDontDeleteMessages());
            }
            
            if (GetRequestBody() != GetCommand().RequestBody)
            {
                log.Add("RequestBody", GetCommand().RequestBody, GetRequestBody());
            }
            
            if (GetHeaders() != GetCommand().Headers)
            {
                log.Add("Headers", GetCommand().Headers, GetHeaders());
            }
            
            if (GetUrlParameters() != GetCommand().UrlParameters)
            {
                log.Add("UrlParameters", GetCommand().UrlParameters, GetUrlParameters());
            }
            
            if (GetMetadata() != GetCommand().Metadata)
            {
                log.Add("Metadata", GetCommand().Metadata, GetMetadata());
            }
            
            // Body-type and folder changes are logged only while the body is enabled, matching
            // SaveToCommand. Example: unchecking the body and also changing the type logs just
            // RequestBody.
            if (GetRequestBody())
            {
                if (GetRequestBodyType() != GetCommand().RequestBodyType)
                {
                    log.Add("RequestBodyType", GetCommand().RequestBodyType, GetRequestBodyType());
                }
                
                if (GetRequestBodyType() == WebhookRequestBodyType.MessageAttachments &&
                    !GetFolderPath().Equals(GetCommand().FolderPath))
                {
                    log.Add("FolderPath", GetCommand().FolderPath, GetFolderPath());
                }
            }

        }

        public override void SaveToCommand()
        {
            GetCommand().MaxMessages = GetMaxMessages();
            GetCommand().DontDeleteMessages = GetDontDeleteMessages();

            GetCommand().RequestBody = GetRequestBody();
            
            // With the body disabled, the command keeps its previous RequestBodyType and
            // FolderPath untouched.
            if (GetRequestBody())
            {
                GetCommand().RequestBodyType = GetRequestBodyType();
                if (GetRequestBodyType() == WebhookRequestBodyType.MessageAttachments)
                {
                    GetCommand().FolderPath = GetFolderPath().Clone();
                }
            }
            
            GetCommand().Headers = GetHeaders();
            GetCommand().UrlParameters = GetUrlParameters();
            GetCommand().Metadata = GetMetadata();
        }

        public override bool ValidateInput()
        {
            // Only the folder path is validated, and only when it is visible: body enabled and
            // type MessageAttachments.
            if (GetRequestBody() && 
                GetRequestBodyType() == WebhookRequestBodyType.MessageAttachments && 
                !FolderPathControl.Validate("IncomingWebhookCommandVMRecPath", null))
            {
                return false;
            }

            return true;
        }

        private void SetVisibility()
        {
            WpfUtil.SetVisibility(GetRequestBody(), BodyTypeHint, BodyTypeCombo);
            WpfUtil.SetVisibility(GetRequestBody() && GetRequestBodyType() == WebhookRequestBodyType.MessageAttachments, FolderPathGrid);
            GetPage().SetTitle();
        }

        private int GetMaxMessages()
        {
            // Convert.ToInt32 turns a null SelectedValue into 0, which is not in the combo's list.
            return Convert.ToInt32(
                MaxMessagesCombo.SelectedValue);
        }

        private void SetMaxMessages(int enabled)
        {
            MaxMessagesCombo.SelectedValue = enabled;
        }
        
        private bool GetDontDeleteMessages()
        {
            // IsChecked.Value throws InvalidOperationException if the check box is in its
            // indeterminate (null) state; the same holds for the other check-box getters.
            return DontDeleteCheck.IsChecked.Value;
        }
        
        private void SetDontDeleteMessages(bool enabled)
        {
            DontDeleteCheck.IsChecked = enabled;
        }
        
        private bool GetRequestBody()
        {
            return RequestBodyCheck.IsChecked.Value;
        }
        
        private void SetRequestBody(bool enabled)
        {
            RequestBodyCheck.IsChecked = enabled;
        }
       
        private bool GetHeaders()
        {
            return HeadersCheck.IsChecked.Value;
        }
        
        private void SetHeaders(bool enabled)
        {
            HeadersCheck.IsChecked = enabled;
        }
        
        private bool GetUrlParameters()
        {
            return UrlParametersCheck.IsChecked.Value;
        }
        
        private void SetUrlParameters(bool enabled)
        {
            UrlParametersCheck.IsChecked = enabled;
        }
        
        private bool GetMetadata()
        {
            return MetadataCheck.IsChecked.Value;
        }
        
        private void SetMetadata(bool enabled)
        {
            MetadataCheck.IsChecked = enabled;
        }

        private WebhookRequestBodyType GetRequestBodyType()
        {
            // The enum is taken straight from the item index, so the combo's item order must match
            // the enum's numeric values; no selection (-1) becomes the enum value -1.
            return (WebhookRequestBodyType)BodyTypeCombo.SelectedIndex;
        }

        private void SetRequestBodyType(WebhookRequestBodyType enabled)
        {
            BodyTypeCombo.SelectedIndex = (int)enabled;
        }

        private TypifiedPath GetFolderPath()
        {
            return FolderPathControl.TypifiedPath;
        }
        
        private void SetFolderPath(TypifiedPath typifiedPath)
        {
            // Column names come from the model action's first input; the null-conditional chain
            // passes null when there is no model or action.
            FolderPathControl.SetTypfiedPathWithColumnNames(
                typifiedPath, GetModel()?.Action?.FirstInput);
        }
        
        private void Cb_requestBodyType_SelectionChanged(object sender, StringEventArgs e)
        {
            // During LoadFromCommand these events are ignored, because it calls SetVisibility
            // itself once all values are in place.
            if (!IsLoading)
            {
                SetVisibility();
            }
        }

        private void Cbox_sendRequestBody_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLoading)
            {
                SetVisibility();
            }
        }
    }
}
