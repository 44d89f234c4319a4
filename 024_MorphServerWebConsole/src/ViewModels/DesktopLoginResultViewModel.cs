/*
 * Holds the fixed title and message shown after a desktop login attempt. The constructor is
 * private, so instances come only from the factories. From maps a sign-in result: Success becomes
 * Succeeded, Failed shows its user-visible reason, and any other result gives an "unknown status"
 * page with Success set to false.
 */
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.WebConsole.ViewModels;

public sealed class DesktopLoginResultViewModel
{
    public bool Success { get; }
    public string Title { get; }
    public string Message { get; }

    private DesktopLoginResultViewModel(bool success, string title, string message)
    {
        Success = success;
        Title = title;
        Message = message;
    }

    public static DesktopLoginResultViewModel Succeeded()
        => new(success: true,
            title: "Login completed",
            message: "You can now return to the application and close this window.");

    public static DesktopLoginResultViewModel Failed(string message)
        => new(success: false, title: "Login failed", message);

    public static DesktopLoginResultViewModel From(UserSignInResult result) =>
        result switch
        {
            UserSignInResult.Success => Succeeded(),
            UserSignInResult.Failed failed => Failed(failed.Item.UserVisibleReason),
            _ => new DesktopLoginResultViewModel(
                false,
                "Login status unknown",
                "Return to the app to continue."
            )
        };
}
