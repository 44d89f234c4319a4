/*
 * Mutable settings for shared connectors: whether copying is allowed and which repository access
 * the desktop gets. The instance is filled from and written to child elements of a named XML
 * element.
 */
using System;
using System.Xml.Linq;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models.Spaces
{
    [Serializable]
    public class SharedConnectorsAccessMode
    {
        internal bool copyingAllowed;
        internal RepositoryAccessForDesktop repositoryAccess;

        public SharedConnectorsAccessMode FillFromXml(XElement data)
        {
            // The enum name is parsed case-insensitively, and an unrecognized name throws
            // ArgumentException. Returning this lets a call chain straight after construction.
            this.RepositoryAccessForDesktop = (RepositoryAccessForDesktop)Enum.Parse(typeof(RepositoryAccessForDesktop), Morph.Scheduler.Helper.xValueOrEmptyString(data.Element(XName.Get("RepositoryAccessForDesktop"))), true);
            this.CopyingAllowed = Morph.Server.FSLogic.Helpers.Helper.xbool(data, "CopyingAllowed");

            return this;
        }
        
        /// <summary>
        /// FillFromXml assigns through these virtual setters, so a subclass override also sees
        /// values loaded from XML.
        /// </summary>
        public virtual bool CopyingAllowed
        {
            get { return this.copyingAllowed; }
            set { this.copyingAllowed = value; }
        }

        public virtual RepositoryAccessForDesktop RepositoryAccessForDesktop
        {
            get { return this.repositoryAccess; }
            set { this.repositoryAccess = value; }
        }

        /// <summary>
        /// The enum is written by its name, which FillFromXml's case-insensitive parse accepts
        /// back.
        /// </summary>
        public XElement ToXml(string name) 
            => Morph.Scheduler.Helper.xadd("CopyingAllowed", CopyingAllowed,
                   Morph.Scheduler.Helper.xadd("RepositoryAccessForDesktop", this.RepositoryAccessForDesktop.ToString(),
                       new XElement(XName.Get(name))));
    }
}
