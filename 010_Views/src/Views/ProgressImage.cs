namespace Views
{
    /// <summary>
    /// The busy indicator that the pages place while they load or compute (the action icon, the OData and Dataverse
    /// import pages, the text find window): the progress spinner under the name they use; they only show and hide it.
    /// </summary>
    internal sealed class ProgressImage : ProgressSpinner
    {
    }
}
