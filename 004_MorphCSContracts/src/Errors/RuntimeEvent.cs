using Morph.CSContracts.Locations;
using Morph.CSContracts.Localization;

namespace Morph.CSContracts.Errors
{
	/// <summary>
	/// Describes an error that can occur while using (evaluating) an OpenRefine recipe
	/// </summary>
	public abstract partial class RuntimeEvent
	{
		private Location _location;
		private string _message = string.Empty;
		public RuntimeEvent() { }

		/// <summary>
		/// The text goes through the virtual setter; a subclass that overrides Message with a
		/// computed getter ignores the stored text.
		/// </summary>
		public RuntimeEvent(string message) : this()
		{
			Message = message;
		}
		public RuntimeEvent(string message, Location location) : this(message)
		{
			Location = location;
		}

		public virtual string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		public Location Location
		{
			get { return _location; }
			set { _location = value; }
		}

		/// <summary>
		/// returns whether this event is associated with an action in the passed-in project, or not
		/// e.g. a RecipeSyntaxError whose LocationPath is 'operations[2]' returns true when Proj is the Project who's Path is 'operations[2]'
		/// </summary>
		/// <param name="proj"></param>
		/// <returns></returns>
		public bool IsInProject(Project proj)
		{
			// Only navigable locations can belong to a project; a null or other location gives
			// false.
			return Location is NavigableLocation nl && nl.IsInProject(proj);
		}
		/// <summary>
		/// Returns path of project that this error is linked in, should you wish to display a message. If this error was not
		/// raised for a location in a project, an empty string is returned
		/// </summary>
		/// <returns></returns>
		public string GetProjectPath()
		{
			// A null or non-navigable location yields an empty string.
			if (Location is NavigableLocation nl)
			{
				return nl.ProjectPath;
			}
			return string.Empty;
		}
		protected string Localize(string str)
		{
			return Localizer.Localize(this, str);
		}
	}
}
