/*
 * Stores where a connector sits: an anchor, a side and a spacing that starts at 1. The accessors
 * store and return these values without any checks.
 */
namespace Views
{
    internal sealed partial class ConnectorPlacement
    {
        private ConnectorAnchor _anchor;
        private PlacementSide _position;
        /// <summary>
        /// SetSpacing accepts any int, including zero and negative values.
        /// </summary>
        private int _spacing = 1;

        public ConnectorAnchor GetAnchor()
        {
            return _anchor;
        }

        public void SetAnchor(ConnectorAnchor anchor)
        {
            _anchor = anchor;
        }

        public PlacementSide Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public int GetSpacing()
        {
            return _spacing;
        }

        public void SetSpacing(int spacing)
        {
            _spacing = spacing;
        }

        public enum PlacementSide
        {
            AboveOrLeft = 0,
            BelowOrRight = 1,
        }
    }
}
