/*
 * Edits the settings of a plain-text export action through a WPF options panel. ShowProperties
 * copies the action's encoding, BOM, column-header and formatting values into the controls, Apply
 * writes them back, and GetPropertyChanges reports each differing value as an old/new pair. The
 * private properties read and write the controls directly, so the controls hold all pending edits.
 * The BOM checkbox's visibility follows whether the selected encoding can write a BOM, and is
 * updated on load and whenever the encoding control raises PropertyChanged.
 */
#nullable disable
namespace Morph.Actions
{
    internal partial class ExportPlainTextOptionsControl : ActionItemBase
    {
        public ExportPlainTextOptionsControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The cast throws InvalidCastException if Action is another action type; a null Action
        /// yields null.
        /// </summary>
        public Morph.CSContracts.Actions.ExportPlainTextAction CastedAction => ((Morph.CSContracts.Actions.ExportPlainTextAction)(this.Action));

        public override void ShowProperties()
        {
            this.Encoding = this.CastedAction.Encoding.Clone();
            // The BOM flag is always loaded, so the toggle shows the stored value; it is saved
            // only when the encoding can write a BOM, otherwise the action keeps its stored value.
            this.DontWriteBom = this.CastedAction.DontWriteBom;
            this.WriteColumnHeader = this.CastedAction.WriteColumnHeader;
            this.PreserveFormatting = this.CastedAction.PreserveFormatting;
            // Runs after the encoding is loaded so the BOM checkbox matches the stored encoding
            // rather than the control's previous one.
            this.SetAvailabilityOfControls();
        }

        public override void Apply()
        {
            this.CastedAction.Encoding = this.Encoding;
            // A hidden BOM toggle is not written, so switching to an encoding without BOM support
            // leaves the action's stored flag intact.
            if (this.Encoding.CanWriteBom)
            {
                this.CastedAction.DontWriteBom = this.DontWriteBom;
            }
            this.CastedAction.WriteColumnHeader = this.WriteColumnHeader;
            this.CastedAction.PreserveFormatting = this.PreserveFormatting;
        }
        public override void SetInitialFocus()
        {
            this.ctlEncoding.Focus();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Returns with no entries when no action is bound, unlike ShowProperties and Apply,
            // which assume one.
            if (this.CastedAction == null)
            {
                return;
            }
            if (!this.Encoding.Equals(this.CastedAction.Encoding))
            {
                propertyChanges.AddItem(ResourceStrings.ResolveString(548608440), this.CastedAction.Encoding, this.Encoding);
            }
            // Mirrors Apply: if the encoding cannot write a BOM, a differing checkbox value is not
            // reported, because Apply would not save it either.
            if ((this.Encoding.CanWriteBom && (this.DontWriteBom != this.CastedAction.DontWriteBom)))
            {
                propertyChanges.AddItem(ResourceStrings.ResolveString(548608425), this.CastedAction.DontWriteBom, this.DontWriteBom);
            }
            if ((this.WriteColumnHeader != this.CastedAction.WriteColumnHeader))
            {
                propertyChanges.AddItem(ResourceStrings.ResolveString(548609893), this.CastedAction.WriteColumnHeader, this.WriteColumnHeader);
            }
            if ((this.PreserveFormatting != this.CastedAction.PreserveFormatting))
            {
                propertyChanges.AddItem(ResourceStrings.ResolveString(548608358), this.CastedAction.PreserveFormatting, this.PreserveFormatting);
            }
        }

        /// <summary>
        /// Fixed dialog size of 370 by 205 WPF device-independent units.
        /// </summary>
        public override System.Windows.Size DialogSize => new System.Windows.Size(370D, 205D);

        private void ctlEncoding_PropertyChanged(object sender, System.EventArgs e)
        {
            // Keeps the BOM checkbox in step with each encoding change.
            this.SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.Encoding.CanWriteBom, this.chkDontWriteBom);
        }

        private Morph.CSContracts.Actions.TextEncoding Encoding
        {
            get
            {
                return this.ctlEncoding.TextEncoding;
            }
            set
            {
                this.ctlEncoding.TextEncoding = value;
            }
        }

        private bool DontWriteBom
        {
            get
            {
                // IsChecked.Value throws InvalidOperationException if the checkbox is ever in its
                // indeterminate (null) state; the same holds for the two checkbox properties
                // below.
                return this.chkDontWriteBom.IsChecked.Value;
            }
            set
            {
                this.chkDontWriteBom.IsChecked = value;
            }
        }

        private bool WriteColumnHeader
        {
            get
            {
                return this.chkWriteColumnHeader.IsChecked.Value;
            }
            set
            {
                this.chkWriteColumnHeader.IsChecked = value;
            }
        }

        private bool PreserveFormatting
        {
            get
            {
                return this.chkPreserveFormatting.IsChecked.Value;
            }
            set
            {
                this.chkPreserveFormatting.IsChecked = value;
            }
        }
    }
}
