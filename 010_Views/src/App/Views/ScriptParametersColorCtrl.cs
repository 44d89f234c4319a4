/*
 * Shows a row of color swatches on a canvas, followed by one extra swatch that opens a color
 * dialog, and raises SelectedColorChanged when the user picks a color. SetPaletteColors stores the
 * palette and rebuilds the swatches through FillPanel. SetSelectedColor marks the swatch whose
 * palette index matches the color, or else paints the extra swatch with that color and marks it.
 * Hovering a swatch lifts it from top 4 to top 0. A timer runs while the control is loaded and
 * drops the swatches back once the mouse leaves the canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;

namespace App.Views {
    /// <summary>
    /// Panel request to select color
    /// </summary>
    internal sealed class ScriptParametersColorCtrl : UserControl {

        #region Class level fields

        private Color            selectedColor;
        /// <summary>
        /// Swatch i on the canvas shows entry i of this list, because palette swatches are added
        /// before the custom swatch. SetSelectedColor relies on this when it indexes ColorChips by
        /// a palette index.
        /// </summary>
        private List<Color>      colorsArray = new List<Color>();
        /// <summary>
        /// Backs ShowClearSwatch and decides whether the custom swatch is visible; FillPanel
        /// reapplies it on every rebuild.
        /// </summary>
        private Boolean          canAddCustomColors = true;

        private DispatcherTimer  unhoverTimer;

        // Control
        private int[]       customColorsArray;
        private Canvas      colorsCanvas;
        /// <summary>
        /// Last child of the canvas. It opens the color dialog, and it displays a selected color
        /// that is not in the palette. It is set by the first FillPanel, which the constructor
        /// calls.
        /// </summary>
        private ColorSwatch customColor;

        public event EventHandler  SelectedColorChanged;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScriptParametersColorCtrl() {

            // On each tick, resets every swatch to top 4 unless the element directly under the
            // mouse has colorsCanvas as its Canvas ancestor. A null DirectlyOver fails the pattern
            // match, so the reset runs. This is what undoes a hover lift, since the swatches get
            // no leave handler here.
            unhoverTimer = ScrollHostFactory.MainThreadTimer( 20, false, ( e, s ) => {

                Point point = Mouse.GetPosition( this );

                if (Mouse.DirectlyOver is DependencyObject directlyOver && WpfUtil.FindParentByType<Canvas>( directlyOver ) == colorsCanvas) {
                    return;
                }

                ColorChips.ForEach( v => Canvas.SetTop( v, 4 ) );
            } );

            // The timer is started on Loaded and stopped on Unloaded, so it only ticks while the
            // control is in the visual tree.
            Loaded += StartTimer;
            Unloaded += (s, e) => unhoverTimer.Stop();

            // Colors in a panel
            colorsCanvas = new Canvas() {
                Height = 30
            };

            // Panel to canvas
            Content = colorsCanvas;
            // The palette list starts empty, so the first build contains only the custom swatch.
            FillPanel();
       }

        private void StartTimer( object sender, RoutedEventArgs e ) {
            unhoverTimer.Start();
        }

        /// <summary>
        /// Colors in canvas
        /// </summary>
        private void FillPanel() {

            // Detaches the handlers from the old swatches before they are cleared, so rebuilds
            // don't pile up subscriptions. The custom swatch's Click goes to CustomColorMouseUp,
            // so only the other swatches are unhooked from ColorChipMouseUp.
            foreach (ColorSwatch chip in ColorChips) {
                chip.MouseEnter -= ColorChipMouseEnter;
                if (chip != customColor) {
                    chip.Click -= ColorChipMouseUp;
                }
            }

            if (customColor != null) {
                customColor.Click -= CustomColorMouseUp;
            }

            colorsCanvas.Children.Clear();

            // All colors as blocks on grid.
            double left = 0;
            for (int i = 0; i <= colorsArray.Count - 1; i++) {
                ColorSwatch cc = new ColorSwatch();
                // Odd and even positions (i + 1) get different shapes and different gaps after
                // them. If IsEvenNumber holds for even numbers, 12-wide swatches sit at lefts 0,
                // 14, 30, 44, 60, forming pairs.
                cc.SetShape( NumberUtil.IsEvenNumber( i + 1 ) ? SwatchShape.EvenColumn : SwatchShape.OddColumn );
                cc.Margin = new Thickness( 2, 4, 2, 0 );
                cc.VerticalAlignment = VerticalAlignment.Center;
                cc.HorizontalAlignment = HorizontalAlignment.Left;
                cc.Width = 12;
                cc.Height = 24;
                cc.SetColor( colorsArray[i] );

                ColorSwatch chip = cc;
                Canvas.SetLeft( chip, left );
                Canvas.SetTop( chip, 4 );
                left += chip.Width + (NumberUtil.IsEvenNumber( i + 1 ) ? 4 : 2);

                chip.MouseEnter += ColorChipMouseEnter;
                chip.Click += ColorChipMouseUp;

                colorsCanvas.Children.Add( chip );
            }

            // Add custom color 
            customColor = new ColorSwatch() {
                ToolTip = "Custom",
                Margin = new Thickness( 2, 4, 2, 0 ),
                VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Width = 12, Height = 24
            };
            customColor.SetColor( Colors.Transparent );

            colorsCanvas.Children.Add( customColor );
            // Sits 4 past the point after the last palette gap; with an empty palette, its left is
            // 4.
            Canvas.SetLeft( customColor, left + 4 );
            Canvas.SetTop( customColor, 4 );

            customColor.MouseEnter += ColorChipMouseEnter;
            customColor.Click += CustomColorMouseUp;

            WpfUtil.SetVisibility( canAddCustomColors, customColor );
        }

        /// <summary>
        /// Unhover all color buttons, then raise the hovered one.
        /// </summary>
        private void ColorChipMouseEnter( object sender, MouseEventArgs e ) {

            // Lowers every swatch first, so only the one under the mouse stays lifted.
            ColorChips.ForEach( v => Canvas.SetTop( v, 4 ) );

            Canvas.SetTop( (ColorSwatch)sender, 0 );

            e.Handled = true;
        }

        /// <summary>
        /// Found color in list. Select.
        /// </summary>
        private void ColorChipMouseUp( object sender, RoutedEventArgs e ) {
            // Raises the event even when the clicked color was already selected.
            SetSelectedColor( ((ColorSwatch)sender).GetColor() );
            OnSelectedColorChanged( EventArgs.Empty );
        }

        /// <summary>
        /// Custom color selected.
        /// </summary>
        private void CustomColorMouseUp( object sender, RoutedEventArgs e ) {
            // The dialog starts from the current selection. customColorsArray is passed by ref, so
            // the dialog may replace the stored array, and GetCustomColors then returns the
            // result. The event is raised with whatever color the dialog returns.
            SetSelectedColor( ColorUtil.ShowColorDialog( SelectedColor(), ref customColorsArray ) );
            OnSelectedColorChanged( EventArgs.Empty );
        }

        /// <summary>
        /// Colors color chips.
        /// </summary>
        private List<ColorSwatch> ColorChips => colorsCanvas.Children.OfType<ColorSwatch>().ToList();

        /// <summary>
        /// Get selected color
        /// </summary>
        /// <returns></returns>
        public Color SelectedColor() {
            return selectedColor;
        }

        /// <summary>
        /// Select color and upatde UI
        /// </summary>
        /// <param name="value"></param>
        public void SetSelectedColor( Color value ) {
            // Only the selected color is marked visibly selected.
            selectedColor = value;
            // Clears the mark on every swatch, including the custom one, so at most one swatch
            // ends up marked.
            ColorChips.ForEach( v => { v.SetSelected( false ); } );
            // IndexOf uses Color equality, so only an exact palette match selects a palette
            // swatch. Any other color falls through to the custom swatch, which is repainted with
            // it.
            int colorsIndex = colorsArray.IndexOf( selectedColor );
            if (colorsIndex >= 0) {
                ColorChips[colorsIndex].SetSelected( true );
            } else if (customColor != null) {
                // A custom color has been selected.
                customColor.SetColor( selectedColor );
                customColor.SetSelected( true );
            }
        }

        /// <summary>
        /// Get list of colors to display
        /// </summary>
        /// <returns></returns>
        public List<Color> GetPaletteColors() {
            return colorsArray;
        }

        /// <summary>
        /// Set list of colors to display
        /// </summary>
        /// <param name="value"></param>
        public void SetPaletteColors( List<Color> value ) {
            // Keeps the given list reference rather than a copy, so GetPaletteColors returns the
            // same instance. FillPanel then rebuilds all swatches from it.
            colorsArray = value;
            FillPanel();
        }

        /// <summary>
        /// Get custom colors array
        /// </summary>
        /// <returns></returns>
        public int[] GetCustomColors() {
            return customColorsArray;
        }

        /// <summary>
        /// Set custom colors array
        /// </summary>
        /// <param name="value"></param>
        public void SetCustomColors( int[] value ) {
            customColorsArray = value;
        }

        public Boolean ShowClearSwatch {
            get { return canAddCustomColors; }
            set {
                canAddCustomColors = value;

                if (customColor != null) {
                    WpfUtil.SetVisibility( canAddCustomColors, customColor );
                }
            }
        }

        private void OnSelectedColorChanged( EventArgs e ) {
            // With no subscribers, nothing is invoked.
            SelectedColorChanged?.Invoke( this, e );
        }
    }
}
