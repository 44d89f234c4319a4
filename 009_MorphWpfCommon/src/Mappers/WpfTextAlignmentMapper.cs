/*
 * Converts text alignment in both directions between the contracts' TextAlignmentModel and WPF's
 * TextAlignment, using extension methods. Each maps Left, Center, Right and Justify one to one, so
 * a round trip returns the starting value.
 */
namespace Morph.Wpf.Common.Mappers
{
    using Morph.CSContracts.PdfReporting;
    using System;
    using System.Windows;

    public static class WpfTextAlignmentMapper
    {
        public static TextAlignment ToWindowsAlignment(this TextAlignmentModel alignment)
        {
            // Any other value, such as an integer cast to the enum, throws
            // ArgumentOutOfRangeException carrying that value.
            return alignment switch
            {
                TextAlignmentModel.Left => TextAlignment.Left,
                TextAlignmentModel.Center => TextAlignment.Center,
                TextAlignmentModel.Right => TextAlignment.Right,
                TextAlignmentModel.Justify => TextAlignment.Justify,
                _ => throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null),
            };
        }

        public static TextAlignmentModel ToMorphAlignment(this TextAlignment alignment)
        {
            return alignment switch
            {
                TextAlignment.Left => TextAlignmentModel.Left,
                TextAlignment.Center => TextAlignmentModel.Center,
                TextAlignment.Right => TextAlignmentModel.Right,
                TextAlignment.Justify => TextAlignmentModel.Justify,
                _ => throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null),
            };
        }
    }
}
