/*
 * Holds the identifying strings for one server user: id, login name, full name and email.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Model
{
    public class DiscoveredServerUser
    {
        public string UserId { get; set; }

        public string UserName { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }
    }
}
