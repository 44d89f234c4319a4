/*
 * A numbered subsection with no link name. Number 3, disabled, gives the title " Step 3 (Disabled)
 * ", and IsError holds only for an invalid step that is not disabled.
 */
namespace Morph.CSContracts.Documentation;

public class Step : Subsection
{
    public Step(int number, bool isDisabled, bool isValid) : base(number, null)
    {
        IsDisabled = isDisabled;
        IsValid = isValid;
    }

    public bool IsDisabled { get; set; } = false;
    public bool IsValid { get; set; } = true;
    public override string Title
    {
        get
        {
            var paragraph = $" Step {Number}";
            if (IsDisabled)
            {
                paragraph += " (Disabled)";
            }

            return paragraph + " ";
        }
    }

    public bool IsError => !IsValid && !IsDisabled;
}
