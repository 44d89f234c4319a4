namespace App.Views {
    /// <summary>
    /// ExpressionDialog
    /// </summary>
    internal sealed partial class ExpressionDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector {
        private string currentParameterName = string.Empty;
    }
}
