using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using MiniHelpAttribute = Morph.CSContracts.Attributes.MiniHelpAttribute;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Stop project execution. The action only works in Desktop and only in the current module.
/// </summary>
[DisplayName("Breakpoint")]
[HelpTopic("breakpoint")]
[MiniHelp("Stop project execution. The action only works in Desktop and only in the current module.")]
[ActionCategory("Workflow", "Internal")]
[ActionCapability(ActionCapability.Breakpoint)]
public class BreakpointAction : ActionBase, IActionWithExecutionCondition
{
	private bool mMustBreak = true;
	private bool mWasBumpedInto;
	private bool mBreakOnProjectOpening = true;
	private BreakpointChangeStateMode mChangeStateMode;
	private ExecutionCondition mExecutionCondition = new ExecutionCondition();

	/// <summary>
	/// Constructor.
	/// </summary>
	public BreakpointAction() : base(1, 1)
	{
		IsEdited = true;
	}

	/// <summary>
	/// If true, the execution must break at this action.
	/// </summary>
	public bool MustBreak
	{
		get => mMustBreak;
		set => mMustBreak = value;
	}

	/// <summary>
	/// If true, the execution stopped once at this breakpoint.
	/// </summary>
	public bool WasBumpedInto
	{
		get => mWasBumpedInto;
		set => mWasBumpedInto = value;
	}

	/// <summary>
	/// If true, the breakpoint must act when the project is opened.
	/// </summary>
	public bool BreakOnProjectOpening
	{
		get => mBreakOnProjectOpening;
		set => mBreakOnProjectOpening = value;
	}

	/// <summary>
	/// How do we determine if the breakpoint must act (= break, regardless of other conditions).
	/// </summary>
	public BreakpointChangeStateMode ChangeStateMode
	{
		get => mChangeStateMode;
		set => mChangeStateMode = value;
	}

	/// <summary>
	/// The breakpoint activation condition.
	/// </summary>
	public ExecutionCondition ExecutionCondition
	{
		get => mExecutionCondition;
		set => mExecutionCondition = value;
	}

	/// <summary>
	/// See <see cref="ActionBase.Description"/>.
	/// </summary>
	public override string Description
	{
		get
		{
			switch (ChangeStateMode)
			{
				case BreakpointChangeStateMode.ContinueOnManualRun: return "Stops execution when done manually";
				// Constant mode describes MustBreak, the current state, not BreakOnProjectOpening.
				case BreakpointChangeStateMode.Constant: return MustBreak ? "Stops execution" : "Is deactivated";
				case BreakpointChangeStateMode.OnCondition: return "Stops execution only if a condition is respected";
				// An unlisted mode yields the text ERROR rather than throwing.
				default: return "ERROR";
			}
		}
	}

	/// <summary>
	/// See <see cref="ActionBase.ImageNameSuffix"/>.
	/// <para></para>
	/// If the breakpoint is active: let the normal imageNameSuffix appear.
	/// Otherwise, use the disabled breakpoint image.
	/// </summary>
	public override string ImageNameSuffix => MustBreak ? base.ImageNameSuffix : "DisabledBreakpointButton";

	/// <summary>
	/// See <see cref="ActionBase.ValidatePropertiesOverride"/>.
	/// </summary>
	protected override void ValidatePropertiesOverride(ErrorCollection res)
	{
		// The condition matters only in OnCondition mode. A condition kept from another mode is
		// neither validated nor reported as using parameters or columns.
		if (ChangeStateMode == BreakpointChangeStateMode.OnCondition)
			ExecutionCondition.ValidateProperties(res);
	}

	/// <summary>
	/// See <see cref="ActionBase.CollectParameterNames"/>.
	/// </summary>
	public override void CollectParameterNames()
	{
		if (ChangeStateMode == BreakpointChangeStateMode.OnCondition)
			ExecutionCondition.CollectParameterNames(RefParameterNames);
	}

	/// <summary>
	/// See <see cref="ActionBase.CollectColumnNames"/>.
	/// </summary>
	public override void CollectColumnNames()
	{
		if (ChangeStateMode == BreakpointChangeStateMode.OnCondition)
			ExecutionCondition.CollectColumnNames(RefColumnNames);
	}

