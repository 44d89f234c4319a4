/*
 * Wraps one log search result for the times list, exposing the entry with a display time and an
 * icon for its level.
 */
using System.Windows.Media;
using Morph.Server.BusinessLogic.Logging;
using Morph.Scheduler;
using Morph.Util;

namespace Morph.Server.Monitor
{
	class LogSearchEntryListItem
	{
		public LogSearchEntry Entry { get; private set; }

		/// <summary>
		/// Warning entries get the warning image; every other level gets the error image.
		/// </summary>
		public ImageSource? Image => Entry.LogLevel == LogLevel.Warning ? ResourceHelper.GetImageSource("LogSearch/Warning") : ResourceHelper.GetImageSource("LogSearch/Error");

		public string Timestamp => Entry.Timestamp.ToLongTimeString();

		public LogSearchEntryListItem(LogSearchEntry entry) 
		{
			Entry = entry;
		}
	}
}
