/*
 * Models selection commands as a family of nested subclasses, which facet views pass to their
 * backing facet's Select method. The marker classes All, Excluded, None, Possible and Reset carry
 * no data, so only their type conveys the command. The other classes carry a payload such as row
 * numbers, a vocabulary index or a profile selection kind. ThresholdsFacetView also builds a Reset
 * instance to carry out its own reset.
 */
using Morph.DataServices.Profiling;
using Morph.FSContracts.Profiling.Views;

namespace Morph.CSContracts.Facets;

public abstract class SelectOperation
{
    /// <summary>
    /// Because the constructor is protected, only subclasses can create instances, and the nested
    /// classes can reach it.
    /// </summary>
    protected SelectOperation()
    {
    }

    public class ProfileSelection : SelectOperation
    {
        public TableMetadataSelection Kind;
        bool _inverted;

        public ProfileSelection()
        {
        }

        public bool Inverted
        {
            get => this._inverted;
            set => this._inverted = value;
        }
    }

    public class All : SelectOperation
    {
    }

    public class Excluded : SelectOperation
    {
    }

    public class None : SelectOperation
    {
    }

    public class Possible : SelectOperation
    {
    }

    public class Reset : SelectOperation
    {
    }

    public class ManyRows : SelectOperation
    {
        /// <summary>
        /// Starts as an empty array rather than null, although the setter accepts any value.
        /// </summary>
        int[] _rowNumbers = System.Array.Empty<int>();

        public ManyRows()
        {
        }

        /// <summary>
        /// With params, `new ManyRows(3, 7)` stores {3, 7}, and an array passed directly is stored
        /// as that same array.
        /// </summary>
        public ManyRows(params int[] rows)
        {
            this.RowNumbers = rows;
        }

        public int[] RowNumbers
        {
            get => this._rowNumbers;
            set => this._rowNumbers = value;
        }
    }

    public class SingleRow : SelectOperation
    {
        int _row;
        bool _selected;

        public SingleRow()
        {
        }

        public SingleRow(int row, bool selected)
        {
            this.Row = row;
            this.Selected = selected;
        }

        public int Row
        {
            get => this._row;
            set => this._row = value;
        }

        public bool Selected
        {
            get => this._selected;
            set => this._selected = value;
        }
    }

    /// <summary>
    /// Carries only a row number, which is 0 unless it is set.
    /// </summary>
    public class PossibleAbove : SelectOperation
    {
        int _row;

        public PossibleAbove()
        {
        }

        public int Row
        {
            get => this._row;
            set => this._row = value;
        }
    }

    public class PossibleBelow : SelectOperation
    {
        int _row;

        public PossibleBelow()
        {
        }

        public int Row
        {
            get => this._row;
            set => this._row = value;
        }
    }

    public class ByVocabIndex : SelectOperation
    {
        int _vocabularyIndex;
        bool _selected;
        /// <summary>
        /// Defaults to true, and neither constructor argument changes it.
        /// </summary>
        bool _initIfNotSelected = true;

        /// <summary>
        /// This is the only constructor, so both an index and a selected flag are required.
        /// </summary>
        public ByVocabIndex(int vocabIdx, bool selected)
        {
            this.VocabIndex = vocabIdx;
            this.Selected = selected;
        }

        public int VocabIndex
        {
            get => this._vocabularyIndex;
            set => this._vocabularyIndex = value;
        }

        public bool Selected
        {
            get => this._selected;
            set => this._selected = value;
        }

        public bool InitIfNotSelected
        {
            get => this._initIfNotSelected;
            set => this._initIfNotSelected = value;
        }
    }
}