	/// <summary>
	/// See <see cref="ActionBase.ReadOverride"/>.
	/// </summary>
	public override void ReadOverride(System.Xml.Linq.XElement data)
	{
		// A missing attribute means ContinueOnManualRun. The branches below mirror Save: the
		// condition is stored only in OnCondition mode and the flag only in Constant mode.
		ChangeStateMode = data.GetXAttributeEnumValue(XmlTags.XMLATTR_ChangeMode,
			BreakpointChangeStateMode.ContinueOnManualRun);
		if (ChangeStateMode == BreakpointChangeStateMode.OnCondition)
		{
			ExecutionCondition.Read(data.Element(XmlTags.XMLTAG_Condition));
		}
		else if (ChangeStateMode == BreakpointChangeStateMode.Constant)
		{
			// Defaults to true when the attribute is absent, matching the field's initial value.
			BreakOnProjectOpening = data.GetXAttributeBoolValue(XmlTags.XMLATTR_BreakOnProjectOpening, defaultValue: true);
			// In Constant mode the loaded state follows the saved flag, because MustBreak itself
			// is never saved. In the other modes both keep their current values.
			MustBreak = BreakOnProjectOpening;
		}
	}

	/// <summary>
	/// See <see cref="ActionBase.Save"/>.
	/// </summary>
	public override System.Xml.Linq.XElement Save(string name)
	{
		System.Xml.Linq.XElement data = base.Save(name);
		// MustBreak and WasBumpedInto are not written. On load MustBreak is taken from
		// BreakOnProjectOpening in Constant mode and otherwise keeps its value.
		data.Add(Util.XmlUtil.CreateAttribute(XmlTags.XMLATTR_ChangeMode, ChangeStateMode));
		if (ChangeStateMode == BreakpointChangeStateMode.OnCondition)
		{
			data.Add(ExecutionCondition.Save(XmlTags.XMLTAG_Condition));
		}
		else if (ChangeStateMode == BreakpointChangeStateMode.Constant)
		{
			data.Add(Util.XmlUtil.CreateAttribute(XmlTags.XMLATTR_BreakOnProjectOpening, BreakOnProjectOpening));
		}

		return data;
	}

	/// <summary>
	/// See <see cref="ActionBase.Clone"/>.
	/// </summary>
	public override ActionBase Clone()
	{
		BreakpointAction res = Clone<BreakpointAction>();
		// Only the saved settings are copied here; MustBreak and WasBumpedInto are not set in this
		// method.
		res.ChangeStateMode = ChangeStateMode;
		res.BreakOnProjectOpening = BreakOnProjectOpening;
		res.ExecutionCondition = ExecutionCondition.Clone();
		return res;
	}
	
	/// <summary>
	/// See <see cref="ActionBase.GenerateDocumentation"/>.
	/// </summary>
	public override void GenerateDocumentation(Step step, Appendices appendices,
		DataConnectors.DataConnectorCollection sharedDataConnectors)
	{
		// The mode-specific text below completes this sentence, hence the trailing space.
		step.Description.AddText("The action breaks project execution ");
		switch (ChangeStateMode)
		{
			case BreakpointChangeStateMode.ContinueOnManualRun:
				step.Description.AddText("if and only if run in Desktop. These 'manual' actions continue with no breaking.");
				break;
			case BreakpointChangeStateMode.Constant:
				step.Description.AddText(BreakOnProjectOpening ? "as soon as the project loads." : "only once activated, as it is deactivated when the project loads.");
				break;
			case BreakpointChangeStateMode.OnCondition:
				step.Description.AddText("if and only if the below condition evaluates to true.");
				ExecutionCondition.GenerateDocumentation(step, "Breakpoint condition", "Breakpoint is", "activated", string.Empty);
				break;
			default: step.Description.AddText("ERROR"); break;
		}
		
		step.AddParagraph("Only on Desktop does the breakpoint apply.");
	}
}
