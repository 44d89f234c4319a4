/*
 * Base for panels hosted in a dialog. Its virtual members are hooks to show properties, apply
 * changes, set focus, report the panel's size and check whether closing is allowed. Unless a
 * derived panel overrides them, they do nothing or allow closing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

[SuppressMessage("Style", "IDE0027:Vereinfachen des Objekt- und Sammlungsinitialisierer verwenden", Justification = "Max compatibility")]
[SuppressMessage("Style", "IDE0022:Verwenden Sie einen Ausdrucksrumpf für die Methode", Justification = "Max compatibility")]
[SuppressMessage("Style", "IDE0028:Initialisierung der Auflistung vereinfachen", Justification = "Max compatibility")]
[SuppressMessage("ReSharper", "RedundantNameQualifier")]
internal abstract class DialogPanelBase : UserControl
{
    private readonly Size dialogSize;
    protected DialogPanelBase() { }
    public virtual void ShowProperties() { }
    public virtual void Apply() { }
    public virtual void SetInitialFocus() { }
    public virtual Size DialogSize => this.dialogSize;
    public virtual bool CanClose() => true;
}
