/*
 * Holds one directory entry of a compound file. The name is kept both as a char buffer with a byte
 * length and as a cached string. The entry has sibling and child indices, times, a start sector
 * and a size, and an owner, a parent and the child entries. Children are kept in a
 * case-insensitive dictionary keyed by name, and AddChild is what links a child to its parent.
 * Stream bytes are read through the owner on the first GetContent call and cached after that.
 * Entries sort by name length first and then by case-insensitive name.
 */
using System;
using System.Collections.Generic;
using System.Threading;

sealed class CompoundFileDirectoryEntry : IComparable<CompoundFileDirectoryEntry> {
    /// <summary>
    /// Buffer for the name followed by a '\0'; the public constructor sizes it to 32 chars.
    /// </summary>
    private char[] nameChars;
    /// <summary>
    /// Byte count of the name including its terminator, (chars + 1) * 2, so "Root" is stored as 10.
    /// </summary>
    private ushort nameLength;
    private byte objectType;
    private byte colorFlag;
    private int leftSibling;
    private int rightSibling;
    private int child;
    private Guid classId;
    private int userFlags;
    private DateTime creationTime;
    private DateTime modifiedTime;
    private int startSector;
    private int streamSize;
    private int reserved;
    private int index;
    private CompoundFileReader owner;
    private CompoundFileDirectoryEntry parent;
    private Dictionary<string, CompoundFileDirectoryEntry> children;
    /// <summary>
    /// Cached stream bytes; GetContent fills it on demand and SetContent replaces it.
    /// </summary>
    private byte[] content;
    /// <summary>
    /// Holds the string form of the name; SetName refreshes it, but SetNameLength and SetNameChars
    /// do not.
    /// </summary>
    private string nameCache;

#pragma warning disable 8618
    /// <summary>
    /// Leaves the name buffer null, so SetName throws until SetNameChars supplies one, while Name()
    /// still returns empty because the length is 0.
    /// </summary>
    internal CompoundFileDirectoryEntry() {
        SetChildren(new Dictionary<string, CompoundFileDirectoryEntry>(StringComparer.OrdinalIgnoreCase));
        SetIndex(-1);
    }
#pragma warning restore 8618

    public CompoundFileDirectoryEntry(string nameIn) : this() {
        SetNameChars(new char[32]);
        SetName(nameIn);
        SetCreationTime(DateTime.Now);
        // Copies the creation time so that both times start out identical.
        SetModifiedTime(CreationTime());
        SetLeftSibling(-1);
        SetRightSibling(-1);
        SetChild(-1);
        SetStartSector(-2);
    }

    /// <summary>
    /// The owner is what GetContent reads stream bytes through.
    /// </summary>
    public CompoundFileDirectoryEntry(CompoundFileReader ownerIn, string nameIn) : this(nameIn) {
        SetOwner(ownerIn);
    }

    public char[] GetNameChars() {
        return nameChars;
    }

    public void SetNameChars(char[] value) {
        nameChars = value;
    }

    public ushort NameLength() {
        return nameLength;
    }

    public void SetNameLength(ushort value) {
        nameLength = value;
    }

    public byte ObjectType() {
        return objectType;
    }

    public void SetObjectType(byte value) {
        objectType = value;
    }

    public byte ColorFlag() {
        return colorFlag;
    }

    public void SetColorFlag(byte value) {
        colorFlag = value;
    }

    public int LeftSibling() {
        return leftSibling;
    }

    public void SetLeftSibling(int value) {
        leftSibling = value;
    }

    public int RightSibling() {
        return rightSibling;
    }

    public void SetRightSibling(int value) {
        rightSibling = value;
    }

    public int Child() {
        return child;
    }

    public void SetChild(int value) {
        child = value;
    }

    public Guid ClassId() {
        return classId;
    }

    public void SetClassId(Guid value) {
        classId = value;
    }

    public int UserFlags() {
        return userFlags;
    }

    public void SetUserFlags(int value) {
        userFlags = value;
    }

    public DateTime CreationTime() {
        return creationTime;
    }

    public void SetCreationTime(DateTime value) {
        creationTime = value;
    }

    public DateTime ModifiedTime() {
        return modifiedTime;
    }

    public void SetModifiedTime(DateTime value) {
        modifiedTime = value;
    }

    public int StartSector() {
        return startSector;
    }

    public void SetStartSector(int value) {
        startSector = value;
    }

    public int StreamSize() {
        return streamSize;
    }

    public void SetStreamSize(int value) {
        streamSize = value;
    }

    public int Reserved() {
        return reserved;
    }

    public void SetReserved(int value) {
        reserved = value;
    }

    public int Index() {
        return index;
    }

    public void SetIndex(int value) {
        index = value;
    }

    public CompoundFileReader Owner() {
        return owner;
    }

    public void SetOwner(CompoundFileReader value) {
        owner = value;
    }

    public CompoundFileDirectoryEntry Parent() {
        return parent;
    }

    public void SetParent(CompoundFileDirectoryEntry value) {
        parent = value;
    }

    public Dictionary<string, CompoundFileDirectoryEntry> Children() {
        return children;
    }

    public void SetChildren(Dictionary<string, CompoundFileDirectoryEntry> value) {
        children = value;
    }

    /// <summary>
    /// The child is keyed by its Name(), so a second child whose name differs only in case, such as
    /// "Data" after "DATA", makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public void AddChild(CompoundFileDirectoryEntry childEntry) {
        if(childEntry.Parent() != null)
            throw new ArgumentException(StringResolver.Lookup(-1523372184));

        childEntry.SetParent(this);
        Children().Add(childEntry.Name(), childEntry);
    }

    public byte[] GetContent(CancellationToken cancellationToken) {
        // Cancellation is checked before the cache, so a cancelled token throws even when the
        // content is already loaded.
        cancellationToken.ThrowIfCancellationRequested();
        if(content == null)
            content = Owner().ReadStream(this, cancellationToken);
        return content;
    }

    public void SetContent(byte[] value) {
        content = value;
    }

    public override string ToString() {
        return Name();
    }

    /// <summary>
    /// The character count comes from the byte length: 10 gives 10 / 2 - 1 = 4 chars, and a length
    /// of 0 or 2 gives an empty name.
    /// </summary>
    public string Name() {
        if(nameCache == null) {
            int len = NameLength() / 2 - 1;
            if(len <= 0)
                nameCache = string.Empty;
            else
                nameCache = new string(GetNameChars(), 0, len);
        }
        return nameCache;
    }

    public void SetName(string v) {
        // The limit of 31 leaves room for the terminator in the 32-char buffer: a 31-char name
        // puts '\0' at index 31 and stores a length of 64.
        if(v.Length > 31)
            throw new Exception(StringResolver.Lookup(-1523372225));
        // Chars after the new terminator keep whatever a longer earlier name left there; Name()
        // ignores them because it reads only up to the stored length.
        v.ToCharArray().CopyTo(GetNameChars(), 0);
        GetNameChars()[v.Length] = '\0';
        SetNameLength((ushort)((v.Length + 1) * 2));
        nameCache = v;
    }

    public int CompareTo(CompoundFileDirectoryEntry s) {
        return compareStrings(Name(), s.Name());
    }

    /// <summary>
    /// Length decides first, so "Z" sorts before "AA"; names of equal length are compared
    /// ordinally, ignoring case.
    /// </summary>
    static int compareStrings(string a, string b) {
        if(a != null && b != null) {
            if(a.Length < b.Length)
                return -1;
            if(a.Length > b.Length)
                return 1;
        }
        return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
