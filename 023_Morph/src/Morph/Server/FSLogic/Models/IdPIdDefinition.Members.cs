namespace Morph.Server.FSLogic.Models
{
    public partial class IdPIdDefinition
    {
        public IdPIdDefinition(IdPId idPId, IdPType idPType, string displayName)
        {
            this.idPId = idPId;
            this.idPType = idPType;
            this.displayName = displayName;
        }

        public IdPId IdPId => this.idPId;

        public IdPType IdPType => this.idPType;

        public string DisplayName => this.displayName;
    }
}
