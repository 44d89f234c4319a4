using System.Text;
using Morph.CSContracts.Locations;

namespace Morph.CSContracts.Errors
{
	/// <summary>
	/// Describes a warning that can occur while using an OpenRefine recipe
	/// </summary>
	public class Warning : RuntimeEvent
	{
		public string RunSessionId
		{
			get;
			private set;
		} = string.Empty;
		public Warning(string message) : base(message) { }
		public Warning(string message, Location location) : base(message, location) { }
		public Warning(string message, Location location, string sessionId) : base(message, location)
		{
			RunSessionId = sessionId;
		}
		/// <summary>
		/// Each part ends with a newline; the location line is written only when a location is set,
		/// so the text may be one line.
		/// </summary>
		public override string ToString()
		{
			var b = new StringBuilder();
			b.AppendLine(string.Format(Localize(/*>alr*/"Warning: {0}"/*lar<*/), Message));
			if(Location != null) b.AppendLine(string.Format(Localize(/*>alr*/"at {0}"/*lar<*/), Location.Description));
			return b.ToString();
		}
	}
}
