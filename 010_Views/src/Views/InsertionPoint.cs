namespace Views
{
    internal sealed partial class InsertionPoint
    {
        private InsertionTarget _target;
        private InsertionSide _position;
        /// <summary>
        /// The index starts at 1 rather than 0 until SetIndex is called.
        /// </summary>
        private int _index = 1;

        public InsertionPoint()
        {
        }

        public InsertionTarget GetTarget()
        {
            return _target;
        }

        public void SetTarget(InsertionTarget target)
        {
            _target = target;
        }

        public InsertionSide Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        public int GetIndex()
        {
            return _index;
        }

        public void SetIndex(int index)
        {
            _index = index;
        }

        /// <summary>
        /// What an insertion adds: rows (the default) or columns. The insert dialog's mode selector
        /// maps its button index to these values.
        /// </summary>
        public enum InsertionTarget
        {
            Rows = 0,
            Columns = 1,
        }

        /// <summary>
        /// Each value covers both layouts: "above" for rows and "left" for columns, and likewise
        /// "below" and "right".
        /// </summary>
        public enum InsertionSide
        {
            AboveOrLeft = 0,
            BelowOrRight = 1,
        }
    }
}
