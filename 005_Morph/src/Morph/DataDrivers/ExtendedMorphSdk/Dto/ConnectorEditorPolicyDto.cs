/*
 * Carries an editor policy for a connector: scope and status strings, an editor mode, three
 * permission flags, a UI profile key and two save tokens, each bound to its JSON key.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    internal sealed class ConnectorEditorPolicyDto
    {
        [DataMember(Name = "credentialScope")]
        public string CredentialScope { get; set; }

        [DataMember(Name = "capsuleStatus")]
        public string CapsuleStatus { get; set; }

        [DataMember(Name = "editorMode")]
        public string EditorMode { get; set; }

        /// <summary>
        /// These three flags are plain bools, so a key missing from the payload leaves them false.
        /// </summary>
        [DataMember(Name = "canEditBase")]
        public bool CanEditBase { get; set; }

        [DataMember(Name = "canAuthorizePerSpace")]
        public bool CanAuthorizePerSpace { get; set; }

        [DataMember(Name = "canAuthorizePerUser")]
        public bool CanAuthorizePerUser { get; set; }

        [DataMember(Name = "capsuleUiProfileKey")]
        public string CapsuleUiProfileKey { get; set; }

        /// <summary>
        /// Both save tokens are opaque strings here, and nothing in this type reads or checks them.
        /// </summary>
        [DataMember(Name = "sharedSaveToken")]
        public string SharedSaveToken
        {
            get; set;
        }
        
        [DataMember(Name = "capsuleSaveToken")]
        public string CapsuleSaveToken
        {
            get; set;
        }
        
    }
}
