/*
 * Edits the rule list of a rules verification through an embedded rule editor. Initialize loads a
 * clone into the editor, ApplyPropertyChanges reports any difference as a named change, and Reset
 * writes the editor's rules back into the verification.
 */
using System.Linq;

namespace Views;

internal sealed partial class RulesVerificationPage : VerifyActionPanelBase
{
    public RulesVerificationPage(Morph.CSContracts.Actions.Verify.VerificationBase verification) : base(verification)
    {
        this.InitializeComponent();
    }

    private Morph.CSContracts.Actions.Verify.RulesVerification GetRulesVerification()
    {
        return (Morph.CSContracts.Actions.Verify.RulesVerification)GetVerification();
    }

    public override void Initialize()
    {
        // Handing the editor a clone leaves the verification's own rules unchanged until Reset, so
        // ApplyPropertyChanges still has the old list to compare against.
        SetEditorRules(GetRulesVerification().Rules.Clone());
    }

    public override void ApplyPropertyChanges(NamedItemCollection changes)
    {
        // RuleComparer decides element equality and order counts, so the same rules in a different
        // order are reported as a change.
        if (!GetEditorRules().SequenceEqual(GetRulesVerification().Rules, new Morph.CSContracts.Actions.RuleComparer()))
        {
            changes.AddItem(GetRulesVerification(), ResourceStrings.ResolveString(548638294), GetRulesVerification().Rules, GetEditorRules());
        }
    }

    public override void Reset()
    {
        // The verification receives the editor's collection first, then the If text of each editor
        // rule is trimmed of surrounding whitespace.
        GetRulesVerification().Rules = GetEditorRules();

        foreach (var rule in GetEditorRules())
        {
            rule.If = rule.If.Trim();
        }
    }

    private void OnEditorItemsChanged(object sender, System.EventArgs e)
	{
	    GetDialog()?.Resize();
	}

    private Morph.CSContracts.Actions.RuleCollection GetEditorRules()
    {
        return this.Editor.GetRules();
    }

    private void SetEditorRules(Morph.CSContracts.Actions.RuleCollection rules)
    {
        this.Editor.SetRules(rules);
    }
}
