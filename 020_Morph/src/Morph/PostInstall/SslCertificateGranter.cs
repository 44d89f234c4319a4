/*
 * Loads server settings from an XML file and, only when SSL is forced and the certificate is
 * identified by a thumbprint, grants permissions on that certificate through CertHelper, logging
 * an info, warning or error line for each outcome. Exceptions raised while loading, parsing or
 * granting are caught and logged instead of rethrown. The nested sealed classes are F# function
 * objects: one wraps Utils.splitParameter, one tests for a "--" prefix, and six
 * PartialPipe/StringPipe pairs adapt curried two-string functions so that supplying the first
 * argument yields an object that accepts the second.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Xml.Linq;
using System.Security.Principal;
using System.Security.AccessControl;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Model;
using Microsoft.FSharp.Core;
using System.Runtime.CompilerServices;
using Morph.Server.BusinessLogic;

namespace Morph.PostInstall
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class SslCertificateGranter
  {

    /// <summary>
    /// The caller decides whether the settings file exists; if it is gone by the time of loading,
    /// XDocument.Load throws and the catch logs it. unitVar carries no data and is never read.
    /// </summary>
    internal static void GrantSslPermissions(Logger logger, string targetSystemFolder, string settingsXmlFilePath, bool settingsXmlFileExists, Unit unitVar)
    {
        logger.Log(LogRecordType.Info, "granting SSL certificate permissions");
        // Only the false case does anything: it warns and returns before any file access.
        if (settingsXmlFileExists)
        {
        }
        else
        {
            logger.Log(LogRecordType.Warning, "Settings file does not exist. Cannot grant SSL certificate permissions.");
            return;
        }
        try
        {
            // Parsing and reading happen inside the try, so malformed XML or settings that
            // ReadFromXml rejects end in the error log, not an exception.
            XDocument xDocument = XDocument.Load(settingsXmlFilePath);
            Morph.Server.BusinessLogic.Model.ServerSettings serverSettings = Morph.Server.BusinessLogic.Model.ServerSettings.ReadFromXml(xDocument, targetSystemFolder);
            Morph.Server.BusinessLogic.Model.SslCertificateStorage certificate = serverSettings.SslSettings.Certificate;
            // The "as" cast yields null when the certificate is stored some other way or is null,
            // which sends it to the same warning as ForceSSL being off.
            Morph.Server.BusinessLogic.Model.ThumbprintCertificate thumbprintCertificate = (certificate as Morph.Server.BusinessLogic.Model.ThumbprintCertificate);
            // Both conditions must hold; a thumbprint certificate with ForceSSL false still gets
            // only the warning.
            if (thumbprintCertificate != null && serverSettings.SslSettings.ForceSSL)
            {
                ThumbprintCertificate t = thumbprintCertificate;
                // Null, "" and whitespace-only thumbprints all count as missing, so CertHelper is
                // never called with them.
                if (string.IsNullOrWhiteSpace(t.Thumbprint))
                {
                    logger.Log(LogRecordType.Warning, "SSL is enabled but no certificate thumbprint is configured.");
                }
                else
                {
                    // For thumbprint "abc" the logged text is "Granting certificate permissions
                    // for thumbprint: abc".
                    logger.Log(LogRecordType.Info, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Granting certificate permissions for thumbprint: %s")).Invoke(t.Thumbprint));
                    // If this throws, the completion message below is skipped and the catch logs
                    // the failure instead.
                    Morph.Server.BusinessLogic.Helper.CertHelper.GrantCertificatePermissions(t.Thumbprint);
                    logger.Log(LogRecordType.Info, "Certificate permission grant completed");
                }
            }
            else
            {
                logger.Log(LogRecordType.Warning, "SSL is not enabled or certificate is not configured with a thumbprint.");
            }
        }
        catch (Exception ex)
        {
            // Only ex.Message is kept; the exception type and stack trace are not logged.
            logger.Log(LogRecordType.Error, PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Failed to grant SSL certificate permissions: %s")).Invoke(ex.Message));
        }
    }

    /// <summary>
    /// Stateless wrapper that lets Utils.splitParameter be passed where an F# function value is
    /// expected; the shared Instance avoids allocating one per use.
    /// </summary>
    [Serializable]
    internal sealed class SplitParameterFunc : FSharpFunc<string, Tuple<string, string>>
    {
      [DebuggerNonUserCode]
      internal SplitParameterFunc()
      {
      }

      public override Tuple<string, string> Invoke(string text)
      {
        return Utils.splitParameter(text);
      }

      internal static readonly SplitParameterFunc Instance = new SplitParameterFunc();
    }

    /// <summary>
    /// Returns true for "--port" and false for "-p"; a null argument throws NullReferenceException.
    /// </summary>
    [Serializable]
    internal sealed class OptionPrefixTest : FSharpFunc<string, bool>
    {
      [DebuggerNonUserCode]
      internal OptionPrefixTest()
      {
      }

      public override bool Invoke(string x)
      {
        return x.StartsWith("--");
      }

      internal static readonly OptionPrefixTest Instance = new OptionPrefixTest();
    }

    /// <summary>
    /// Holds the function left after the first argument was applied and forwards the second
    /// argument to it unchanged.
    /// </summary>
    [Serializable]
    internal sealed class StringPipeA : FSharpFunc<string, string>
    {
      [DebuggerNonUserCode]
      internal StringPipeA(FSharpFunc<string, string> secondFunc)
      {
        this.SecondFunc = secondFunc;
      }

      public override string Invoke(string arg20)
      {
        return this.SecondFunc.Invoke(arg20);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> SecondFunc;
    }

    /// <summary>
    /// Applies the first argument at once, so any work FirstFunc does for it runs here, not when
    /// the second argument arrives; with FirstFunc as x =&gt; y =&gt; x + y, Invoke("a") then
    /// Invoke("b") gives "ab".
    /// </summary>
    [Serializable]
    internal sealed class PartialPipeA : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerNonUserCode]
      internal PartialPipeA(FSharpFunc<string, FSharpFunc<string, string>> firstFunc)
      {
        this.FirstFunc = firstFunc;
      }

      public override FSharpFunc<string, string> Invoke(string arg10)
      {
        FSharpFunc<string, string> fsharpFunc = this.FirstFunc.Invoke(arg10);
        return new SslCertificateGranter.StringPipeA(fsharpFunc);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> FirstFunc;
    }

    /// <summary>
    /// Same forwarding shape as StringPipeA, kept as a separate type.
    /// </summary>
    [Serializable]
    internal sealed class StringPipeB : FSharpFunc<string, string>
    {
      [DebuggerNonUserCode]
      internal StringPipeB(FSharpFunc<string, string> secondFunc)
      {
        this.SecondFunc = secondFunc;
      }

      public override string Invoke(string arg20)
      {
        return this.SecondFunc.Invoke(arg20);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> SecondFunc;
    }

    /// <summary>
    /// Same as PartialPipeA but wraps the intermediate function in StringPipeB.
    /// </summary>
    [Serializable]
    internal sealed class PartialPipeB : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerNonUserCode]
      internal PartialPipeB(FSharpFunc<string, FSharpFunc<string, string>> firstFunc)
      {
        this.FirstFunc = firstFunc;
      }

      public override FSharpFunc<string, string> Invoke(string arg10)
      {
        FSharpFunc<string, string> fsharpFunc = this.FirstFunc.Invoke(arg10);
        return new SslCertificateGranter.StringPipeB(fsharpFunc);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> FirstFunc;
    }

    /// <summary>
    /// Same forwarding shape as StringPipeA, kept as a separate type.
    /// </summary>
    [Serializable]
    internal sealed class StringPipeC : FSharpFunc<string, string>
    {
      [DebuggerNonUserCode]
      internal StringPipeC(FSharpFunc<string, string> secondFunc)
      {
        this.SecondFunc = secondFunc;
      }

      public override string Invoke(string arg20)
      {
        return this.SecondFunc.Invoke(arg20);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> SecondFunc;
    }

    /// <summary>
    /// Same as PartialPipeA but wraps the intermediate function in StringPipeC.
    /// </summary>
    [Serializable]
    internal sealed class PartialPipeC : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerNonUserCode]
      internal PartialPipeC(FSharpFunc<string, FSharpFunc<string, string>> firstFunc)
      {
        this.FirstFunc = firstFunc;
      }

      public override FSharpFunc<string, string> Invoke(string arg10)
      {
        FSharpFunc<string, string> fsharpFunc = this.FirstFunc.Invoke(arg10);
        return new SslCertificateGranter.StringPipeC(fsharpFunc);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> FirstFunc;
    }

    /// <summary>
    /// Same forwarding shape as StringPipeA, kept as a separate type.
    /// </summary>
    [Serializable]
    internal sealed class StringPipeD : FSharpFunc<string, string>
    {
      [DebuggerNonUserCode]
      internal StringPipeD(FSharpFunc<string, string> secondFunc)
      {
        this.SecondFunc = secondFunc;
      }

      public override string Invoke(string arg20)
      {
        return this.SecondFunc.Invoke(arg20);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> SecondFunc;
    }

    /// <summary>
    /// Same as PartialPipeA but wraps the intermediate function in StringPipeD.
    /// </summary>
    [Serializable]
    internal sealed class PartialPipeD : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerNonUserCode]
      internal PartialPipeD(FSharpFunc<string, FSharpFunc<string, string>> firstFunc)
      {
        this.FirstFunc = firstFunc;
      }

      public override FSharpFunc<string, string> Invoke(string arg10)
      {
        FSharpFunc<string, string> fsharpFunc = this.FirstFunc.Invoke(arg10);
        return new SslCertificateGranter.StringPipeD(fsharpFunc);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> FirstFunc;
    }

    /// <summary>
    /// Same forwarding shape as StringPipeA, kept as a separate type.
    /// </summary>
    [Serializable]
    internal sealed class StringPipeE : FSharpFunc<string, string>
    {
      [DebuggerNonUserCode]
      internal StringPipeE(FSharpFunc<string, string> secondFunc)
      {
        this.SecondFunc = secondFunc;
      }

      public override string Invoke(string arg20)
      {
        return this.SecondFunc.Invoke(arg20);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> SecondFunc;
    }

    /// <summary>
    /// Same as PartialPipeA but wraps the intermediate function in StringPipeE.
    /// </summary>
    [Serializable]
    internal sealed class PartialPipeE : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerNonUserCode]
      internal PartialPipeE(FSharpFunc<string, FSharpFunc<string, string>> firstFunc)
      {
        this.FirstFunc = firstFunc;
      }

      public override FSharpFunc<string, string> Invoke(string arg10)
      {
        FSharpFunc<string, string> fsharpFunc = this.FirstFunc.Invoke(arg10);
        return new SslCertificateGranter.StringPipeE(fsharpFunc);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> FirstFunc;
    }

    /// <summary>
    /// Same forwarding shape as StringPipeA, kept as a separate type.
    /// </summary>
    [Serializable]
    internal sealed class StringPipeF : FSharpFunc<string, string>
    {
      [DebuggerNonUserCode]
      internal StringPipeF(FSharpFunc<string, string> secondFunc)
      {
        this.SecondFunc = secondFunc;
      }

      public override string Invoke(string arg20)
      {
        return this.SecondFunc.Invoke(arg20);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> SecondFunc;
    }

    /// <summary>
    /// Same as PartialPipeA but wraps the intermediate function in StringPipeF; a null FirstFunc
    /// fails only when Invoke is called, not at construction.
    /// </summary>
    [Serializable]
    internal sealed class PartialPipeF : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerNonUserCode]
      internal PartialPipeF(FSharpFunc<string, FSharpFunc<string, string>> firstFunc)
      {
        this.FirstFunc = firstFunc;
      }

      public override FSharpFunc<string, string> Invoke(string arg10)
      {
        FSharpFunc<string, string> fsharpFunc = this.FirstFunc.Invoke(arg10);
        return new SslCertificateGranter.StringPipeF(fsharpFunc);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> FirstFunc;
    }
  }
}
