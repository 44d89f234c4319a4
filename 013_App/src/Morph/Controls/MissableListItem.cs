/*
 * Pairs a value with optional extra text and an image, and builds one display string from the
 * value and that text.
 */
namespace Morph.Controls
{
    internal class MissableListItem<T>
    {
        public MissableListItem(T value, string additionalText = null, System.Windows.Media.ImageSource image = null)
        {
            this.Value = value;
            this.AdditionalText = additionalText;
            this.Image = image;
        }

        public T Value { get; set; }
        public string AdditionalText { get; set; }
        public System.Windows.Media.ImageSource Image { get; set; }

        public string FullText
        {
            get
            {
                string toReturn = this.Value.ToString();
                // Null, empty or whitespace-only extra text is dropped, so value 5 with text "x"
                // gives "5 - x", but with " " gives just "5".
                if (!string.IsNullOrWhiteSpace(this.AdditionalText))
                {
                    toReturn += " - " + this.AdditionalText;
                }

                return toReturn;
            }
        }
    }
}
