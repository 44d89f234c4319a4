/*
 * Adapts work on strings, space locations, space authentication and job group names into
 * FSharpFunc objects, so each can be passed wherever a first-class F# function is expected. The
 * string adapters take one argument per call. Each Invoke applies its held function to that string
 * and wraps the partly applied result in the next adapter down, until a final adapter returns a
 * plain string. The location adapters build a LocationBase subtype from an XElement, add a
 * location to a LocationsCollection, or write it out as a child element. The remaining adapters
 * add auth elements to a list, serialize authentication with a held ICryptor, and convert between
 * JobGroupName and string.
 */
namespace FunctionAdapters {
  internal static class LocationFunctions {
    /// <summary>
    /// Last step of a two-argument chain: it holds a function that already has its first string and
    /// passes the second string straight to it.
    /// </summary>
    [global::System.Serializable]
    internal sealed class StringFunctionWrapper : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> innerFunction;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal StringFunctionWrapper(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> innerFunction) : base() {
        this.innerFunction = innerFunction;
      }

      /// <summary>
      /// Returns whatever the held function returns, including any exception it throws; no extra
      /// work is done here.
      /// </summary>
      public override global::System.String Invoke(global::System.String arg20) {
        return this.innerFunction.Invoke(arg20);
      }
    }

    /// <summary>
    /// Takes the first of two curried strings. Invoke("a") returns a StringFunctionWrapper around
    /// innerFunction("a"), so a later Invoke("b") on that wrapper yields innerFunction("a")("b").
    /// </summary>
    [global::System.Serializable]
    internal sealed class StringFunctionApplier : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> innerFunction;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal StringFunctionApplier(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> innerFunction) : base() {
        this.innerFunction = innerFunction;
      }

