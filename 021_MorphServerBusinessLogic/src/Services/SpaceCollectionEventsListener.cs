/*
 * Declares SpaceCollectionEventsListener, a class with no members.
 */
namespace Morph.Server.BusinessLogic.Services
{
    public class SpaceCollectionEventsListener
    {
    }
}
