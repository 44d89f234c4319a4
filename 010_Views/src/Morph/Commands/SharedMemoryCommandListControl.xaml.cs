/*
 * Edits the key prefix and last-changed-time flag of a shared-memory list command through a key
 * picker and a check box. ShowProperties loads the command's values into the controls,
 * GetPropertyChanges records each differing value as an old/new pair, and Apply writes the control
 * values back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Commands;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Views;

namespace Morph.Commands
{
   internal partial class SharedMemoryCommandListControl
      : PropertiesPanelBase2
   {
      public SharedMemoryCommandListControl(SharedMemoryCommandBase command)
         : base(command)
      {
         InitializeComponent();
         ConfigurePicker(ctlKey);
      }

      /// <summary>
      /// The constructor accepts any SharedMemoryCommandBase, but this cast throws unless the
      /// command is a SharedMemoryCommandList.
      /// </summary>
      public SharedMemoryCommandList CastedCommand { get { return (SharedMemoryCommandList)GetCommand(); } }

      public override void ShowProperties()
      {
         KeyPrefix = CastedCommand.KeyPrefix.Clone();
         ShowLastChangedTime = CastedCommand.ShowLastChangedTime;
      }

      public override void GetPropertyChanges(NamedItemCollection propertyChanges)
      {
         // Equals rather than reference comparison, so a prefix with unchanged content adds no
         // change entry.
         if (!KeyPrefix.Equals(CastedCommand.KeyPrefix))
         {
            propertyChanges.AddItem(CastedCommand, "KeyPrefix", CastedCommand.KeyPrefix, KeyPrefix);
         }

         if (ShowLastChangedTime != CastedCommand.ShowLastChangedTime)
         {
            propertyChanges.AddItem(CastedCommand, "ShowLastChangedTime", CastedCommand.ShowLastChangedTime, ShowLastChangedTime);
         }
      }

      public override void Apply()
      {
         CastedCommand.KeyPrefix = KeyPrefix;
         CastedCommand.ShowLastChangedTime = ShowLastChangedTime;
      }

      private TypifiedText KeyPrefix
      {
         get { return ctlKey.TypifiedText; }
         set { ctlKey.SetValueWithColumns(value, GetFirstInput()); }
      }

      /// <summary>
      /// IsChecked.Value throws when the check box holds null, so it has to stay two-state.
      /// </summary>
      private bool ShowLastChangedTime { get { return chkShowLastChangedTime.IsChecked.Value; }
                                         set { chkShowLastChangedTime.IsChecked = value; } }
   }
}
