/// <summary>
/// Holds one set of thirteen option values (strings, flags and a tag list) as a mutable object that
/// still behaves like a value: equality, hashing, cloning and deconstruction all cover the same
/// fields in the same order. Equals and GetHashCode read the fields directly, while ToString and
/// Deconstruct go through the getters. A private EqualityContract is mixed into both equality and
/// hashing. Because every field has a setter, the hash of an instance changes whenever a field
/// changes. An instance used as a dictionary key or stored in a set must not be modified while it
/// is stored there.
/// </summary>
internal sealed class ClientOptions : System.IEquatable<ClientOptions> {
    private string title;
    private string subtitle;
    private string author;
    private string publisher;
    private bool isEnabled;
    private bool isVisible;
    private bool isLocked;
    private string category;
    private bool isDefault;
    private System.Collections.Generic.IReadOnlyList<string> tags;
    private string notes;
    private string region;
    private string locale;
    /// <summary>
    /// Stores each argument exactly as passed, with no null checks. The tags list is kept by
    /// reference, so later changes the caller makes through another reference to that list show up
    /// here.
    /// </summary>
    public ClientOptions(string title, string subtitle, string author, string publisher, bool isEnabled, bool isVisible, bool isLocked, string category, bool isDefault, System.Collections.Generic.IReadOnlyList<string> tags, string notes, string region, string locale) {
        this.title = title;
        this.subtitle = subtitle;
        this.author = author;
        this.publisher = publisher;
        this.isEnabled = isEnabled;
        this.isVisible = isVisible;
        this.isLocked = isLocked;
        this.category = category;
        this.isDefault = isDefault;
        this.tags = tags;
        this.notes = notes;
        this.region = region;
        this.locale = locale;
    }
    /// <summary>
    /// Used only by Clone to make a shallow copy: strings and flags are copied, but the tags field
    /// still points at the same list instance as the original.
    /// </summary>
    private ClientOptions(ClientOptions original) {
        title = original.title;
        subtitle = original.subtitle;
        author = original.author;
        publisher = original.publisher;
        isEnabled = original.isEnabled;
        isVisible = original.isVisible;
        isLocked = original.isLocked;
        category = original.category;
        isDefault = original.isDefault;
        tags = original.tags;
        notes = original.notes;
        region = original.region;
        locale = original.locale;
    }
    /// <summary>
    /// Always typeof(ClientOptions), since the class is sealed; it is included in Equals and
    /// GetHashCode the same way in both.
    /// </summary>
    private System.Type EqualityContract {
        get {
            return typeof(ClientOptions);
        }
    }
    public string GetTitle() {
        return title;
    }
    public void SetTitle(string value) {
        title = value;
    }
    public string GetSubtitle() {
        return subtitle;
    }
    public void SetSubtitle(string value) {
        subtitle = value;
    }
    public string GetAuthor() {
        return author;
    }
    public void SetAuthor(string value) {
        author = value;
    }
    public string GetPublisher() {
        return publisher;
    }
    public void SetPublisher(string value) {
        publisher = value;
    }
    public bool GetIsEnabled() {
        return isEnabled;
    }
    public void SetIsEnabled(bool value) {
        isEnabled = value;
    }
    public bool GetIsVisible() {
        return isVisible;
    }
    public void SetIsVisible(bool value) {
        isVisible = value;
    }
    public bool GetIsLocked() {
        return isLocked;
    }
    public void SetIsLocked(bool value) {
        isLocked = value;
    }
    public string GetCategory() {
        return category;
    }
    public void SetCategory(string value) {
        category = value;
    }
    public bool GetIsDefault() {
        return isDefault;
    }
    public void SetIsDefault(bool value) {
        isDefault = value;
    }
    public System.Collections.Generic.IReadOnlyList<string> GetTags() {
        return tags;
    }
    public void SetTags(System.Collections.Generic.IReadOnlyList<string> value) {
        tags = value;
    }
    public string GetNotes() {
        return notes;
    }
    public void SetNotes(string value) {
        notes = value;
    }
    public string GetRegion() {
        return region;
    }
    public void SetRegion(string value) {
        region = value;
    }
    public string GetLocale() {
        return locale;
    }
    public void SetLocale(string value) {
        locale = value;
    }
    /// <summary>
    /// Output starts with the literal prefix, then "{ ", the members, a space because PrintMembers
    /// always returns true, and "}".
    /// </summary>
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder("CLP<DataContentInfo>");
        builder.Append("{ ");
        if (PrintMembers(builder)) {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }
    /// <summary>
    /// Each value appears under the label in its string literal, not under its field name, so
    /// output must be matched by those labels. Null strings append nothing after the label. Tags go
    /// through Append(object), so the list's own ToString is printed rather than its items.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder) {
        // Throws InsufficientExecutionStackException if the thread is close to running out of
        // stack, instead of overflowing.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Path = ");
        builder.Append((object)GetTitle());
        builder.Append(", ");
        builder.Append("SchemaPath = ");
        builder.Append((object)GetSubtitle());
        builder.Append(", ");
        builder.Append("CsvColumnSeparator = ");
        builder.Append((object)GetAuthor());
        builder.Append(", ");
        builder.Append("CsvFixedWidths = ");
        builder.Append((object)GetPublisher());
        builder.Append(", ");
        builder.Append("CsvHasHeaders = ");
        builder.Append(GetIsEnabled().ToString());
        builder.Append(", ");
        builder.Append("CsvHasFixedWidths = ");
        builder.Append(GetIsVisible().ToString());
        builder.Append(", ");
        builder.Append("Autodetect = ");
        builder.Append(GetIsLocked().ToString());
        builder.Append(", ");
        builder.Append("AutodetectDateFormat = ");
        builder.Append((object)GetCategory());
        builder.Append(", ");
        builder.Append("HasBOM = ");
        builder.Append(GetIsDefault().ToString());
        builder.Append(", ");
        builder.Append("SheetsIncluded = ");
        builder.Append(GetTags());
        builder.Append(", ");
        builder.Append("DataSectionName = ");
        builder.Append((object)GetNotes());
        builder.Append(", ");
        builder.Append("EncodingIana = ");
        builder.Append((object)GetRegion());
        builder.Append(", ");
        builder.Append("EncodingCodePage = ");
        builder.Append((object)GetLocale());
        return true;
    }
    public static bool operator !=(ClientOptions left, ClientOptions right) {
        return !(left == right);
    }
    /// <summary>
    /// Returns true for two nulls or the same instance. A null left operand with a non-null right
    /// returns false without calling Equals.
    /// </summary>
    public static bool operator ==(ClientOptions left, ClientOptions right) {
        return (object)left == (object)right || (object)left != null && left.Equals(right);
    }
    /// <summary>
    /// Starts from the contract's hash, then for each field multiplies by -1521134295 and adds that
    /// field's hash, in declaration order. Under the default unchecked context the products wrap on
    /// overflow. Null fields hash to 0 through EqualityComparer.Default. Tags hash by the list
    /// object itself, not by its items.
    /// </summary>
    public override int GetHashCode() {
        return ((((((((((((System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(title)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(subtitle)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(author)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(publisher)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(isEnabled)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(isVisible)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(isLocked)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(category)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(isDefault)) * -1521134295 + System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<string>>.Default.GetHashCode(tags)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(notes)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(region)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(locale);
    }
    /// <summary>
    /// Anything that is not a ClientOptions becomes null through the as cast, so the typed Equals
    /// returns false.
    /// </summary>
    public override bool Equals(object obj) {
        return Equals(obj as ClientOptions);
    }
    /// <summary>
    /// Strings are compared ordinally and flags by value. Tags use the list's own Equals, which for
    /// List&lt;string&gt; or arrays is reference identity. Two option sets holding separate lists
    /// with the same tags are therefore unequal.
    /// </summary>
    public bool Equals(ClientOptions other) {
        return (object)this == (object)other || (object)other != null && EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<string>.Default.Equals(title, other.title) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(subtitle, other.subtitle) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(author, other.author) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(publisher, other.publisher) && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(isEnabled, other.isEnabled) && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(isVisible, other.isVisible) && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(isLocked, other.isLocked) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(category, other.category) && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(isDefault, other.isDefault) && System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<string>>.Default.Equals(tags, other.tags) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(notes, other.notes) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(region, other.region) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(locale, other.locale);
    }
    public ClientOptions Clone() {
        return new ClientOptions(this);
    }
    /// <summary>
    /// Reads through the getters in constructor parameter order, so positional deconstruction
    /// matches the constructor's argument order.
    /// </summary>
    public void Deconstruct(out string title, out string subtitle, out string author, out string publisher, out bool isEnabled, out bool isVisible, out bool isLocked, out string category, out bool isDefault, out System.Collections.Generic.IReadOnlyList<string> tags, out string notes, out string region, out string locale) {
        title = GetTitle();
        subtitle = GetSubtitle();
        author = GetAuthor();
        publisher = GetPublisher();
        isEnabled = GetIsEnabled();
        isVisible = GetIsVisible();
        isLocked = GetIsLocked();
        category = GetCategory();
        isDefault = GetIsDefault();
        tags = GetTags();
        notes = GetNotes();
        region = GetRegion();
        locale = GetLocale();
    }
}
