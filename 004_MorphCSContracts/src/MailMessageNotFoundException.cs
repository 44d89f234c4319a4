using System;

namespace Morph.CSContracts
{
    /// <summary>
    /// A mail message asked for by its id is not (or no longer) in the folder: the typed error the e-mail
    /// message services put in a result so callers can tell a missing message from other failures.
    /// </summary>
    [Serializable]
    public class MailMessageNotFoundException : Exception
    {
        public MailMessageNotFoundException()
        {
        }
    }
}
