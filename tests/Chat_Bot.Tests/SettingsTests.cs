/*
 * Each test creates its own chats and flows through the fixture helpers, signs in a distinct user,
 * and then sends sequences of answers to chat 1. In each sequence a string picks a menu option or
 * fills the current form, and the database is checked afterwards. The conversation state carries
 * over between Answer calls, so the order of strings matters. As the later steps show, a "Si"
 * after a result continues the same operation from its choice of bot or its form.
 */
using System.Net.Http.Json;
using Chat_Bot.Models;
using Newtonsoft.Json.Linq;
using Xunit;
using static Chat_Bot.Tests.AppFixture;

namespace Chat_Bot.Tests
{
    // The settings bot (chat 1) walked through Home/Answer to its endpoints, as the seeded user's page does.
    [Collection("app")]
    public class SettingsTests
    {
        private readonly AppFixture App;

        public SettingsTests(AppFixture app) => App = app;

        [Fact]
        public async Task Chats_Create_makes_a_bot_once_per_name()
        {
            HttpClient client = await App.SignIn("chat_creator");
            // "Crear chat" answers with the input table.
            Assert.Contains("InputTable", await Answer(client, 1, "hola", "Chats", "Crear chat"));
            // The three cells are the name, area and description of the new bot.
            Assert.Contains("fue creado correctamente", await Answer(client, 1, Table("Bot Nuevo", "Calidad", "Atiende,calidad")));

            T_Chats chat = Db(db => db.T_Chats.Single(u => u.Department == "Bot Nuevo"));
            // A created bot gets location 1, status 1 and Global 0, so it is restricted.
            Assert.Equal(("Calidad", "Atiende,calidad", 1, 1, 0), (chat.Area, chat.Description, chat.Location_ID, chat.Status, chat.Global));

            // A row of one cell is an empty answer.
            Assert.Contains("ya fue creado", await Answer(client, 1, "Si", Table("Bot Nuevo", "Otra").Replace("</tbody>", "<tr><td>Q2</td></tr></tbody>")));
            // "Si" reopened the form, and the second table with the same name was refused, so only
            // one bot has that name.
            Assert.Equal(1, Db(db => db.T_Chats.Count(u => u.Department == "Bot Nuevo")));
        }

        [Fact]
        public async Task Chats_Update_changes_each_field_and_the_picture()
        {
            T_Chats chat = Chat("Bot Editar");
            HttpClient client = await App.SignIn("chat_editor");
            // After picking the bot and the field Departamento, the next answer is the new value.
            await Answer(client, 1, "hola", "Chats", "Editar chat", "Bot Editar", "Departamento");
            // The reply echoes the value encoded, while the database keeps it raw, as the check
            // further down shows.
            Assert.Contains("Departamento: Bot &lt;b&gt;Editado", await Answer(client, 1, "Bot <b>Editado</b>"));
            // Field and value alternate; Desactivado stores Status 0.
            await Answer(client, 1, "Area", "Area Nueva", "Descripcion", "Nueva descripcion", "Estatus", "Desactivado");
            // Choosing Foto asks for a file with the Files input.
            Assert.Contains("id=\"Files\"", await Answer(client, 1, "Foto"));

            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent("1"), "ID");
            ByteArrayContent picture = new ByteArrayContent(new byte[] { 7, 7 });
            // FileNameStar carries "../" and a quote. Only foto".png is kept, in the bot's own
            // folder.
            picture.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "files", FileNameStar = "../foto\".png" };
            form.Add(picture);
            // The upload's message is sent back as the answer, which sets the avatar.
            JObject upload = JObject.Parse(await (await client.PostAsync("/Home/Upload", form)).Content.ReadAsStringAsync());
            // The reply encodes the quote and joins folder and name with a backslash.
            Assert.Contains("/images/chats/" + chat.ID + "\\foto&quot;.png", await Answer(client, 1, (string)upload["message"]));

