/*
 * A read-only text box that shows a server log file and reloads it when the file changes. A
 * FileSystemWatcher on the log folder only raises a flag for writes to the named file, and a 500
 * ms dispatcher timer, started in the constructor, rereads the whole file on the UI thread
 * whenever the flag is set. LogsFolder and LogFileName must be set before Start, which shows the
 * current content and then begins watching.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts.Util;

namespace Morph.Server.Monitor.Controls
{
    internal class ServerLogControl : TextBox
    {
        public string ServerLogsFolder => Path.Combine(LogsFolder, "Server Log");

        public string LogsFolder { get; set; } = string.Empty;

        public string LogFileName { get; set; } = string.Empty;

        private string _logFilePath = string.Empty;
        private bool _isLogChanged;

        private FileSystemWatcher _fsw;
        private DispatcherTimer _tmrLog;

        public ServerLogControl()
        {
            Foreground = Brushes.White;
            IsReadOnly = true;
            AcceptsReturn = true;
            FontFamily = new FontFamily("Consolas");
            FontSize = 12;

            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // FindResource throws if the template resource is not reachable from this control when
            // it is constructed.
            Template = (ControlTemplate)FindResource("MorphMonitorTextBox");
            // No undo history is kept, since every reload replaces the whole text.
            UndoLimit = 0;

            InitializeTimer();
        }

        public void Start()
        {
            // With either value empty nothing is shown or watched, and the timer keeps ticking
            // with the flag unset.
            if (string.IsNullOrEmpty(LogsFolder) || string.IsNullOrEmpty(LogFileName))
            {
                return;
            }

            _logFilePath = Path.Combine(ServerLogsFolder, LogFileName);

            ShowLog();
            StartLogWatcher();
        }

        private void InitializeTimer()
        {
            _tmrLog = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, 500)
            };
            _tmrLog.Tick += tmrLog_Tick;
            _tmrLog.Start();
        }

        private void tmrLog_Tick(object sender, EventArgs e)
        {
            if (_isLogChanged)
            {
                ShowLog();
            }
        }

        private void StartLogWatcher()
        {
            _fsw = new FileSystemWatcher(Path.Combine(LogsFolder, "Server log"))
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.CreationTime
            };
            _fsw.Changed += fsw_Changed;
            _fsw.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it only sets the flag and leaves the text box to the
        /// timer. e.Name is relative to the watched folder, so a file in a subfolder, such as
        /// sub\server.log, never matches LogFileName.
        /// </summary>
        private void fsw_Changed(object sender, FileSystemEventArgs e)
        {
            if (StringUtil.AreStringsEqualCaseInsensitive(e.Name, LogFileName))
            {
                _isLogChanged = true;
            }
        }

        private void ShowLog()
        {
            if (!File.Exists(_logFilePath))
            {
                return;
            }

            try
            {
                // The flag is cleared before the read, so a write during the read is shown on the
                // next tick. A failed read, for example a locked file, sets it again to be retried.
                _isLogChanged = false;

                // FileShare.ReadWrite lets the read succeed while the server keeps the file open
                // for writing.
                using (FileStream fs = File.Open(_logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs))
                {
                    var log = sr.ReadToEnd();
                    Text = log;
                }

                ScrollToEnd();
            }
            catch (Exception)
            {
                _isLogChanged = true;
            }
        }
    }
}
