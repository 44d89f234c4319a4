/*
 * What to do when the targeted issue does not exist: fail, warn or ignore.
 */
namespace Morph.CSContracts
{
    public enum ZendeskIssueNotExistOption
    {
        Fail = 0,
        Warn = 1,
        Ignore = 2,
    }
}
