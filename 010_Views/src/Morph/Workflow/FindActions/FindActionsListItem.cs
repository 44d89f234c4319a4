/*
 * Carries what one row of found actions shows (an image and its overlay, description, table name
 * and note) together with the action it describes. The constructor sets all six values, and all of
 * them can be reassigned afterwards.
 */
using Morph.CSContracts.Actions;
using System.Windows.Media;

namespace Morph.Workflow.FindActions
{
    internal class FindActionsListItem
    {
        public string Description { get; set; } = string.Empty;
        public string TableName { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;

        public FindActionsListItem(ImageSource image, ImageSource overlayImage, string description, string tableName, string note, ActionBase action )
        {
            Image = image;
            OverlayImage = overlayImage;
            Description = description;
           TableName = tableName;
            Note = note;
            Action = action;
        }

        public ImageSource? Image { get; set; }
        public ImageSource? OverlayImage { get; set; }
        /// <summary>
        /// The action this row describes.
        /// </summary>
        public ActionBase? Action { get; set; }
    }
}
