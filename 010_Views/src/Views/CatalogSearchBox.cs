using System.Windows.Controls;
using Morph.CSContracts;

namespace Views
{
    /// <summary>
    /// The search input of the asset action panel (OpenActionControl): every edit raises
    /// SearchTermChanged with the term, so the panel can cancel a running search and start another;
    /// ResetSearch empties the input, which shows the box's hint again.
    /// </summary>
    internal sealed class CatalogSearchBox : UserControl
    {
        private readonly ValidatedTextBox input = new ValidatedTextBox();

        public CatalogSearchBox()
        {
            input.TextChanged += (sender, e) => OnSearchTermChanged(new StringEventArgs(input.Text));
            Content = input;
        }

        public event StringEventHandler SearchTermChanged;

        private void OnSearchTermChanged(StringEventArgs e)
        {
            SearchTermChanged?.Invoke(this, e);
        }

        public string GetQuery()
        {
            return input.Text;
        }

        public void SetQuery(string query)
        {
            input.Text = query;
        }

        public void FocusInput()
        {
            input.Focus();
        }

        public void ResetSearch()
        {
            input.Clear();
        }
    }
}
