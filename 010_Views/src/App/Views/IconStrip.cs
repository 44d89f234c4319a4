/*
 * Builds a 16 by 16 animated icon with four frames and a default frame, each loaded by ImageLoader
 * from a string fetched through StringLookup.
 */
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace App.Views
{
    sealed class IconStrip : global::Views.AnimatedImage
    {
        public IconStrip() : base()
        {
            Width = 16;
            Height = 16;

            // Frames are appended in call order, so reordering these lines reorders the frame
            // list.
            GetFrames().Add(ImageLoader.Load(StringLookup.Get(-1811254468)));

            GetFrames().Add(ImageLoader.Load(StringLookup.Get(-1811254485)));

            GetFrames().Add(ImageLoader.Load(StringLookup.Get(-1811254446)));

            GetFrames().Add(ImageLoader.Load(StringLookup.Get(-1811254407)));
            
            // The default frame is set apart from the four frames added above.
            SetDefaultFrame(ImageLoader.Load(StringLookup.Get(-1811254432)));
        }
    }
}
