/*
 * Signs users in and posts to Home actions, checking the JSON replies and the database. It covers
 * which chats Draw_Chats lists, how messages are recorded and paged, preferences, language labels,
 * restart and clearing, and profile picture upload. Each test signs in its own user, so history
 * and settings don't mix across tests sharing the database.
 */
using Chat_Bot.Models;
using Newtonsoft.Json.Linq;
using Xunit;
using static Chat_Bot.Tests.AppFixture;

namespace Chat_Bot.Tests
{
    [Collection("app")]
    public class HomeTests
    {
        private readonly AppFixture App;

        public HomeTests(AppFixture app) => App = app;

        [Fact]
        public async Task Draw_Chats_follows_the_access_rules()
        {
            HttpClient client = await App.SignIn("list_user");
            // Global 2 is listed for the same location, 0 only with an access row, and 1
            // everywhere.
            T_Chats local = Chat("Local"), restricted = Chat("Restringido", 0), global = Chat("Global", 1);
            // Location 99 differs from the user's location 1, so this chat stays hidden even with
            // Global 2.
            T_Chats elsewhere = Add(new T_Chats { Department = "Otra planta", Description = "x", Location_ID = 99, Status = 1, Global = 2 });

            string chats = (string)(await Post(client, "/Home/Draw_Chats"))["pintar"];
            Assert.Contains("id=\"Chat_" + local.ID + "\"", chats);
            Assert.Contains("id=\"Chat_" + global.ID + "\"", chats);
            Assert.DoesNotContain("id=\"Chat_" + restricted.ID + "\"", chats);
            Assert.DoesNotContain("id=\"Chat_" + elsewhere.ID + "\"", chats);

            // A T_Chats_Access row for the user makes the restricted chat listed.
            Add(new T_Chats_Access { Chat_ID = restricted.ID, User_ID = User("list_user").ID });
            chats = (string)(await Post(client, "/Home/Draw_Chats"))["pintar"];
            Assert.Contains("onclick=\"openRightSide(" + restricted.ID + ")\"", chats);
        }

        [Fact]
        public async Task Message_records_and_Get_History_pages_older_messages()
        {
            HttpClient client = await App.SignIn("history_user");
            for (int i = 1; i <= 12; i++)
            {
                JObject message = await Post(client, "/Home/Message", "MESSAGE", "mensaje " + i, "CHAT", 1);
                Assert.Contains("mensaje " + i, (string)message["Pintar_msg"]);
            }
            // Home/Message records each text as a user row with Origin 1.
            Assert.Equal(12, Db(db => db.T_History.Count(u => u.User_ID == User("history_user").ID && u.Origin == 1)));

            // The first page holds messages 3 to 12, the newest ten. The "<" after each number
            // keeps "mensaje 1" from matching "mensaje 12".
            JObject chat = await Post(client, "/Home/Get_Chat", "ID", 1);
            Assert.Contains("mensaje 3<", (string)chat["MessageHistory"]);
            Assert.DoesNotContain("mensaje 2<", (string)chat["MessageHistory"]);
            Assert.Equal("<input id=\"Message\" class=\"InputElement\" type=\"text\">", (string)chat["Input"]);

            // ID_History from Get_Chat is the paging cursor, and the older page holds only what
            // came before it.
            JObject older = await Post(client, "/Home/Get_History", "ID", (string)chat["ID_History"]);
            Assert.Contains("mensaje 1<", (string)older["message"]);
            Assert.Contains("mensaje 2<", (string)older["message"]);
            Assert.DoesNotContain("mensaje 3<", (string)older["message"]);

            // The user's markup shows as text; a table answer keeps its table.
            Assert.Contains("&lt;b&gt;negrita", (string)(await Post(client, "/Home/Message", "MESSAGE", "<b>negrita</b>", "CHAT", 1))["Pintar_msg"]);
            // Get_Chat's history shows the same escaped text, so the escaping holds when the chat
            // is reloaded.
            Assert.Contains("&lt;b&gt;negrita", (string)(await Post(client, "/Home/Get_Chat", "ID", 1))["MessageHistory"]);
            // A table answer is kept as markup, and Table("&") carries its cell already encoded.
            Assert.Contains(Table("&"), (string)(await Post(client, "/Home/Message", "MESSAGE", Table("&"), "CHAT", 1))["Pintar_msg"]);
        }

