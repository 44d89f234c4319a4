using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The users directory (api/v1/users-directory): a web administrator signed in to the web console looks users up by
// name, and searches them by the words of their names and e-mails (in any order, with or without accents, as the users
// dashboard does); a user without the web administration is refused.
public class WebConsoleUsersDirectoryTests
{
    private static async Task<string> SignIn(WebApplicationFactory<Morph.Server.WebConsole.Program> factory, HttpClient client, string name, bool webAdmin)
    {
        var passwordHash = CreateUser(factory.Services, name, "s3cret-pw", webAdmin);
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = name.ToLowerInvariant(), Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        return Field(await Json(login), "Token");
    }

    [Fact]
    public async Task A_web_administrator_looks_users_up_and_a_plain_user_is_refused()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var alice = await SignIn(factory, client, "Alice", webAdmin: true);
        var bob = await SignIn(factory, client, "Bob", webAdmin: false);

        var found = await client.SendAsync(Get("/api/v1/users-directory/suggest?userName=bo", alice));
        var refused = await client.SendAsync(Get("/api/v1/users-directory/suggest?userName=bo", bob));

        Assert.Equal(200, (int)found.StatusCode);
        Assert.Equal("Bob", Field(((JArray)(await Json(found)).GetValue("Values", System.StringComparison.OrdinalIgnoreCase)!).Single(), "UserName"));
        Assert.NotEqual(200, (int)refused.StatusCode);
    }

    [Fact]
    public async Task The_search_finds_a_user_by_the_words_of_its_name_in_any_order_and_accents()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var alice = await SignIn(factory, client, "Alice", webAdmin: true);
        await client.SendAsync(WebConsoleNewUserTests.Post(alice, "/api/v1/identity-management/user-accounts", new { UserName = "zoe", FullName = "Zoë Brontë", UserAccountState = "Active" }));

        async Task<string> Search(string q) => Field(((JArray)(await Json(await client.SendAsync(Get("/api/v1/users-directory/search?q=" + System.Uri.EscapeDataString(q), alice))))
            .GetValue("Values", System.StringComparison.OrdinalIgnoreCase)!).Single(), "UserName");

        Assert.Equal("zoe", await Search("Brontë Zoë"));
        Assert.Equal("zoe", await Search("bronte"));
    }
}
