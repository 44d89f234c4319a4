/*
 * Installer helper routines for a Windows service host: they parse key=value parameters, widen
 * directory permissions, run sc.exe and other external commands, register, query and remove the
 * service, create the repository file and event log source, open browser pages and move files.
 * External commands go through runExternal, which throws on a non-zero exit or a timeout, or
 * through runExternalWithOutput, which returns the exit code with both output streams. The sc.exe
 * query and delete helpers build on runExternalWithOutput and parse its text. Many public methods
 * catch their own exceptions, log through GlobalLogger and return false or None, while moveFiles
 * collects its messages in a list for the caller.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.ServiceProcess;

namespace Morph.PostInstall
{
[CompilationMapping(SourceConstructFlags.Module)]
[AutoOpen]
public static partial class Utils
{

/// <summary>
/// Это имя группы Windows, которая будет создана в процессе установки сервера TordaNix.
/// </summary>
public const string TordaNixServerGroupName="TordaNix Server";

/// <summary>
/// Builds the key from the text before eqPos, lower-cased, and the value from everything after it
/// with its case kept; for example "Port=8080" gives ("port", "8080"), "a=" gives ("a", "") and
/// "=x" gives ("", "x").
/// </summary>
internal static Tuple<string, string> SplitKeyValue(string text, int eqPos, Unit unitVar)
{
	return new Tuple<string, string>(text.Substring(0, ((eqPos - 1) - 0) + 1).ToLowerInvariant(), text.Substring(((0 < eqPos + 1)? eqPos + 1: 0), ((text.Length - 1 < text.Length - 1)? text.Length - 1: text.Length - 1) - ((0 < eqPos + 1)? eqPos + 1: 0) + 1));
}

/// <summary>
/// Splits on the first '=' only, so "k=a=b" yields value "a=b"; text with no '=' becomes a
/// lower-cased key with an empty value.
/// </summary>
public static Tuple<string, string> splitParameter(string text)
{
	int eqPos=text.IndexOf("=");
	if (eqPos==-1)
		return new Tuple<string, string>(text.ToLowerInvariant(), string.Empty);
	else
		return SplitKeyValue(text, eqPos, null);
}

/// <summary>
/// Grants full control to the world SID on the directory so processes running under lowered UAC can
/// use it; any failure, such as a missing directory or denied access, is silently ignored.
/// </summary>
public static void lowerDirSec(string fullPath)
{
	try
	{
		var directoryInfo=new DirectoryInfo(fullPath); // Lowered UAC requires permissions

		var directorySecurity=directoryInfo.GetAccessControl();

		// The well-known world SID is used instead of an account name, so the rule does not depend
		// on the language of the system's group names.
		var account=new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);

		// The inherit flags carry the rule to files and subfolders, and NoPropagateInherit limits
		// that inheritance to the directory's immediate children.
		directorySecurity.AddAccessRule(
			new FileSystemAccessRule(account, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit
													| InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));

		directoryInfo.SetAccessControl(directorySecurity);
	}
	catch (Exception)
	{
	}
}

/// <summary>
/// Does nothing when the directory is absent and ignores any error while deleting.
/// </summary>
public static void dropDir(string dirName)
{
	if (Directory.Exists(dirName))
	{
		try
		{
			GlobalLogger.Instance.Log(LogRecordType.Info, $"deleting dir: {dirName}");
			// The non-recursive overload removes only an empty directory; a directory with content
			// throws, and the catch below swallows that.
			Directory.Delete(dirName);
		}
		catch (Exception)
		{
		}
	}
}

/// <summary>
/// Runs a command, waits up to 30 seconds and throws when it runs longer or exits with a non-zero
/// code; on success it only logs, so callers use the exception to detect failure.
/// </summary>
public static void runExternal(string cmd, string parameters, FSharpOption<string> workingDir)
{
	GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(
		new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<FSharpOption<string>, string>>>, Unit, string, string>("starting external process: %s \"%s\" in  %A"))
		.Invoke(cmd).Invoke(parameters).Invoke(workingDir));
	// The flag lives in a reference cell so the Exited handler can set it and the polling loop
	// below sees the change.
	var exited=new FSharpRef<bool>(false);
	var timeOut=DateTime.UtcNow.Add(TimeSpan.FromSeconds(30));
	var p = new Process();
	if (workingDir != null)
		p.StartInfo.WorkingDirectory = workingDir.Value;
	p.StartInfo.FileName = cmd;
	p.StartInfo.Arguments = parameters;
	p.StartInfo.RedirectStandardOutput = true;
	p.StartInfo.UseShellExecute = false;
	p.EnableRaisingEvents = true;
	// EnableRaisingEvents on the line above must be set before Start, otherwise this handler never
	// fires and the loop waits until the timeout.
	p.Exited += (o, e) => { exited.contents=true; };
	var started=p.Start();
	// Polls every 100 ms rather than blocking, so the 30-second deadline can be checked on each
	// pass.
	while (!exited.contents)
	{
		System.Threading.Thread.Sleep(100);
		// The format call raises an exception with the message, which ends the loop and the
		// method; the process itself is left running.
		if (DateTime.Compare(DateTime.UtcNow, timeOut)>0)
			PrintfModule.PrintFormatToStringThenFail(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit>("Process %s is working more than 30 sec.")).Invoke(cmd);
	}
	// Only standard output is redirected, so the text logged as the error is whatever the command
	// printed to stdout.
	if (p.ExitCode!=0)
	{
		var error=p.StandardOutput.ReadToEnd();
		GlobalLogger.Instance.Log(LogRecordType.Error, error);
		PrintfModule.PrintFormatToStringThenFail(
			new PrintfFormat<FSharpFunc<string, FSharpFunc<int, Unit>>, Unit, string, Unit>("Command %s failed with exit code %d")).Invoke(cmd).Invoke(p.ExitCode);
	}
	else GlobalLogger.Instance.Log(LogRecordType.Info, $"process finished : {cmd}");
}
/// <summary>
/// Like runExternal but returns (exit code, stdout, stderr) and does not treat a non-zero exit as
/// an error; only the timeout throws, after an attempt to kill the process.
/// </summary>
public static Tuple<int, string, string> runExternalWithOutput(string cmd, string parameters, FSharpOption<string> workingDir) {
	GlobalLogger.Instance.Log(
		LogRecordType.Info
		, PrintfModule.PrintFormatToStringThen(
			new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<FSharpOption<string>, string>>>, Unit, string, string>("starting external process: %s \"%s\" in %A"))
			.Invoke(cmd).Invoke(parameters).Invoke(workingDir));
	var exited = new FSharpRef<bool>(false);
	var timeOut=DateTime.UtcNow.Add(TimeSpan.FromSeconds(30));
	var p = new Process();
	if (workingDir != null)
		p.StartInfo.WorkingDirectory = workingDir.Value;
	p.StartInfo.FileName = cmd;
	p.StartInfo.Arguments = parameters;
	p.StartInfo.RedirectStandardOutput = true;
	p.StartInfo.RedirectStandardError = true;
	p.StartInfo.UseShellExecute = false;
	p.StartInfo.CreateNoWindow = true;
	p.EnableRaisingEvents = true;
	p.Exited += (o, e) => { exited.contents=true; };
	var started=p.Start();
	while (!exited.contents)
	{
		System.Threading.Thread.Sleep(100);
		if (DateTime.Compare(DateTime.UtcNow, timeOut)>0) {
			// Kill can fail if the process exits in the meantime; that is ignored so the timeout
			// exception below is still raised.
			try {p.Kill();} catch (Exception) {}
			PrintfModule.PrintFormatToStringThenFail(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit>("Process %s is working more than 30 sec.")).Invoke(cmd);
		}
	}
	// Both streams are read only after the process has exited, stdout first and then stderr.
	var output = p.StandardOutput.ReadToEnd();
	var error = p.StandardError.ReadToEnd();
	var exitCode = p.ExitCode;
	GlobalLogger.Instance.Log(
		LogRecordType.Info
		, $"process finished : {cmd} with exit code {exitCode}");
	return new Tuple<int, string, string>(exitCode, output, error);
}

/// <summary>
/// Backslash-escapes double quotes so a value can sit inside the quoted arguments passed to sc.exe;
/// null passes through unchanged.
/// </summary>
private static string escapeArgument(string value)
{
	return value == null ? value : value.Replace("\"", "\\\"");
}

/// <summary>
/// Returns true both when the service is newly registered and when a service with that name already
/// exists; false means an exception occurred, including a failing sc.exe call thrown by
/// runExternal.
/// </summary>
public static bool tryRegisterService(string productName, string serviceId, string installationPath, string exeName)
{
	GlobalLogger.Instance.Log(LogRecordType.Info, $"trying to register service {serviceId} ({productName},{installationPath},{exeName})");
	try
	{
		var srvs=ServiceController.GetServices();
		// string.Equals here is an ordinal, case-sensitive match, so a service differing only in
		// letter case counts as absent.
		if (!srvs.Any(s => string.Equals(s.ServiceName, serviceId)))
		{
			var message=PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("Service %s not found. Registering...")).Invoke(serviceId);
			GlobalLogger.Instance.Log(LogRecordType.Info, message);
			var path=Path.Combine(installationPath, exeName);
			// sc.exe needs the space after each "option=" token; the service starts automatically
			// under the LocalService account and the binary is launched with the --service switch.
			var formatted=PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>, Unit, string, string>("create %s start= auto obj= \"NT AUTHORITY\\LocalService\" binPath= \"%s --service\" displayname= \"%s\""))
				.Invoke(escapeArgument(serviceId)).Invoke(escapeArgument(path)).Invoke(escapeArgument(productName));
			var description=PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("description %s \"Data transformation server\"")).Invoke(escapeArgument(serviceId));
			// sc failure syntax: the failure count resets after 86400 seconds (one day), the first
			// failure restarts the service after 300000 ms (five minutes), and later failures take
			// no action.
			var recoveryCommands=PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("failure %s reset=86400 actions=restart/300000/none/0/none/0")).Invoke(escapeArgument(serviceId));
			// The three calls run in order; if one throws, the later ones are skipped and the
			// catch returns false, which can leave a service created without a description or
			// recovery settings.
			runExternal("sc.exe", formatted, FSharpOption<string>.Some(Environment.SystemDirectory));
			runExternal("sc.exe", description, FSharpOption<string>.Some(Environment.SystemDirectory));
			runExternal("sc.exe", recoveryCommands, FSharpOption<string>.Some(Environment.SystemDirectory));
			var message2=PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("Service %s installed successfully")).Invoke(serviceId);
			GlobalLogger.Instance.Log(LogRecordType.Info, message2);
		}
		else
		{
			var message=PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("Service %s already exists. Skipping...")).Invoke(serviceId);
			GlobalLogger.Instance.Log(LogRecordType.Warning, message);
		}
		return true;
	}
	catch (Exception exn)
	{
		var message=PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string>("Unable register service %s: %s")).Invoke(serviceId).Invoke(exn.Message);
		GlobalLogger.Instance.Log(LogRecordType.Error, message);
		return false;
	}
}

/// <summary>
/// Runs sc.exe with the given subcommand and quoted service name, then returns the trimmed value of
/// the first "key : value" line whose key matches lineKey ignoring case.
/// </summary>
public static FSharpOption<string> queryScProperty(string scCommand, string serviceName, string lineKey)
{
	var scExe="sc.exe";
	var args=PrintfModule.PrintFormatToStringThen(
		new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string>("%s \"%s\"")
).Invoke(scCommand).Invoke(escapeArgument(serviceName));
	var processResult=runExternalWithOutput(scExe, args, FSharpOption<string>.Some(Environment.SystemDirectory));
	var output=processResult.Item2;
	var exitCode=processResult.Item1;
	// A non-zero exit, for example an unknown service name, yields None without looking at the
	// output.
	if (exitCode!=0)
	{
		return null;
	}
	// For a line "  PID : 1234" the key is "PID" and the value "1234"; lines without a colon,
	// starting with a colon or with an empty value are skipped, and TryPick returns None if
	// nothing matches.
	return ArrayModule.TryPick(FSharpFunc<string, FSharpOption<string>>.FromConverter(line =>
			{
				var colonIndex=line.IndexOf(':');
				if (colonIndex<=0)
					return null;
				var key=line.Substring(0, colonIndex).Trim();
				if (!string.Equals(key, lineKey, StringComparison.OrdinalIgnoreCase))
					return null;
				var value=line.Substring(colonIndex+1).Trim();
				if (string.IsNullOrWhiteSpace(value))
					return null;

				return FSharpOption<string>.Some(value);
			}), output.Split(new char[] {'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries));
}

/// <summary>
/// Returns None when the query fails, the text is not an integer or the PID is not positive, so a
/// stopped service reporting PID 0 gives None; exceptions also give None.
/// </summary>
public static FSharpOption<int> getServicePid(string serviceName)
{
	try
	{
		var pidString=queryScProperty("queryex", serviceName, "PID");
		if (pidString==null)
			return null;
		var value=pidString;
		var pidText=value.Value;
		int pid;
		if (int.TryParse(pidText, out pid) && pid>0)
			return FSharpOption<int>.Some(pid);
		return null;
	}
	catch (Exception)
	{
		return null;
	}
}

/// <summary>
/// Returns true when sc.exe deletes the service and also for the two "already gone" cases below, so
/// callers can treat true as "no such service will remain".
/// </summary>
public static bool tryDropService(string serviceId)
{
	try
	{
		GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("trying to drop service %s")).Invoke(serviceId));
		var args=PrintfModule.PrintFormatToStringThen(
			new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("delete \"%s\"")).Invoke(escapeArgument(serviceId));
		var processResult=runExternalWithOutput("sc.exe", args, FSharpOption<string>.Some(Environment.SystemDirectory));
		var stdout=processResult.Item2;
		var stderr=processResult.Item3;
		var exitCode=processResult.Item1;
		if (exitCode==0)
		{
			GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("trying to drop service %s: done")).Invoke(serviceId));
			return true;
		}
		// Per the log message, exit code 1060 means the service does not exist, which counts as
		// success.
		if (exitCode==1060)
		{
			GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("service %s does not exist, nothing to drop")).Invoke(serviceId));
			return true;
		}
		// Per the log message, exit code 1072 means the service is already marked for deletion,
		// which also counts as success.
		if (exitCode==1072)
		{
			GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("service %s is already marked for deletion")).Invoke(serviceId));
			return true;
		}
		// Any other exit code is logged with both output streams and reported as failure.
		GlobalLogger.Instance.Log(
			LogRecordType.Error
			, PrintfModule.PrintFormatToStringThen(
				new PrintfFormat<FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, FSharpFunc<string, string>>>>, Unit, string, string>("Failed to drop service %s. Exit code: %d. stdout: %s stderr: %s")).Invoke(serviceId).Invoke(exitCode).Invoke(stdout).Invoke(stderr));
		return false;
	}
	catch (Exception exn)
	{
		GlobalLogger.Instance.Log(LogRecordType.Error, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string>("Failed to drop service %s: %s")).Invoke(serviceId).Invoke(exn.Message));
		return false;
	}
}

/// <summary>
/// Creates an empty repo.sqlite in the folder only when it is absent, calling createDir first; the
/// path is returned in both cases, so repeated installs keep the existing repository.
/// </summary>
public static string buildRepositoryFile(string morphSystemFolder)
{
	GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("trying to build repofile %s:... ")).Invoke(morphSystemFolder));
	var repoName=Path.Combine(morphSystemFolder, "repo.sqlite");
	if (!File.Exists(repoName))
	{
		createDir(morphSystemFolder);
		var repo=new DataConnectorRepository();
		repo.Create(repoName, null, null, FSharpOption<IRepositoryCryptoProvider>.None);
		GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("repofile created in %s")).Invoke(repoName));
	}
	else GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("repofile %s exists. skipping... ")).Invoke(repoName));
	return repoName;
}

/// <summary>
/// Creates the event source under the named log only when the source is not yet registered;
/// exceptions from EventLog are not caught here.
/// </summary>
public static void registerEventLog(string section, string source)
{
	GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string>("reg event log %s %s")).Invoke(section).Invoke(source));
	if (!EventLog.SourceExists(source))
		EventLog.CreateEventSource(source, section);
	GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string>("reg event log %s %s DONE")).Invoke(section).Invoke(source));
}


/// <summary>
/// Opens a URL directly, or builds a local server URL for "settings" or "home" from the loaded
/// settings; every error, including an unknown param or absent settings, is logged rather than
/// thrown.
/// </summary>
public static void openPage(string param, FSharpOption<ServerSettings> settings)
{
	GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("opening page %s")).Invoke(param));
	try
	{
		if (Helper.regexTest("", param) != null || Helper.regexTest("^(http|https)://", param) != null)
		{
			runCommandDetached(param);
		}
		else if (string.Equals(param, "settings") || string.Equals(param, "home"))
		{
			if (settings==null)
				throw new Exception("Settings file not loaded");
			ServerSettings serverSettings=settings.Value;
			string url;
			if (string.Equals(param, "settings"))
				url="/admin/settings/general";
			else if (string.Equals(param, "home"))
				url="/";
			else throw new Exception("not supported page");
			var path=PrintfModule.PrintFormatToStringThen(
				new PrintfFormat<FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>, Unit, string, string>("%slocalhost:%d%s"))
				.Invoke(serverSettings.SslSettings.ForceSSL?"https://":"http://").Invoke(serverSettings.Port).Invoke(url);
			runCommandDetached(path);
		} else throw new Exception("not supported param");

	}
	catch (Exception exn)
	{
		GlobalLogger.Instance.Log(LogRecordType.Error, exn.Message);
	}
}

/// <summary>
/// Moves each file into destDir under its own file name, creating destDir first when missing, and
/// returns a success flag plus the messages gathered on the way instead of logging them.
/// </summary>
public static Tuple<bool, List<Tuple<LogRecordType, string>>> moveFiles(string[] files, string destDir)
{
	var results=new List<Tuple<LogRecordType, string>>();
	results.Add(new Tuple<LogRecordType, string>(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string>("%d file(s) to move ")).Invoke(files.Length)));
	if (!Directory.Exists(destDir))
	{
		createDir(destDir);
	}

	var filesMoved=0;
	try
	{
		for (int i = 0; i < files.Length; i++)
		{
			var srcFilePath=files[i];
			var srcFileName=Path.GetFileName(srcFilePath);
			var destFilePath=Path.Combine(destDir, srcFileName);
			results.Add(new Tuple<LogRecordType, string>(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string>("Moving file %s to %s ")).Invoke(srcFilePath).Invoke(destFilePath)));
			// An existing destination file is never overwritten; it gets a warning and the loop
			// moves on.
			if (File.Exists(destFilePath))
			{
				results.Add(new Tuple<LogRecordType, string>(LogRecordType.Warning, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("Dest file %s laready exists. Skipped.")).Invoke(destFilePath)));
			}
			else
			{
				File.Move(srcFilePath, destFilePath);
				filesMoved=filesMoved+1;
			}
		}

		return new Tuple<bool, List<Tuple<LogRecordType, string>>>(true, results);
	}
	catch (Exception exn)
	{
		results.Add(new Tuple<LogRecordType, string>(LogRecordType.Error, PrintfModule.PrintFormatToStringThen(
			new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("Error on moving file:%s")).Invoke(exn.Message)));
		return new Tuple<bool, List<Tuple<LogRecordType, string>>>(false, results);
	}
}
/// <summary>
/// Reads the account the service runs under from the SERVICE_START_NAME line of "sc qc"; None when
/// the query fails or the line is missing.
/// </summary>
public static FSharpOption<string> getServiceAccount(string serviceId){
	try
	{
		return queryScProperty("qc", serviceId, "SERVICE_START_NAME");
	}
	catch (Exception exn)
	{
		GlobalLogger.Instance.Log(LogRecordType.Error, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string>("Error querying service account for %s: %s")).Invoke(serviceId).Invoke(exn.Message));
		return null;
	}
}


/// <summary>
/// Makes sure the server group exists, then adds the account to it by SID; failures are logged as
/// warnings and never thrown.
/// </summary>
public static void ensureServiceAccountInServerGroup(string serviceAccount)
{
	try
	{
		GetOrAddGroup(TordaNixServerGroupName);
		var ntAccount=new System.Security.Principal.NTAccount(serviceAccount);
		// Translate throws when the name cannot be mapped to a SID, for example an unknown
		// account, and the catch below logs that.
		var sid=(System.Security.Principal.SecurityIdentifier)ntAccount.Translate(typeof(System.Security.Principal.SecurityIdentifier));
		// A false result is only logged at Info level, so the caller cannot tell from this method
		// whether membership was granted.
		bool wasAdded=addPrincipalToGroup(TordaNixServerGroupName, sid);
		if (wasAdded)
		{
			GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string>("Service account %s added to %s group")).Invoke(serviceAccount).Invoke(TordaNixServerGroupName));
		}
		else
		{
			GlobalLogger.Instance.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string>("Could not add service account %s to %s group")).Invoke(serviceAccount).Invoke(TordaNixServerGroupName));
		}
	}
	catch (Exception exn)
	{
		GlobalLogger.Instance.Log(LogRecordType.Warning, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string>("Could not add %s to server group: %s")).Invoke(serviceAccount).Invoke(exn.Message));
	}
}

}
}
