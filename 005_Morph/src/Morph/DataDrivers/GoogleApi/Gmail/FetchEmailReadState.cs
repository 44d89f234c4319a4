/*
 * Filter for fetching Gmail messages by read state: any, read or unread.
 */
namespace Morph.DataDrivers.GoogleApi.Gmail;

public enum FetchEmailReadState
{
    Any,

    Read,

    Unread
}
