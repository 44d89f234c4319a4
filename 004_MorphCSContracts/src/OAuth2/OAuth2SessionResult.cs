/*
 * Outcome of obtaining an OAuth2 session: an Ok carrying the session token or an Error carrying a
 * message and an optional code, which callers tell apart by testing the type of the abstract base.
 */
namespace Morph.CSContracts.OAuth2
{
  public abstract class OAuth2SessionResult
  {
    protected OAuth2SessionResult()
    {
    }
    
    public sealed class Ok: OAuth2SessionResult
    {
      private readonly OAuth2SessionToken _oauth2Sesion;
      
      public Ok(OAuth2SessionToken oauth2Session)
      {
        _oauth2Sesion = oauth2Session;
      }

      public OAuth2SessionToken OAuth2Session => _oauth2Sesion;
    }
    
    public sealed class Error: OAuth2SessionResult
    {
      private readonly string _message;
      
      private readonly string _code;  

      /// <summary>
      /// Code defaults to null when only a message is known.
      /// </summary>
      public Error(string message, string code = null)
      {
        _message = message;
        _code = code;
      }

      public string Message => _message;

      public string Code => _code;
    }
  }
}
