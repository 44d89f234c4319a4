/*
 * Maintains a list of issue attachment definitions and edits them through one
 * AttachmentItemControl per item. The definition collection is the list's ItemsSource. The add
 * buttons append a definition of a given type, and the delete button removes its own definition.
 * Add and Remove notifications from the list then raise the attachments-changed event. Data
 * connector, parameters, meta dataset and project are held in fields and pushed into the item
 * controls whenever the list finishes generating its containers. Validation and saving walk the
 * definitions and look up each one's control. SetAttachments must have been called before any
 * method that reads GetAttachments.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Editors
{
  //#################################################################################################################
  internal sealed partial class IssueAttachmentsEditor : UserControl
  {
    /// <summary>
    /// Handed to every item control by the StatusChanged handler; SetDataConnector replaces it.
    /// </summary>
    private MorphServerDataConnector _dataConnector;
    private ParameterCollection _parameters;
    private MetaDataset _metaDataset;
    private Project _morphTransferProject;
    /// <summary>
    /// Multicast handler list managed by AddAttachmentsChanged and RemoveAttachmentsChanged and
    /// invoked by RaiseAttachmentsChanged.
    /// </summary>
    private EventHandler _attachmentDefinitionChanged;

    //-------------------------------------------------------------------------------------------------------------
    public IssueAttachmentsEditor()
    {
      InitializeComponent();
      
      // Item controls exist only once containers are generated, so shared state is pushed here.
      // SetParameters, SetMetaDataset and SetProject only store a field, and the new values reach
      // item controls the next time this handler runs.
      AttachmentList.ItemContainerGenerator.StatusChanged += delegate
      {
        if (AttachmentList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
        {
          foreach (IssueAttachmentDefinition attachmentDefinition in AttachmentList.Items)
          {
            var itemControl = AttachmentList.FindItemControl<AttachmentItemControl>(attachmentDefinition);
            // A definition whose container cannot be found yields null and simply gets no state.
            if (itemControl != null)
            {
              itemControl.DataConnector = _dataConnector;
              itemControl.SetParameters(GetParameters());
              itemControl.SetMetaDataset(GetMetaDataset());
              itemControl.SetProject(GetProject());
            }
          }
        }
      };

      ((INotifyCollectionChanged)AttachmentList.Items).CollectionChanged += AttachmentsControl_Items_CollectionChanged;
    }
    //-------------------------------------------------------------------------------------------------------------
    void AttachmentsControl_Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Only Add and Remove raise the event; Replace, Move and Reset actions raise nothing.
      if (e.Action.IsOneOf(NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove))
      {
        RaiseAttachmentsChanged(EventArgs.Empty);
      }
    }
    //-------------------------------------------------------------------------------------------------------------
    private void Delete_Click(object sender, RoutedEventArgs e)
    {
      // The sender must be an ImageButton, otherwise the cast throws.
      var button = (ImageButton)sender;
      // The delete button's Tag is bound to its own definition, so the item to remove comes from
      // the button that was clicked.
      // The change event comes from CollectionChanged.
      GetAttachments().Remove((IssueAttachmentDefinition)button.Tag);
    }
    //-------------------------------------------------------------------------------------------------------------
    private void ToolbarControl_DataConnectorChanged(object sender, EventArgs e)
    {
      // A data connector change on the toolbar is reported to listeners as an attachments change.
      RaiseAttachmentsChanged(EventArgs.Empty);
    }
    //-------------------------------------------------------------------------------------------------------------
    private void AddFileAttachment_Click(object sender, RoutedEventArgs e)
    {
      // Each add button creates a definition carrying only its type; the change event follows from
      // CollectionChanged.
      GetAttachments().Add(new IssueAttachmentDefinition(IssueAttachmentType.File));
    }
    //-------------------------------------------------------------------------------------------------------------
    private void AddVariableFolderAttachment_Click(object sender, RoutedEventArgs e)
    {
      GetAttachments().Add(new IssueAttachmentDefinition(IssueAttachmentType.VariableFolder));
    }
    //-------------------------------------------------------------------------------------------------------------
    private void AddSharepointService_Click(object sender, RoutedEventArgs e)
    {
      GetAttachments().Add(new IssueAttachmentDefinition(IssueAttachmentType.SharepointService));
    }
    //-------------------------------------------------------------------------------------------------------------
    private void AddMorphInternalAttachment_Click(object sender, RoutedEventArgs e)
    {
      GetAttachments().Add(new IssueAttachmentDefinition(IssueAttachmentType.MorphInternal));
    }
    //-------------------------------------------------------------------------------------------------------------
    private void AddInternalAttachment_Click(object sender, RoutedEventArgs e)
    {
      GetAttachments().Add(new IssueAttachmentDefinition(IssueAttachmentType.SystemAttachment));
    }
    //-------------------------------------------------------------------------------------------------------------
    public bool ValidateAllItems(Action afterValidationOperation)
    {
      // Returns false on the first invalid item, so later items are not validated;
      // afterValidationOperation is passed to each control that is checked.
      foreach (IssueAttachmentDefinition attachmentDefinition in GetAttachments())
      {
        // A definition without a generated container gives null here and is skipped.
        var attachmentControl = AttachmentList.FindItemControl<AttachmentItemControl>(attachmentDefinition);

        // if invalid, return without any futher checks 
        if (attachmentControl != null && !attachmentControl.Validate(afterValidationOperation))
          return false;
      }

      // Also true for an empty list, or when no definition has a control yet.
      return true;
    }
    //-------------------------------------------------------------------------------------------------------------
    public IssueAttachmentDefinitionCollection GetAttachments()
    {
      // Null until SetAttachments has run, and the cast throws if ItemsSource holds any other
      // collection type.
      return (IssueAttachmentDefinitionCollection)AttachmentList.ItemsSource;
    }
    //-------------------------------------------------------------------------------------------------------------
    public void SetAttachments(IssueAttachmentDefinitionCollection attachmentDefinitions)
    {
      // Clearing first means that assigning the same collection instance again is still a change,
      // so the list rebinds and regenerates its containers.
      AttachmentList.ItemsSource = null;
      AttachmentList.ItemsSource = attachmentDefinitions;
    }
    //-------------------------------------------------------------------------------------------------------------
    public void SetDataConnector(MorphServerDataConnector morphServerDataConnector)
    {
      _dataConnector = morphServerDataConnector;
      // The field is stored before the refresh, so that when containers are generated again the
      // StatusChanged handler hands the new connector to each item control.
      AttachmentList.RefreshItemsControl();
    }
    //-------------------------------------------------------------------------------------------------------------
    public void SaveAllItems()
    {
      foreach (IssueAttachmentDefinition attachmentDefinition in GetAttachments())
      {
        var attachmentControl = AttachmentList.FindItemControl<AttachmentItemControl>(attachmentDefinition);
        // Definitions without a generated control are skipped by the null-conditional call.
        attachmentControl?.ResetValues();
      }
    }
    //-------------------------------------------------------------------------------------------------------------
    public ParameterCollection GetParameters()
    {
      return _parameters;
    }
    //-------------------------------------------------------------------------------------------------------------
    public void SetParameters(ParameterCollection parameters)
    {
      _parameters = parameters;
    }
    //-------------------------------------------------------------------------------------------------------------
    public MetaDataset GetMetaDataset()
    {
      return _metaDataset;
    }
    //-------------------------------------------------------------------------------------------------------------
    public void SetMetaDataset(MetaDataset metaDataset)
    {
      _metaDataset = metaDataset;
    }
    //-------------------------------------------------------------------------------------------------------------
    public Project GetProject()
    {
      return _morphTransferProject;
    }
    //-------------------------------------------------------------------------------------------------------------
    public void SetProject(Project project)
    {
      _morphTransferProject = project;
    }
    //-------------------------------------------------------------------------------------------------------------
    public void AddAttachmentsChanged(EventHandler handler)
    {
      // Delegate.Combine appends the handler, so adding the same handler twice makes it run twice
      // per event.
      _attachmentDefinitionChanged = (EventHandler)Delegate.Combine(_attachmentDefinitionChanged, handler);
    }
    //-------------------------------------------------------------------------------------------------------------
    public void RemoveAttachmentsChanged(EventHandler handler)
    {
      // Delegate.Remove drops the last matching occurrence, and does nothing if the handler is not
      // present.
      _attachmentDefinitionChanged = (EventHandler)Delegate.Remove(_attachmentDefinitionChanged, handler);
    }
    //-------------------------------------------------------------------------------------------------------------
    protected void RaiseAttachmentsChanged(EventArgs args)
    {
      // Does nothing when no handler is registered; the sender is always this editor.
      _attachmentDefinitionChanged?.Invoke(this, args);
    }
  }
  //#################################################################################################################
}
