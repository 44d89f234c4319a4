using Microsoft.Web.WebView2.Wpf;
using System.Windows;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for AskAiActionControl.xaml
    /// </summary>
    partial class AskAiActionControl
    {
    }
}
