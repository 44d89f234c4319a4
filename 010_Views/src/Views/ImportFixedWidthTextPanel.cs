/*
 * Edits three settings of a fixed-width text import transformation: decimal separator, lines to
 * skip and maximum lines. LoadSettings copies the transformation's values into the controls,
 * IsValid checks both number boxes, and SaveSettings writes the control values back. ReportChanges
 * compares the controls against the transformation, so it only sees edits while SaveSettings has
 * not yet run.
 */
namespace Views
{
  using Morph.CSContracts;
  using Morph.CSContracts.Transformations;
  using System.Windows;

  internal sealed partial class ImportFixedWidthTextPanel : DialogContent
  {
    public ImportFixedWidthTextPanel()
    {
      this.InitializeComponent();
    }

    public ImportFixedWidthTextTransformation GetTransformation()
    {
      // The base transformation is cast directly, so a transformation of any other type throws
      // InvalidCastException here.
      return (ImportFixedWidthTextTransformation)this.GetBaseTransformation();
    }

    public override void LoadSettings()
    {
      this.DecimalSeparatorBox.Initialize<DecimalSeparator>(GetTransformation().DecimalSeparator);
      // The boxes receive the results of Clone() rather than the transformation's own SkipLines
      // and MaxLines values.
      this.SetSkipLines(GetTransformation().SkipLines.Clone());
      this.SetMaxLines(GetTransformation().MaxLines.Clone());
    }

    public override bool IsValid()
    {
      // The && logic means MaxLinesBox is not checked once SkipLinesBox fails, so only the first
      // failing box is acted on.
      if (!this.SkipLinesBox.BindAction(ResourceStrings.Lookup(1419702347), null))
        return false;
      return this.MaxLinesBox.BindAction(ResourceStrings.Lookup(1419704216), null);
    }

    public override void SaveSettings()
    {
      GetTransformation().DecimalSeparator = this.GetDecimalSeparator();
      GetTransformation().SkipLines = this.GetSkipLines();
      GetTransformation().MaxLines = this.GetMaxLines();
    }

    public override void FocusFirstField()
    {
      this.DecimalSeparatorBox.Focus();
    }

    public override void ReportChanges(PropertyChangeList e)
    {
      // Each entry gives the stored value first and the control value second, and unchanged
      // settings add nothing.
      if (this.GetDecimalSeparator() != GetTransformation().DecimalSeparator)
        e.Add(ResourceStrings.Lookup(1419643893), (object)GetTransformation().DecimalSeparator, (object)this.GetDecimalSeparator());
      if (!this.GetSkipLines().Equals(GetTransformation().SkipLines))
        e.Add(ResourceStrings.Lookup(1419706283), (object)GetTransformation().SkipLines, (object)this.GetSkipLines());
      if (!this.GetMaxLines().Equals(GetTransformation().MaxLines))
        e.Add(ResourceStrings.Lookup(1419700334), (object)GetTransformation().MaxLines, (object)this.GetMaxLines());
    }

    public override Size DefaultSize
    {
      // This returns a fixed 450 by 210 size, whatever the current settings are.
      get { return new Size(450.0, 210.0); }
    }

    public DecimalSeparator GetDecimalSeparator()
    {
      return this.DecimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();
    }

    public TypifiedNumber GetSkipLines()
    {
      return this.SkipLinesBox.TypifiedNumber;
    }

    public void SetSkipLines(TypifiedNumber value)
    {
      this.SkipLinesBox.TypifiedNumber = value;
    }

    public TypifiedNumber GetMaxLines()
    {
      return this.MaxLinesBox.TypifiedNumber;
    }

    public void SetMaxLines(TypifiedNumber value)
    {
      this.MaxLinesBox.TypifiedNumber = value;
    }
  }
}
