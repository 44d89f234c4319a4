namespace Morph.Server.FSLogic.IdentityManagement.Interfaces
{
    public interface IPasswordHistoryCheckParamsProvider
    {
        int GetMaxPasswordsPerUser();

        bool ShouldPasswordHistoryBeChecked();
    }
}