        [Fact]
        public async Task Preferences_are_read_back()
        {
            HttpClient client = await App.SignIn("prefs_user");
            await Post(client, "/Home/Change_Theme", "Theme", "green");
            // The bool is sent as "True", and Load_dark answers with 1.
            await Post(client, "/Home/Change_Dark", "STATUS", true);
            await Post(client, "/Home/Change_Sound", "STATUS", true);
            Assert.Equal("green", (string)(await Post(client, "/Home/Draw_Chats"))["Theme"]);
            Assert.Equal(1, (int)(await Post(client, "/Home/Load_dark"))["Dark"]);
            Assert.Equal(1, (int)(await Post(client, "/Home/Load_sound"))["Sound"]);

            await Post(client, "/Home/Change_Sound", "STATUS", false);
            // Switching sound off reads back as 0.
            Assert.Equal(0, (int)(await Post(client, "/Home/Load_sound"))["Sound"]);
            // This is the name of the user's location 1 in the seed.
            Assert.Equal("Planta Monterrey", (string)(await Post(client, "/Home/Load_location"))["Location"]);
        }

        [Fact]
        public async Task Change_language_changes_the_labels()
        {
            HttpClient client = await App.SignIn("language_user");
            JObject languages = await Post(client, "/Home/Load_language");
            // Options come in this order, Spanish then English.
            Assert.Equal(new[] { "Español", "English" }, languages["Options"].Select(o => (string)o["Text"]));
            // New users have language 1, so the labels start in Spanish.
            Assert.Equal("Limpiar chat", (string)(await Post(client, "/Home/Load_traductions"))["Traducciones"]["Clear_Button_Message"]);

            await Post(client, "/Home/Change_language", "LANGUAGE", 2);
            JObject labels = (JObject)(await Post(client, "/Home/Load_traductions"))["Traducciones"];
            Assert.Equal("Clear chat", (string)labels["Clear_Button_Message"]);
            // All twelve label properties are filled in English.
            Assert.Equal(12, labels.Properties().Count(p => !string.IsNullOrEmpty((string)p.Value)));
            string menu = await Answer(client, 1, "Hola");
            // After the change, the settings menu's option values are in English too.
            Assert.All(new[] { "Bots", "Flows", "Access" }, name => Assert.Contains("<option value=\"" + name + "\">", menu));
        }

        [Fact]
        public async Task Restart_gives_the_hello_word_and_Clear_Records_empties_the_chat()
        {
            HttpClient client = await App.SignIn("restart_user");
            await Answer(client, 1, "hola", "Chats");
            // Restart returns the greeting for the page to send, and sending it shows the menu
            // again.
            string hello = (string)(await Post(client, "/Home/Restart_Chat"))["Message"];
            Assert.Equal("Hola", hello);
            Assert.Contains("<option value=\"Accesos\">", await Answer(client, 1, hello));

            await Post(client, "/Home/Clear_Records", "ID", 1);
            // The user only wrote in chat 1, so clearing it leaves no rows at all for the user.
            Assert.Equal(0, Db(db => db.T_History.Count(u => u.User_ID == User("restart_user").ID)));
        }

        [Fact]
        public async Task UploadPicture_stores_the_file_and_Load_Profile_names_it()
        {
            HttpClient client = await App.SignIn("picture_user");
            MultipartFormDataContent form = new MultipartFormDataContent();
            // The "../" in the file name is dropped, and the file lands directly in the user's
            // folder.
            form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "file", "../me.png");
            JObject upload = JObject.Parse(await (await client.PostAsync("/Home/UploadPicture", form)).Content.ReadAsStringAsync());
            Assert.Equal("success", (string)upload["result"]);

            int id = User("picture_user").ID;
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine("wwwroot", "users", id.ToString(), "me.png")));
            JObject profile = await Post(client, "/Home/Load_Profile");
            // The stored picture path is relative and uses backslashes.
            Assert.Equal("users\\" + id + "\\me.png", (string)profile["picture"]);
            Assert.Equal("picture_user", (string)profile["Display_Name"]);
        }
    }
}
