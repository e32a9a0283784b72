/*
 * Checks Home/Answer end to end. The settings bot's first reply is a menu saved as one bot row and
 * restored by Get_Chat. A flow whose endpoint is a local minimal API comes back with rendered
 * text, a downloadable file and an input table, and is logged as a success; a failing endpoint's
 * body reaches the user.
 */
using System.Net;
using System.Text.RegularExpressions;
using Chat_Bot.Classes.Home;
using Chat_Bot.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Chat_Bot.Tests.AppFixture;

namespace Chat_Bot.Tests
{
    [Collection("app")]
    public class AnswerTests
    {
        private readonly AppFixture App;

        public AnswerTests(AppFixture app) => App = app;

        [Fact]
        public async Task Step_0_menu_is_recorded_and_restored_by_Get_Chat()
        {
            HttpClient client = await App.SignIn("menu_user");
            // Chat 1 is the seeded settings bot, and "hola" brings up its option menu.
            string body = await Answer(client, 1, "hola");
            Assert.Contains("estas son las opciones disponibles", body);
            Assert.Contains("<option value=\"Chats\">", body);

            // The menu answer is a single element, so this new user has exactly one history row,
            // and it is a bot row.
            T_History row = Assert.Single(Db(db => db.T_History.Where(u => u.User_ID == User("menu_user").ID).ToList()));
            Assert.Equal(2, row.Origin);

            // Get_Chat returns the saved bubble in MessageHistory and, from the same row, the
            // select as Input.
            JObject chat = await Post(client, "/Home/Get_Chat", "ID", 1);
            Assert.Contains("Hola menu_user, estas son las opciones disponibles", (string)chat["MessageHistory"]);
            Assert.StartsWith("<select id=\"Message\"", (string)chat["Input"]);
            Assert.Contains("<option value=\"Accesos\">", (string)chat["Input"]);
            // Text that matches no option gives the not-found reply.
            Assert.Contains("No encontre una respuesta", await Answer(client, 1, "ninguna"));
        }

        [Fact]
        public async Task Endpoint_file_and_table_are_rendered_downloaded_and_logged_and_errors_shown()
        {
            byte[] content = System.Text.Encoding.UTF8.GetBytes("contenido del reporte");
            // The canned flow reply holds one element with text and a file. Its two-row InputList
            // has a text input in the first row and, in the second, a select whose only option is
            // preselected.
            var reply = new Api_Flow_Response
            {
                Response = new List<ResponseElement> { new ResponseElement { Text = "Tu reporte", File = new ResponseElement.FileElement { FileName = "reporte.txt", Content = content } } },
                Question = new QuestionElement
                {
                    InputList = new QuestionElement.InputListElement
                    {
                        QuestionHeader = "Dato",
                        AnswerHeader = "Valor",
                        InputsListValues = new List<QuestionElement.InputListValues>
                        {
                            new QuestionElement.InputListValues { Question = "Uno", Response = new QuestionElement.InputListValuesResponse { Input = new QuestionElement.InputListValuesResponseInput { Value = "1" } } },
                            new QuestionElement.InputListValues { Question = "Dos", Response = new QuestionElement.InputListValuesResponse { Select = new QuestionElement.InputListValuesResponseSelect { Options = new List<QuestionElement.InputListValuesResponseSelectOptions> { new QuestionElement.InputListValuesResponseSelectOptions { Value = "A", Selected = true } } } } }
                        }
                    }
                },
                Status = 1,
                Success = 1
            };
            // Port 0 lets the system choose a free port. The address the test calls is read from
            // Urls once the server has started.
            WebApplication endpoint = WebApplication.Create();
            endpoint.Urls.Add("http://127.0.0.1:0");
            endpoint.MapPost("/file", () => Results.Content(JsonConvert.SerializeObject(reply), "application/json"));
            // /fail answers 500 with a plain-text body, so the test can check that the body
            // reaches the user.
            endpoint.MapPost("/fail", () => Results.Content("el servicio fallo", statusCode: 500));
            await endpoint.StartAsync();
            string url = endpoint.Urls.First();

            T_Chats chat = Chat("Reportes");
            // Both flows are top-level leaves (parent 0, category 1) of a new chat, reached by
            // naming them after "hola".
            T_Flows flow = Flow(chat, "Descargar", 0, 1, endpoint: url + "/file");
            Flow(chat, "Fallar", 0, 1, endpoint: url + "/fail");
            HttpClient client = await App.SignIn("file_user");

            string body = await Answer(client, chat.ID, "hola", "Descargar");
            Assert.Contains("Tu reporte", body);
            // One <tr><td> per InputList row, so two.
            Assert.Equal(2, Regex.Matches(body, "<tr><td>").Count);
            Assert.Contains("<option value=\"A\" selected>", body);
            // Single also proves the run wrote exactly one log row for the flow.
            Assert.Equal(1, Db(db => db.T_Flows_Log.Single(u => u.Flow_ID == flow.ID).Success));

            // The href is read from the HTML, so &amp; must be decoded before it is used as a URL.
            string link = WebUtility.HtmlDecode(Regex.Match(body, "href=\"(/Home/Dwnload[^\"]+)\"").Groups[1].Value);
            Assert.Equal(content, await client.GetByteArrayAsync(link));
            // A Route that climbs out of the download folder gets 404 instead of the file.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/Home/Dwnload?Route=..%2FChat_Bot.dll&CHAT=" + chat.ID + "&filename=x")).StatusCode);

            body = await Answer(client, chat.ID, "hola", "Fallar");
            Assert.Contains("el servicio fallo", body);
            // The endpoint is stopped only at the end because both flows call it.
            await endpoint.StopAsync();
        }
    }
}
