/*
 * Edits the Zendesk list-users command. The constructor passes the command to the base view, and
 * GetCommand12 casts the base command back to its concrete type. The layout and context-change
 * hooks are all left empty.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed partial class ZendeskListUsersEditor : ZendeskImportViewBase
    {
        public ZendeskListUsersEditor(ZendeskCommandListUsers command):base(command)
        {
            InitializeComponent();
        }
      
        /// <summary>
        /// Gets the command.
        /// </summary>
        public ZendeskCommandListUsers GetCommand12() => (ZendeskCommandListUsers)GetCommand();

        /// <summary>
        /// No layout work is done for this command.
        /// </summary>
        public override void BuildLayout()
        {
        }

        public override void OnContextChanged(NamedItemCollection propertyChanges)
        {
        }

        public override void RefreshLayout()
        {
        }
    }

}
