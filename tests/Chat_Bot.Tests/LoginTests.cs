/*
 * Checks the cookie login. The seeded admin signs in with the username in capitals and gets
 * Last_Connection set, Home is served, and logout returns to /Login, after which Home redirects
 * again. Each refused sign-in redirects to /Login with a message query, and the page shows the
 * message encoded next to the login form.
 */
using Xunit;
using static Chat_Bot.Tests.AppFixture;

namespace Chat_Bot.Tests
{
    [Collection("app")]
    public class LoginTests
    {
        private readonly AppFixture App;

        public LoginTests(AppFixture app) => App = app;

        [Fact]
        public async Task Seeded_user_reaches_Home_and_signs_out()
        {
            HttpClient client = App.Client();
            HttpResponseMessage login = await client.PostAsync("/Login/Login", Form("username", "ADMIN", "password", "admin"));
            Assert.Equal("/", login.Headers.Location?.ToString());
            // The username was sent as "ADMIN", yet the stored "admin" row gets its
            // Last_Connection.
            Assert.NotNull(Db(db => db.T_Users.First(u => u.Username == "admin").Last_Connection));

            Assert.Contains("<base href=\"/\">", await client.GetStringAsync("/"));

            HttpResponseMessage logout = await client.GetAsync("/Login/Logout");
            Assert.Equal("/Login", logout.Headers.Location?.ToString());
            // The cookie is gone after logout, so Home redirects again.
            Assert.Equal(System.Net.HttpStatusCode.Redirect, (await client.GetAsync("/")).StatusCode);
        }

        [Theory]
        [InlineData("nobody", "x", "Usuario sin acceso")]
        [InlineData("admin", "wrong", "User not found or password incorrect!")]
        [InlineData("admin", "", "User/Password field must not be empty!")]
        public async Task Refused_sign_in_shows_its_message(string username, string password, string message)
        {
            HttpClient client = App.Client();
            HttpResponseMessage login = await client.PostAsync("/Login/Login", Form("username", username, "password", password));
            // A refusal redirects with the message in the query string.
            string location = login.Headers.Location!.ToString();
            Assert.StartsWith("/Login?message=", location);

            string page = await (await client.GetAsync(location)).Content.ReadAsStringAsync();
            // The page HTML-encodes the message, so the encoded form is what is searched for.
            Assert.Contains(System.Net.WebUtility.HtmlEncode(message), page);
            Assert.Contains("action=\"/Login/Login\"", page);
        }

        [Fact]
        public async Task Home_without_the_cookie_lands_on_the_login()
        {
            HttpResponseMessage response = await App.Client().GetAsync("/");
            // Without a cookie, the redirect is an absolute URL to /Login/Index.
            Assert.StartsWith(App.Url + "/Login/Index", response.Headers.Location?.ToString());
        }
    }
}
