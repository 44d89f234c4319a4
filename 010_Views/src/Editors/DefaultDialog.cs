/*
 * A dialog that sets only its key, caption and 300-unit height; DialogBase supplies the rest.
 */
namespace Editors
{
	internal sealed class DefaultDialog : DialogBase
	{
		public DefaultDialog() : base()
		{
			this.DialogKey = "StringCoderDuplicate";
			this.DialogCaption = "My First String Coder Duplicate";
			this.Height = 300d;
		}
	}
}
