namespace Morph.Server.FSLogic.Models.EmailModels;

using System;

/// <summary>
/// A rendered e-mail: its subject and its HTML body.
/// </summary>
[Serializable]
public sealed class RenderedEmailTemplate
{
    internal readonly string subject;
    internal readonly string body;

    public RenderedEmailTemplate(string subject, string body)
    {
        this.subject = subject;
        this.body = body;
    }

    public string Subject => this.subject;

    public string Body => this.body;
}
