/*
 * Holds the server, login and password for the seamless Active Directory identity provider and
 * converts them to and from XML through the base class's PopulateToXml and PopulateFromXml hooks.
 * Validation reports one error, and only when the server is blank. The static FromXml overloads
 * check the XML's provider type and then read the fields directly. CreateFrom builds settings from
 * a save request. TryUsePasswordFrom copies a password across only when the server and the login
 * match.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Model;

[Serializable]
public class ActiveDirectoryConnectionSettings : ConfigurableCredentialsBase
{
   /// <inheritdoc />
   public override IdPId IdPId { get; } = WellKnownIdPId.ADSeamless;

   /// <inheritdoc />
   protected override string XmlName => "ActiveDirectory";

   /// <inheritdoc />
   protected override int XmlVersion => 1;

   public string Server { get; set; } = "";
   public string UserLogin { get; set; } = "";
   public string Password { get; set; } = "";

   /// <inheritdoc />
   public override IdPType Type => IdPType.ADSeamless;

   /// <summary>
   /// Yields a single error only when Server is null, empty or whitespace; a blank login or
   /// password is accepted, because a blank login means no password authentication (see
   /// RequiresPassword).
   /// </summary>
   protected override IEnumerable<Exception> GetValidationErrors()
   {
      if (String.IsNullOrWhiteSpace(Server))
         yield return new IdPNotConfiguredException("Server is missing from the provider configuration.");
   }

   /// <summary>
   /// The base class writes its part first, and the three child elements are appended after it; a
   /// null value is skipped, so that element is absent, while an empty string becomes an empty
   /// element.
   /// </summary>
   protected override void PopulateToXml(XElement xElement)
   {
      base.PopulateToXml(xElement);

      if ( Server != null )
         xElement.Add(new XElement("Server", Server));

      if ( UserLogin != null )
         xElement.Add(new XElement("UserLogin", UserLogin));

      if ( Password != null )
         xElement.Add(new XElement("Password", Password));
   }

   /// <summary>
   /// A missing child element reads back as "", so a value that was null when written comes back as
   /// an empty string.
   /// </summary>
   protected override void PopulateFromXml(XElement xElement)
   {
      base.PopulateFromXml(xElement);
      Server = xElement.GetXElementValue("Server", "");
      UserLogin = xElement.GetXElementValue("UserLogin", "");
      Password = xElement.GetXElementValue("Password", "");
   }

   /// <summary>
   /// Wraps the element from ToXml in a document, so FromXml(XDocument) can read the result back
   /// through its Root.
   /// </summary>
   public XDocument ToXmlDocument()
   {
      return new XDocument(ToXml());
   }

   /// <summary>
   /// True if the connection uses password authentication.
   /// </summary>
   public bool RequiresPassword()
   {
      // Depends only on UserLogin: "" or "   " gives false, and "svc" gives true whether or not
      // Password is set.
      return !String.IsNullOrWhiteSpace(UserLogin);
   }

   /// <summary>
   /// Tries to use the password from the provided instance of AD connection settings.
   /// Only if the passed settings represent the same connection as this one.
   /// </summary>
   public bool TryUsePasswordFrom(ActiveDirectoryConnectionSettings settings)
   {
      // Server and login are compared ignoring case, so "DC1"/"Svc" matches "dc1"/"svc", the
      // password is copied and the method returns true; any mismatch returns false and leaves
      // Password unchanged.
      if (!String.Equals(Server, settings.Server, StringComparison.OrdinalIgnoreCase))
         return false;

      if (!String.Equals(UserLogin, settings.UserLogin, StringComparison.OrdinalIgnoreCase))
         return false;

      Password = settings.Password;
      return true;
   }

   /// <summary>
   /// Unlike PopulateFromXml, this reads each field itself, and it throws InvalidOperationException
   /// when the element's provider type is not ADSeamless.
   /// </summary>
   public static ActiveDirectoryConnectionSettings FromXml(XElement xElement)
   {
      if (xElement == null)
         throw new ArgumentNullException("xElement");

      var type = IdPType.NewFromXml(xElement);

      if (!type.Equals(IdPType.ADSeamless))
         throw new InvalidOperationException("Wrong credentials type in xml.");

      // IsEnabled defaults to true when its attribute is absent, and Name (an element, as
      // PopulateToXml writes it) to empty.
      return new ActiveDirectoryConnectionSettings
             {
                IsEnabled = xElement.GetXAttributeBoolValue("IsEnabled", true),
                Name = xElement.GetXElementValue("Name", String.Empty),
                Server = xElement.GetXElementValue("Server", ""),
                UserLogin = xElement.GetXElementValue("UserLogin", ""),
                Password = xElement.GetXElementValue("Password", ""),
             };
   }

   public static ActiveDirectoryConnectionSettings FromXml(XDocument xDocument)
   {
      if (xDocument == null)
         throw new ArgumentNullException("xDocument");

      // A document with no root passes null on to the element overload, which then throws
      // ArgumentNullException.
      return FromXml(xDocument.Root);
   }

   /// <summary>
   /// Sets the fields to empty strings rather than null, so PopulateToXml still writes all three
   /// elements afterwards.
   /// </summary>
   internal void Clear()
   {
      Server = String.Empty;
      UserLogin = String.Empty;
      Password = String.Empty;
   }

   public static ActiveDirectoryConnectionSettings CreateFrom(
      SaveActiveDirectorySettingsRequest updateAdSettingsRequest)
   {
      if (updateAdSettingsRequest == null)
         throw new ArgumentNullException("updateAdSettingsRequest");

      // When the request carries no data, the returned settings keep their defaults: empty strings
      // and whatever the base class sets.
      if (updateAdSettingsRequest.HasData)
         return new ActiveDirectoryConnectionSettings
                {
                   Password = updateAdSettingsRequest.Password,
                   Server = updateAdSettingsRequest.Server,
                   UserLogin = updateAdSettingsRequest.UserLogin,
                };

      return new ActiveDirectoryConnectionSettings();
   }
}
