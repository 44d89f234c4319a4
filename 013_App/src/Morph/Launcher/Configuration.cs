using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

namespace Morph.Launcher
{
    /// <summary>
    /// The launcher settings (window places, job list columns, tags, server link choice), read from and saved to the
    /// launcher configuration file. Each setting is one element under the root named after its property; a missing
    /// file or element leaves the default.
    /// </summary>
    public class Configuration
    {
        public bool HideTagsPanel { get; set; }

        public bool UseDefaultServerLink { get; set; } = true;

        public string ServerHostAndPort { get; set; } = string.Empty;

        public string SpaceName { get; set; } = string.Empty;

        public bool SuperCompression { get; set; }

        public StringCollection Tags { get; set; } = new StringCollection();

        public List<string> SelectedTags { get; } = new List<string>();

        public WindowState MainWindowState { get; set; } = WindowState.Normal;

        public string TagsPanelWidth { get; set; } = string.Empty;

        public IntListConfiguration JobListColumnWidths { get; } = new IntListConfiguration("JobListColumnWidths");

        public LocationAndSize MainWindowLocationAndSize { get; } = new LocationAndSize { NamePrefix = "MainWindow" };

        public LocationAndSize JobCommandsDialogLocationAndSize { get; } = new LocationAndSize { NamePrefix = "JobCommandsDialog" };

        public LocationAndSize JobCommandDialogLocationAndSize { get; } = new LocationAndSize { NamePrefix = "JobCommandDialog" };

        public LocationAndSize PythonJobDialogLocationAndSize { get; } = new LocationAndSize { NamePrefix = "PythonJobDialog" };

        public LocationAndSize ProjectJobDialogLocationAndSize { get; } = new LocationAndSize { NamePrefix = "ProjectJobDialog" };

        private IEnumerable<LocationAndSize> WindowPlaces()
        {
            return new[] { MainWindowLocationAndSize, JobCommandsDialogLocationAndSize, JobCommandDialogLocationAndSize, PythonJobDialogLocationAndSize, ProjectJobDialogLocationAndSize };
        }

        public void Read(string fileName)
        {
            if (!File.Exists(fileName))
                return;

            XElement cfg = XDocument.Load(fileName).Element("Configuration")!;
            HideTagsPanel = XmlUtil.GetXElementBoolValue(cfg, nameof(HideTagsPanel), HideTagsPanel);
            UseDefaultServerLink = XmlUtil.GetXElementBoolValue(cfg, nameof(UseDefaultServerLink), UseDefaultServerLink);
            ServerHostAndPort = XmlUtil.GetXElementValue(cfg, nameof(ServerHostAndPort), ServerHostAndPort);
            SpaceName = XmlUtil.GetXElementValue(cfg, nameof(SpaceName), SpaceName);
            SuperCompression = XmlUtil.GetXElementBoolValue(cfg, nameof(SuperCompression), SuperCompression);
            Tags.Read(cfg.Element(nameof(Tags)));
            var selected = new StringCollection();
            selected.Read(cfg.Element(nameof(SelectedTags)));
            SelectedTags.Clear();
            SelectedTags.AddRange(selected);
            MainWindowState = XmlUtil.GetXElementEnumValue(cfg, nameof(MainWindowState), MainWindowState);
            TagsPanelWidth = XmlUtil.GetXElementValue(cfg, nameof(TagsPanelWidth), TagsPanelWidth);
            JobListColumnWidths.Read(cfg);
            foreach (LocationAndSize place in WindowPlaces())
                place.Read(cfg);
        }

        /// <summary>
        /// Written to a temp file first, then moved over the target, so a failed write leaves the old file.
        /// </summary>
        public void Save(string fileName)
        {
            var cfg = new XElement("Configuration",
                new XElement(nameof(HideTagsPanel), HideTagsPanel),
                new XElement(nameof(UseDefaultServerLink), UseDefaultServerLink),
                new XElement(nameof(ServerHostAndPort), ServerHostAndPort),
                new XElement(nameof(SpaceName), SpaceName),
                new XElement(nameof(SuperCompression), SuperCompression),
                Tags.Save(nameof(Tags)),
                new StringCollection(SelectedTags).Save(nameof(SelectedTags)),
                new XElement(nameof(MainWindowState), MainWindowState),
                new XElement(nameof(TagsPanelWidth), TagsPanelWidth));
            JobListColumnWidths.Save(cfg);
            foreach (LocationAndSize place in WindowPlaces())
                place.Save(cfg);

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName))!);
            var tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            new XDocument(cfg).Save(tempFile);
            try
            {
                FileSystemUtil.ReplaceTargetFileWithTempFile(fileName, tempFile, FileExistsOptionWithRename.Overwrite, CancellationToken.None);
            }
            finally
            {
                if (File.Exists(tempFile))
                    File.Delete(tempFile);
            }
        }
    }
}
