/*
 * An editor view for a list-tickets command. The constructor passes the command to the base, and
 * the accessor casts the base's command back. BuildLayout, RefreshLayout and OnContextChanged are
 * empty, so they change no layout and record nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed partial class ZendeskCommandListTicketsControl : ZendeskImportViewBase
    {
        public ZendeskCommandListTicketsControl(ZendeskCommandListTickets command) : base(command)
        {
            InitializeComponent();
        }

        public ZendeskCommandListTickets ZendeskCommandListTickets()
        {
            return (ZendeskCommandListTickets)GetCommand();
        }

        public override void BuildLayout()
        {
        }

        public override void OnContextChanged(NamedItemCollection recorder)
        {

        }

        public override void RefreshLayout()
        {
        }
    }
}
