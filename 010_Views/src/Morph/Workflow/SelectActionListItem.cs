/*
 * Holds what a selection list shows for one action: its icon, description, table name, module name
 * and note, together with the action itself.
 */
using System;
using System.Windows.Media;

using IR = Morph.CSContracts;
using AC = Morph.CSContracts.Actions;

namespace Morph.Workflow
{
    internal class SelectActionListItem
    {
        public SelectActionListItem(ImageSource image, string description, string tableName, string moduleName, string note, AC.ActionBase action)
        {
            this.Image = image;
            this.Description = description;
            this.TableName = tableName;
            this.ModuleName = moduleName;
            this.Note = note;
            this.Action = action;
        }

        public ImageSource Image { get; set; }
        /// <summary>
        /// The string properties default to empty, but the constructor overwrites them with
        /// whatever is passed, including null.
        /// </summary>
        public string Description { get; set; } = string.Empty;
        public string TableName { get; set; } = string.Empty;
        public string ModuleName { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;
        public AC.ActionBase Action { get; set; }
    }
}
