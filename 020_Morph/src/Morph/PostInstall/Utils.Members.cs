using System;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Security.Principal;
using Morph.Scheduler;

namespace Morph.PostInstall
{
public static partial class Utils
{
/// <summary>
/// Creates the folder (and its parents) when it is missing.
/// </summary>
public static void createDir(string dirName)
{
	if (!Directory.Exists(dirName))
	{
		GlobalLogger.Instance.Log(LogRecordType.Info, $"creating dir: {dirName}");
		Directory.CreateDirectory(dirName);
	}
}

/// <summary>
/// Hands a URL or a command to the shell and does not wait for it.
/// </summary>
public static void runCommandDetached(string command)
{
	GlobalLogger.Instance.Log(LogRecordType.Info, $"starting detached: {command}");
	using (Process.Start(new ProcessStartInfo(command) { UseShellExecute = true }))
	{
	}
}

/// <summary>
/// The local group of that name, created when it does not exist yet.
/// </summary>
public static GroupPrincipal GetOrAddGroup(string groupName)
{
	var context = new PrincipalContext(ContextType.Machine);
	var group = GroupPrincipal.FindByIdentity(context, IdentityType.Name, groupName);
	if (group != null)
		return group;
	GlobalLogger.Instance.Log(LogRecordType.Info, $"creating local group: {groupName}");
	group = new GroupPrincipal(context, groupName);
	group.Save();
	return group;
}

/// <summary>
/// Adds the account to the local group; false when it was a member already.
/// </summary>
public static bool addPrincipalToGroup(string groupName, SecurityIdentifier sid)
{
	using (var context = new PrincipalContext(ContextType.Machine))
	using (var group = GroupPrincipal.FindByIdentity(context, IdentityType.Name, groupName))
	{
		if (group == null)
			throw new InvalidOperationException($"Group {groupName} not found");
		if (group.Members.Contains(context, IdentityType.Sid, sid.Value))
			return false;
		group.Members.Add(context, IdentityType.Sid, sid.Value);
		group.Save();
		return true;
	}
}
}
}
