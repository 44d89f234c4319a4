/*
 * Declares a parameter list for HostContainer items with no added members.
 */
namespace Views
{
    sealed class HostContainerParameterList : ParameterListBase<HostContainer>
    {
    }
}
