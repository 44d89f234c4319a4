using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Helpers;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication
{
    /// <summary>
    /// An API key of a space's custom API server: its name and notes, the key prefix and the hash
    /// of the key (the key itself is shown once, when it is made), who made and changed it, and
    /// when it was last used. The vault keeps it as a container: a document with Name, Notes,
    /// KeyPrefix, Hash (base64), Creator and Modifier (UserIdentity, TimeStamp), and the last use
    /// beside the document.
    /// </summary>
    [Serializable]
    public sealed class ApiServerCredential
    {
        public ApiServerCredential(
            ApiCredentialId id,
            string name,
            FSharpOption<string> notes,
            ApiServerCredentialData credentialData,
            ApiServerCredentialDocumentInfoEditor creator,
            FSharpOption<ApiServerCredentialDocumentInfoEditor> modifier,
            ApiServerCredentialMutableData mutableData)
        {
            this.Id = id ?? throw new ArgumentNullException(nameof(id));
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Notes = notes;
            this.CredentialData = credentialData ?? throw new ArgumentNullException(nameof(credentialData));
            this.Creator = creator ?? throw new ArgumentNullException(nameof(creator));
            this.Modifier = modifier;
            this.MutableData = mutableData ?? throw new ArgumentNullException(nameof(mutableData));
        }

        public ApiCredentialId Id { get; }

        public string Name { get; }

        public FSharpOption<string> Notes { get; }

        public ApiServerCredentialData CredentialData { get; }

        public ApiServerCredentialDocumentInfoEditor Creator { get; }

        public FSharpOption<ApiServerCredentialDocumentInfoEditor> Modifier { get; }

        public ApiServerCredentialMutableData MutableData { get; }

        private static XElement EditorToXml(string name, ApiServerCredentialDocumentInfoEditor editor)
        {
            var element = new XElement(name, new XElement("TimeStamp", DateTimeUtil.ToISO8601Date(editor.TimeStamp)));
            if (editor.UserIdentity != null)
            {
                element.AddFirst(new XElement("UserIdentity", editor.UserIdentity.Value));
            }

            return element;
        }

        private static ApiServerCredentialDocumentInfoEditor EditorFromXml(XElement element) =>
            new ApiServerCredentialDocumentInfoEditor(Helper.xstropt(element, "UserIdentity"),
                DateTimeUtil.ParseISO8601Date(Helper.xstr(element, "TimeStamp")));

        public Morph.CSContracts.Encryption.ApiServerCredentialContainer ToContainer()
        {
            var root = new XElement("ApiServerCredential",
                new XElement("Name", this.Name),
                new XElement("KeyPrefix", this.CredentialData.KeyPrefix),
                new XElement("Hash", this.CredentialData.HashedBase64),
                EditorToXml("Creator", this.Creator));
            if (this.Notes != null)
            {
                root.Add(new XElement("Notes", this.Notes.Value));
            }

            if (this.Modifier != null)
            {
                root.Add(EditorToXml("Modifier", this.Modifier.Value));
            }

            var lastUsed = this.MutableData.LastUsed;
            return new Morph.CSContracts.Encryption.ApiServerCredentialContainer(this.Id.AsString(), new XDocument(root),
                lastUsed == null ? null : lastUsed.Value);
        }

        public static ApiServerCredential FromContainer(Morph.CSContracts.Encryption.ApiServerCredentialContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            var root = container.XDocument.Root ?? throw new FormatException("API credential document has no root");
            var modifier = root.Element("Modifier");
            return new ApiServerCredential(
                ApiCredentialId.FromString(container.Id),
                Helper.xstr(root, "Name"),
                Helper.xstropt(root, "Notes"),
                new ApiServerCredentialData(Helper.xstr(root, "KeyPrefix"), Convert.FromBase64String(Helper.xstr(root, "Hash"))),
                EditorFromXml(root.Element("Creator") ?? throw new FormatException("API credential document has no Creator")),
                modifier == null ? FSharpOption<ApiServerCredentialDocumentInfoEditor>.None : FSharpOption<ApiServerCredentialDocumentInfoEditor>.Some(EditorFromXml(modifier)),
                new ApiServerCredentialMutableData(container.LastUsed.HasValue ? FSharpOption<DateTime>.Some(container.LastUsed.Value) : FSharpOption<DateTime>.None));
        }
    }
}
