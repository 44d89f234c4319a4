using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// What a Dropbox push trigger watches at the gateway (an F# record): the folder (None for the whole account),
    /// whether subfolders count, and the file extensions (empty for any).
    /// </summary>
    [Serializable]
    public sealed class DropboxPushTriggerData
    {
        internal FSharpOption<string> watchFolder;

        internal bool includeSubfolders;

        internal string[] extensions;

        public DropboxPushTriggerData(FSharpOption<string> watchFolder, bool includeSubfolders, string[] extensions)
        {
            this.watchFolder = watchFolder;
            this.includeSubfolders = includeSubfolders;
            this.extensions = extensions;
        }
    }

    /// <summary>
    /// What a SharePoint push trigger watches at the gateway (an F# record): the site, the list (id and name), the
    /// folder, whether subfolders count, and the file extensions (empty for any).
    /// </summary>
    [Serializable]
    public sealed class SharePointPushTriggerData
    {
        internal FSharpOption<string> siteUrl;

        internal FSharpOption<string> listId;

        internal FSharpOption<string> listName;

        internal FSharpOption<string> folderPath;

        internal bool includeSubfolders;

        internal string[] extensions;

        public SharePointPushTriggerData(
            FSharpOption<string> siteUrl,
            FSharpOption<string> listId,
            FSharpOption<string> listName,
            FSharpOption<string> folderPath,
            bool includeSubfolders,
            string[] extensions)
        {
            this.siteUrl = siteUrl;
            this.listId = listId;
            this.listName = listName;
            this.folderPath = folderPath;
            this.includeSubfolders = includeSubfolders;
            this.extensions = extensions;
        }
    }

    /// <summary>
    /// The source settings of a gateway push trigger as the gateway keeps them (an F# union): Dropbox or SharePoint.
    /// </summary>
    [Serializable]
    public abstract class GatewayPushTriggerData
    {
        public static class Tags
        {
            public const int Dropbox = 0;
            public const int SharePoint = 1;
        }

        private GatewayPushTriggerData()
        {
        }

        public abstract int Tag { get; }

        public static GatewayPushTriggerData NewDropbox(DropboxPushTriggerData item) => new Dropbox(item);

        public static GatewayPushTriggerData NewSharePoint(SharePointPushTriggerData item) => new SharePoint(item);

        public bool IsDropbox => this.Tag == Tags.Dropbox;

        public bool IsSharePoint => this.Tag == Tags.SharePoint;

        [Serializable]
        public sealed class Dropbox : GatewayPushTriggerData
        {
            internal readonly DropboxPushTriggerData item;
            internal Dropbox(DropboxPushTriggerData item) { this.item = item; }
            public override int Tag => Tags.Dropbox;
            public DropboxPushTriggerData Item => this.item;
        }

        [Serializable]
        public sealed class SharePoint : GatewayPushTriggerData
        {
            internal readonly SharePointPushTriggerData item;
            internal SharePoint(SharePointPushTriggerData item) { this.item = item; }
            public override int Tag => Tags.SharePoint;
            public SharePointPushTriggerData Item => this.item;
        }
    }
}
