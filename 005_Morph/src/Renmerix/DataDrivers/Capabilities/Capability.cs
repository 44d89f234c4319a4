/*
 * Pairs a KnownCapability code with a localized description and publishes a fixed set of
 * predefined instances as static fields. Equality, hashing and the == and != operators all go by
 * CapabilityCode alone. So any Capability built with a given code compares equal to the matching
 * static field, whatever its Description holds. Each description is passed through
 * Localizer.Localize<Capability> when the static fields are initialized.
 */
namespace Renmerix.DataDrivers.Capabilities
{
	using System;
	using System.Diagnostics;
	using Renmerix.CSContracts.Localization;

	/// <summary>
	/// The debugger shows only the enum code, not the description.
	/// </summary>
	[DebuggerDisplay("{CapabilityCode}")]
	public class Capability : IEquatable<Capability>
	{
		/// <summary>
		/// Object initializers need this constructor to set both properties; left unset,
		/// CapabilityCode is the enum's zero value, DownloadFiles, and Description is null.
		/// </summary>
		public Capability()
		{
		}

		/// <summary>
		/// UploadFile and UploadFileViaStream get identical description text but still compare
		/// unequal, because only their codes are compared.
		/// </summary>
		public static Capability UploadFile = new Capability()
			{CapabilityCode = KnownCapability.UploadFile, Description = Localizer.Localize<Capability>("Upload files to the remote location (directory or server).")};

		public static Capability UploadFileViaStream = new Capability()
			{CapabilityCode = KnownCapability.UploadFileViaStream, Description = Localizer.Localize<Capability>("Upload files to the remote location (directory or server).")};
		public static Capability DownloadFile = new Capability()
			{CapabilityCode = KnownCapability.DownloadFiles, Description = Localizer.Localize<Capability>("Download files from a remote location (directory or server).")};

		public static Capability DownloadFilesViaStream = new Capability()
			{CapabilityCode = KnownCapability.DownloadFilesViaStream, Description = Localizer.Localize<Capability>("Download files from a remote location (directory or server).")};

		public static readonly Capability ListFiles = new Capability()
			{CapabilityCode = KnownCapability.ListFiles, Description = Localizer.Localize<Capability>("Get a list of all files on a remote server or in a specific remote directory.")};

		public static readonly Capability DeleteFile = new Capability()
			{CapabilityCode = KnownCapability.DeleteFile, Description = Localizer.Localize<Capability>("Delete (remove) files from a remote location (directory or server).")};

		public static readonly Capability DeleteFolder = new Capability()
			{CapabilityCode = KnownCapability.DeleteFolder, Description = Localizer.Localize<Capability>("Delete (remove) the specified folder")};

		public static readonly Capability RenameFolder = new Capability()
			{CapabilityCode = KnownCapability.RenameFolder, Description = Localizer.Localize<Capability>("Rename a folder on a remote location.")};

		public static readonly Capability CheckIsRemoteFolderExists = new Capability()
			{CapabilityCode = KnownCapability.CheckIsRemoteFolderExists, Description = Localizer.Localize<Capability>("Check if a folder exists on a remote location.")};

		public static readonly Capability CheckIsRemoteFileExists = new Capability()
			{CapabilityCode = KnownCapability.CheckIsRemoteFileExists, Description = Localizer.Localize<Capability>("Check if a file exists on a remote location.")};

		public static readonly Capability CreateFolder = new Capability()
			{CapabilityCode = KnownCapability.CreateFolder, Description = Localizer.Localize<Capability>("Create a new folder on a remote location.")};
		public static readonly Capability ListFilesAndFolders = new Capability()
			{CapabilityCode = KnownCapability.ListFilesAndFolders, Description = Localizer.Localize<Capability>("Get a list of all files and folders in a remote path.")};
		public static readonly Capability RenameFile = new Capability()
			{CapabilityCode = KnownCapability.RenameFile, Description = Localizer.Localize<Capability>("Rename the specified file on a remote location.")};


		public static readonly Capability CanBeOpenedInExplorer = new Capability()
			{CapabilityCode = KnownCapability.CanBeOpenedInExplorer, Description = Localizer.Localize<Capability>("Can this be opened in a file explorer window.")};

		public static readonly Capability CanNavigateDirectoryStructure = new Capability()
			{CapabilityCode = KnownCapability.CanNavigateDirectoryStructure, Description = Localizer.Localize<Capability>("Can this have a directory structure to navigate.")};

		public static readonly Capability ZipFiles = new Capability()
			{CapabilityCode = KnownCapability.ZipFiles, Description = Localizer.Localize<Capability>("Zip the referenced file on a remote location.")};

		public static readonly Capability ZipFolder = new Capability()
			{CapabilityCode = KnownCapability.ZipFolder, Description = Localizer.Localize<Capability>("Zip the referenced folder on a remote location.")};

		public static readonly Capability UnzipFile = new Capability()
			{CapabilityCode = KnownCapability.UnzipFile, Description = Localizer.Localize<Capability>("Unzip the referenced file on a remote location.")};

		public static readonly Capability CopyFolderMatching = new Capability()
			{CapabilityCode = KnownCapability.CopyFolderMatching, Description = Localizer.Localize<Capability>("Copy a folder and its files matching a wildcard on a remote location.")};

		public static readonly Capability CopyListOfFilesMatching = new Capability()
			{CapabilityCode = KnownCapability.CopyListOfFilesMatching, Description = Localizer.Localize<Capability>("Copy a list of files matching a wildcard path to a target path.")};

		/// <summary>
		/// The sole input to Equals and GetHashCode.
		/// </summary>
		public KnownCapability CapabilityCode { get; set; }

		/// <summary>
		/// Takes no part in equality, so two instances with the same code but different text are
		/// equal.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// A null argument yields false and the same reference yields true without comparing.
		/// Otherwise the codes decide, e.g. new Capability { CapabilityCode =
		/// KnownCapability.ListFiles } equals Capability.ListFiles.
		/// </summary>
		public bool Equals(Capability other)
		{
			if (ReferenceEquals(other, null))
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return CapabilityCode == other.CapabilityCode;
		}
		/// <summary>
		/// The exact runtime type must match, so a derived-class instance never equals a plain
		/// Capability even with the same code.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			if (obj.GetType() != this.GetType())
				return false;
			return Equals((Capability)obj);
		}
		/// <summary>
		/// Returns the enum's numeric value, e.g. 7 for ListFiles, which stays consistent with
		/// Equals because both depend only on the code.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)CapabilityCode;
		}
		/// <summary>
		/// The static object.Equals returns true for two nulls or one reference, false when only
		/// one side is null, and otherwise calls the override above. So Capability.ListFiles ==
		/// null is simply false.
		/// </summary>
		public static bool operator ==(Capability left, Capability right)
		{
			return Equals(left, right);
		}
		public static bool operator !=(Capability left, Capability right)
		{
			return !Equals(left, right);
		}
	}
}