            chat = Db(db => db.T_Chats.Single(u => u.ID == chat.ID));
            Assert.Equal(("Bot <b>Editado</b>", "Area Nueva", "Nueva descripcion", 0, "foto\".png"), (chat.Department, chat.Area, chat.Description, chat.Status, chat.Avatar));
            Assert.Equal(new byte[] { 7, 7 }, File.ReadAllBytes(Path.Combine("wwwroot", "images", "chats", chat.ID.ToString(), "foto\".png")));

            // The endpoint itself keeps a sent file name inside the bot's folder.
            await App.Client().PostAsJsonAsync("/api/Chats/Update", new { Status = 7, Chat = 1, UserId = User("chat_editor").ID, UploadesFiles = new[] { new { FileName = "../../fuera.png", Content = new byte[] { 8 } } } });
            // Of ../../fuera.png only the bare name is kept, so the file is found in the bot's
            // folder.
            Assert.True(File.Exists(Path.Combine("wwwroot", "images", "chats", chat.ID.ToString(), "fuera.png")));
        }

        [Fact]
        public async Task Chats_Update_after_an_unknown_option_still_takes_the_next_option()
        {
            T_Chats chat = Chat("Bot Opciones");
            HttpClient client = await App.SignIn("chat_option_user");
            // An unknown field gives the invalid-option reply, but the conversation stays at the
            // field choice, so "Area" works next.
            Assert.Contains("No se ha elegido una opcion valida", await Answer(client, 1, "hola", "Chats", "Editar chat", "Bot Opciones", "Otra cosa"));
            await Answer(client, 1, "Area", "Area Correcta");

            chat = Db(db => db.T_Chats.Single(u => u.ID == chat.ID));
            // Department is untouched; only Area changed.
            Assert.Equal(("Bot Opciones", "Area Correcta"), (chat.Department, chat.Area));
        }

        [Fact]
        public async Task Chats_Delete_removes_the_bot_its_flows_logs_history_and_variables()
        {
            T_Chats chat = Chat("Bot Borrar");
            T_Flows flow = Flow(chat, "Flujo", 0, 1);
            // A log row, a history row and a variable are tied to the bot so the delete can be
            // checked across every table.
            Add(new T_Flows_Log { Flow_ID = flow.ID, Success = 1 });
            Add(new T_History { Area_ID = chat.ID, Origin = 1, Message = "x" });
            Add(new T_Variables { Chat_ID = chat.ID, Name = "FLOW_STEP", Value = "0" });
            HttpClient client = await App.SignIn("chat_remover");

            Assert.Contains("Se elimino correctamente", await Answer(client, 1, "hola", "Chats", "Eliminar chat", "Bot Borrar", "Si"));
            // All five counts are summed, so any leftover row fails the test.
            Assert.Equal(0, Db(db => db.T_Chats.Count(u => u.ID == chat.ID) + db.T_Flows.Count(u => u.Chat_ID == chat.ID)
                + db.T_Flows_Log.Count(u => u.Flow_ID == flow.ID) + db.T_History.Count(u => u.Area_ID == chat.ID) + db.T_Variables.Count(u => u.Chat_ID == chat.ID)));
        }

        [Fact]
        public async Task Flows_Create_makes_a_node_and_a_flow_inside_it_and_refuses_a_flow_without_endpoint()
        {
            T_Chats chat = Chat("Bot Flujos");
            HttpClient client = await App.SignIn("flow_creator");
            // The cells are name, type (Nodo or Flujo), endpoint, emoji, status, prefix, access
            // and language.
            Assert.Contains("Flujo generado correctamente", await Answer(client, 1, "hola", "Flujos", "Crear flujo", "Bot Flujos", "Crear flujo",
                Table("Nodo Uno", "Nodo", "", "&#x1F4C1;", "Activo", "Elige un flujo", "Local", "Español")));
            T_Flows node = Db(db => db.T_Flows.Single(u => u.Chat_ID == chat.ID));
            // A node is stored with Parent 0 and Category 0. Local maps to Global 2, and Español
            // to language 1.
            Assert.Equal((0, 0, "&#x1F4C1;", 1, "Elige un flujo", 2, 1), ((int)node.Parent, (int)node.Category, node.Emoji, (int)node.Status, node.Prefix, (int)node.Global, (int)node.Language_ID));

            // Creating from "Ver flujos del nodo" makes a child of that node.
            await Answer(client, 1, "Si", "Bot Flujos", "Ver flujos del nodo", "Nodo Uno", "Crear flujo",
                Table("Flujo Uno", "Flujo", "http://localhost/api/uno", "", "Activo", "Primero", "Local", "Español"));
            T_Flows flow = Db(db => db.T_Flows.Single(u => u.Chat_ID == chat.ID && u.Name == "Flujo Uno"));
            // A Flujo gets Category 1 with the node as its parent.
            Assert.Equal((node.ID, 1, "http://localhost/api/uno"), ((int)flow.Parent, (int)flow.Category, flow.Endpoint));

            Assert.Contains("debera contener la url del endpoint", await Answer(client, 1, "Si", "Bot Flujos", "Ver flujos del nodo", "Nodo Uno", "Crear flujo",
                Table("Flujo Dos", "Flujo", "", "", "Activo", "Segundo", "Local", "Español")));
            // A Flujo with an empty endpoint is refused and nothing is saved.
            Assert.Equal(0, Db(db => db.T_Flows.Count(u => u.Name == "Flujo Dos")));

            // The new bot's own menu lists the node, and choosing the node lists its flow.
            Assert.Contains("<option value=\"Nodo Uno\">", await Answer(client, chat.ID, "hola"));
            Assert.Contains("<option value=\"Flujo Uno\">", await Answer(client, chat.ID, "Nodo Uno"));
        }

        [Fact]
        public async Task Flows_Update_saves_the_edited_fields()
        {
            T_Chats chat = Chat("Bot Editar Flujos");
            T_Flows flow = Flow(chat, "Viejo", 0, 1, endpoint: "http://localhost/api/viejo");
            HttpClient client = await App.SignIn("flow_editor");
            string table = await Answer(client, 1, "hola", "Flujos", "Editar flujo", "Bot Editar Flujos", "Viejo", "Editar flujo");
            // The edit table is prefilled with the flow's current endpoint.
            Assert.Contains("value=\"http://localhost/api/viejo\"", table);

            Assert.Contains("Flujo actualizado correctamente", await Answer(client, 1,
                Table("Nuevo", "Flujo", "http://localhost/api/nuevo", "&#x2B50;", "Inactivo", "Otro prefijo", "Restringido", "English")));
            flow = Db(db => db.T_Flows.Single(u => u.ID == flow.ID));
            // Inactivo maps to Status 0, Restringido to Global 0, and English to language 2.
            Assert.Equal(("Nuevo", "http://localhost/api/nuevo", "&#x2B50;", 0, "Otro prefijo", 0, 2),
                (flow.Name, flow.Endpoint, flow.Emoji, (int)flow.Status, flow.Prefix, (int)flow.Global, (int)flow.Language_ID));
        }

        [Fact]
        public async Task Flows_Delete_refuses_a_flow_with_children_and_deletes_a_leaf()
        {
            T_Chats chat = Chat("Bot Borrar Flujos");
            T_Flows node = Flow(chat, "Nodo", 0, 0);
            Flow(chat, "Hoja", node.ID, 1);
            HttpClient client = await App.SignIn("flow_remover");

            // A node with a child is refused.
            Assert.Contains("No es posible eliminar", await Answer(client, 1, "hola", "Flujos", "Eliminar flujo", "Bot Borrar Flujos", "Nodo", "Eliminar flujo", "Si"));
            // The leaf under it is deleted.
            Assert.Contains("Flujo eliminado correctamente", await Answer(client, 1, "Si", "Bot Borrar Flujos", "Nodo", "Ver flujos del nodo", "Hoja", "Eliminar flujo", "Si"));
            // Only the node is left after both attempts.
            Assert.Equal(new[] { "Nodo" }, Db(db => db.T_Flows.Where(u => u.Chat_ID == chat.ID).Select(u => u.Name).ToArray()));
        }

        [Fact]
        public async Task Access_Create_gives_a_second_user_the_bot_and_its_flow_and_reports_unknown_users()
        {
            // The chat and both flows use Global 0, so they are reached only with access rows.
            T_Chats chat = Chat("Bot Privado", 0);
            T_Flows node = Flow(chat, "Nodo Privado", 0, 0, 0);
            T_Flows flow = Flow(chat, "Flujo Privado", node.ID, 1, 0);
            HttpClient second = await App.SignIn("second_user");
            Assert.DoesNotContain("Chat_" + chat.ID + "\"", (string)(await Post(second, "/Home/Draw_Chats"))["pintar"]);

            HttpClient client = await App.SignIn("access_giver");
            // Users are given one per line, with trailing spaces around second_user and blank
            // lines included.
            string body = await Answer(client, 1, "hola", "Accesos", "Dar acceso", "Bot Privado", "Nodo Privado", "Flujo Privado", "second_user \r\nnadie\r\n\r\n");
            Assert.Contains("Accesos generados correctamente", body);
            // The reply lists the unknown nadie, separated by <br> tags, before asking whether to
            // continue.
            Assert.Contains("<br>nadie<br><br><br>le gustaria", body);

            int id = User("second_user").ID;
            // The user gets access rows for both the node and the flow under it.
            Assert.Equal(new int?[] { node.ID, flow.ID }, Db(db => db.T_Flow_Access.Where(u => u.User_ID == id).OrderBy(u => u.Flow_ID).Select(u => u.Flow_ID).ToArray()));
            // The chat now shows in the second user's list, and the user can walk from the node to
            // the flow.
            Assert.Contains("Chat_" + chat.ID + "\"", (string)(await Post(second, "/Home/Draw_Chats"))["pintar"]);
            Assert.Contains("<option value=\"Nodo Privado\">", await Answer(second, chat.ID, "hola"));
            Assert.Contains("<option value=\"Flujo Privado\">", await Answer(second, chat.ID, "Nodo Privado"));
        }

        [Fact]
        public async Task Access_Delete_removes_the_flow_access()
        {
            T_Chats chat = Chat("Bot Sin Acceso", 0);
            T_Flows node = Flow(chat, "Nodo Q", 0, 0, 0);
            T_Flows flow = Flow(chat, "Flujo Q", node.ID, 1, 0);
            T_Flows sibling = Flow(chat, "Flujo R", node.ID, 1, 0);
            int id = User("third_user").ID;
            Add(new T_Flow_Access { Flow_ID = node.ID, User_ID = id });
            Add(new T_Flow_Access { Flow_ID = flow.ID, User_ID = id });
            Add(new T_Flow_Access { Flow_ID = sibling.ID, User_ID = id });
            HttpClient client = await App.SignIn("access_remover");

            // The node stays while the user keeps another flow under it.
            Assert.Contains("Accesos removidos correctamente", await Answer(client, 1, "hola", "Accesos", "Quitar acceso", "Bot Sin Acceso", "Nodo Q", "Flujo Q", "third_user"));
            // The access to Flujo Q is removed, while the node and the sibling remain.
            Assert.Equal(new int?[] { node.ID, sibling.ID }, Db(db => db.T_Flow_Access.Where(u => u.User_ID == id).OrderBy(u => u.Flow_ID).Select(u => u.Flow_ID).ToArray()));
            await Answer(client, 1, "Si", "Bot Sin Acceso", "Nodo Q", "Flujo R", "third_user");
            // Removing the last flow under the node also removes the node's access row.
            Assert.Equal(0, Db(db => db.T_Flow_Access.Count(u => u.User_ID == id)));
        }
    }
}
