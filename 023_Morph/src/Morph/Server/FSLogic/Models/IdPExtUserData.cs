namespace Morph.Server.FSLogic.Models
{
    public sealed class IdPExtUserData
    {
        public IdPExtUserData(IdPExtUser user, IdPExtGroup[] groups)
        {
            User = user;
            Groups = groups;
        }

        public IdPExtUser User { get; }

        public IdPExtGroup[] Groups { get; }
    }
}
