/*
 * Defines fourteen short, distinct tags that mark log entries by subsystem, from the web console
 * service, UI and engine through connectors, catalog and persistence to WCF and agents. Keep each
 * new tag distinct from the others so entries of one subsystem can still be told apart from the
 * rest.
 */
namespace Morph.CSContracts.Logging
{
    public static class LogScope
    {
        public const string WebConsoleService   = "WCS";
        public const string Ui                  = "UI";
        public const string Engine              = "ENG";
        public const string Drivers             = "DRV";
        public const string Connectors          = "CONN";
        public const string MutableState        = "MUT";
        public const string Catalog             = "CTLG";
        public const string FileManager         = "FMGR";
        public const string Computations        = "COMP";
        public const string Network             = "NET";
        public const string Persistence         = "PRS";
        public const string App                 = "APP";
        public const string Wcf                 = "WCF";
        public const string Agent               = "AGNT";
    }
}
