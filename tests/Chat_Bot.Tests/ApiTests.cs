/*
 * Exercises the GIFs and RSS JSON APIs with a client that has not signed in. Save creates a row
 * when no ID is sent and updates the row when an existing ID is given. Get lists rows, and
 * GetFilter narrows to one ID or returns everything when no ID is given.
 */
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Chat_Bot.Tests
{
    [Collection("app")]
    public class ApiTests
    {
        private readonly AppFixture App;

        public ApiTests(AppFixture app) => App = app;

        private async Task<JArray> Get(HttpClient client, string url)
        {
            // Every list endpoint answers with a JSON array, parsed here.
            return JArray.Parse(await client.GetStringAsync(url));
        }

        [Fact]
        public async Task GIFs_save_creates_and_updates_lists_newest_first_and_filters()
        {
            HttpClient client = App.Client();
            (await client.PostAsJsonAsync("/api/GIFs/Save", new { Title = "first", Teaser = "t", Img = "1.gif", Description = "d", Status = 1 })).EnsureSuccessStatusCode();
            (await client.PostAsJsonAsync("/api/GIFs/Save", new { Title = "second", Teaser = "t", Img = "2.gif", Description = "d", Status = 1 })).EnsureSuccessStatusCode();

            JArray all = await Get(client, "/api/GIFs/Get");
            // Only the first two entries are compared: the rows just saved lead the list, newest
            // first.
            Assert.Equal(new[] { "second", "first" }, all.Select(g => (string)g["Title"]).Take(2));

            int id = (int)all.First(g => (string)g["Title"] == "first")["ID"];
            (await client.PostAsJsonAsync("/api/GIFs/Save", new { ID = id, Title = "changed", Teaser = "t2", Img = "3.gif", Description = "d2", Status = 0 })).EnsureSuccessStatusCode();

            // Single proves an ID filter yields exactly one row, and the fields show the update
            // replaced Title, Description and Status.
            JToken only = Assert.Single(await Get(client, "/api/GIFs/GetFilter?ID=" + id));
            Assert.Equal("changed", (string)only["Title"]);
            Assert.Equal("d2", (string)only["Description"]);
            Assert.Equal(0, (int)only["Status"]);
            // Without an ID, GetFilter returns as many rows as Get did; the update changed no
            // count.
            Assert.Equal(all.Count, (await Get(client, "/api/GIFs/GetFilter")).Count);
            // An ID with no row gives 404 instead of creating one.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/GIFs/Save", new { ID = -1, Title = "none" })).StatusCode);
        }

        [Fact]
        public async Task RSS_save_creates_and_updates_and_filters()
        {
            HttpClient client = App.Client();
            (await client.PostAsJsonAsync("/api/RSS/Save", new { Name = "feed", Description = "d", Image = "i.png", Status = 1 })).EnsureSuccessStatusCode();
            // Last picks the most recent row named feed in case the list holds more than one.
            int id = (int)(await Get(client, "/api/RSS/Get")).Last(r => (string)r["Name"] == "feed")["ID"];

            (await client.PostAsJsonAsync("/api/RSS/Save", new { ID = id, Name = "feed2", Description = "d2", Image = "j.png", Status = 0 })).EnsureSuccessStatusCode();

            JToken only = Assert.Single(await Get(client, "/api/RSS/GetFilter?ID=" + id));
            Assert.Equal("feed2", (string)only["Name"]);
            Assert.Equal("j.png", (string)only["Image"]);
        }
    }
}
