/*
 * Fits the generic task list editor to the Steps collection of the current Job(), treating every
 * entry as a NullParameterEditor. New entries start as empty NullParameterEditor objects, and add,
 * remove and replace act directly on Steps. The three text methods return localized captions read
 * from resource keys.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Localization;
// ReSharper disable once ArrangeNamespaceBody

namespace App.Controls
{
    internal sealed class ItemListEditor : AbstractTaskListEditor
    {
        #region Protected Methods

        protected override IEnumerable<CommandBase>? GetCommandsFromTask()
        {
            return Job().Steps;
        }

        protected override CommandBase GetNewCommand()
        {
            return new NullParameterEditor();
        }

        protected override void AddEntry(CommandBase e)
        {
            // The cast throws InvalidCastException for any other CommandBase type; entries made by
            // GetNewCommand always pass it.
            Job().Steps.Add((NullParameterEditor)e);
        }

        protected override void RemoveEntry(CommandBase e)
        {
            Job().Steps.Remove((NullParameterEditor)e);
        }

        protected override void SetEntries(IEnumerable<CommandBase>? e)
        {
            // Replaces Steps with a new collection instead of editing the old one in place; Cast
            // is lazy, so each item is converted, and may fail, while the constructor enumerates
            // it.
            Job().Steps = new ElementCollection<NullParameterEditor>(e?.Cast<NullParameterEditor>()!);
        }
        #endregion Protected Methods

        protected override string GetCommandsListText()
        {
            return Localizer.Localize(ResourceStrings.Get(-1182733477));
        }

        protected override string GetTitle()
        {
            return Localizer.Localize(ResourceStrings.Get(-1182733388));
        }

        protected override string GetNoItemLabel()
        {
            return Localizer.Localize(ResourceStrings.Get(-1182733430));
        }
    }
}
