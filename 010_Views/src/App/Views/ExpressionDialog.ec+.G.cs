namespace App.Views {
    /// <summary>
    /// ExpressionDialog
    /// </summary>
    internal sealed partial class ExpressionDialog : DialogBase, System.Windows.Markup.IComponentConnector {
        private string currentParameterName = string.Empty;
    }
}
