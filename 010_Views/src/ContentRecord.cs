using System;

using System.Windows;

using Morph.CSContracts.Util;

/// <summary>
/// A timestamped text item with an optional source URI.
/// </summary>
internal sealed class ContentRecord
{
    private DateTime _time;
    private string _text = String.Empty;
    private System.Uri _artifactUri;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContentRecord" /> class.
    /// </summary>
    public ContentRecord() : base()
    {

    }

    /// <summary>
    /// Gets the timestamp.
    /// </summary>
    public DateTime GetTimestamp()
    {
        return this._time;
    }

    /// <summary>
    /// Sets the timestamp.
    /// </summary>
    /// <param name="t">The timestamp.</param>
    public void SetTimestamp(DateTime t)
    {
        this._time = t;
    }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    public string Text
    {
        get { return this._text; }
        set { this._text = value; }
    }       

    /// <summary>
    /// Gets the source URI.
    /// </summary>
    public System.Uri GetSourceUri()
    {
        return this._artifactUri;
    }

    /// <summary>
    /// Sets the source URI.
    /// </summary>
    /// <param name="u">The URI.</param>
    public void SetSourceUri(System.Uri u)
    {
        this._artifactUri = u;
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public string Id
    {
        get
        {                
            // Records with no source URI are identified by the hash of their text, so records with
            // the same text get the same Id and a change to Text changes the Id.
            if (GetSourceUri() == null) return CryptoUtil.ComputeSha256Hash(this.Text);

            return CryptoUtil.ComputeSha256Hash(this.GetSourceUri().ToString());
        }
    }
}
