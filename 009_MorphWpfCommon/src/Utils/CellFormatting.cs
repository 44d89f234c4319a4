/*
 * Prepares a dataset cell for WPF display: its text, an alignment chosen from the cell's kind, and
 * optional background brushes that mark empty and error cells. Both tuple builders fetch the cell
 * through ContractsUtil.GetCell and share the same alignment rule. One returns the raw content,
 * the other formats it with a ColumnFormat.
 */
namespace Morph.Wpf.Common.Utils
{
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using System;
    using System.Windows;
    using System.Windows.Media;

    public class CellFormatting
    {
        public CellFormatting()
        {
        }

        /// <summary>
        /// Numbers align right, booleans center, and everything else, including a null cell, stays
        /// left. The number check runs first.
        /// </summary>
        public static TextAlignment GetCellAlignment(Cell? cell)
        {
            TextAlignment alignment = TextAlignment.Left;

            if (cell is not null)
            {
                if (cell.IsNumber)
                {
                    alignment = TextAlignment.Right;
                }
                else if (cell.IsBoolean)
                {
                    alignment = TextAlignment.Center;
                }
            }

            return alignment;
        }

        /// <summary>
        /// Cell'in content'ini, cell'in alignment'ini ve arkFona işlenecek brush'ı döner
        /// </summary>
        public static Tuple<string, TextAlignment, Brush?, Brush?> GetCellTextAlignmentColor(
            IDataset? dataset,
            int col,
            int row,
            Brush? nullBrush,
            Brush? errorBrush)
        {
            Cell? cell = ContractsUtil.GetCell(dataset, col, row);

            if (cell is not null)
            {
                TextAlignment alignment = GetCellAlignment(cell);

                // Item3 is nullBrush only for an IsNothing cell and Item4 is errorBrush only for
                // an IsError cell; the two flags are checked separately.
                return new Tuple<string, TextAlignment, Brush?, Brush?>(cell.Content, alignment,
                    cell.IsNothing ? nullBrush : null, cell.IsError ? errorBrush : null);
            }

            // When no cell is found, the result is empty text, left alignment and no brushes.
            return new Tuple<string, TextAlignment, Brush?, Brush?>(string.Empty, TextAlignment.Left, null, null);
        }

        /// <summary>
        /// Cell'in content'ini, cell'in alignment'ini ve arkFona işlenecek brush'ı döner
        /// Cell'in content'i ColumnFormat'a göre formatlanarak döner
        /// </summary>
        public static Tuple<string, TextAlignment, Brush?, Brush?> GetCellTextAndAlignmentColorWithFormat(
            IDataset? dataset,
            ColumnFormat? format,
            int col,
            int row,
            Brush? nullBrush,
            Brush? errorBrush)
        {
            Cell? cell = ContractsUtil.GetCell(dataset, col, row);

            if (cell is not null)
            {
                TextAlignment alignment = GetCellAlignment(cell);

                // The text comes from ContractsUtil.GetCellText with the given format, which may
                // be null, and a null third argument.
                return new Tuple<string, TextAlignment, Brush?, Brush?>(
                    ContractsUtil.GetCellText(cell, format, null),
                    alignment,
                    cell.IsNothing ? nullBrush : null, cell.IsError ? errorBrush : null);
            }

            return new Tuple<string, TextAlignment, Brush?, Brush?>(string.Empty, TextAlignment.Left, null, null);
        }
    }
}
