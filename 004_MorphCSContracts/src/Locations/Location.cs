using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Locations
{
    /// <summary>
    /// Where an error or warning arose: a place in a project (NavigableLocation and the classes below it) or a
    /// plain text such as the name of a service. Description is the text shown to the user.
    /// </summary>
    public abstract class Location
    {
        public abstract string Description { get; }

        /// <summary>
        /// A location given by its description alone.
        /// </summary>
        public static Location Of(string description)
        {
            return new TextLocation(description);
        }

        /// <summary>
        /// The location of an action in its project; an action not (yet) in a table gives the location of its name.
        /// </summary>
        public static Location Of(ActionBase action)
        {
            if (action == null)
            {
                return new TextLocation(string.Empty);
            }
            return new ActionLocation(action);
        }

        /// <summary>
        /// The location of a whole project, described by its file path (empty for a project not yet saved).
        /// </summary>
        public static Location Of(Project project)
        {
            return new TextLocation(project?.FilePath ?? string.Empty);
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
