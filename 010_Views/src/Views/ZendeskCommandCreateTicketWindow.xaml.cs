namespace Views
{
  using System;
  using System.Windows;
  using System.Windows.Controls;

  using Morph.CSContracts;
  using Morph.CSContracts.Commands;
  using Morph.Wpf.Common.Utils;

  /// <summary>
  /// Interaction logic for the ZendeskCommandCreateTicketWindow.xaml
  /// </summary>
  internal sealed partial class ZendeskCreateTicketView
  {
    /// <summary>
    /// Called for initialization
    /// </summary>
    public ZendeskCreateTicketView(ZendeskCommandCreateTicket action) : base(action)
    {
      this.InitializeComponent();

      // hide the list option of the parameter editors:
      SubjectControl.HideListOption();
      AgentControl.HideListOption();
    }

    /// <summary>
    /// The strongly typed action
    /// </summary>
    public new ZendeskCommandCreateTicket GetCommand()
    {
      return ((ZendeskCommandCreateTicket)base.GetCommand());
    }

    /// <summary>
    /// Called when the propety values should be shown
    /// </summary>
    public override void ShowProperties()
    {
      this.Comment_Set(GetCommand().Comment);
      // Subject, due date and agent are cloned before they reach the controls, so editing them
      // cannot change the command until Apply.
      this.Subject_Set(GetCommand().Subject.Clone());
      this.UseSubject_Set(GetCommand().UseSubject);
      this.DueDate_Set(GetCommand().DueDate.Clone());
      this.UseDueDate_Set(GetCommand().UseDueDate);
      this.TicketType_Set(GetCommand().TicketType);
      this.UseTicketType_Set(GetCommand().UseTicketType);
      this.Agent_Set(GetCommand().Agent.Clone());
      this.UseAgent_Set(GetCommand().UseAgent);
      // OnLoaded runs last so the enabled state matches the toggles just set; calling it earlier
      // would use the previous toggle values.
      this.OnLoaded();
    }

    /// <summary>
    /// Called when setting properties
    /// </summary>    
    public override void GetPropertyChanges(NamedItemCollection changes)
    {
      // Each property is compared on its own, so one edit adds one entry holding the old command
      // value and the new control value.
      if (Comment_Get().Equals(GetCommand().Comment) == false)
      {
        changes.AddItem(GetCommand(), "Comment", GetCommand().Comment, Comment_Get());
      }
      if (Subject_Get().Equals(GetCommand().Subject) == false)
      {
        changes.AddItem(GetCommand(), "Subject", GetCommand().Subject, Subject_Get());
      }
      if (UseSubject_Get().Equals(GetCommand().UseSubject) == false)
      {
        changes.AddItem(GetCommand(), "UseSubject", GetCommand().UseSubject, UseSubject_Get());
      }
      if (DueDate_Get().Equals(GetCommand().DueDate) == false)
      {
        changes.AddItem(GetCommand(), "DueDate", GetCommand().DueDate, DueDate_Get());
      }
      if (UseDueDate_Get().Equals(GetCommand().UseDueDate) == false)
      {
        changes.AddItem(GetCommand(), "UseDueDate", GetCommand().UseDueDate, UseDueDate_Get());
      }
      if (TicketType_Get().Equals(GetCommand().TicketType) == false)
      {
        changes.AddItem(GetCommand(), "TicketType", GetCommand().TicketType, TicketType_Get());
      }
      if (UseTicketType_Get().Equals(GetCommand().UseTicketType) == false)
      {
        changes.AddItem(GetCommand(), "UseTicketType", GetCommand().UseTicketType, UseTicketType_Get());
      }
      if (Agent_Get().Equals(GetCommand().Agent) == false)
      {
        changes.AddItem(GetCommand(), "Agent", GetCommand().Agent, Agent_Get());
      }
      if (UseAgent_Get().Equals(GetCommand().UseAgent) == false)
      {
        changes.AddItem(GetCommand(), "UseAgent", GetCommand().UseAgent, UseAgent_Get());
      }
    }

    /// <summary>
    /// Puts the changes of properties into the action
    /// </summary>
    public override void Apply()
    {
      // The order here carries no dependency, since each command property is set on its own from
      // its control.
      GetCommand().Comment = this.Comment_Get();
      GetCommand().Subject = this.Subject_Get();
      GetCommand().UseSubject = this.UseSubject_Get();
      GetCommand().DueDate = this.DueDate_Get();
      GetCommand().UseDueDate = this.UseDueDate_Get();
      GetCommand().TicketType = this.TicketType_Get();
      GetCommand().UseTicketType = this.UseTicketType_Get();
      GetCommand().Agent = this.Agent_Get();
      GetCommand().UseAgent = this.UseAgent_Get();
    }

    /// <summary>
    /// Sets the enable property of elements according on configuration
    /// </summary>
    public override void OnLoaded()
    {
      base.OnLoaded();
      // A control is only disabled when its toggle is off; its value is kept and still stored by
      // Apply and compared in GetPropertyChanges.
      WpfUtil.EnableControls(UseSubject_Get(), SubjectControl);
      WpfUtil.EnableControls(UseDueDate_Get(), DueDateControl);
      WpfUtil.EnableControls(UseTicketType_Get(), TicketTypeComboBox);
      WpfUtil.EnableControls(UseAgent_Get(), AgentControl);
    }

    /// <summary>
    /// Intentionally empty; this editor has nothing to reload on refresh.
    /// </summary>
    public override void Refresh()
    {
    }

    #region Implementation of Form
    /// <summary>
    /// The text of the parameterized text control
    /// </summary>
    private string Comment_Get()
    {
      return this.UI_Comment.Text;
    }

    private void Comment_Set(string text)
    {
      this.UI_Comment.Text = text;
    }

    /// <summary>
    /// The typified subject
    /// </summary>
    private TypifiedText Subject_Get()
    {
      return SubjectControl.TypifiedText;
    }

    private void Subject_Set(TypifiedText text)
    {
      SubjectControl.SetValueWithColumns(text, this.GetFirstInput());
    }

    /// <summary>
    /// The use subject checkbox
    /// </summary>
    private bool UseSubject_Get()
    {
      // An indeterminate toggle (IsChecked null) counts as off, so the command receives false
      // rather than null.
      return this.UI_UseSubject.IsChecked.GetValueOrDefault();
    }

    private void UseSubject_Set(bool value)
    {
      this.UI_UseSubject.IsChecked = value;
    }

    /// <summary>
    /// The typified -date button
    /// </summary>
    private TypifiedDate DueDate_Get()
    {
      return DueDateControl.TypifiedDate;
    }

    private void DueDate_Set(TypifiedDate date)
    {
      DueDateControl.SetDateAndColumns(date, this.GetFirstInput());
    }

    /// <summary>
    /// The use date checkbox
    /// </summary>
    private bool UseDueDate_Get()
    {
      return this.UseDueDateToggle.IsChecked.GetValueOrDefault();
    }

    private void UseDueDate_Set(bool value)
    {
      this.UseDueDateToggle.IsChecked = value;
    }

    /// <summary>
    /// The ticket type selector
    /// </summary>
    private ZendeskTicketType TicketType_Get()
    {
      return TicketTypeComboBox.SelectedEnumValue<ZendeskTicketType>();
    }

    private void TicketType_Set(ZendeskTicketType ticketType)
    {
      // The combo box is filled from the ZendeskTicketType values each time, with the stored type
      // preselected.
      this.TicketTypeComboBox.Initialize<ZendeskTicketType>(ticketType);
    }

    /// <summary>
    /// The use ticket type checkbox
    /// </summary>
    private bool UseTicketType_Get()
    {
      return this.UI_UseTicketType.IsChecked.GetValueOrDefault();
    }

    private void UseTicketType_Set(bool value)
    {
      this.UI_UseTicketType.IsChecked = value;
    }

    /// <summary>
    /// The typified agent button
    /// </summary>
    private TypifiedText Agent_Get()
    {
      return AgentControl.TypifiedText;
    }

    private void Agent_Set(TypifiedText text)
    {
      AgentControl.SetValueWithColumns(text, this.GetFirstInput());
    }

    /// <summary>
    /// The use agent checkbox
    /// </summary>
    private bool UseAgent_Get()
    {
      return this.UseAgentToggle.IsChecked.GetValueOrDefault();
    }

    private void UseAgent_Set(bool value)
    {
      this.UseAgentToggle.IsChecked = value;
    }

    /// <summary>
    /// The checked change event handler to trigger the enabling/disabling of controls
    /// </summary>
    private void CheckBox_CheckedChanged(object sender, RoutedEventArgs e)
    {
      // Every toggle shares this handler, so changing one recomputes the enabled state of all four
      // optional controls.
      this.OnLoaded();
    }
    #endregion
  }
}
