using System.Windows;

namespace Morph.Workflow
{
    /// <summary>
    /// The add-data command under the name WorkflowAppControl.AddData calls it by: it opens the
    /// add-data dialog, Views.EditDataCommandControl, whose static ShowAddDataDialog(owner) is
    /// the same call.
    /// </summary>
    internal static class AddDataCommands
    {
        public static void ShowAddDataDialog(Window owner)
        {
            Views.EditDataCommandControl.ShowAddDataDialog(owner);
        }
    }
}
