/*
 * Flags that enable legacy protocols on top of a fixed TLS 1.2 and 1.3 baseline;
 * AllowedSecurityProtocolTypes turns them into a SecurityProtocolType mask.
 */
using System.Net;

namespace Morph.CSContracts.Network
{
  public class SslProtocolsConfiguration
	{
	  /// <summary>
	  /// Each read returns a fresh instance with every legacy flag off, so changing one instance
	  /// does not change later defaults.
	  /// </summary>
	  public static SslProtocolsConfiguration Default { get { return new SslProtocolsConfiguration(); } }

	  public static SslProtocolsConfiguration AllowAll
	  {
	    get
	    {
	      return new SslProtocolsConfiguration
	      {
          AllowSsl30 = true,
          AllowTls10 = true,
          AllowTls11 = true
	      };
	    }
	  }

    public SslProtocolsConfiguration()
    {
    }

	  private bool _allowSsl30;
		public bool AllowSsl30
	  {
	    get { return _allowSsl30; }
	    set { _allowSsl30 = value; }
	  }

	  private bool _allowTls1;
		public bool AllowTls10
	  {
	    get { return _allowTls1; }
	    set { _allowTls1 = value; }
	  }

	  private bool _allowTls11;
		public bool AllowTls11
	  {
	    get { return _allowTls11; }
	    set { _allowTls11 = value; }
	  }

    public const SecurityProtocolType DefaultSecurityProtocolTypes = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

    public SecurityProtocolType AllowedSecurityProtocolTypes 
    {
      get
      {
        // For example, setting only AllowTls10 gives Tls|Tls12|Tls13; a flag that is off
        // contributes 0.
        return DefaultSecurityProtocolTypes
            | (this.AllowSsl30 ? SecurityProtocolType.Ssl3 : 0)
            | (this.AllowTls10 ? SecurityProtocolType.Tls : 0)
            | (this.AllowTls11 ? SecurityProtocolType.Tls11 : 0);
      }
    }
	}
}
