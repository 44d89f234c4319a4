/*
 * A design-time editor for a shared-memory increment command: it edits a key, a value and the
 * option for a missing key. ShowProperties loads the command's values into the controls,
 * GetPropertyChanges records each one that differs under the name of the matching command
 * property, and Apply writes all of them back. The key and value controls both receive the first
 * input, so they can offer its column names.
 */
using Morph.Wpf.Common;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Views;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction at design-time: Configuration window for a SharedMemoryCommandIncrement
    /// </summary>
    partial class SharedMemoryCommandIncrementControl : PropertiesPanelBase2
    {
        #region Constructors and Destructors

        public SharedMemoryCommandIncrementControl(SharedMemoryCommandIncrement command) : base(command)
        {
            InitializeComponent();
            // The key control is prepared by ConfigurePicker, while the value control below only
            // has its list option hidden.
            this.ConfigurePicker(this.ctlKey);

            this.ctlValue.HideListOption();

            // With null nothing is excluded, so there is one radio button per enum value, and its
            // index is what the KeyNotExistsOption property casts.
            rsKeyNotExistsOption.SetEnumOptionsExcept<SharedMemoryIncrementKeyNotExistsOption>(null);
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// The command which is to be edited by this control
        /// Provide a stronger type than the Command property in CommandControlBase
        /// </summary>
        public SharedMemoryCommandIncrement CastedCommand
        {
            get
            {
                return (SharedMemoryCommandIncrement)this.GetCommand();
            }
        }

        #endregion Properties

        #region Methods

        public override void ShowProperties()
        {
            this.Key = this.CastedCommand.Key.Clone();
            this.Value = this.CastedCommand.Value.Clone();
            this.KeyNotExistsOption = this.CastedCommand.KeyNotExistsOption;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!this.Key.Equals(this.CastedCommand.Key))
            {
                // nameof ties the recorded name to the command's property, so renaming Key on
                // SharedMemoryCommandIncrement changes this name too.
                propertyChanges.AddItem(this.CastedCommand, nameof(SharedMemoryCommandIncrement.Key), this.CastedCommand.Key, this.Key);
            }
            if (!this.Value.Equals(this.CastedCommand.Value))
            {
                propertyChanges.AddItem(this.CastedCommand, nameof(SharedMemoryCommandIncrement.Value), this.CastedCommand.Value, this.Value);
            }
            if (this.KeyNotExistsOption != this.CastedCommand.KeyNotExistsOption)
            {
                propertyChanges.AddItem(this.CastedCommand, nameof(SharedMemoryCommandIncrement.KeyNotExistsOption), this.CastedCommand.KeyNotExistsOption, this.KeyNotExistsOption);
            }
        }

        public override void Apply()
        {
            // Apply copies all three values with no comparison; GetPropertyChanges is where
            // differences are detected.
            this.CastedCommand.Key = this.Key;
            this.CastedCommand.Value = this.Value;
            this.CastedCommand.KeyNotExistsOption = this.KeyNotExistsOption;
        }

        #endregion Methods

        #region Private properties

        private TypifiedText Key
        {
            get { return this.ctlKey.TypifiedText; }
            // The setter passes the first input along with the text so the control can offer its
            // column names; the getter reads back whatever the control now holds.
            set { this.ctlKey.SetValueWithColumns(value, this.GetFirstInput()); }
        }
        private TypifiedText Value
        {
            get { return this.ctlValue.TypifiedText; }
            set
            {
                this.ctlValue.SetValueWithColumns(value, this.GetFirstInput());
            }
        }

        private SharedMemoryIncrementKeyNotExistsOption KeyNotExistsOption
        {
            // Converts between the enum and the radio set's selected index, so the button order
            // must match the enum's integer values.
            get { return (SharedMemoryIncrementKeyNotExistsOption)rsKeyNotExistsOption.SelectedIndex; }
            set { rsKeyNotExistsOption.SelectedIndex = (int)value; }
        }

        #endregion Private properties
    }
}
