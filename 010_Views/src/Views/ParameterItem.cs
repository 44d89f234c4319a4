namespace Views
{
    /// <summary>
    /// One entry of a link list: the value a click hands on, the text the link shows and its tooltip.
    /// </summary>
    internal sealed class ParameterItem
    {
        private readonly object value;
        private readonly string text;
        private readonly object toolTip;

        public ParameterItem(object value, string text, object toolTip)
        {
            this.value = value;
            this.text = text;
            this.toolTip = toolTip;
        }

        public object GetValue()
        {
            return value;
        }

        /// <summary>
        /// Without a text of its own the link shows its value.
        /// </summary>
        public string GetText()
        {
            return text ?? value?.ToString();
        }

        public object GetToolTip()
        {
            return toolTip;
        }
    }
}
