using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
  public abstract partial class WebResponseChangedBodyPartStrategy : WebResponseChangedStrategy
  {
    internal MissingBehavior missingBehavior;
    internal ChangeType changeType;

    /// <summary>
    /// The result is an option: None, a null reference from C#, means no part was extracted.
    /// </summary>
    public abstract Task<FSharpOption<string>> TryExtractPartAsync(Stream stream, CancellationToken cancellationToken);
  }

  [Serializable()]
  public partial class WebResponseChangedStatusStrategy : WebResponseChangedStrategy
  {
    internal ResponseStatus condition;
  }

  public partial class WebResponseChangedJsonBodyStrategy : WebResponseChangedBodyPartStrategy
  {
    internal string jsonPath;
  }

  public abstract partial class WebResponseChangedStrategy
  {
    /// <summary>
    /// lastResult may be None, which from C# is a null reference; test it with a null check or the
    /// static FSharpOption&lt;string&gt;.get_IsNone, never through an instance member.
    /// </summary>
    public abstract Task<EvaluationResult> EvaluateAsync(FSharpOption<string> lastResult, HttpResponseMessage httpResponse, CancellationToken cancellationToken);
  }

  public partial class WebResponseChangedTextStrategy : WebResponseChangedStrategy
  {
    internal string text;
    internal TextPresence condition;
  }
}
