/*
 * Extends MenuItem so the icon can be given as an ImageSource, dims that icon while the item is
 * disabled, and lets the header be set with or without mnemonic handling. IconSource wraps the
 * source in a new Image sized from the source and stores it in Icon, which the getter and the
 * enable handler later cast back to Image.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
    /// <summary>
    /// <see cref="MenuItem"/> with more applicative control.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1642:ConstructorSummaryDocumentationMustBeginWithStandardText", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1611:ElementParametersMustBeDocumented", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1606:ElementDocumentationMustHaveSummaryText", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1615:ElementReturnValueMustBeDocumented", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1106:CodeMustNotContainEmptyStatements", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "CodeMustNotContainEmptyStatements", Justification = "Validated procedural constructs, thanks.")]
    internal class MenuItemEx : MenuItem
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="MenuItemEx" /> class.
        /// </summary>
        public MenuItemEx()
            : base()
        {
            // Subscribed once in the constructor, so every later enable change updates the icon's
            // opacity.
            this.IsEnabledChanged += menuItem_IsEnabledChanged;
        }

        public ImageSource IconSource
        {
            get
            {
                // Icon is expected to hold an Image or null, because both this getter and the
                // enable handler cast it and any other Icon content makes the cast throw.
                if (this.Icon == null)
                {
                    return null;
                }

                return ((Image)this.Icon).Source;
            }

            set
            {
                if (value != null)
                {
                    // The size comes from ImageSource.Width and Height, which for a bitmap are
                    // device-independent units, e.g. 32 pixels at 192 DPI gives 16. Each
                    // assignment builds a fresh Image at full opacity.
                    this.Icon = new Image { Source = value, Width = value.Width, Height = value.Height };
                }
                else
                {
                    this.Icon = null;
                }
            }
        }

        private void menuItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fading to 0.3 happens only when an icon exists, so an icon assigned while the item
            // is disabled keeps full opacity until the next enable change.
            if (this.Icon != null)
            {
                ((Image)this.Icon).Opacity = this.IsEnabled ? 1.0d : 0.3d;
            }
        }

        /// <summary>
        /// Change the header of the menu item.
        /// </summary>
        /// <param name="header">New value for the header.</param>
        /// <param name="useMnemonic">If we should create a mnemonic or if we should raw render underscore chars.</param>
        public void SetHeader(string header, bool useMnemonic = true)
        {
            // With useMnemonic false, the header is passed through WpfUtil.RemoveMnemonic before
            // it is assigned; otherwise it is assigned unchanged.
            if (!useMnemonic)
            {
                Header = WpfUtil.RemoveMnemonic(header);
            }
            else
            {
                Header = header;
            }
        }
    }
}
