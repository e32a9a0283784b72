/*
 * Runs the web app once for every test class in the "app" collection. The connection variable is
 * set and the test database dropped before the server starts, and the flow endpoints are rewritten
 * only after start, once the app has created and seeded the tables. Static helpers open a
 * short-lived DataDBContext per call to create users, chats, flows and rows, build form bodies and
 * post them. SignIn returns a client that carries that user's login cookie.
 */
using System.Net;
using System.Net.Sockets;
using Chat_Bot.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Chat_Bot.Tests
{
    // The app on a loopback Kestrel port, against a new PostgreSQL database made by its own start.
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// Url is the base address every Client uses.
        /// </summary>
        public readonly string Url;
        private readonly WebApplicationFactory<Program> Factory = new WebApplicationFactory<Program>();

        public AppFixture()
        {
            // This is set before any context or the server exists, so both use the test database.
            Environment.SetEnvironmentVariable("CHAT_BOT_DATABASE_CONNECTION", "Host=localhost;Database=chatbot_test;Username=postgres;Password=postgres");
            using (DataDBContext db = new DataDBContext())
            {
                db.Database.EnsureDeleted();
            }
            // A listener on port 0 gets a free port, then stops so Kestrel can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://localhost:" + port;
            Factory.UseKestrel(port);
            Factory.StartServer();
            // The seeded settings flows name the README's address; here they point at this host.
            Db(db => db.Database.ExecuteSqlRaw("UPDATE \"T_Flows\" SET \"Endpoint\" = replace(\"Endpoint\", 'http://localhost:5000', {0})", Url));
        }

        public void Dispose() => Factory.Dispose();

        /// <summary>
        /// Each call gets its own context, disposed when work returns. Results must therefore be
        /// materialized inside work, for example with ToList or Single.
        /// </summary>
        public static T Db<T>(Func<DataDBContext, T> work)
        {
            using DataDBContext db = new DataDBContext();
            return work(db);
        }

        /// <summary>
        /// Returns the user with that name, creating it on first use with language 1, location 1
        /// and the password SignIn sends.
        /// </summary>
        public static T_Users User(string username)
        {
            return Db(db =>
            {
                T_Users user = db.T_Users.FirstOrDefault(u => u.Username == username);
                if (user == null)
                {
                    user = new T_Users { Username = username, Display_Name = username, Language_ID = 1, Location_ID = 1, Password = new PasswordHasher<T_Users>().HashPassword(null, "x") };
                    db.T_Users.Add(user);
                    db.SaveChanges();
                }
                return user;
            });
        }

        /// <summary>
        /// After SaveChanges, EF fills in the generated key, so callers can use the returned row's
        /// ID at once.
        /// </summary>
        public static T Add<T>(T row) where T : class
        {
            return Db(db =>
            {
                db.Add(row);
                db.SaveChanges();
                return row;
            });
        }

        /// <summary>
        /// Redirects are not followed, so tests can read the Location header. Each new handler
        /// keeps its own cookies, so one client stays signed in as one user.
        /// </summary>
        public HttpClient Client() => new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };

        // Signs the user in through Login/Login, with the cookie the app hands out.
        public async Task<HttpClient> SignIn(string username)
        {
            User(username);
            HttpClient client = Client();
            HttpResponseMessage response = await client.PostAsync("/Login/Login", Form("username", username, "password", "x"));
            // A successful login answers with a redirect to "/".
            Assert.Equal("/", response.Headers.Location?.ToString());
            return client;
        }

        public static FormUrlEncodedContent Form(params object[] pairs)
        {
            var fields = new List<KeyValuePair<string, string>>();
            // pairs alternates field name and value, so it must hold an even count.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                // Convert.ToString turns ints and bools into text; for example, true is sent as
                // "True".
                fields.Add(new KeyValuePair<string, string>((string)pairs[i], Convert.ToString(pairs[i + 1])));
            }
            return new FormUrlEncodedContent(fields);
        }

        public static async Task<JObject> Post(HttpClient client, string url, params object[] pairs)
        {
            HttpResponseMessage response = await client.PostAsync(url, Form(pairs));
            JObject json = JObject.Parse(await response.Content.ReadAsStringAsync());
            // Every call asserts result "success", so a test fails at the first refused action.
            Assert.Equal("success", (string)json["result"]);
            return json;
        }

        // Sends each message to Home/Answer, as the page does, and gives the last answer.
        public static async Task<string> Answer(HttpClient client, int chat, params string[] messages)
        {
            string body = "";
            foreach (string message in messages)
            {
                // The page's two fields are sent: the text in MESSAGE and the chat ID in CHAT.
                HttpResponseMessage response = await client.PostAsync("/Home/Answer", Form("MESSAGE", message, "CHAT", chat));
                body = await response.Content.ReadAsStringAsync();
                // On failure the response body becomes the assertion message.
                Assert.True(response.IsSuccessStatusCode, body);
            }
            return body;
        }

        // The page's answer to an InputList: one row a question.
        public static string Table(params string[] answers)
        {
            // Rows are labelled Q0, Q1 and so on, with the answer HTML-encoded in the second cell.
            // Table("a", "&") gives two rows whose second cell holds "&amp;".
            return "<table><tbody>" + string.Concat(answers.Select((a, i) => "<tr><td>Q" + i + "</td><td>" + WebUtility.HtmlEncode(a) + "</td></tr>")) + "</tbody></table>";
        }

        public static T_Chats Chat(string name, int global = 2)
        {
            // New chats get location 1, status 1 and, by default, Global 2. The Draw_Chats test
            // shows this is listed to users of the same location.
            return Add(new T_Chats { Department = name, Area = "Area", Description = "Bot", Avatar = "a.png", Location_ID = 1, Status = 1, Global = global });
        }

        public static T_Flows Flow(T_Chats chat, string name, int parent, int category, int global = 2, string endpoint = "")
        {
            // Prefix repeats the name; Status 1, Restriction 0 and language 1 are fixed.
            return Add(new T_Flows { Name = name, Parent = parent, Category = category, Endpoint = endpoint, Emoji = "", Status = 1, Prefix = name, Chat_ID = chat.ID, Restriction = 0, Global = global, Language_ID = 1 });
        }
    }

    /// <summary>
    /// Classes in this collection share one fixture instance and do not run in parallel with each
    /// other.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
