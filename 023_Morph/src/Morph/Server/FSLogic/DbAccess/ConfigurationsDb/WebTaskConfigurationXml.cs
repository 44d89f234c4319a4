using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    /// <summary>
    /// The settings of a web task as the web tasks repository keeps them (the webTaskConfigurationXml column): its name,
    /// description, visibility, parameter bindings (each project parameter with where its value comes from) and success
    /// behaviour; and the project metadata (the projectMeta column).
    /// </summary>
    public static class WebTaskConfigurationXml
    {
        public static string ToXml(WebTaskConfiguration configuration) =>
            new XElement("WebTaskConfiguration",
                new XElement("Name", configuration.Name),
                Text("Description", configuration.Description),
                new XElement("Visibility", configuration.Visibility.Tag),
                new XElement("ParameterBindings", new XAttribute("ShowDefaultParameterValues", configuration.ParameterBindings.ShowDefaultParameterValues),
                    configuration.ParameterBindings.ParametersBindings.Select(Binding)),
                new XElement("SuccessBehaviour", new XAttribute("Tag", configuration.SuccessBehaviour.Tag), Text("Text", SuccessText(configuration.SuccessBehaviour)))).ToString();

        public static WebTaskConfiguration FromXml(string xml)
        {
            var root = XElement.Parse(xml);
            var bindings = root.Element("ParameterBindings");
            var success = root.Element("SuccessBehaviour");
            var successText = ReadText(success.Element("Text"));
            return new WebTaskConfiguration((string)root.Element("Name"), ReadText(root.Element("Description")), Visibility((int)root.Element("Visibility")),
                new WebTaskParametersConfiguration((bool)bindings.Attribute("ShowDefaultParameterValues"), bindings.Elements("Binding").Select(ReadBinding).ToArray()),
                (int)success.Attribute("Tag") switch
                {
                    WebTaskSuccessBehaviour.Tags.RenderMessage => WebTaskSuccessBehaviour.NewRenderMessage(successText),
                    WebTaskSuccessBehaviour.Tags.UseLastStatusMessage => WebTaskSuccessBehaviour.NewUseLastStatusMessage(successText),
                    _ => WebTaskSuccessBehaviour.NewNothing(successText),
                });
        }

        public static string ProjectMetadataToXml(WebTaskProjectMetadata metadata) =>
            new XElement("ProjectMetadata", new XElement("ModDate", metadata.ModDate.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)),
                new XElement("Signature", metadata.Signature)).ToString();

        public static WebTaskProjectMetadata ProjectMetadataFromXml(string xml)
        {
            var root = XElement.Parse(xml);
            return new WebTaskProjectMetadata(DateTime.Parse((string)root.Element("ModDate"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                (string)root.Element("Signature"));
        }

        private static MessageText SuccessText(WebTaskSuccessBehaviour behaviour) => behaviour switch
        {
            WebTaskSuccessBehaviour.Nothing nothing => nothing.preservedText,
            WebTaskSuccessBehaviour.RenderMessage render => render.messageText,
            WebTaskSuccessBehaviour.UseLastStatusMessage last => last.preservedText,
            _ => null,
        };

        private static XElement Text(string name, MessageText text) => text switch
        {
            MessageText.Html html => new XElement(name, new XAttribute("Html", true), html.html),
            MessageText.PlainText plain => new XElement(name, plain.text),
            _ => new XElement(name, new XAttribute("None", true)),
        };

        private static MessageText ReadText(XElement element) =>
            element == null || element.Attribute("None") != null ? null
            : element.Attribute("Html") != null ? MessageText.NewHtml(element.Value) : MessageText.NewPlainText(element.Value);

        private static WebTaskVisibility Visibility(int tag) => tag switch
        {
            WebTaskVisibility.Tags.AnyoneAuthenticated => WebTaskVisibility.AnyoneAuthenticated,
            WebTaskVisibility.Tags.GuestsAndDevelopers => WebTaskVisibility.GuestsAndDevelopers,
            WebTaskVisibility.Tags.UsersAndDevelopers => WebTaskVisibility.UsersAndDevelopers,
            _ => WebTaskVisibility.Developers,
        };

        private static XElement Binding(WebTaskParameterBinding binding) =>
            new XElement("Binding", Parameter(binding.Parameter), new XElement("Source", new XAttribute("Tag", binding.BindingSource.Tag),
                binding.BindingSource switch
                {
                    WebTaskParameterBindingSource.AssignedByUser assigned => assigned.defaultValue,
                    WebTaskParameterBindingSource.ConstantValue constant => constant.value,
                    _ => null,
                }));

        private static WebTaskParameterBinding ReadBinding(XElement element)
        {
            var source = element.Element("Source");
            return new WebTaskParameterBinding(ReadParameter(element.Element("Parameter")), (int)source.Attribute("Tag") switch
            {
                WebTaskParameterBindingSource.Tags.NotProvided => WebTaskParameterBindingSource.NotProvided,
                WebTaskParameterBindingSource.Tags.WebUserIp => WebTaskParameterBindingSource.WebUserIp,
                WebTaskParameterBindingSource.Tags.WebUserIpV6 => WebTaskParameterBindingSource.WebUserIpV6,
                WebTaskParameterBindingSource.Tags.WebUserAgent => WebTaskParameterBindingSource.WebUserAgent,
                WebTaskParameterBindingSource.Tags.WebUserEmail => WebTaskParameterBindingSource.WebUserEmail,
                WebTaskParameterBindingSource.Tags.AssignedByUser => WebTaskParameterBindingSource.NewAssignedByUser(source.Value),
                WebTaskParameterBindingSource.Tags.ConstantValue => WebTaskParameterBindingSource.NewConstantValue(source.Value),
                _ => new WebTaskParameterBindingSource.UnknownSource(),
            });
        }

        private static XElement Items(MorphParameterValueListItem[] items) =>
            new XElement("PossibleValues", items.Select(item => new XElement("Item", new XAttribute("Value", item.Value), new XAttribute("Label", item.Label))));

        private static MorphParameterValueListItem[] ReadItems(XElement element) =>
            element.Element("PossibleValues").Elements("Item").Select(item => new MorphParameterValueListItem((string)item.Attribute("Value"), (string)item.Attribute("Label"))).ToArray();

        private static XElement Parameter(MorphParameter parameter)
        {
            var element = new XElement("Parameter", new XAttribute("Kind", parameter.GetType().Name), new XAttribute("Name", parameter.Name),
                new XAttribute("DisplayName", parameter.DisplayName), new XAttribute("Note", parameter.Note), new XAttribute("Value", parameter.StringValue));
            switch (parameter)
            {
                case MorphParameterText text: element.Add(new XAttribute("MultiLine", text.MultiLine)); break;
                case MorphParameterFixedList list: element.Add(Items(list.PossibleValues)); break;
                case MorphParameterMultipleChoice choice: element.Add(new XAttribute("Separator", choice.SeparatorString), Items(choice.PossibleValues)); break;
                case MorphParameterUploads uploads:
                    element.Add(new XAttribute("AllowedExtensions", string.Join("|", uploads.AllowedExtensions)), new XAttribute("RestrictFileTypes", uploads.RestrictFileTypes),
                        new XAttribute("MaxFileCount", uploads.MaxFileCount), new XAttribute("MinFileCount", uploads.MinFileCount), new XAttribute("MaxFileSizeKB", uploads.MaxFileSizeKB));
                    break;
                case MorphParameterColumnSelector selector: element.Add(new XAttribute("Mode", (int)selector.Mode), new XAttribute("Separator", selector.SeparatorString)); break;
                case MorphParameterUnsupported unsupported when unsupported.xElem != null: element.Add(new XElement(unsupported.xElem)); break;
            }
            return element;
        }

        private static MorphParameter ReadParameter(XElement element)
        {
            string name = (string)element.Attribute("Name"), displayName = (string)element.Attribute("DisplayName"), note = (string)element.Attribute("Note"),
                value = (string)element.Attribute("Value");
            return (string)element.Attribute("Kind") switch
            {
                nameof(MorphParameterFilePath) => new MorphParameterFilePath(name, displayName, note, value),
                nameof(MorphParameterFolderPath) => new MorphParameterFolderPath(name, displayName, note, value),
                nameof(MorphParameterDate) => new MorphParameterDate(name, displayName, note, value),
                nameof(MorphParameterCalculated) => new MorphParameterCalculated(name, displayName, note, value),
                nameof(MorphParameterText) => new MorphParameterText(name, displayName, note, value, (bool)element.Attribute("MultiLine")),
                nameof(MorphParameterCheckbox) => new MorphParameterCheckbox(name, displayName, note, value),
                nameof(MorphParameterFixedList) => new MorphParameterFixedList(name, displayName, note, value, ReadItems(element)),
                nameof(MorphParameterMultipleChoice) => new MorphParameterMultipleChoice(name, displayName, note, value, (string)element.Attribute("Separator"), ReadItems(element)),
                nameof(MorphParameterUploads) => new MorphParameterUploads(name, displayName, note, value,
                    ((string)element.Attribute("AllowedExtensions")).Split('|', StringSplitOptions.RemoveEmptyEntries), (bool)element.Attribute("RestrictFileTypes"),
                    (int)element.Attribute("MaxFileCount"), (int)element.Attribute("MinFileCount"), (int)element.Attribute("MaxFileSizeKB")),
                nameof(MorphParameterColumnSelector) => new MorphParameterColumnSelector(name, displayName, note, value,
                    (ColumnSelectorParameterMode)(int)element.Attribute("Mode"), (string)element.Attribute("Separator")),
                _ => new MorphParameterUnsupported(name, displayName, note, value, element.Elements().FirstOrDefault()),
            };
        }
    }
}
