/*
 * Names three startup panels, an errors dialog, a sidebar and a launcher, with explicit values 0,
 * 1 and 2.
 */
using System .ComponentModel;
using System .Globalization;
using System .IO;
using System .Security;
using System .Runtime .Versioning;
using System .Resources;
using System .Diagnostics;
using System .Runtime .Serialization;
using System .Threading;
using System .Runtime;
using Microsoft.Win32;
namespace Shared
{
	public enum StartupPanel
	{
		ErrorsDialog = 0,

		Sidebar = 1,
		
		Launcher = 2
	}
}
