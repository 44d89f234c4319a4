/*
 * Converts a PlaceOrderRequest from the domain model into the LicensePlaceOrderRequestDto sent to
 * the server. Build maps each field through a private helper. F# options become their DTO or null
 * via Match, the single order line becomes a one-item list, and the payment and state union cases
 * are switched on by type. Missing required parts raise ValidationException, ArgumentNullException
 * or a plain Exception. An unrecognised union case raises NotSupportedException, so each new case
 * added to the model must also be handled here.
 */
using Morph.DataDrivers.BridaRen.Model;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using Dto = Morph.DataDrivers.BridaRen.Dto;

namespace Morph.DataDrivers.BridaRen
{
  public class OrderPlaceRequestDtoBuilder
  {
    public OrderPlaceRequestDtoBuilder()
    {
    }

    public Dto.LicensePlaceOrderRequestDto Build(PlaceOrderRequest placeOrderRequest)
    {
      if (placeOrderRequest == null)
        throw new ArgumentNullException("Unexpected null value placeOrderRequest");

      return new Dto.LicensePlaceOrderRequestDto()
      {
        Email = placeOrderRequest.Email,
        CustomerDetails = GetCustomerDetailsDto(placeOrderRequest.CustomerDetails),
        IntentPayload = GetIntentPayloadDto(placeOrderRequest.Intent),
        OrderLines = GetOrderLines(placeOrderRequest.OrderLine),
        PaymentMethod = GetPaymentMethod(placeOrderRequest.PaymentType),
        PurchaseOrder = placeOrderRequest.PurchaseOrder.Match(a => a, () => null),
        PurchaseSessionId = placeOrderRequest.ReceivedOffer.Match(a => a.PurchaseSessionId, () => null)
      };
    }

    /// <summary>
    /// Always yields exactly one DTO line, because the request carries a single order line. The
    /// product is reduced to its SKU.
    /// </summary>
    private List<Dto.OrderLine> GetOrderLines(Model.OrderLine a)
    {
      if (a == null)
        throw new ValidationException("Can't convert Order Line with null value");
      if (a.Product == null)
        throw new ValidationException("Can't convert Order Line with null Product value");
      return new List<Dto.OrderLine>()
      {
        new Dto.OrderLine()
        {
          LicenseSignature = a.LicenseSignature,
          ProductSKU = a.Product.ProductSKU
        }
      };
    }

    /// <summary>
    /// None becomes null. Some is passed to the CustomerDetails overload below, which requires a
    /// non-null address.
    /// </summary>
    private Dto.CustomerDetailsDto GetCustomerDetailsDto(Microsoft.FSharp.Core.FSharpOption<CustomerDetails> a)
    {
      return a.Match(GetCustomerDetailsDto, () => null);
    }

    private Dto.CustomerAddressDto GetCustomerAddressDto(CustomerAddress a)
    {
      if (a == null)
        throw new ArgumentNullException("Unexpected null value a");
      // Country is required: a null country or a null two-letter code throws. A None state yields
      // null through the helper below.
      return new Dto.CustomerAddressDto()
      {
        AddressLine1 = a.AddressLine1,
        AddressLine2 = a.AddressLine2,
        City = a.City,
        CountryCode = a.Country?.TwoLetterCode ?? throw new Exception("Unexpected null value a.Country"),
        PostalCode = a.Zip,
        State = GetStateTwoLetterISOCode(a.State)
      };
    }

    private string GetStateTwoLetterISOCode(CustomerCountryState a)
    {
      if (a == null)
        throw new ArgumentNullException("Unexpected null value a");
      // Only the explicit ISO code case carries a value. None maps to null, leaving State empty in
      // the DTO.
      switch (a)
      {
        case Model.CustomerCountryState.StateTwoLetterISOCode v: return v.Value;
        case Model.CustomerCountryState.None _: return null;
        default: throw new NotSupportedException();
      }
    }

    private Dto.IntentPayloadDto GetIntentPayloadDto(Microsoft.FSharp.Core.FSharpOption<IntentPayload> a)
    {
      return a.Match(c => new Dto.IntentPayloadDto()
      { 
        LicensesCountText = c.LicensesCountText, 
        Notes = c.Notes 
      }, () => null);
    }

    private Dto.PaymentMethodDto GetPaymentMethod(PaymentType a)
    {
      switch (a)
      {
        // A null payment type produces no payment method in the DTO. Only Other forwards its extra
        // text, as AdditionalInfo1.
        case null: return null;
        case PaymentType.CreditCard _: return new Dto.PaymentMethodDto() { Type = "CreditCard" };
        case PaymentType.WireTransfer _: return new Dto.PaymentMethodDto() { Type = "WireTransfer" };
        case PaymentType.Other c: return new Dto.PaymentMethodDto() { Type = "Other", AdditionalInfo1 = c.Value };
        default: throw new NotSupportedException("New payment method is unexpected.");
      }
    }

    private Dto.CustomerDetailsDto GetCustomerDetailsDto(CustomerDetails a)
    {
      return new Dto.CustomerDetailsDto()
      {
        CustomerAddress = GetCustomerAddressDto(a.CustomerAddress),
        Organization = a.Organization,
        PersonFullName = a.PersonFullName,
        TaxId = a.TaxId
      };
    }
  }
}
