using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

namespace Morph
{
    /// <summary>
    /// The quick tutorial's part of the desktop configuration (Global.Configuration.QuickTutorialConfiguration): the
    /// tips already shown (QuickTutorialManager shows each at most once), whether the tutorial is switched off, and
    /// the placement of its window. Reset (the preferences dialog) shows every tip again. Saved under one
    /// QuickTutorialConfiguration element.
    /// </summary>
    internal sealed class QuickTutorialConfiguration
    {
        private const string ElementName = "QuickTutorialConfiguration";

        private readonly List<ActionItem> shownTips = new List<ActionItem>();
        private readonly LocationAndSize windowSettings = new LocationAndSize("TutorialWindow", 500, 400);
        private bool disabled;

        public List<ActionItem> GetShownTips() => shownTips;

        public bool IsDisabled() => disabled;

        public void SetDisabled(bool value) => disabled = value;

        public LocationAndSize GetWindowSettings() => windowSettings;

        public void Reset()
        {
            shownTips.Clear();
            disabled = false;
        }

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element == null)
            {
                return;
            }
            disabled = XmlUtil.GetXElementBoolValue(element, "Disabled", false);
            shownTips.Clear();
            foreach (XElement tip in element.Elements("ShownTip"))
            {
                if (Enum.TryParse(tip.Value, out ActionItem item) && !shownTips.Contains(item))
                {
                    shownTips.Add(item);
                }
            }
            windowSettings.Read(element);
        }

        public void Save(XElement config)
        {
            var element = new XElement(ElementName,
                new XElement("Disabled", disabled),
                shownTips.Select(item => new XElement("ShownTip", item)));
            windowSettings.Save(element);
            config.Add(element);
        }
    }
}
