/*
 * Edits the file path of a dataset catalog result through a path box whose browse button opens a
 * file dialog. LoadPathFromResult and SavePathToResult copy the path between the box and the
 * DatasetResult, and TryCommit refuses an empty path.
 */
using System;
using System.Threading.Tasks;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;

namespace Views
{
    internal sealed partial class FilePathDialog : ContentViewControl
    {
        public FilePathDialog(CatalogItem item, CatalogResultBase result) : base(item, result)
        {
            InitializeComponent();
            pathBox.SetBrowseButton(ImageLoader.GetImage(ResourceStrings.Get(-1197610849)), ResourceStrings.Get(-1197656759), BrowseAsync);
        }

        public DatasetResult GetDatasetResult()
        {
            // The cast throws if the base was given a result that is not a DatasetResult.
            return (DatasetResult)GetResult();
        }

        public override void LoadPathFromResult()
        {
            SetPathText(GetDatasetResult().FilePath);
        }

        public override void SavePathToResult()
        {
            GetDatasetResult().FilePath = GetPathText();
        }

        public override bool TryCommit(Action onInvalid = null)
        {
            // onInvalid is passed through to the path box's not-empty validation.
            if (!pathBox.ValidateNotEmpty(ResourceStrings.Get(-1197656793), false, onInvalid, false))
                return false;
            return true;
        }

        private async Task<string> BrowseAsync(string path)
        {
            return await FileDialogService.BrowseAsync(path, pathBox);
        }

        public string GetPathText()
        {
            // The text is trimmed here, so SavePathToResult stores the path without surrounding
            // whitespace, while SetPathText shows a path exactly as stored.
            return pathBox.Text.Trim();
        }

        public void SetPathText(string path)
        {
            pathBox.Text = path;
        }
    }
}
