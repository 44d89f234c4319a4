/*
 * Edits a delete-ticket command. ShowProperties loads the command's ticket id and not-exist option
 * into the input and the combo box. GetPropertyChanges records each field that differs as a
 * property name with its old and new value, and Apply writes both fields back to the command. The
 * getters read the controls on each call, so they always reflect the user's current edits.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
namespace Views;
internal sealed partial class ZendeskEditIssueDialog
    : ZendeskCommandControl
{
    public ZendeskEditIssueDialog(ZendeskCommandDeleteTicket data)
        : base(data)
    {
        InitializeComponent();
        TicketInput.HideListOption();
        cmbWpfZendeskTicketNotExistOption.SetEnumOptionsExcept<ZendeskIssueNotExistOption>(null);
    }
    public new ZendeskCommandDeleteTicket GetCommand()
    {
        return (ZendeskCommandDeleteTicket)base.GetCommand();
    }
    public override void ShowProperties()
    {
        SetZendeskId(GetCommand().TicketId.Clone());
        SetTicketNotExistOption(GetCommand().IssueNotExistOption);
        OnLoaded();
    }
    public override void GetPropertyChanges(NamedItemCollection target)
    {
        if (!ZendeskId.Equals(GetCommand().TicketId))
        {
            // Each entry records the command, the property name, the stored value and then the
            // edited value.
            target.AddItem(GetCommand(), nameof(ZendeskCommandDeleteTicket.TicketId), GetCommand().TicketId, ZendeskId);
        }
        if (TicketNotExistOption != GetCommand().IssueNotExistOption)
        {
            target.AddItem(GetCommand(), nameof(ZendeskCommandDeleteTicket.IssueNotExistOption), GetCommand().IssueNotExistOption, TicketNotExistOption);
        }
    }
    public override void Apply()
    {
        GetCommand().TicketId = ZendeskId;
        GetCommand().IssueNotExistOption = TicketNotExistOption;
    }
    public override void Refresh()
    {
    }
    private TypifiedText ZendeskId
    {
        get
        {
            return TicketInput.TypifiedText;
        }
    }
    private void SetZendeskId(TypifiedText value)
    {
        TicketInput.SetValueWithColumns(value, GetFirstInput());
    }
    private ZendeskIssueNotExistOption TicketNotExistOption
    {
        get
        {
            // The combo's index is cast straight to the enum, so the item order must match the
            // enum's underlying values.
            return (ZendeskIssueNotExistOption)cmbWpfZendeskTicketNotExistOption.SelectedIndex;
        }
    }
    private void SetTicketNotExistOption(ZendeskIssueNotExistOption value)
    {
        cmbWpfZendeskTicketNotExistOption.SelectedIndex = (int)value;
    }
}
