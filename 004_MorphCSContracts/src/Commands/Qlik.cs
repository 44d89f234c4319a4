/*
 * Defines the settings objects behind Qlik Cloud and Qlik Sense commands: delete, list and upload
 * files, list apps, reload an app, and run a task. Each command validates its settings, passes the
 * column and parameter names it references into the caller's lists, reads and writes itself as
 * XML, clones itself onto another action, and renders a short description or documentation text.
 * In the file commands, an "in space" flag and an "app" flag decide whether the space name and app
 * definition are validated, collected, read and saved at all. Cloud commands derive from
 * QlikCloudCommandBase; Sense commands derive from QlikSenseCommandBase, declared below.
 */
namespace Morph.CSContracts.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Actions;
    using Attributes;
    using Capabilities;
    using Documentation;
    using Errors;
    using Parameters;
    using Util;

    
    /// <summary>
    /// Deletes one remote file in Qlik Cloud. The file can sit in a named space or outside any
    /// space, and can be tied to an app, with a choice of failing or succeeding quietly when the
    /// file is missing.
    /// </summary>
    [HelpTopic("qlikcloudcommand-deletefile")]
    [ActionCapability(ActionCapability.DeleteFile)]
    public class QlikCloudCommandDeleteFile : QlikCloudCommandBase
    {
        /// <summary>
        /// Has no initializer, so until Read or the setter runs it holds the enum's default value.
        /// Read falls back to Fail when the attribute is absent.
        /// </summary>
        private QlikCloudFileNotFoundOption fileNotFoundOption;
        /// <summary>
        /// Starts true, the same default Read uses when the "inSpace" attribute is missing. When
        /// false, SpaceName is ignored by validation, parameter collection and Save.
        /// </summary>
        private bool inSpace = true;
        /// <summary>
        /// A list-typed text, so the space name can be given in more than one form. Its content
        /// only counts while InSpace is true.
        /// </summary>
        private TypifiedText spaceName = new TypifiedText(TypifiedTextType.List);
        /// <summary>
        /// Starts true, as in Read. It gates AppDefinition in the same way InSpace gates SpaceName.
        /// </summary>
        private bool boundToApp = true;
        private QlikCloudAppDefinition appDefinition = new QlikCloudAppDefinition();
        /// <summary>
        /// The only setting of this command whose column references are collected; see
        /// CollectColumnNames.
        /// </summary>
        private TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);

        public QlikCloudCommandDeleteFile(QlikCloudCommandAction action) : base(action) { }

        public bool InSpace
        {
            get { return this.inSpace; }
            set { this.inSpace = value; }
        }

        public TypifiedText SpaceName
        {
            get { return this.spaceName; }
            set { this.spaceName = value; }
        }

        public bool BoundToApp
        {
            get { return this.boundToApp; }
            set { this.boundToApp = value; }
        }

        public QlikCloudAppDefinition AppDefinition
        {
            get { return this.appDefinition; }
            set { this.appDefinition = value; }
        }

        public TypifiedText RemoteFilePath
        {
            get { return this.remoteFilePath; }
            set { this.remoteFilePath = value; }
        }

        public QlikCloudFileNotFoundOption FileNotFoundOption
        {
            get { return this.fileNotFoundOption; }
            set { this.fileNotFoundOption = value; }
        }

        /// <summary>
        /// Runs the base checks first, then checks only the parts that are switched on;
        /// RemoteFilePath is always checked. SpaceName and RemoteFilePath are checked against the
        /// action's parameters and its first input.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);

            // With InSpace false a blank or invalid space name produces no error, because it is
            // never saved or used.
            if (this.InSpace)
                this.SpaceName.ValidateProperties(res, "Space Name", true, parameters, this.Action.FirstInput);
            if (this.BoundToApp)
                this.AppDefinition.ValidateProperties(res);
            this.RemoteFilePath.ValidateProperties(res, "Remote File Path", true, parameters, this.Action.FirstInput);
        }

        /// <summary>
        /// Only RemoteFilePath is asked for column names. SpaceName and AppDefinition add nothing
        /// here, though they do add parameter names below.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.RemoteFilePath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Follows the same gating as ValidateProperties, so switched-off settings add no parameter
        /// names to the caller's list.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            if (this.InSpace)
                this.SpaceName.CollectParameterNames(refParameterNames);
            if (this.BoundToApp)
                this.AppDefinition.CollectParameterNames(refParameterNames);
            this.RemoteFilePath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Builds a one-line summary such as "Delete file [path]", where the bracketed part is
        /// RemoteFilePath rendered with the "Remote File Path" label.
        /// </summary>
        public override string GetDescription()
        {
            return "Delete file [" + this.RemoteFilePath.ToString(string.Empty, "Remote File Path", false, string.Empty) + "]";
        }

        /// <summary>
        /// Reads the flags before the elements they gate. When "inSpace" is false the SpaceName
        /// element is not read, so SpaceName keeps whatever value this instance already held.
        /// </summary>
        public override void Read(XElement data)
        {
            // A missing attribute counts as true, so old XML without the flag still reads the
            // SpaceName element.
            this.InSpace = XmlUtil.GetXAttributeBoolValue(data, "inSpace", true);
            if (this.InSpace)
                this.SpaceName.Read(data.Element("SpaceName"));
            this.BoundToApp = XmlUtil.GetXAttributeBoolValue(data, "boundToApp", true);
            if (this.BoundToApp)
                this.AppDefinition.Read(data.Element("AppDefinition"));
            this.RemoteFilePath.Read(data.Element("RemoteFilePath"));
            // A missing or unreadable attribute falls back to Fail.
            this.FileNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, "fileNotFoundOption", QlikCloudFileNotFoundOption.Fail);
        }

        /// <summary>
        /// Mirrors Read: both flags become attributes, and child elements are written only for
        /// parts that are switched on. Saving with InSpace false and reading back leaves SpaceName
        /// at the reading instance's value, not at the value saved here.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement res = new XElement(name,
                XmlUtil.CreateAttribute("inSpace", this.InSpace),
                XmlUtil.CreateAttribute("boundToApp", this.BoundToApp));

            if (this.InSpace)
                res.Add(this.SpaceName.Save("SpaceName"));
            if (this.BoundToApp)
                res.Add(this.AppDefinition.Save("AppDefinition"));
            // RemoteFilePath is always written. fileNotFoundOption goes on the element as an
            // attribute, next to the two flags.
            res.Add(this.RemoteFilePath.Save("RemoteFilePath"),
                XmlUtil.CreateAttribute("fileNotFoundOption", this.FileNotFoundOption));

            return res;
        }

        /// <summary>
        /// Builds a new command bound to the given action rather than this one's. The text and app
        /// settings are copied through their own Clone, so editing the copy does not change this
        /// command.
        /// </summary>
        public override QlikCloudCommandBase Clone(QlikCloudCommandAction action)
        {
            QlikCloudCommandDeleteFile res = new QlikCloudCommandDeleteFile(action);

            res.InSpace = this.InSpace;
            res.SpaceName = this.SpaceName.Clone();
            res.BoundToApp = this.BoundToApp;
            res.AppDefinition = this.AppDefinition.Clone();
            res.RemoteFilePath = this.RemoteFilePath.Clone();
            res.FileNotFoundOption = this.FileNotFoundOption;

            return res;
        }

        /// <summary>
        /// Builds one paragraph, for example "Delete file [p] in Qlik Cloud in space [s] if it
        /// exists. This command is bound to app [a]. This command fails if such a file is not
        /// found."
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            Paragraph paragraph = new Paragraph("Delete file ");
            this.RemoteFilePath.AddAsPathToDocumentation(paragraph, "Remote File Path", string.Empty, false);
            paragraph.AddText(" in Qlik Cloud", null);
            // The space is rendered through SpaceName's default string form, not the labelled form
            // used for the path.
            paragraph.AddText(!this.InSpace ? " outside any spaces" : $" in space [{this.SpaceName}]",
                null);
            paragraph.AddText(" if it exists.", null);

            if (this.BoundToApp)
                paragraph.AddText($" This command is bound to app [{this.AppDefinition}].", null);

            // Each known option adds one sentence about the missing-file case. Any other value
            // throws before the paragraph reaches the step.
            switch (this.FileNotFoundOption)
            {
                case QlikCloudFileNotFoundOption.Fail:
                    paragraph.AddText(
                        " This command fails if such a file is not found.", null);
                    break;
                case QlikCloudFileNotFoundOption.DoNothing:
                    paragraph.AddText(
                        " This command does nothing if the file is not found i.e. it completes successfully.", null);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            step.AddParagraph(paragraph);
        }
    }

    /// <summary>
    /// Lists apps in Qlik Cloud. It has no settings of its own, so its description, documentation
    /// and clone need nothing from this instance.
    /// </summary>
    [HelpTopic("qlikcloudcommand-listapps")]
    [ActionCapability(ActionCapability.ListApps)]
    public class QlikCloudCommandListApps : QlikCloudCommandBase
    {
        public QlikCloudCommandListApps(QlikCloudCommandAction action) : base(action) { }

        public override string GetDescription()
        {
            return "List apps";
        }

        public override void GenerateDocumentation(Step step)
        {
            step.AddParagraph(new Paragraph("List apps"));
        }

        public override QlikCloudCommandBase Clone(QlikCloudCommandAction action)
        {
            return new QlikCloudCommandListApps(action);
        }
    }
    
    /// <summary>
    /// Lists files in Qlik Cloud, either in a named space or outside any space, optionally tied to
    /// an app. It has no file path, so it overrides no column-name collection.
    /// </summary>
    [HelpTopic("qlikcloudcommand-listfiles")]
    [ActionCapability(ActionCapability.ListFiles)]
    public class QlikCloudCommandListFiles : QlikCloudCommandBase
    {
        private bool inSpace = true;
        private TypifiedText spaceName = new TypifiedText(TypifiedTextType.List);
        private bool boundToApp = true;
        private QlikCloudAppDefinition appDefinition = new QlikCloudAppDefinition();

        public QlikCloudCommandListFiles(QlikCloudCommandAction action) : base(action) {}

        public bool InSpace
        {
            get { return this.inSpace; }
            set { this.inSpace = value; }
        }

        public TypifiedText SpaceName
        {
            get { return this.spaceName; }
            set { this.spaceName = value; }
        }

        public bool BoundToApp
        {
            get { return this.boundToApp; }
            set { this.boundToApp = value; }
        }

        public QlikCloudAppDefinition AppDefinition
        {
            get { return this.appDefinition; }
            set { this.appDefinition = value; }
        }

        /// <summary>
        /// Runs the base checks, then checks SpaceName and AppDefinition only when their flags are
        /// set. This command has no path to check.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);
            if (this.InSpace)
                this.SpaceName.ValidateProperties(res, "Space Name", true, parameters, this.Action.FirstInput);
            if (this.BoundToApp)
                this.AppDefinition.ValidateProperties(res);
        }
        
        /// <summary>
        /// Adds parameter names only for the parts that are switched on.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            if (this.InSpace)
                this.SpaceName.CollectParameterNames(refParameterNames);
            if (this.BoundToApp)
                this.AppDefinition.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Example: with InSpace true and a space s the result is "List files in Qlik Cloud in
        /// space [s]."; with InSpace false it is "List files in Qlik Cloud outside any spaces."
        /// </summary>
        public override string GetDescription()
        {
            return "List files in Qlik Cloud" + (!this.InSpace ? " outside any spaces" : $" in space [{this.SpaceName}]") +
                   ".";
        }
        
        /// <summary>
        /// Uses the same attribute and element names and defaults as the delete command. A part
        /// that is switched off keeps its current value.
        /// </summary>
        public override void Read(XElement data)
        {
            this.InSpace = XmlUtil.GetXAttributeBoolValue(data, "inSpace", true);
            if (this.InSpace)
                this.SpaceName.Read(data.Element("SpaceName"));
            this.BoundToApp = XmlUtil.GetXAttributeBoolValue(data, "boundToApp", true);
            if (this.BoundToApp)
                this.AppDefinition.Read(data.Element("AppDefinition"));
        }

        /// <summary>
        /// Writes both flags as attributes and adds child elements only for the switched-on parts.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement res = new XElement(name,
                XmlUtil.CreateAttribute("inSpace", this.InSpace),
                XmlUtil.CreateAttribute("boundToApp", this.BoundToApp));

            if (this.InSpace)
                res.Add(this.SpaceName.Save("SpaceName"));
            if (this.BoundToApp)
                res.Add(this.AppDefinition.Save("AppDefinition"));
            
            return res;
        }

        /// <summary>
        /// Copies the flags and clones the space and app settings onto a new instance bound to the
        /// given action.
        /// </summary>
        public override QlikCloudCommandBase Clone(QlikCloudCommandAction action)
        {
            QlikCloudCommandListFiles res = new QlikCloudCommandListFiles(action);

            res.InSpace = this.InSpace;
            res.SpaceName = this.SpaceName.Clone();
            res.BoundToApp = this.BoundToApp;
            res.AppDefinition = this.AppDefinition.Clone();

            return res;
        }

        /// <summary>
        /// Unlike GetDescription, the space name here uses the labelled ToString form. The app
        /// sentence is added only when BoundToApp is set.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            Paragraph paragraph = new Paragraph("List files in Qlik Cloud");
        
            if (this.InSpace)
            {
                paragraph.AddText(" in space ", null);
                paragraph.AddText(this.SpaceName.ToString(string.Empty, "Space Name", false, string.Empty), null);
            }
            else
                paragraph.AddText(" outside any spaces", null);
        
            paragraph.AddText(".", null);
            if (this.BoundToApp)
            {
                paragraph.AddText(" This command is bound to app ", null);
                // The app is shown in double quotes here, while the delete and upload commands
                // show it in square brackets.
                paragraph.AddText(this.AppDefinition.ToString().InDoubleQuotes(), null);
                paragraph.AddText(".", null);
            }
            step.AddParagraph(paragraph);
        }
    }

    /// <summary>
    /// Reloads a Qlik Cloud app. The app definition is always used, and two flags choose a partial
    /// reload and whether to return before the reload finishes.
    /// </summary>
    [HelpTopic("qlikcloudcommand-reloadapp")]
    [ActionCapability(ActionCapability.ReloadApp)]
    public class QlikCloudCommandReloadApp : QlikCloudCommandBase
    {
        private QlikCloudAppDefinition  appDefinition = new QlikCloudAppDefinition();
        /// <summary>
        /// False unless set or read as true; Read also defaults it to false.
        /// </summary>
        private bool partialReload;
        /// <summary>
        /// False by default, which means waiting for the reload to finish. Read defaults it the
        /// same way.
        /// </summary>
        private bool dontWaitUntilReloadFinishes;

        public QlikCloudCommandReloadApp(QlikCloudCommandAction action) : base(action) { }

        public QlikCloudAppDefinition AppDefinition
        {
            get { return this.appDefinition; }
            set { this.appDefinition = value; }
        }

        public bool PartialReload
        {
            get { return this.partialReload; }
            set { this.partialReload = value; }
        }

        public bool DontWaitUntilReloadFinishes
        {
            get { return this.dontWaitUntilReloadFinishes; }
            set { this.dontWaitUntilReloadFinishes = value; }
        }

        /// <summary>
        /// There is no flag here, so AppDefinition is always validated after the base checks.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);
            this.AppDefinition.ValidateProperties(res);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.AppDefinition.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// The app is rendered through AppDefinition.GetDescription, for example "Reload app a.".
        /// </summary>
        public override string GetDescription()
        {
            return "Reload app " + this.AppDefinition.GetDescription() + ".";
        }
        /// <summary>
        /// Always reads the AppDefinition element; both flags default to false when their
        /// attributes are missing.
        /// </summary>
        public override void Read(XElement data)
        {
            this.AppDefinition.Read(data.Element("AppDefinition"));
            this.PartialReload = XmlUtil.GetXAttributeBoolValue(data, "partialReload", false);
            this.DontWaitUntilReloadFinishes = XmlUtil.GetXAttributeBoolValue(data, "dontWaitUntilReloadFinishes", false);
        }
        /// <summary>
        /// Writes AppDefinition as a child element and both flags as attributes.
        /// </summary>
        public override XElement Save(string name)
        {
            return new XElement(name,
                this.AppDefinition.Save("AppDefinition"),
                XmlUtil.CreateAttribute("partialReload", this.PartialReload),
                XmlUtil.CreateAttribute("dontWaitUntilReloadFinishes", this.DontWaitUntilReloadFinishes));
        }

        /// <summary>
        /// Clones the app definition and copies both flags onto a new instance bound to the given
        /// action.
        /// </summary>
        public override QlikCloudCommandBase Clone(QlikCloudCommandAction action)
        {
            QlikCloudCommandReloadApp res = new QlikCloudCommandReloadApp(action);

            res.AppDefinition = this.AppDefinition.Clone();
            res.PartialReload = this.PartialReload;
            res.DontWaitUntilReloadFinishes = this.DontWaitUntilReloadFinishes;

            return res;
        }

        /// <summary>
        /// Appends to the step's existing Description instead of adding a new paragraph as the
        /// other commands do. Each flag that is set adds one sentence.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Reload app " + this.AppDefinition.GetDescription() + ".", null);
            if (this.PartialReload)
                step.Description.AddText(" It performs a partial reload.", null);
            if (this.DontWaitUntilReloadFinishes)
                step.Description.AddText(" It does not wait until the reloading finishes.", null);
        }
    }

    /// <summary>
    /// Uploads a local file to Qlik Cloud, optionally into a named space and bound to an app, with
    /// a choice of what to do when a file of the same name already exists.
    /// </summary>
    [HelpTopic("qlikcloudcommand-uploadfile")]
    [ActionCapability(ActionCapability.UploadFile)]
    public class QlikCloudCommandUploadFile : QlikCloudCommandBase
    {
        /// <summary>
        /// Plays the same role as InSpace in the other file commands, but is saved under the
        /// "putInSpace" attribute, so the XML of the two commands is not interchangeable.
        /// </summary>
        private bool putInSpace = true;
        private TypifiedText spaceName = new TypifiedText(TypifiedTextType.List);
        /// <summary>
        /// Same role as BoundToApp elsewhere, stored as the "bindToApp" attribute.
        /// </summary>
        private bool bindToApp = true;
        private QlikCloudAppDefinition appDefinition = new QlikCloudAppDefinition();
        /// <summary>
        /// The local source file. It is a TypifiedPath, and unlike the remote path it is validated
        /// against the project.
        /// </summary>
        private TypifiedPath filePath = new TypifiedPath(false);
        /// <summary>
        /// Starts at Fail, matching the default Read uses when the attribute is missing.
        /// </summary>
        private QlikCloudFileExistsOption fileExistsOption = QlikCloudFileExistsOption.Fail;

        public QlikCloudCommandUploadFile(QlikCloudCommandAction action) : base(action) { }

        public bool PutInSpace
        {
            get { return this.putInSpace; }
            set { this.putInSpace = value; }
        }

        public TypifiedText SpaceName
        {
            get { return this.spaceName; }
            set { this.spaceName = value; }
        }

        public bool BindToApp
        {
            get { return this.bindToApp; }
            set { this.bindToApp = value; }
        }

        public QlikCloudAppDefinition AppDefinition
        {
            get { return this.appDefinition; }
            set { this.appDefinition = value; }
        }

        public TypifiedPath FilePath
        {
            get { return this.filePath; }
            set { this.filePath = value; }
        }

        public QlikCloudFileExistsOption FileExistsOption
        {
            get { return this.fileExistsOption; }
            set { this.fileExistsOption = value; }
        }

        /// <summary>
        /// Runs the base checks, checks the space and app only when they are switched on, and
        /// always checks the file path.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);

            if (this.PutInSpace)
                this.SpaceName.ValidateProperties(res, "Space Name", true, parameters,
                    this.Action.FirstInput);
            if (this.BindToApp)
                this.AppDefinition.ValidateProperties(res);
            // The path check also receives the action's project, which the text-only checks of the
            // other commands do not.
            this.FilePath.ValidateProperties(res, "File Path", true, this.Action.Project, parameters,
                this.Action.FirstInput,
                true);
        }

        /// <summary>
        /// Only the local file path can contribute column names.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.FilePath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            if (this.PutInSpace)
                this.SpaceName.CollectParameterNames(refParameterNames);
            if (this.BindToApp)
                this.AppDefinition.CollectParameterNames(refParameterNames);
            this.FilePath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Example: "Upload file p." where p is FilePath rendered with the "Local File Path" label.
        /// </summary>
        public override string GetDescription()
        {
            return "Upload file " + this.FilePath.ToString(false, "Local File Path") + ".";
        }

        /// <summary>
        /// Reads each flag before the element it gates; a switched-off part keeps its current
        /// value. FilePath is always read, and fileExistsOption defaults to Fail.
        /// </summary>
        public override void Read(XElement data)
        {
            this.PutInSpace = XmlUtil.GetXAttributeBoolValue(data, "putInSpace", true);
            if (this.PutInSpace)
                this.SpaceName.Read(data.Element("SpaceName"));
            this.BindToApp = XmlUtil.GetXAttributeBoolValue(data, "bindToApp", true);
            if (this.BindToApp)
                this.AppDefinition.Read(data.Element("AppDefinition"));
            this.FilePath.Read(data.Element("FilePath"));
            this.FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, "fileExistsOption",
                QlikCloudFileExistsOption.Fail);
        }

        /// <summary>
        /// Writes both flags as attributes, adds the space and app only when switched on, then
        /// always adds FilePath and the fileExistsOption attribute.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement res = new XElement(name,
                XmlUtil.CreateAttribute("putInSpace", this.PutInSpace),
                XmlUtil.CreateAttribute("bindToApp", this.BindToApp));

            if (this.PutInSpace)
                res.Add(this.SpaceName.Save("SpaceName"));
            if (this.BindToApp)
                res.Add(this.AppDefinition.Save("AppDefinition"));
            res.Add(this.FilePath.Save("FilePath"),
                XmlUtil.CreateAttribute("fileExistsOption", this.FileExistsOption));

            return res;
        }

        /// <summary>
        /// A deep copy onto a new instance bound to the given action: the text, app and path
        /// settings go through their own Clone.
        /// </summary>
        public override QlikCloudCommandBase Clone(QlikCloudCommandAction action)
        {
            QlikCloudCommandUploadFile res = new QlikCloudCommandUploadFile(action);

            res.PutInSpace = this.PutInSpace;
            res.SpaceName = this.SpaceName.Clone();
            res.BindToApp = this.BindToApp;
            res.AppDefinition = this.AppDefinition.Clone();
            res.FilePath = this.FilePath.Clone();
            res.FileExistsOption = this.FileExistsOption;

            return res;
        }

        /// <summary>
        /// Builds one paragraph: the file name, the destination space or "outside any spaces", an
        /// optional app-binding sentence, and one sentence for the exists option.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            Paragraph paragraph = new Paragraph("Upload file ");
            // The path is added as a file name rather than plain text, using the same labelled
            // form as GetDescription.
            paragraph.AddFileName(this.FilePath.ToString(false, "Local File Path"));
            paragraph.AddText(" to Qlik Cloud", null);
            paragraph.AddText(!this.PutInSpace ? " outside any spaces" : $" in space [{this.SpaceName}]", null);
            paragraph.AddText(".", null);

            if (this.BindToApp)
                paragraph.AddText($" This command binds the uploaded file to app [{this.AppDefinition}].", null);

            // Fail, DoNothing and Overwrite each add their own sentence. Any other value throws
            // and leaves the step unchanged.
            switch (this.FileExistsOption)
            {
                case QlikCloudFileExistsOption.Fail:
                    paragraph.AddText(
                        " This command fails if a file with the same name already exists.", null);
                    break;
                case QlikCloudFileExistsOption.DoNothing:
                    paragraph.AddText(
                        " This command does nothing if a file with the same name already exists i.e. it completes successfully.", null);
                    break;
                case QlikCloudFileExistsOption.Overwrite:
                    paragraph.AddText(
                        " This command overwrites the existing file if a file with the same name already exists.", null);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            step.AddParagraph(paragraph);
        }
    }

    /// <summary>
    /// Common base for Qlik Sense commands. It holds the owning action and exposes it through
    /// IActionCommand, and each subclass supplies its description, documentation, XML form and
    /// clone.
    /// </summary>
    public abstract class QlikSenseCommandBase : IActionCommand
    {
        /// <summary>
        /// The owning action, set by the constructor and replaceable through the Action property.
        /// </summary>
        private QlikSenseCommandAction action;

        public abstract string GetDescription();

        public abstract void GenerateDocumentation(Step step);

        public abstract void Read(XElement data);

        public abstract XElement Save(string name);

        /// <summary>
        /// Takes the action that the copy should belong to, so a clone can be attached to a
        /// different action than the one it came from.
        /// </summary>
        public abstract QlikSenseCommandBase Clone(QlikSenseCommandAction action);

        public QlikSenseCommandBase(QlikSenseCommandAction action)
        {
             this.Action = action;
        }

        public QlikSenseCommandAction Action
        {
            get { return this.action; }
            set { this.action = value; }
        }

        /// <summary>
        /// By default a command adds no errors; subclasses override this to check their own
        /// settings.
        /// </summary>
        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters) { }

        /// <summary>
        /// The interface expects an ActionBase, so this returns the typed Action as that base type.
        /// </summary>
        ActionBase IActionCommand.Action => Action;
    }

    /// <summary>
    /// Reloads the Qlik Sense app of the current project; the only setting is whether to do a
    /// partial reload.
    /// </summary>
    [HelpTopic("qliksensecommand-reloadapp")]
    [ActionCapability(ActionCapability.ReloadApp)]
    public class QlikSenseCommandReloadApp : QlikSenseCommandBase
    {
        /// <summary>
        /// False unless set or read as true; Read also defaults it to false.
        /// </summary>
        private bool partialReload;

        public QlikSenseCommandReloadApp(QlikSenseCommandAction action) : base(action) { }

        public bool PartialReload
        {
            get { return this.partialReload; }
            set { this.partialReload = value; }
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        { }

        /// <summary>
        /// A fixed text, because the command names no app of its own.
        /// </summary>
        public override string GetDescription()
        {
            return "Reload the Qlik Sense app of the current project";
        }
        /// <summary>
        /// Only the "partialReload" attribute is read; if it is missing the value is false.
        /// </summary>
        public override void Read(XElement data)
        {
            this.PartialReload = XmlUtil.GetXAttributeBoolValue(data, "partialReload", false);
        }
        /// <summary>
        /// Produces an element that has only the partialReload attribute.
        /// </summary>
        public override XElement Save(string name)
        {
            return new XElement(name,
                XmlUtil.CreateAttribute("partialReload", this.PartialReload));
        }

        /// <summary>
        /// Copies PartialReload onto a new instance bound to the given action.
        /// </summary>
        public override QlikSenseCommandBase Clone(QlikSenseCommandAction action)
        {
            QlikSenseCommandReloadApp res = new QlikSenseCommandReloadApp(action);

            res.PartialReload = this.PartialReload;

            return res;
        }

        public override void GenerateDocumentation(Step step)
        { }
    }

    /// <summary>
    /// Starts a Qlik Sense task described by a QlikTask object, which handles its own validation
    /// and XML.
    /// </summary>
    [HelpTopic("qliksensecommand-runtask")]
    [ActionCapability(ActionCapability.RunTask)]
    public class QlikSenseCommandRunTask : QlikSenseCommandBase
    {
        /// <summary>
        /// Starts as a new QlikTask. Read and the Task setter replace or fill it.
        /// </summary>
        private QlikTask task = new QlikTask();

        public QlikSenseCommandRunTask(QlikSenseCommandAction action) : base(action) { }

        public QlikTask Task
        {
            get { return this.task; }
            set { this.task = value; }
        }

        /// <summary>
        /// All checks are handed to the task itself.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            this.Task.ValidateProperties(res);
        }

        /// <summary>
        /// Example: a task named t gives "Start task t.".
        /// </summary>
        public override string GetDescription()
        {
            return "Start task " + this.Task.Name + ".";
        }
        /// <summary>
        /// Reads the "Task" child element into the existing task object.
        /// </summary>
        public override void Read(XElement data)
        {
            this.Task.Read(data.Element("Task"));
        }
        /// <summary>
        /// Wraps the task's own XML, saved under the name "Task", inside the element named by the
        /// caller.
        /// </summary>
        public override XElement Save(string name)
        {
            return new XElement(name, this.Task.Save("Task"));
        }

        /// <summary>
        /// Clones the task so the new command, bound to the given action, does not share it with
        /// this one.
        /// </summary>
        public override QlikSenseCommandBase Clone(QlikSenseCommandAction action)
        {
            QlikSenseCommandRunTask res = new QlikSenseCommandRunTask(action);

            res.Task = this.Task.Clone();

            return res;
        }

        /// <summary>
        /// The documentation is the same sentence as GetDescription, added as its own paragraph.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            step.AddParagraph(this.GetDescription());
        }
    }
}
