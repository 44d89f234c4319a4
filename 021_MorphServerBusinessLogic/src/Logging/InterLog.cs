/*
 * Hands out Serilog loggers whose "ctx" property names the WCF or agent scope, using the constants
 * below.
 */
namespace Morph.Server.BusinessLogic.Logging
{
	public static class InterLog
	{
		/// <summary>
		/// A new logger is built from the global Serilog logger on every access.
		/// </summary>
		public static Serilog.ILogger Wcf => Serilog.Log.ForContext("ctx", InterLogContextScope.Wcf);
		public static Serilog.ILogger Agent => Serilog.Log.ForContext("ctx", InterLogContextScope.Agent);
	}

	public static class InterLogContextScope
	{
		public const string Wcf = "WCF";
		public const string Agent = "AGENT";
	}
}
