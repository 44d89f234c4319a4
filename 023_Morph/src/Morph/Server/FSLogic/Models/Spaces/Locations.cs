using System;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.Spaces
{
    // The locations a space can be given (its public folder, a local drive, a mapped network drive),
    // stored as an element whose Type attribute names the kind, as the location readers parse them
    // (LocalDrive with a Drive element; MappedDrive read back by NewFromXml; PublicFolder with nothing
    // else). The Id of each kind and the elements of a mapped drive are this file's own choice: no
    // caller tells them.

    /// <summary>
    /// The space's public folder.
    /// </summary>
    [Serializable]
    public sealed class LocationPublicFolder : LocationBase
    {
        public override string Id => "PublicFolder";

        public override XElement ToXml(string name) => new XElement(name, new XAttribute("Type", "PublicFolder"));
    }

    /// <summary>
    /// A local drive of the machine, by its letter.
    /// </summary>
    [Serializable]
    public sealed class LocationLocalDrive : LocationBase
    {
        public LocationLocalDrive(string localDrive)
        {
            this.LocalDrive = localDrive;
        }

        public string LocalDrive { get; }

        public override string Id => "LocalDrive:" + this.LocalDrive;

        public override XElement ToXml(string name) =>
            new XElement(name, new XAttribute("Type", "LocalDrive"), new XElement("Drive", this.LocalDrive));
    }

    /// <summary>
    /// A network drive: the letter it is mapped to and the share behind it.
    /// </summary>
    [Serializable]
    public sealed class LocationMappedDrive : LocationBase
    {
        public LocationMappedDrive(string networkDrive, string sharedResourceUnc)
        {
            this.NetworkDrive = networkDrive;
            this.SharedResourceUnc = sharedResourceUnc;
        }

        public string NetworkDrive { get; }

        public string SharedResourceUnc { get; }

        public override string Id => "MappedDrive:" + this.NetworkDrive;

        public static LocationMappedDrive NewFromXml(XElement xloc) =>
            new LocationMappedDrive(Helpers.Helper.xstr(xloc, "Drive"), Helpers.Helper.xstr(xloc, "ResourceUnc"));

        public override XElement ToXml(string name) =>
            new XElement(name, new XAttribute("Type", "MappedDrive"), new XElement("Drive", this.NetworkDrive), new XElement("ResourceUnc", this.SharedResourceUnc));
    }
}
