/*
 * Closed choice between no PKCE and generated PKCE data: the protected constructor and sealed
 * nested subclasses let callers tell the cases apart by type.
 */
namespace Morph.DataDrivers.OAuth2.Model;

public abstract class PKCE
{
    protected PKCE()
    {
    }

    public sealed class Disabled : PKCE
    {
        public Disabled()
        {
        }
    }

    public sealed class Generated : PKCE
    {
        private readonly PKCEData data;

        public Generated(PKCEData data)
        {
            this.data = data;
        }

        public PKCEData Data
        {
            get { return this.data; }
        }
    }
}
