/*
 * Base for a user control that edits the verdict of a VerificationCondition through a working copy
 * kept in the verdict field. SetCondition stores the condition and loads that copy. EditVerdict
 * changes the copy through a dialog and notifies the registered handlers. LogChanges records how
 * the copy differs from the stored value, and SaveState writes the copy back.
 */
using Morph;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Actions.Verify;
using Morph.CSContracts.Localization;
using System;
using System.Windows;
using System.Windows.Controls;

internal abstract class ActionEditorBase2 : UserControl
{
	private VerificationCondition verificationCondition;

	private EventHandler verdictChanged;

	private string verdict = string.Empty;

	public ActionBase Action => GetCondition()?.Verification?.Action;

	/// <summary>
	/// Called from SetCondition and reads Verdict with no null check, so SetCondition needs a
	/// non-null condition.
	/// </summary>
	protected virtual void LoadState()
	{
		verdict = GetCondition().Verdict;
	}

	public virtual void SaveState()
	{
		GetCondition().Verdict = verdict;
	}

	/// <summary>
	/// Compares the copy with the stored value, so it must run before SaveState; after SaveState
	/// the two are equal and nothing would be recorded.
	/// </summary>
	public virtual void LogChanges(NamedItemCollection changes)
	{
		if (verdict != GetCondition().Verdict)
		{
			changes.AddItem(GetCondition(), "Verdict", GetCondition().Verdict, verdict);
		}
	}

	protected void EditVerdict()
	{
		if (GetCondition() == null)
		{
			return;
		}
		if (InputDialog.ShowDialog(ref verdict, Localizer.Localize("ActionConditionControlBaseCap"), 0, false, true, null, null, Window.GetWindow(this)))
		{
			// Example: input "  Pass " becomes "Pass", and if the condition already holds "Pass",
			// no handler is called.
			verdict = verdict.Trim();
			if (GetCondition().Verdict != verdict)
			{
				OnVerdictChanged(EventArgs.Empty);
			}
		}
	}

	public VerificationCondition GetCondition()
	{
		return verificationCondition;
	}

	public void SetCondition(VerificationCondition verificationCondition)
	{
		this.verificationCondition = verificationCondition;
		LoadState();
	}

	public void AddVerdictChangedHandler(EventHandler handler)
	{
		verdictChanged += handler;
	}

	public void RemoveVerdictChangedHandler(EventHandler handler)
	{
		verdictChanged -= handler;
	}

	protected virtual void OnVerdictChanged(EventArgs e)
	{
		verdictChanged?.Invoke(this, e);
	}

	public static bool HasBottomBorder(Border border)
	{
		return border.BorderThickness.Bottom == 1.0;
	}

	public static void SetBottomBorder(Border border, bool hasBorder)
	{
		border.BorderThickness = new Thickness(0.0, 0.0, 0.0, hasBorder ? 1 : 0);
	}
}
