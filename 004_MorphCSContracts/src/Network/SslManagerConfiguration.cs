/*
 * Immutable settings passed to SslManager.Update: the allowed protocols, how failing certificates
 * are handled and, for whitelisted handling only, a whitelist built from host and fingerprint
 * pairs. Two shared presets cover the strict default and allowing everything.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Network
{
	public class SslManagerConfiguration
	{
	  public static SslManagerConfiguration Default = new SslManagerConfiguration(SslProtocolsConfiguration.Default, InvalidSslCertificateHandling.Forbid);
	  public static SslManagerConfiguration AllowAll = new SslManagerConfiguration(SslProtocolsConfiguration.AllowAll, InvalidSslCertificateHandling.PermitAll);

	  public SslManagerConfiguration(
	    SslProtocolsConfiguration sslProtocols,
	    InvalidSslCertificateHandling invalidCertificateHandling,
	    IEnumerable<(string host, string sha256FingerPrint)> certificatesWhilelist = null)
	  {
	    if (sslProtocols == null)
	      throw new ArgumentNullException("sslProtocols");

	    // A whitelist is required only for PermitWhitelisted; for any other handling a supplied
	    // list is ignored and CertificatesWhilelist stays null.
	    if (invalidCertificateHandling == InvalidSslCertificateHandling.PermitWhitelisted && certificatesWhilelist == null)
	      throw new ArgumentException("If invalidCertificateHandling is set to whitelisted, the whilelist must be provided.", "certificatesWhilelist");

	    _sslPtotocols = sslProtocols;
	    _invalidCertificateHandling = invalidCertificateHandling;
	    // This reads the property, which relies on _invalidCertificateHandling having been
	    // assigned on the line above.
	    _certificatesWhilelist = InvalidCertificateHandling == InvalidSslCertificateHandling.PermitWhitelisted ? new SslCertificatesWhitelist(certificatesWhilelist) :  null;
	  }

	  private readonly SslProtocolsConfiguration _sslPtotocols;
		public SslProtocolsConfiguration SslProtocols { get { return _sslPtotocols; } }

	  private readonly InvalidSslCertificateHandling _invalidCertificateHandling;
	  public InvalidSslCertificateHandling InvalidCertificateHandling { get { return _invalidCertificateHandling; } }

    private readonly SslCertificatesWhitelist _certificatesWhilelist;
	  public SslCertificatesWhitelist CertificatesWhilelist { get { return _certificatesWhilelist; } }
  }
}
