/*
 * Wraps curried F# string functions in further function objects, and supplies the functions F#
 * code applies to space locations: reading a location from XML, writing one into an element and
 * adding one to a collection. Each curry stage applies its inner function to one argument and
 * wraps the partial result in the next, narrower stage. A three-argument function therefore needs
 * three Invoke calls, through StringFunctionCurryStage3, then StringFunctionCurryStage, then
 * StringFunctionWrapper, before a string comes back. The adder and writer mutate the collection or
 * element they captured. The parser keeps no state and is shared through a single Instance.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Microsoft.FSharp.Control;
namespace AuthorizationRequirementHandlers {
  internal static class CurriedStringFunctions {
    [System.Serializable]
    internal sealed class StringFunctionAdapter : FSharpFunc<string, string> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> Inner;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal StringFunctionAdapter(FSharpFunc<string, string> inner) {
        this.Inner = inner;
      }

      /// <summary>
      /// Forwards the argument unchanged; the result is whatever the wrapped function returns.
      /// </summary>
      public override string Invoke(string value) {
        return this.Inner.Invoke(value);
      }
    }

    [System.Serializable]
    internal sealed class StringFunctionCurry : FSharpFunc<string, FSharpFunc<string, string>> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> Inner;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal StringFunctionCurry(FSharpFunc<string, FSharpFunc<string, string>> inner) {
        this.Inner = inner;
      }

      /// <summary>
      /// Applies the first argument now and defers the second. For an inner function that joins its
      /// two arguments, Invoke("a") returns an adapter, and calling that adapter with "b" yields
      /// "ab".
      /// </summary>
      public override FSharpFunc<string, string> Invoke(string value) {
        FSharpFunc<string, string> next = this.Inner.Invoke(value);
        return new CurriedStringFunctions.StringFunctionAdapter(next);
      }
    }

    [System.Serializable]
    internal sealed class StringFunctionWrapper : FSharpFunc<string, string> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> Inner;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal StringFunctionWrapper(FSharpFunc<string, string> inner) {
        this.Inner = inner;
      }

      public override string Invoke(string value) {
        return this.Inner.Invoke(value);
      }
    }

    [System.Serializable]
    internal sealed class StringFunctionCurryStage : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> Inner;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal StringFunctionCurryStage(FSharpFunc<string, FSharpFunc<string, string>> inner) {
        this.Inner = inner;
      }

      /// <summary>
      /// Same two-step pattern as StringFunctionCurry, but the partial result is wrapped in
      /// StringFunctionWrapper.
      /// </summary>
      public override FSharpFunc<string, string> Invoke(string value) {
        FSharpFunc<string, string> next = this.Inner.Invoke(value);
        return new CurriedStringFunctions.StringFunctionWrapper(next);
      }
    }

    [System.Serializable]
    internal sealed class StringFunctionCurryStage3 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Inner;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal StringFunctionCurryStage3(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> inner) {
        this.Inner = inner;
      }

      /// <summary>
      /// Takes the first of three arguments. Invoke("a") returns a StringFunctionCurryStage;
      /// calling it with "b" returns a StringFunctionWrapper; calling that with "c" gives the final
      /// string.
      /// </summary>
      public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string value) {
        FSharpFunc<string, FSharpFunc<string, string>> next = this.Inner.Invoke(value);
        return new CurriedStringFunctions.StringFunctionCurryStage(next);
      }
    }

    [System.Serializable]
    internal sealed class LocationAdder : FSharpFunc<Morph.Server.FSLogic.Models.Spaces.LocationBase, Unit>
    {
      /// <summary>
      /// The collection every Invoke adds to, so repeated calls accumulate locations in call order.
      /// </summary>
      public Morph.Server.FSLogic.Models.Spaces.LocationsCollection @this;

      public override Unit Invoke(Morph.Server.FSLogic.Models.Spaces.LocationBase location) {
        this.@this.Add(location);
        return null;
      }
    }

    [System.Serializable]
    internal sealed class LocationXmlParser : FSharpFunc<XElement, Morph.Server.FSLogic.Models.Spaces.LocationBase>
    {
      /// <summary>
      /// Shared stateless parser, set once by the static constructor below.
      /// </summary>
      internal static readonly CurriedStringFunctions.LocationXmlParser Instance;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal LocationXmlParser() {
      }

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override Morph.Server.FSLogic.Models.Spaces.LocationBase Invoke(XElement xloc) {
        // The Type attribute picks the location subtype by exact, case-sensitive comparison.
        // "LocalDrive" reads the Drive value, "MappedDrive" leaves parsing to
        // LocationMappedDrive.NewFromXml, and "PublicFolder" needs no further data.
        string x = Morph.Server.FSLogic.Helpers.Helper.xattr(xloc, "Type");
        if (string.Equals(x, "LocalDrive"))
          return new Morph.Server.FSLogic.Models.Spaces.LocationLocalDrive(Morph.Server.FSLogic.Helpers.Helper.xstr(xloc, "Drive"));
        if (string.Equals(x, "MappedDrive"))
          return Morph.Server.FSLogic.Models.Spaces.LocationMappedDrive.NewFromXml(xloc);
        // Any other Type value, such as "localdrive", goes through F# failwithf-style formatting.
        // It throws with the message "Space location type ... is not supported", with the value
        // filled in, instead of returning a location.
        return !string.Equals(x, "PublicFolder") ? PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Morph.Server.FSLogic.Models.Spaces.LocationBase>, Morph.Server.FSLogic.Models.Spaces.LocationBase>(new PrintfFormat<FSharpFunc<string, Morph.Server.FSLogic.Models.Spaces.LocationBase>, Unit, string, Morph.Server.FSLogic.Models.Spaces.LocationBase, string>("Space location type %s is not supported")).Invoke(x) : new Morph.Server.FSLogic.Models.Spaces.LocationPublicFolder();
      }

      static LocationXmlParser() {
        CurriedStringFunctions.LocationXmlParser.Instance = new CurriedStringFunctions.LocationXmlParser();
      }
    }

    [System.Serializable]
    internal sealed class LocationXmlWriter : FSharpFunc<Morph.Server.FSLogic.Models.Spaces.LocationBase, Unit>
    {
      public XElement elem;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal LocationXmlWriter(XElement elem) {
        this.elem = elem;
      }

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override Unit Invoke(Morph.Server.FSLogic.Models.Spaces.LocationBase x) {
        // Every location is serialized under the element name "Location" and appended to the
        // captured element, so several calls produce sibling Location children in call order.
        XElement content = x.ToXml("Location");
        this.elem.Add(content);
        return null;
      }
    }
  }
}
