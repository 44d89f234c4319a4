/*
 * Describes one button with a label and one of three kinds of behaviour: opening a URL, an Android
 * intent, or a web request with headers, body and method. It also saves the button to XML and
 * reads it back. Read and Save both branch on ButtonType and touch only the fields of that kind.
 * Values for the other kinds stay in memory but are neither loaded nor written. Clone builds a
 * copy whose text, URL, intent and header objects come from each object's own Clone.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class NtfyButton : IXmlPersistable
    {
        public NtfyButton() { }

        /// <summary>
        /// Writes the label into the default Label object instead of replacing that object, so
        /// Label keeps its Text type.
        /// </summary>
        public NtfyButton(string label, NtfyButtonType buttonType)
        {
            Label.Value = label;
            ButtonType = buttonType;
        }

        private TypifiedText label = new(TypifiedTextType.Text);
        public TypifiedText Label { get => label; set => label = value; }

        private NtfyButtonType buttonType;
        public NtfyButtonType ButtonType { get => buttonType; set => buttonType = value; }

        private bool clearNotificationAfterUse = false;
        public bool ClearNotificationAfterUse { get => clearNotificationAfterUse; set => clearNotificationAfterUse = value; }

        private TypifiedText url = new(TypifiedTextType.Text);
        public TypifiedText Url { get => url; set => url = value; }

        private bool useIntent = false;
        public bool UseIntent { get => useIntent; set => useIntent = value; }

        private TypifiedText intent = new(TypifiedTextType.Text);
        public TypifiedText Intent { get => intent; set => intent = value; }

        private string extras;
        public string Extras { get => extras; set => extras = value; }

        private HttpHeaderCollection headers = new();
        public HttpHeaderCollection Headers { get => headers; set => headers = value; }

        private string body;
        public string WebRequestBody { get => body; set => body = value; }

        private WebRequestMethod method;
        public WebRequestMethod WebMethod { get => method; set => method = value; }

        /// <summary>
        /// The type is read first because every later branch depends on it. A missing type
        /// attribute means OpenUrl, and a missing clear flag means false. Fields that belong to the
        /// other two kinds are left as they were, not reset.
        /// </summary>
        public void Read(XElement data)
        {
            Label.Read(data.Element("label"));
            ButtonType = XmlUtil.GetXAttributeEnumValue<NtfyButtonType>(data, "type", NtfyButtonType.OpenUrl);
            ClearNotificationAfterUse = XmlUtil.GetXAttributeBoolValue(data, "clear-notification-after-use", false);

            if (ButtonType == NtfyButtonType.OpenUrl)
            {
                Url.Read(data.Element("url"));
            }

            if (ButtonType == NtfyButtonType.AndroidIntent)
            {
                UseIntent = XmlUtil.GetXAttributeBoolValue(data, "use-intent", false);
                // The intent element is read only when use-intent is true; otherwise Intent keeps
                // its previous value.
                if (UseIntent)
                {
                    Intent.Read(data.Element("intent"));
                }
                Extras = XmlUtil.GetXAttributeValue(data, "extras", true, false);
            }

            if (ButtonType == NtfyButtonType.WebRequest)
            {
                Headers.Read(data.Element("headers"));
                // WebRequest reads the same url element into the same Url object that OpenUrl
                // uses.
                Url.Read(data.Element("url"));
                WebRequestBody = XmlUtil.GetXAttributeValue(data, "body", true, false);
                // A missing method attribute falls back to Get.
                WebMethod = XmlUtil.GetXAttributeEnumValue<WebRequestMethod>(data, "method", WebRequestMethod.Get);
            }
        }

        /// <summary>
        /// Always writes the label element and the type and clear attributes, then only the parts
        /// of the current kind that Read looks for. As a result, a saved element reads back to the
        /// same active fields.
        /// </summary>
        public XElement Save(string name)
        {
            var result = new XElement(name);
            result.Add(
                Label.Save("label"),
                XmlUtil.CreateAttribute("type", ButtonType),
                XmlUtil.CreateAttribute("clear-notification-after-use", ClearNotificationAfterUse));

            if (ButtonType == NtfyButtonType.OpenUrl)
            {
                result.Add(Url.Save("url"));
            }

            if (ButtonType == NtfyButtonType.AndroidIntent)
            {
                result.Add(XmlUtil.CreateAttribute("use-intent", UseIntent));
                if (UseIntent)
                {
                    result.Add(Intent.Save("intent"));
                }
                result.Add(XmlUtil.CreateAttribute("extras", Extras));
            }

            if (ButtonType == NtfyButtonType.WebRequest)
            {
                result.Add(Headers.Save("headers"),
                    Url.Save("url"),
                    XmlUtil.CreateAttribute("body", WebRequestBody),
                    XmlUtil.CreateAttribute("method", WebMethod));
            }
            return result;
        }

        /// <summary>
        /// Text, URL, intent and header objects are copied through their own Clone methods, while
        /// strings, flags and enums are assigned directly.
        /// </summary>
        public NtfyButton Clone()
        {
            return new()
            {
                Label = Label.Clone(),
                ButtonType = ButtonType,
                ClearNotificationAfterUse = ClearNotificationAfterUse,
                Url = Url.Clone(),
                UseIntent = UseIntent,
                Intent = Intent.Clone(),
                Extras = Extras,
                Headers = Headers.Clone(),
                WebRequestBody = WebRequestBody,
                WebMethod = WebMethod,
            };
        }
    }
}
