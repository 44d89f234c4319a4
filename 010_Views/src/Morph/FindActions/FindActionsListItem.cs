/*
 * Carries one found action for display in a list, with its image, description, table name and
 * note; the constructor sets all five, replacing the empty-string defaults of the text properties.
 */
using System.Windows.Media;
using Morph.CSContracts.Actions;

namespace Morph.FindActions
{
    internal class FindActionsListItem
    {
        public ActionBase Action { get; set; }
        public string Description { get; set; } = string.Empty;
        public string TableName { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;
        public FindActionsListItem(ImageSource image, string description, string tableName, string note, ActionBase action)
        {
            Image = image;
            Description = description;
            TableName = tableName;
            Note = note;
            Action = action;
        }

        public ImageSource Image { get; set; }
    }
}
