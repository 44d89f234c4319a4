using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.FSContracts.Extensions;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// A transformation that downloads a file over HTTP or FTP
    /// </summary>
    [ActionCategory("Workflow", "External")]
    [MiniHelp("Download a file from the internet over HTTP or FTP and save it.")]
    [DisplayName("Download file")]
    [HelpTopic("downloadfile")]
    public class DownloadFileTransformation: ActionBase
    {
        /// <summary>
        /// Creates new instance of the transformation
        /// </summary>
        public DownloadFileTransformation()
            : base(inputCount: 1, outputCount: 1)
        {
        }

        /// <summary>
        /// Expression defining the URL
        /// </summary>
        public TypifiedExpression Url { get; set; } = new TypifiedExpression(TypifiedExpressionType.Constant);

        /// <summary>
        /// Path of the file to save downloaded data to. Can contain parameters.
        /// </summary>
        public TypifiedPath FileName { get; set; } = new TypifiedPath();
        
        /// <summary>
        /// Determines whether to use the provided user name and password for file download.
        /// </summary>
        public bool UseCredentials { get; set; }

        /// <summary>
        /// User name for file download
        /// </summary>
        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// Password for file download
        /// </summary>
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// What to do if file exists
        /// </summary>
        public FileExistsActionWithRename FileExistsAction { get; set; } = FileExistsActionWithRename.HaltProjectExecution;

        /// <summary>
        /// Validates transformation properties
        /// </summary>
        /// <param name="proj">Project the transformation belongs to</param>
        /// <param name="res">Object the results of the validation should be added to.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // The final argument marks the value as required, so an empty URL or file name is
            // reported as an error.
            Url.ValidateProperties(res, nameof(Url), true);
            FileName.ValidateProperties(res, nameof(FileName), true, proj.Parameters);
        }

        /// <summary>
        /// Gets a description of the operation
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // FileName.ToString(true) is used for the short description, while
                    // documentation below uses ToString(false).
                    return "Download file to " + FileName.ToString(true) + "; ";
                }
                // Null is returned while properties are invalid; callers treat a null description
                // as nothing to show.
                return null;
            }
        }

        /// <summary>
        /// Indicates if the operation affects the output of other operations
        /// </summary>
        public override bool CausesSideEffects => !IsSkipped;

        /// <summary>
        /// Tells the system that it needs to collect column names referenced by the operation
        /// </summary>
        public override void CollectColumnNames()
        {
            // Only the URL expression can reference columns; the file name is collected for
            // parameters only.
            Url.CollectColumnNames(RefColumnNames);
        }

        /// <summary>
        /// Tells the system that it needs to collect parameter names referenced by the operation
        /// </summary>
        public override void CollectParameterNames()
        {
            Url.CollectParameterNames(RefParameterNames);
            FileName.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Deserializes the specific steps properties from the XML defining them.
        /// Not supposed to be called by external systems.
        /// </summary>
        /// <param name="data">The container XML element.</param>
        public override void ReadOverride(XElement data)
        {
            Url.Read(data.Element("Url"));
            FileName.Read(data.Element("FileName"));
            // Missing attributes fall back to halting the project, matching the property default.
            FileExistsAction = data.GetXAttributeEnumValue("FileExistsAction", FileExistsActionWithRename.HaltProjectExecution);
            UseCredentials = data.GetXAttributeBoolValue("UseCredentials", false);
            // Credentials are read only when the flag is set, so UserName and Password keep their
            // previous values otherwise.
            if(UseCredentials)
            {
                // CdsValue takes two names for each credential, so the same value can be found
                // under either of them.
                UserName = data .CdsValue("Creds_User", "UserName");
                Password = data.CdsValue("Creds_Pass", "Password");
            }
        }

        /// <summary>
        /// Serializes the operation properties in XML.
        /// Not supposed (and almost certainly not able) to be called from external code.
        /// </summary>
        /// <param name="name">Name of the element to wrap the operation properties.</param>
        /// <returns>XML element with serialized operation properties.</returns>
        public override XElement Save(string name)
        {
            var x = base.Save(name);
            x.Add(
                Url.Save("Url"),
                FileName.Save("FileName"),
                new XAttribute("FileExistsAction", FileExistsAction),
                new XAttribute("UseCredentials", UseCredentials)
            );
            // Credentials are written only when used, keeping them out of the saved project
            // otherwise.
            if(UseCredentials)
            {
                x.CdsValue("Creds_User", UserName, "UserName");
                x.CdsValue("Creds_Pass", Password, "Password");
            }
            return x;
        }

        /// <summary>
        /// Generates documentation about the step.
        /// </summary>
        /// <param name="step">Step documentation will be generated for.</param>
        /// <param name="appendices">(<c>optional</c>) Appendices of the project documentation. Contains extended description of data source, data transformations, charts, parameters, and actions other than step descriptions.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Download file from URL ");
            // The second argument tells the documentation whether the URL is a constant rather
            // than an expression.
            step.Description.AddExpression(Url.Value, Url.Type == TypifiedExpressionType.Constant);
            step.Description.AddText(" and save it to ");
            step.Description.AddFileName(FileName.ToString(false));
            if(UseCredentials)
            {
                step.AddParagraph("Use user name " + UserName + "; ");
            }
            // DocFileExistsClause is an extension method called on a null Paragraph, so it only
            // builds text from the action.
            step.AddParagraph(((Paragraph)null).DocFileExistsClause(FileExistsAction));
        }
    }
}