      /// <summary>
      /// Each call applies innerFunction again, so the same applier can be partly applied to
      /// several first arguments independently.
      /// </summary>
      public override global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> Invoke(global::System.String arg10) {
        global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> applied = this.innerFunction.Invoke(arg10);
        return new global::FunctionAdapters.LocationFunctions.StringFunctionWrapper(applied);
      }
    }

    /// <summary>
    /// Same pass-through as StringFunctionWrapper, but it ends the three-argument chain that
    /// StringCurryClosure starts.
    /// </summary>
    [global::System.Serializable]
    internal sealed class StringFunctionForwarder : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> innerFunction;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal StringFunctionForwarder(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> innerFunction) : base() {
        this.innerFunction = innerFunction;
      }

      public override global::System.String Invoke(global::System.String arg30) {
        return this.innerFunction.Invoke(arg30);
      }
    }

    /// <summary>
    /// Middle step of a three-argument chain: it holds a function that already has its first string
    /// and takes the second.
    /// </summary>
    [global::System.Serializable]
    internal sealed class StringFunctionCurryApplier : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> innerFunction;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal StringFunctionCurryApplier(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> innerFunction) : base() {
        this.innerFunction = innerFunction;
      }

      /// <summary>
      /// Binds the second string and hands the remaining one-argument function to a
      /// StringFunctionForwarder, which takes the third string.
      /// </summary>
      public override global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> Invoke(global::System.String arg20) {
        global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> applied = this.innerFunction.Invoke(arg20);
        return new global::FunctionAdapters.LocationFunctions.StringFunctionForwarder(applied);
      }
    }

    /// <summary>
    /// Entry point for a three-string curried function. Invoke("a") gives a
    /// StringFunctionCurryApplier, its Invoke("b") gives a StringFunctionForwarder, and that one's
    /// Invoke("c") returns innerFunction("a")("b")("c").
    /// </summary>
    [global::System.Serializable]
    internal sealed class StringCurryClosure : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>>> {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>>> innerFunction;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal StringCurryClosure(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>>> innerFunction) : base() {
        this.innerFunction = innerFunction;
      }

      public override global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> Invoke(global::System.String arg10) {
        global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> applied = this.innerFunction.Invoke(arg10);
        return new global::FunctionAdapters.LocationFunctions.StringFunctionCurryApplier(applied);
      }
    }

    [global::System.Serializable]
    internal sealed class LocationCollectionAdder : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Spaces.LocationBase, global::Microsoft.FSharp.Core.Unit> {
      public global::Morph.Server.FSLogic.Models.Spaces.LocationsCollection @this;

      /// <summary>
      /// Several locations can be added one at a time, and they are added in the order Invoke is
      /// called.
      /// </summary>
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::Morph.Server.FSLogic.Models.Spaces.LocationBase arg00) {
        this.@this.Add(arg00);
        // F# represents unit as null, so null is the only value returned here.
        return null;
      }
    }

    [global::System.Serializable]
    internal sealed class LocationFromXmlParser : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Xml.Linq.XElement, global::Morph.Server.FSLogic.Models.Spaces.LocationBase> {
      /// <summary>
      /// Holds no state, so a single shared instance serves every parse.
      /// </summary>
      internal static readonly global::FunctionAdapters.LocationFunctions.LocationFromXmlParser Instance = new global::FunctionAdapters.LocationFunctions.LocationFromXmlParser();

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal LocationFromXmlParser() : base() {
      }

      /// <summary>
      /// Chooses the concrete location type from the element's Type attribute, comparing with an
      /// exact, case-sensitive match.
      /// </summary>
      public override global::Morph.Server.FSLogic.Models.Spaces.LocationBase Invoke(global::System.Xml.Linq.XElement xloc) {
        // Reads the Type attribute through the helper. That value alone picks the branch below.
        string locationType = global::Morph.Server.FSLogic.Helpers.Helper.xattr(xloc, "Type");
        if (global::System.String.Equals(locationType, "LocalDrive"))
          return new global::Morph.Server.FSLogic.Models.Spaces.LocationLocalDrive(global::Morph.Server.FSLogic.Helpers.Helper.xstr(xloc, "Drive"));
        if (global::System.String.Equals(locationType, "MappedDrive"))
          return global::Morph.Server.FSLogic.Models.Spaces.LocationMappedDrive.NewFromXml(xloc);
        if (global::System.String.Equals(locationType, "PublicFolder"))
          return new global::Morph.Server.FSLogic.Models.Spaces.LocationPublicFolder();
        // Any other Type value ends in a failure that raises an exception with the formatted
        // message, for example "Space location type Cloud is not supported". No LocationBase is
        // returned on this path.
        return global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Morph.Server.FSLogic.Models.Spaces.LocationBase>, global::Morph.Server.FSLogic.Models.Spaces.LocationBase>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Morph.Server.FSLogic.Models.Spaces.LocationBase>, global::Microsoft.FSharp.Core.Unit, global::System.String, global::Morph.Server.FSLogic.Models.Spaces.LocationBase, global::System.String>("Space location type %s is not supported")).Invoke(locationType);
      }
    }

    /// <summary>
    /// Serializes locations into a parent element captured at construction; each call appends one
    /// more child.
    /// </summary>
    [global::System.Serializable]
    internal sealed class LocationXmlWriter : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Spaces.LocationBase, global::Microsoft.FSharp.Core.Unit> {
      public global::System.Xml.Linq.XElement elem;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal LocationXmlWriter(global::System.Xml.Linq.XElement elem) : base() {
        this.elem = elem;
      }

      public override global::Microsoft.FSharp.Core.Unit Invoke(global::Morph.Server.FSLogic.Models.Spaces.LocationBase x) {
        // Every location is written under the element name Location, whatever its concrete type.
        // This matches the name that LocationFromXmlParser is given one element at a time.
        global::System.Xml.Linq.XElement locationXml = x.ToXml("Location");
        // Children are appended in call order, so the output keeps the order in which the
        // locations were enumerated.
        this.elem.Add(locationXml);
        return null;
      }
    }
  }

  /// <summary>
  /// Adapters used when building the XML for a space's authentication settings.
  /// </summary>
  internal static class SpaceAuthenticationFunctions {
    [global::System.Serializable]
    internal sealed class AuthListElementAdder : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Xml.Linq.XElement, global::Microsoft.FSharp.Core.Unit> {
      public global::System.Xml.Linq.XElement configuredAuthList;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal AuthListElementAdder(global::System.Xml.Linq.XElement configuredAuthList) : base() {
        this.configuredAuthList = configuredAuthList;
      }

      /// <summary>
      /// The same element can be passed more than once; each call is a plain Add on
      /// configuredAuthList.
      /// </summary>
      public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.Xml.Linq.XElement arg00) {
        this.configuredAuthList.Add(arg00);
        return null;
      }
    }

    /// <summary>
    /// Turns one SpaceAuthentication into XML, using the ICryptor captured at construction so that
    /// every item in a sequence is written with the same cryptor.
    /// </summary>
    [global::System.Serializable]
    internal sealed class AuthenticationXmlSerializer : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Spaces.SpaceAuthentication, global::System.Xml.Linq.XElement> {
      public global::Morph.Server.FSLogic.ICryptor cryptor;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal AuthenticationXmlSerializer(global::Morph.Server.FSLogic.ICryptor cryptor) : base() {
        this.cryptor = cryptor;
      }

      /// <summary>
      /// All the serialization work happens in SpaceAuthentication.ToXml; this adapter only
      /// supplies the cryptor.
      /// </summary>
      public override global::System.Xml.Linq.XElement Invoke(global::Morph.Server.FSLogic.Models.Spaces.SpaceAuthentication c) {
        return c.ToXml(this.cryptor);
      }
    }
  }

  /// <summary>
  /// Two-way conversion between JobGroupName values and their string form, as shared stateless
  /// functions.
  /// </summary>
  internal static class JobGroupNameFunctions {
    [global::System.Serializable]
    internal sealed class JobGroupNameSelector : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.JobGroupName, global::System.String> {
      internal static readonly global::FunctionAdapters.JobGroupNameFunctions.JobGroupNameSelector Instance = new global::FunctionAdapters.JobGroupNameFunctions.JobGroupNameSelector();

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal JobGroupNameSelector() : base() {
      }

      /// <summary>
      /// Reads the field directly, so a null x throws here rather than returning a value.
      /// </summary>
      public override global::System.String Invoke(global::Morph.Server.FSLogic.Models.JobGroupName x) {
        return x._name;
      }
    }

    [global::System.Serializable]
    internal sealed class JobGroupNameFactory : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Morph.Server.FSLogic.Models.JobGroupName> {
      internal static readonly global::FunctionAdapters.JobGroupNameFunctions.JobGroupNameFactory Instance = new global::FunctionAdapters.JobGroupNameFunctions.JobGroupNameFactory();

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal JobGroupNameFactory() : base() {
      }

      /// <summary>
      /// The string is passed through unchanged, and any checking of it belongs to NewFromString.
      /// </summary>
      public override global::Morph.Server.FSLogic.Models.JobGroupName Invoke(global::System.String arg00) {
        return global::Morph.Server.FSLogic.Models.JobGroupName.NewFromString(arg00);
      }
    }
  }
}
