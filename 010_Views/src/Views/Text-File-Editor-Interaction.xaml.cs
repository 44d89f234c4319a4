/*
 * Edits the file path of a dataset result inside a catalog item view. The constructor gives the
 * path box a browse action that opens a file picker starting from the typed path. Initialize
 * copies the result's FilePath into the box, and Reset writes the trimmed box text back into the
 * result. TryRun only validates the box. The result comes from the base class and is cast to
 * DatasetResult.
 */
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for Text-File-Editor-Interaction.xaml
    /// </summary>

    internal sealed partial class DatasetFilePathEditor : CatalogItemViewBase
    {
        public DatasetFilePathEditor(CatalogItem catalogItem, CatalogResultBase quickMenu) :
            base(catalogItem, quickMenu)
        {
            InitializeComponent();
            
            // The browse button uses an image loaded from resources, the label "File path" and
            // ResolveFilePath as its async callback.
            PathBox.ConfigureAsyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978)), "File path", ResolveFilePath);
        }

        public DatasetResult? GetDatasetResult()
        {
            // This is a direct cast, so a result of another type throws InvalidCastException. A
            // null result stays null.
            return (DatasetResult)GetResult();
        }

        public override void Initialize()
        {
            SetFilePath(textFilePath: GetDatasetResult().FilePath);
        }

        public override void Reset()
        {
            // The null-forgiving operator assumes a result is present. The stored path is the
            // trimmed box text.
            GetDatasetResult()!.FilePath = GetFilePath();
        }

        public override bool TryRun(Action? onValid = null)
        {
            // Ensure the text file path value is valid.
            if (!PathBox.ValidateInput("Text file", false, onValid, false))
                return false;

            // Reached only when the box passes validation. The onValid callback is handed to
            // ValidateInput and is not called here.
            return true;
        }

        //-----------------------File path section----------------------
        //Lets the user pick the file to open, starting from the given path
        private async Task<string> ResolveFilePath(string path)
        {
            // The box is passed to the picker along with the starting path.
            return await FileBrowserHelper2.PickOpenFileAsync(path, PathBox);
        }


        public string? GetFilePath()
        {
            // Leading and trailing whitespace is removed, so "  data.txt " becomes "data.txt".
            return PathBox.Text.Trim();
        }

        public void SetFilePath(string? textFilePath)
        {
            PathBox.Text = textFilePath;
        }
    }

}
