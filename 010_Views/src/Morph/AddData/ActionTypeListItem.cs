/*
 * Holds the display text, icon and action mapping for one entry in an action-type list, all set
 * together by the constructor.
 */
using System.Windows.Media;

namespace Morph.AddData
{
    #region ActionTypeListItem

    internal class ActionTypeListItem
    {
        #region Properties

        public string Text { get; set; } = string.Empty;

        public ImageSource Image { get; set; }

        public ActionInfo Mapping { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        public ActionTypeListItem(string text, ImageSource image, ActionInfo mapping)
        {
            Text = text;
            Image = image;
            Mapping = mapping;
        }

        #endregion
    }

    #endregion
}
