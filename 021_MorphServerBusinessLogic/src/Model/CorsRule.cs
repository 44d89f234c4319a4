namespace Morph.Server.BusinessLogic.Model
{
    /// <summary>
    /// This class only holds the name constant of a CORS policy.
    /// </summary>
    public class CorsRule
    {
        /// <summary>
        /// CORS Policy Id
        /// </summary>
        public const string RunTasks = nameof(RunTasks);
    }
}
