namespace Morph
{
    internal static partial class Global
    {
        /// <summary>
        /// The desktop's command line, parsed at start-up (Bootstrapper.OnStartup); the headless run reads the
        /// project file, its parameters and options from it.
        /// </summary>
        public static CommandLineParser CommandLine { get; set; }
    }
}
