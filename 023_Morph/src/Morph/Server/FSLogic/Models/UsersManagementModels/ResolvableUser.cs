using System;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>A user named either by its user name or by its id.</summary>
    [Serializable]
    public abstract class ResolvableUser
    {
        public static class Tags
        {
            public const int UserName = 0;
            public const int Id = 1;
        }

        public abstract int Tag { get; }

        public static ResolvableUser NewUserName(string userName) => new UserName(userName);

        public static ResolvableUser NewId(UserId id) => new Id(id);

        public sealed class UserName : ResolvableUser
        {
            internal readonly string userName;
            internal UserName(string userName) { this.userName = userName; }
            public string Item => userName;
            public override int Tag => Tags.UserName;
        }

        public sealed class Id : ResolvableUser
        {
            internal readonly UserId id;
            internal Id(UserId id) { this.id = id; }
            public UserId Item => id;
            public override int Tag => Tags.Id;
        }
    }
}
