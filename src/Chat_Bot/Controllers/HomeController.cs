/*
 * Serves the chat page's POST endpoints (plus one file download): each action finds the signed-in
 * user by User.Identity.Name through one DataDBContext, reads or updates user, chat, history,
 * translation and variable rows, and returns JSON or ready-made HTML fragments. The bot
 * conversation runs through Answer, a state machine whose position is kept in three T_Variables
 * rows per user and chat (FLOW_STEP, FLOW_STEP_VALUE, FLOW_SUBSTEP_VALUE), so it carries over
 * between requests. Menu levels are T_Flows rows linked by Parent, and a flow of category 1 posts
 * the selecting message and later ones, with any files saved by Upload, to that flow's Endpoint.
 * Message stores and echoes the user's own text, while Get_Chat and Get_History read stored
 * history back ten records at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Chat_Bot.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Chat_Bot.Classes.Home;
using System.Xml;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net;
using System.Text.RegularExpressions;
using static Chat_Bot.Classes.Home.Api_Flow_Body;
using static Chat_Bot.Classes.Home.QuestionElement;

namespace Chat_Bot.Controllers
{
    public class HomeController : Controller
    {
        private readonly ILogger<HomeController> _logger;


        /// <summary>
        /// One context per controller instance, created directly rather than injected. ASP.NET Core
        /// creates a controller for each request, so every action starts with an empty change
        /// tracker. Each SaveChanges call writes whatever entities that action has loaded and
        /// changed so far.
        /// </summary>
        DataDBContext db = new DataDBContext();

        public HomeController(ILogger<HomeController> logger)
        {
            _logger = logger;
        }

        // The user's own message shows as text: only the tags of a table answer and the <br> of the uploaded names stay markup.
        private static string User_Message(string Message) => Regex.Replace(Message ?? "", "</?(table|tbody|tr|td|br)>|<|>", m => m.Length > 1 ? m.Value : WebUtility.HtmlEncode(m.Value));


        /// <summary>
        /// Returns the default view with no model and reads no data.
        /// </summary>
        [Authorize]
        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Stores one user message and returns the HTML bubble that echoes it. The bot's reply is
        /// built separately by Answer. The JSON carries the bubble as Pintar_msg, the localized
        /// loading text, Origin 1 and the random element id.
        /// </summary>
        [HttpPost]
        public IActionResult Message(string MESSAGE, int CHAT)
        {
            try
            {

                string Preview_Image = "";
                // Every action resolves the current user this way. If no T_Users row matches the
                // name, User_Name is null, the first member access throws, and the catch returns
                // the error result.
                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

                // A null or empty Picture falls back to the stock avatar. Otherwise the path
                // points at the file UploadPicture stored in the user's folder under users, using
                // backslash separators.
                if (string.IsNullOrEmpty(User_Name.Picture))
                {
                    Preview_Image = "images\\avatars\\Flork_03.png";
                }
                else
                {
                    Preview_Image = "users\\"+User_Name.ID+"\\"+User_Name.Picture;
                }



                // The LOADING_MESSAGE translation must exist for the user's language; a missing
                // row makes .Value throw.
                string Loading = db.T_Translations.Where(u => u.Parameter == "LOADING_MESSAGE" && u.Language_ID == User_Name.Language_ID).FirstOrDefault().Value;

                var Chat = db.T_Chats.Where(u => u.ID == CHAT).FirstOrDefault();

                // One timestamp serves both the displayed relative date and the stored
                // Date_Record, so the echoed bubble and the later history view agree.
                DateTime dt = DateTime.Now;

                // TraductionDates loads the date words for the user's language once, and
                // GetRelativeDateTimeString formats the timestamp with them.
                HistoryDates.DatesValues Translation = HistoryDates.TraductionDates(db, User_Name.Language_ID);

                string Date_String = HistoryDates.GetRelativeDateTimeString(dt, Translation);

                // A fresh GUID becomes the bubble's element id and is returned as ID_RAND, so the
                // caller can find this exact bubble in the page.
                string ID_RAND = Guid.NewGuid().ToString();

                // User_Message HTML-encodes a lone < or > but keeps a whole bare tag such as <td>
                // or </tr>. So "2 < 3" shows as text while a table answer still renders. A tag
                // with attributes, like <td class="x">, does not match the tag pattern, so its
                // brackets are encoded.
                string MSG = "<div id=\"" + ID_RAND + "\" class=\"chat-msg owner\"><div class=\"chat-msg-profile\"><img class=\"chat-msg-img\" src=\"" + Preview_Image + "\" alt=\"\" /><div class=\"chat-msg-date\">" + Date_String + "</div></div><div class=\"chat-msg-content\"><div class=\"chat-msg-text\">" + User_Message(MESSAGE) + "</div></div></div>";

                /////////////////////////////////////////////////////////////////////////////////////////////
                db.T_History.Add(new T_History
                {
                    Area_ID = CHAT,
                    Date_Record = dt,
                    Message = MESSAGE,
                    Origin = 1,
                    User_ID = User_Name.ID,
                });

                // The raw, unencoded text is stored with Origin 1, which Get_Chat and Get_History
                // draw as the user's own bubble. Encoding happens only at display time through
                // User_Message, so the stored message keeps exactly what was sent.
                db.SaveChanges();
                //////////////////////////////////////////////////////////////////////////////////////////////

                return Json(new { 
                    result = "success", 
                    message = "OK", 
                    Pintar_msg = MSG,
                    Loading= Loading,
                    Origin = 1,
                    ID_RAND=ID_RAND
                });
            }
            catch (Exception ex)
            {

                // Failures return result "error" with the full exception text rather than an HTTP
                // error status, as every JSON action here does.
                return Json(new { result = "error", Message = ex.ToString() });
            }
        }

        /// <summary>
        /// Builds the bot's reply to one message as an HTML fragment from InputTypes.HtmlInput,
        /// moving a per-user, per-chat state machine forward. FLOW_STEP picks the phase: 0 draws
        /// the menu for the level in FLOW_STEP_VALUE, 1 moves up or down the T_Flows tree by flow
        /// name, and 2 forwards the message to the current flow's endpoint. Success answers 200
        /// with the HTML; any exception answers 500 with its message.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Answer(string MESSAGE, int CHAT)
        {
            // Api_Response is filled differently in each branch (menu, no-match notice, endpoint
            // error or endpoint reply), and each rendering branch hands it to HtmlInput.
            Api_Flow_Response Api_Response = new Api_Flow_Response();

            try
            {
                // The caller's address is used only in phase 2, where it goes to the endpoint as
                // RemoteIp; it is read here, before any branching.
                string RemoteIp = HttpContext.Request.HttpContext.Connection.RemoteIpAddress.ToString();

                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

                // Country is the user's own location. The access filters compare its ID with the
                // chat's Location_ID.
                T_Locations Country = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                T_Chats Chat = db.T_Chats.Where(u => u.ID == CHAT).FirstOrDefault();

                string Pintar_msg = "";
                decimal? Language = 0;
                string Variables_FLOW_Response = "";


                string Hello = "";
                string Return_Menu = "";
                string Message_No_Found = "";
                string Message_Hello = "";
                string Message_Welcome = "";
                string Message_Select = "";

                // The six translations below are read for the user's language, and each must
                // exist. HELLO is the reset word, RETURN_MESSAGE the go-back option,
                // GENERAL_EMPTY_RESPONSE the no-match reply, HELLO_INPUT the input placeholder,
                // WELCOME_MESSAGE the greeting with a $Name$ slot, and SELECT_OPTIONS the select
                // prompt.
                Hello = db.T_Translations.Where(u => u.Parameter == "HELLO_INPUT" && u.Language_ID == User_Name.Language_ID).FirstOrDefault().Value;

                Return_Menu = db.T_Translations.Where(u => u.Parameter == "RETURN_MESSAGE" && u.Language_ID == User_Name.Language_ID).FirstOrDefault().Value;

                Message_No_Found = db.T_Translations.Where(u => u.Parameter == "GENERAL_EMPTY_RESPONSE" && u.Language_ID == User_Name.Language_ID).FirstOrDefault().Value;

                Message_Hello = db.T_Translations.Where(u => u.Parameter == "HELLO" && u.Language_ID == User_Name.Language_ID).FirstOrDefault().Value;

                Message_Welcome = db.T_Translations.Where(u => u.Parameter == "WELCOME_MESSAGE" && u.Language_ID == User_Name.Language_ID).FirstOrDefault().Value;

                Message_Select = db.T_Translations.Where(u => u.Parameter == "SELECT_OPTIONS" && u.Language_ID == User_Name.Language_ID).FirstOrDefault().Value;


                // The language sent to HtmlInput is the Language_ID of the user's location, not
                // the user's own Language_ID that picks the translations and flows.
                Language = Country.Language_ID;

                string LoadingMessage = db.T_Translations.Where(u => u.Parameter == "STATUS_LABEL" && u.Language_ID == User_Name.Language_ID).FirstOrDefault().Value;

                // ICON_SELECT must exist; its Value is passed to every HtmlInput call in this
                // method.
                T_Parameters Icon = db.T_Parameters.Where(u => u.Name == "ICON_SELECT").FirstOrDefault();

                var FLOW_STEP = db.T_Variables.Where(u => u.User_ID == User_Name.ID && u.Name == "FLOW_STEP" && u.Chat_ID == CHAT).FirstOrDefault();


                // The three state rows are keyed by user, chat and name. A missing one is created
                // with "0" and saved, then queried again, so later assignments change the stored
                // row and are written by the next SaveChanges.
                if (FLOW_STEP == null)
                {
                    db.T_Variables.Add(new T_Variables
                    {
                        Name = "FLOW_STEP",
                        User_ID = User_Name.ID,
                        Value = "0",
                        Chat_ID = CHAT
                    });
                    db.SaveChanges();
                    FLOW_STEP = db.T_Variables.Where(u => u.User_ID == User_Name.ID && u.Name == "FLOW_STEP" && u.Chat_ID == CHAT).FirstOrDefault();
                }
                // FLOW_SUBSTEP_VALUE is not read by the menu phases. Phase 2 sends it to the
                // endpoint as Status and replaces it with the Status the endpoint returns.
                var FLOW_SUBSTEP_VALUE = db.T_Variables.Where(u => u.User_ID == User_Name.ID && u.Name == "FLOW_SUBSTEP_VALUE" && u.Chat_ID == CHAT).FirstOrDefault();
                if (FLOW_SUBSTEP_VALUE == null)
                {

                    db.T_Variables.Add(new T_Variables
                    {
                        Name = "FLOW_SUBSTEP_VALUE",
                        User_ID = User_Name.ID,
                        Value = "0",
                        Chat_ID = CHAT
                    });
                    db.SaveChanges();
                    FLOW_SUBSTEP_VALUE = db.T_Variables.Where(u => u.User_ID == User_Name.ID && u.Name == "FLOW_SUBSTEP_VALUE" && u.Chat_ID == CHAT).FirstOrDefault();
                }
                // FLOW_STEP_VALUE holds a T_Flows ID. In phases 0 and 1 it is the parent whose
                // children are on screen, and in phase 2 it is the selected category-1 flow; 0
                // means the top of the tree.
                var FLOW_STEP_VALUE = db.T_Variables.Where(u => u.User_ID == User_Name.ID && u.Name == "FLOW_STEP_VALUE" && u.Chat_ID == CHAT).FirstOrDefault();
                if (FLOW_STEP_VALUE == null)
                {
                    db.T_Variables.Add(new T_Variables
                    {
                        Name = "FLOW_STEP_VALUE",
                        User_ID = User_Name.ID,
                        Value = "0",
                        Chat_ID = CHAT
                    });
                    db.SaveChanges();
                    FLOW_STEP_VALUE = db.T_Variables.Where(u => u.User_ID == User_Name.ID && u.Name == "FLOW_STEP_VALUE" && u.Chat_ID == CHAT).FirstOrDefault();
                }

                //////////////////////////////////////////////////////////////////////////////////////////////////
                //////////////////////////////////////////////////////////////////////////////////////////////////
                //////////////////////////////////////////////////////////////////////////////////////////////////
                if (MESSAGE.ToLower() == Message_Hello.ToLower())
                {
                    // Sending the HELLO word, in any letter case, returns to the top menu. All
                    // three variables go back to "0" before the phase checks below, so phase 0
                    // runs in this same request.
                    FLOW_STEP_VALUE.Value = "0";
                    FLOW_STEP.Value = "0";
                    FLOW_SUBSTEP_VALUE.Value = "0";
                    db.SaveChanges();
                }


                //////////////////////////////////////////////////////////////////////////////////////////////////
                //////////////////////////////////////////////////////////////////////////////////////////////////
                //////////////////////////////////////////////////////////////////////////////////////////////////
                //////////////////////////////////////////////////////////////////////////////////////////////////
                //////////////////////////////////////////////////////////////////////////////////////////////////
                //////////////////////////////////////////////////////////////////////////////////////////////////
                //////////////////////////////////////////////////////////////////////////////////////////////////
                if (FLOW_STEP.Value == "0")
                {
                    //Pintar Los menu


                    int Flow_ID = Convert.ToInt32(FLOW_STEP_VALUE.Value);

                    // Phase 0 lists the active flows of this chat in the user's language whose
                    // Parent is the current level. On first contact or after a reset, that level
                    // is 0.
                    List<T_Flows> Table_Flows = db.T_Flows.Where(u => u.Chat_ID == CHAT && u.Parent == Flow_ID && u.Status == 1 && u.Language_ID == User_Name.Language_ID).ToList();

                    // Each kept flow becomes one option, with the flow's Name as its value and its
                    // Emoji as freeText. Phase 1 matches the user's choice back by Name.
                    var Select = new Chat_Bot.Classes.Home.QuestionElement.SelectElement
                    {

                        Options = new List<Chat_Bot.Classes.Home.QuestionElement.SelectOptions>()
                    };

                    foreach (T_Flows Flow in Table_Flows){

                        // Together the four checks below hide a Global 0 flow unless the user has
                        // a T_Flow_Access row for it. They hide a Global 2 flow whenever the
                        // user's location differs from the chat's, with or without access, and let
                        // any other Global value through. For example, Global 2 with matching
                        // locations shows even without access, while Global 0 with matching
                        // locations still needs the access row.
                        var Access = db.T_Flow_Access.Where(u =>u.User_ID == User_Name.ID && u.Flow_ID == Flow.ID ).FirstOrDefault();

                        if(Access == null && Flow.Global==0 && Country.ID!=Chat.Location_ID)
                        {
                            continue;
                        }
                        if (Access == null && Flow.Global == 2 && Country.ID != Chat.Location_ID)
                        {
                            continue;
                        }
                        if (Access != null && Flow.Global == 2 && Country.ID != Chat.Location_ID)
                        {
                            continue;
                        }
                        if(Access == null && Flow.Global == 0 && Country.ID == Chat.Location_ID)
                        {
                            continue;
                        }





                        Select.Options.Add(new Chat_Bot.Classes.Home.QuestionElement.SelectOptions
                        {
                            Value = Flow.Name,
                            freeText = Flow.Emoji
                        });

                        
                    }
          
                    // Default carries the SELECT_OPTIONS prompt for the select.
                    Select.Default = Message_Select;

                    Api_Response.Question = new Chat_Bot.Classes.Home.QuestionElement
                    {
                        Select = Select
                    };

                    // Every $Name$ in the welcome text is replaced by the user's Display_Name, so
                    // "Hi $Name$" becomes "Hi " followed by that name.
                    string welcome_replace_message = Message_Welcome.Replace("$Name$", User_Name.Display_Name);

                    Api_Response.Response = new List<ResponseElement>
                    {
                        new ResponseElement {Text =  welcome_replace_message}
                    };
                    

                    // The path argument is empty here; only the successful phase 2 reply passes a
                    // folder path.
                    Pintar_msg = Chat_Bot.Classes.Home.InputTypes.HtmlInput(db, Api_Response, Icon.Value, "", CHAT, User_Name.ID, Language, LoadingMessage);


                    // Saving step 1 after rendering means the next message is read as a choice
                    // from this menu.
                    FLOW_STEP.Value = "1";
                    db.SaveChanges();

                    return Ok(Pintar_msg);

                }

                //////////////////////////////////////////////////////////////////////////////////////////////////
                //////////////////////////////////////////////////////////////////////////////////////////////////
                //////////////////////////////////////////////////////////////////////////////////////////////////
                if (FLOW_STEP.Value == "1")
                {

                    // The go-back option must match exactly, letter case included, unlike the
                    // HELLO check. It moves one level up instead of down.
                    if (MESSAGE == Return_Menu)
                    {
                        int Flow_ID = Convert.ToInt32(FLOW_STEP_VALUE.Value);

                        // Flow_Actual is the flow whose children are on screen. The new menu is
                        // that flow and its siblings (the children of its Parent), with
                        // Flow_Actual's Prefix as the reply. Example: viewing the children of flow
                        // 12, whose Parent is 5, going back lists the children of 5 and stores 5.
                        // If no active flow matches, Flow_Actual is null and reading Parent
                        // throws, giving 500.
                        T_Flows Flow_Actual = db.T_Flows.Where(u => u.Chat_ID == CHAT && u.ID == Flow_ID && u.Status == 1 && u.Language_ID == User_Name.Language_ID).FirstOrDefault();

                        int Parent = Convert.ToInt32(Flow_Actual.Parent);

                        List<T_Flows> Table_Flows = db.T_Flows.Where(u => u.Chat_ID == CHAT && u.Parent == Parent && u.Status == 1 && u.Language_ID == User_Name.Language_ID).ToList();


                        var Select = new Chat_Bot.Classes.Home.QuestionElement.SelectElement
                        {
                            Options = new List<Chat_Bot.Classes.Home.QuestionElement.SelectOptions>()
                        };

                        foreach (T_Flows Flow in Table_Flows)
                        {

                            var Access = db.T_Flow_Access.Where(u => u.User_ID == User_Name.ID && u.Flow_ID == Flow.ID).FirstOrDefault();

                            // Same visibility filter as the top menu: Global 0 needs an access
                            // row, and Global 2 needs matching locations.
                            if (Access == null && Flow.Global == 0 && Country.ID != Chat.Location_ID)
                            {
                                continue;
                            }
                            if (Access == null && Flow.Global == 2  && Country.ID != Chat.Location_ID)
                            {
                                continue;
                            }
                            if (Access != null && Flow.Global == 2 && Country.ID != Chat.Location_ID)
                            {
                                continue;
                            }

                            if (Access == null && Flow.Global == 0 && Country.ID == Chat.Location_ID)
                            {
                                continue;
                            }


                            Select.Options.Add(new Chat_Bot.Classes.Home.QuestionElement.SelectOptions
                            {
                                Value = Flow.Name,
                                freeText = Flow.Emoji
                            });
                        }

                        // A return option is offered only while the new level is below the top,
                        // that is when Parent is not 0. Its freeText is a fixed HTML entity icon.
                        if (Flow_Actual.Parent != 0)
                        {
                            Select.Options.Add(new Chat_Bot.Classes.Home.QuestionElement.SelectOptions
                            {
                                Value = Return_Menu,
                                freeText = "&#x21A9;&#xFE0F;"
                            });
                        }

                        Select.Default = Message_Select;

                        Api_Response.Question = new Chat_Bot.Classes.Home.QuestionElement
                        {
                            Select = Select
                        };



                        Api_Response.Response = new List<ResponseElement>
                    {
                        new ResponseElement {Text = Flow_Actual.Prefix}
                    };

                        Pintar_msg = Chat_Bot.Classes.Home.InputTypes.HtmlInput(db, Api_Response, Icon.Value, "", CHAT, User_Name.ID, Language, LoadingMessage);
                        // FLOW_STEP stays 1, so the next message is matched against the parent
                        // level now stored.
                        FLOW_STEP_VALUE.Value = Convert.ToString(Flow_Actual.Parent);
                        db.SaveChanges();

                        return Ok(Pintar_msg);

                    }
                    else
                    {
                        // Any other text is compared, ignoring case, with the names of the active
                        // children of the current level, so typing a name works as well as picking
                        // it. Only the first match is used.
                        int Parent_ID = Convert.ToInt32(FLOW_STEP_VALUE.Value);
                        T_Flows Coincidencia = db.T_Flows.Where(u => u.Name.ToLower() == MESSAGE.ToLower() && u.Chat_ID == CHAT && u.Parent == Parent_ID && u.Status == 1 && u.Language_ID == User_Name.Language_ID).FirstOrDefault();
                        // With no match, all three variables stay unchanged, so the same level
                        // still applies to the next message. The reply is the
                        // GENERAL_EMPTY_RESPONSE text with a free-text input whose placeholder is
                        // HELLO_INPUT.
                        if (Coincidencia == null)
                        {
                            Api_Response.Response = new List<ResponseElement> { new ResponseElement { Text = Message_No_Found } };
                            Api_Response.Question = new Chat_Bot.Classes.Home.QuestionElement { Input = new QuestionElement.InputElement { Placeholder = Hello } };
                            return Ok(Chat_Bot.Classes.Home.InputTypes.HtmlInput(db, Api_Response, Icon.Value, "", CHAT, User_Name.ID, Language, LoadingMessage));
                        }
                        
                        Variables_FLOW_Response = Coincidencia.Prefix;

                        // Category 1 marks a flow served by its Endpoint. The phase becomes 2 and
                        // FLOW_STEP_VALUE becomes the flow's ID. Nothing returns here, so
                        // execution falls into the phase 2 block below in this same request, and
                        // the flow's name as typed goes out as the first message.
                        if (Coincidencia.Category == 1)
                        {
                            
                            FLOW_STEP.Value = "2";
                            // The query returns the entity the context already tracks, so this
                            // assignment and the FLOW_STEP change go out in the same SaveChanges.
                            FLOW_STEP_VALUE = db.T_Variables.Where(u => u.User_ID == User_Name.ID && u.Name == "FLOW_STEP_VALUE" && u.Chat_ID == CHAT).FirstOrDefault();
                            FLOW_STEP_VALUE.Value = Convert.ToString(Coincidencia.ID);
                            db.SaveChanges();


                        }
                        else
                        {

                            // Any other category is a submenu. Its active children are listed
                            // through the same access filter, and a return option is always added
                            // because this level is below the top. The chosen flow's Prefix is the
                            // reply text.
                            int Flow_ID = Coincidencia.ID;

                            List<T_Flows> Table_Flows = db.T_Flows.Where(u => u.Chat_ID == CHAT && u.Parent == Flow_ID && u.Status == 1 && u.Language_ID == User_Name.Language_ID).ToList();


                            var Select = new Chat_Bot.Classes.Home.QuestionElement.SelectElement
                            {
                                Options = new List<Chat_Bot.Classes.Home.QuestionElement.SelectOptions>()
                            };

                            foreach (T_Flows Flow in Table_Flows)
                            {

                                var Access = db.T_Flow_Access.Where(u => u.User_ID == User_Name.ID && u.Flow_ID == Flow.ID).FirstOrDefault();

                                // Same visibility filter as the other two menus.
                                if (Access == null && Flow.Global == 0 && Country.ID != Chat.Location_ID)
                                {
                                    continue;
                                }

                                if (Access == null && Flow.Global == 2 && Country.ID != Chat.Location_ID)
                                {
                                    continue;
                                }

                                if(Access != null && Flow.Global == 2 && Country.ID != Chat.Location_ID)
                                {
                                    continue;
                                }

                                if (Access == null && Flow.Global == 0 && Country.ID == Chat.Location_ID)
                                {
                                    continue;
                                }



                                Select.Options.Add(new Chat_Bot.Classes.Home.QuestionElement.SelectOptions
                                {
                                    Value = Flow.Name,
                                    freeText = Flow.Emoji
                                });



                            }

                            Select.Options.Add(new Chat_Bot.Classes.Home.QuestionElement.SelectOptions
                            {
                                Value = Return_Menu,
                                freeText = "&#x21A9;&#xFE0F;"
                            });

                            Select.Default = Message_Select;

                            Api_Response.Question = new Chat_Bot.Classes.Home.QuestionElement
                            {
                                Select = Select
                            };

                            Api_Response.Response = new List<ResponseElement>
                    {
                        new ResponseElement {Text = Variables_FLOW_Response}
                    };

                            Pintar_msg = Chat_Bot.Classes.Home.InputTypes.HtmlInput(db, Api_Response, Icon.Value, "", CHAT, User_Name.ID, Language, LoadingMessage);
                            // FLOW_STEP stays 1 and the level moves down to the chosen flow, so
                            // the next typed name is matched among its children.
                            FLOW_STEP_VALUE.Value = Convert.ToString(Coincidencia.ID);
                            db.SaveChanges();


                            return Ok(Pintar_msg);

                        }
                    }

                }

                /////////////////////////////////////////////////////////////////////////////////////////////
                /////////////////////////////////////////////////////////////////////////////////////////////
                //////////Aca nos enviaran hacia personalizado
                if (FLOW_STEP.Value == "2")
                {

                    // Phase 2: FLOW_STEP_VALUE names the flow whose Endpoint gets the message. The
                    // lookup uses only ID, active status and the user's language. If no row
                    // matches, Flow is null and the next line throws, giving 500.
                    int Flow_ID = Convert.ToInt32(FLOW_STEP_VALUE.Value);


                    T_Flows Flow = db.T_Flows.Where(u => u.ID == Flow_ID && u.Status == 1 && u.Language_ID == User_Name.Language_ID).FirstOrDefault();
                    

                    // Files for this exchange are read from wwwroot/upload, then the user's
                    // location, chat, flow ID and username. This is the folder Upload writes to
                    // while FLOW_STEP_VALUE holds this flow's ID. The folder is created when
                    // absent, so GetFiles below has a directory to list.
                    string linkPath = Path.Combine("wwwroot", "upload", User_Name.Location_ID.ToString(), CHAT.ToString(), Flow.ID.ToString(), User_Name.Username);

                    // Si la carpeta no existe la creamos
                    if (!Directory.Exists(linkPath))
                    {
                        Directory.CreateDirectory(linkPath);
                    }

                    // Haciendo la petición post ->

                    var uploads = new List<UploadedFile>();


                    // Obtener todos los archivos en la carpeta especificada
                    string[] filePaths = Directory.GetFiles(linkPath);

                    // Leer cada archivo y convertirlo a un byte
                    foreach (var filePath in filePaths)
                    {
                        // Each file is read whole into memory and sent with its name. This method
                        // leaves the files in place, so they are sent again with each later
                        // message to this flow until the next Upload empties the folder.
                        FileInfo fileInfo = new FileInfo(filePath);
                        uploads.Add(new UploadedFile
                        {
                            FileName = fileInfo.Name,
                            Content = System.IO.File.ReadAllBytes(fileInfo.FullName)
                        });
                    }

                    using var clientHandler = new HttpClientHandler();

                    // Handler and client are disposed when the method returns. The 1200-second
                    // timeout bounds PostAsync; if it runs out, the resulting exception answers
                    // 500.
                    using var client = new HttpClient(clientHandler);

                    // Configurar el tiempo máximo de espera
                    client.Timeout = TimeSpan.FromSeconds(1200); // 1200 segundos

                    // Status is the FLOW_SUBSTEP_VALUE row again, looked up by Chat.ID, which
                    // equals CHAT. Its number goes to the endpoint as Status.
                    var Status = db.T_Variables.Where(u => u.User_ID == User_Name.ID && u.Name == "FLOW_SUBSTEP_VALUE" && u.Chat_ID == Chat.ID).FirstOrDefault();

                    // Creamos nuestro Post

                    var InputConvert = new Api_Flow_Body.InputList();
                    // InputListValues collects question and answer pairs only for a table message.
                    // Otherwise it stays empty and the text goes out unchanged as Message.
                    List<Api_Flow_Body.InputList.InputListValues> InputListValues = new List<Api_Flow_Body.InputList.InputListValues>();


                    // Only a message that starts with exactly <table> and ends with exactly
                    // </table> is parsed. If that text is not well-formed XML, LoadXml throws and
                    // the request answers 500.
                    if (MESSAGE.StartsWith("<table>") && MESSAGE.EndsWith("</table>")){

                        var xmlDoc = new XmlDocument();
                        // With XmlResolver set to null, the parser does not fetch external DTDs or
                        // entities the message refers to.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.LoadXml(MESSAGE);

                        // Encuentra todos los nodos <tr>
                        var rows = xmlDoc.SelectNodes("//table//tbody//tr");

                        if (rows != null)
                        {
                            foreach (XmlNode row in rows)
                            {
                                // Only rows under a tbody are read. A row with one td cell becomes
                                // a question with an empty answer, and a row with two or more uses
                                // the trimmed text of the first two cells. A row with no direct td
                                // is skipped. Example: <tr><td>Qty</td><td> 3 </td></tr> gives
                                // Question "Qty" and Response "3".
                                var tds = row.SelectNodes("td");

                                if (tds != null && tds.Count == 1)
                                {
                                    InputListValues.Add(new Api_Flow_Body.InputList.InputListValues
                                    {
                                        Question = tds[0].InnerText.Trim(),
                                        Response = ""
                                    });
                                }




                                //La convertimos en un obetoj y asiganmos

                                if (tds != null && tds.Count >= 2)
                                {
                                    InputListValues.Add(new Api_Flow_Body.InputList.InputListValues
                                    {
                                        Question = tds[0].InnerText.Trim(),
                                        Response = tds[1].InnerText.Trim()
                                    });
                                }
                            }

                            // The parsed table is not sent a second time as text: the endpoint
                            // gets an empty Message and the pairs in ListInputs.
                            MESSAGE = "";
                        }

                    }

                    // The question and answer headers always go out as empty strings.
                    InputConvert.Inputs = InputListValues;
                    InputConvert.QuestionHeader = "";
                    InputConvert.AnswerHeader = "";

                    // Aquí vamos a asignar los parametros que recibiremos en la API
                    var Requests = new Api_Flow_Body
                    {
                        Message = MESSAGE,
                        Chat = Chat.ID,
                        ChatName = Chat.Department,
                        Username = User.Identity.Name,
                        UserId = User_Name.ID,
                        Flow = Flow.ID,
                        Language = (int)User_Name.Language_ID,
                        Status = Convert.ToInt32(Status.Value),
                        UploadesFiles = uploads,
                        RemoteIp = RemoteIp,
                        ListInputs = InputConvert
                    };

                    // Convertimos nuestro objeto body a formato JSON
                    string jsonContent = JsonConvert.SerializeObject(Requests);

                    // The body carries the message, chat, user, flow, language, current status,
                    // files, caller IP and table pairs. It is serialized with Newtonsoft and
                    // posted as UTF-8 JSON to the flow's Endpoint.
                    var Body = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                    // Creamos nuestro post en base al endpoint y el body enviado
                    var response = await client.PostAsync(Flow.Endpoint, Body);

                    // Obtenemos nuestro objeto heredado de la api, en este caso convertimos la respuesta en texto plano

                    string responseMsg = await response.Content.ReadAsStringAsync();


                    // Any status other than 200, including other 2xx codes, shows the response
                    // body unchanged as the bot's text with a free-text input. Status and the
                    // other variables stay as they were, so the next message goes to the same
                    // endpoint again.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Api_Response.Response = new List<ResponseElement>
                        {
                            new ResponseElement {Text = responseMsg}
                        };

                        Api_Response.Question = new Chat_Bot.Classes.Home.QuestionElement
                        {
                            Input = new QuestionElement.InputElement
                            {
                                Placeholder = Hello
                            }
                        };




                        Pintar_msg = Chat_Bot.Classes.Home.InputTypes.HtmlInput(db, Api_Response, Icon.Value, "", CHAT, User_Name.ID, Language, LoadingMessage);


                        return Ok(Pintar_msg);



                    }
                    else
                    {


                    // Convertimos el texto plano en un objeto de la clase Api_Flow_Response
                    Api_Response = JsonConvert.DeserializeObject<Api_Flow_Response>(responseMsg);

                    //Por ultimo. Actualizar el estado del flujo, con el flujo que viene
                    if (Api_Response.Success > 0)
                    {
                        // Only a positive Success is logged, with the user, current time and flow
                        // ID; zero or a negative value adds no log row.
                        db.T_Flows_Log.Add(new T_Flows_Log
                        {
                            User_ID = User_Name.ID,
                            User_Date = DateTime.Now,
                            Flow_ID=Flow.ID,
                            Success = Api_Response.Success
                        });
                        db.SaveChanges();
                    }

                    // The endpoint's Status is stored even when Success is not positive, so the
                    // endpoint gets back on the next call the value it returned on this one. If a
                    // 200 body cannot be read as an Api_Flow_Response, deserialization throws
                    // before this point and the request answers 500.
                    Status.Value = Api_Response.Status.ToString();
                    db.SaveChanges();

                    // This path repeats the upload folder's location, chat, flow and username
                    // layout, but under temp and with backslash separators. It is passed to
                    // HtmlInput for this reply only.
                    string path = "temp\\"+ User_Name.Location_ID + "\\" + CHAT+ "\\" + Flow.ID + "\\" + User_Name.Username + "\\";

                    Pintar_msg = Chat_Bot.Classes.Home.InputTypes.HtmlInput(db, Api_Response, Icon.Value, path, CHAT, User_Name.ID, Language, LoadingMessage);


                    return Ok(Pintar_msg);
                }
                /////////////////////////////////////////////SI NO CHOCA NADA ///////////////////////////
                }

                // Reached only when FLOW_STEP holds a value other than 0, 1 or 2, since every
                // branch above returns. The reply is then an empty 200.
                return Ok(Pintar_msg);


            }
            catch (Exception ex)
            {
                // Unlike the JSON actions, a failure here answers HTTP 500 carrying only the
                // exception message.
                return StatusCode(500, ex.Message);

            }

        }

        /// <summary>
        /// Builds the HTML list of chats the user may see, ordered by Department, and says which
        /// chat to open first. That is the chat of the user's newest history record, or 1 when the
        /// user has none. On first use it also saves default theme and dark-mode values.
        /// </summary>
        [HttpPost]
        public IActionResult Draw_Chats()
        {
            int CHAT = 1;

            try
            {

                string Table_Chats = "";

                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

                List<T_Chats> Chats = db.T_Chats.Where(u =>u.Status == 1).OrderBy(u => u.Department).ToList();

                T_Locations Country = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();


                decimal Selected_chat = 0;

                decimal? First_Chat = CHAT;
                // The newest history row by ID, across all chats, decides First_Chat.
                T_History Last_History = db.T_History.Where(u => u.User_ID == User_Name.ID).OrderByDescending(u => u.ID).FirstOrDefault();

                if (Last_History != null)
                {
                    First_Chat = Last_History.Area_ID;
                }



                foreach (T_Chats Chat in Chats)
                {

                    // Same visibility rule as the flow menus in Answer. Global 0 needs a
                    // T_Chats_Access row, Global 2 is hidden whenever the chat's location differs
                    // from the user's, and other Global values show, provided Status is not 0.
                    var Access = db.T_Chats_Access.Where(u =>u.Chat_ID == Chat.ID && u.User_ID == User_Name.ID).FirstOrDefault();

                    if (Access == null && Chat.Global == 0 && Chat.Location_ID != Country.ID)
                    {
                        continue;
                    }


                    if (Access == null && Chat.Global == 0 && Chat.Location_ID == Country.ID)
                    {
                        continue;
                    }


                    if (Access == null && Chat.Global == 2 && Chat.Location_ID != Country.ID)
                    {
                        continue;
                    }

                    if (Access != null && Chat.Global == 2 && Chat.Location_ID != Country.ID)
                    {
                        continue;
                    }
                    if (Chat.Status == 0)
                    {
                        continue;
                    }



                    string Name_Companie = Chat.Department;

                    string Active = "";

                    if (Chat.ID == Selected_chat)
                    {
                        Active = "active";
                        First_Chat = Chat.ID;
                    }
                    else
                    {
                        Active = "";
                    }

                    string previe = Chat.Description;

                    string Name_City = Chat.Area;

                    // DEPARTMENT_PICTURES is read once per chat in this loop. Its Value is a
                    // prefix to which the chat ID and a slash are added, giving the folder that
                    // holds the chat's avatar.
                    var FetchPath = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault();
                    string Path_Chats = FetchPath.Value + Chat.ID + "/";

                    // The text fields and avatar name are HTML-encoded before being joined in. The
                    // numeric chat ID goes unencoded into the element ids and the openRightSide
                    // call.
                    Table_Chats = Table_Chats + "<div style=\"cursor: pointer;display:flex\" id=\"Chat_" + Chat.ID + "\" class=\"msg Chats_Contacts online " + Active + "\" onclick=\"openRightSide(" + Chat.ID + ")\"><img class=\"msg-profile\" src=\"" + Path_Chats + WebUtility.HtmlEncode(Chat.Avatar) + "\" alt=\"\" /><div class=\"msg-detail\"><div class=\"msg-content row\"><div class=\"col-md-12\"><div class=\"msg-username\">" + WebUtility.HtmlEncode(Name_Companie) + "<span style=\"font-size: 10px;white-space:nowrap;\" id=\"Preview_Hr_" + Chat.ID + "\" class=\"msg-date\">" + WebUtility.HtmlEncode(Name_City) + "</span></div></div><div class=\"col-md-12\"><span style=\"font-size: 12px; white-space: nowrap;\" id=\"Preview_" + Chat.ID + "\" class=\"msg-message\">" + WebUtility.HtmlEncode(previe) + "</span></div></div></div></div>";


                }

                // A missing theme is saved as "blue" and a null dark mode as 0, so both settings
                // have values from the first chat-list load on. The returned Theme already shows
                // the saved default.
                if (string.IsNullOrEmpty(User_Name.Theme_Color))
                {
                    User_Name.Theme_Color = "blue";
                    db.SaveChanges();
                }



                if (User_Name.Dark_Mode == null)
                {
                    User_Name.Dark_Mode = 0;
                    db.SaveChanges();
                }


                return Json(new { result = "success", message = "OK", pintar = Table_Chats, ID_HISTORY= First_Chat , Theme = User_Name.Theme_Color});
            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }




        /// <summary>
        /// Returns the user's picture path (users, then the user's ID, then Picture, joined by
        /// backslashes) and the display name. No stock avatar is substituted here when Picture is
        /// empty.
        /// </summary>
        [HttpPost]
        public IActionResult Load_Profile()
        {

            try
            {

                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();
                db.SaveChanges();

                return Json(new { result = "success", message = "Dark Saved!", picture = "users\\"+User_Name.ID + "\\" + User_Name.Picture, Display_Name=User_Name.Display_Name});

            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }



        /// <summary>
        /// Stores the theme string exactly as received and echoes it back.
        /// </summary>
        [HttpPost]
        public IActionResult Change_Theme(string Theme)
        {

            try
            {

                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();
                User_Name.Theme_Color = Theme;
                db.SaveChanges();

                return Json(new { result = "success", message = "Theme save", Theme = Theme });

            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }

        /// <summary>
        /// Stores the boolean as 1 or 0 in Dark_Mode, the value Load_dark returns.
        /// </summary>
        [HttpPost]
        public IActionResult Change_Dark(bool STATUS)
        {

            try
            {

                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();
                int Value = 0;
                if (STATUS)
                {
                    Value = 1;
                }

                User_Name.Dark_Mode = Value;
                db.SaveChanges();

                return Json(new { result = "success", message = "Dark Saved!" });

            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }

        /// <summary>
        /// Same 1 or 0 mapping as Change_Dark, stored in Sound and read back by Load_sound.
        /// </summary>
        [HttpPost]
        public IActionResult Change_Sound(bool STATUS)
        {

            try
            {
                int Value = 0;

                if (STATUS) {Value = 1;}
                else
                {
                Value = 0;
            }


                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();
                User_Name.Sound = Value;
                db.SaveChanges();

                return Json(new { result = "success", message = "Sound Saved!" });

            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }


        /// <summary>
        /// Opens one chat. Returns its header data, the HTML of the user's ten newest messages in
        /// it, the input element to restore, and the oldest loaded history ID, which Get_History
        /// takes to page further back.
        /// </summary>
        [HttpPost]
        public IActionResult Get_Chat(int ID)
        {
            try
            {
                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

                T_Chats Chat = db.T_Chats.Where(u => u.ID == ID).FirstOrDefault();


                string Pintar_msg = "";

                string Preview_Image;

                // Only a null Picture falls back to the stock avatar here; Message and Get_History
                // do the same for an empty string.
                if(User_Name.Picture == null)
                {
                    Preview_Image = "images\\avatars\\Flork_03.png";
                }
                else
                {
                    Preview_Image = "users\\" + User_Name.ID+"\\"+User_Name.Picture;
                }

                


                T_Locations Companie = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                /////////////////////////////////////////////////////////////
                /////////////////////////////////////////////////////////////
                /////////////////////////////////////////////////////////////
                /////////////////////////////////////////////////////////////
                string Name_Companie = Chat.Department;

                string Name_City = Chat.Area;

                // Description is split on commas and each part is encoded on its own line, so
                // "A,B" gives "<br>A<br>B<br>", later wrapped in a span. A null Description makes
                // Split throw and the call returns the error JSON.
                string[] Detail = Chat.Description.Split(',').ToArray();

                string Proper_String = "<br>";

                foreach (string Proper in Detail)
                {
                    Proper_String = Proper_String + WebUtility.HtmlEncode(Proper) + "<br>";
                }

                string MessageHistory = "";

                // Taking ten after a descending sort keeps the ten newest records. They are
                // reordered oldest-first only for drawing, so History stays newest-first for the
                // cursor and Input lookups below.
                List<T_History> History = db.T_History.Where(u => u.Area_ID == Chat.ID && u.User_ID == User_Name.ID).OrderByDescending(u => u.ID).Take(10).ToList();

                var FetchPath = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault();
                string Path_Chats = FetchPath.Value + Chat.ID + "/";

                HistoryDates.DatesValues Translation = HistoryDates.TraductionDates(db, User_Name.Language_ID);

                foreach (T_History Record in History.OrderBy(u => u.ID))
                {

                    DateTime dt = Convert.ToDateTime(Record.Date_Record);

                    string Date_String = HistoryDates.GetRelativeDateTimeString(dt, Translation);

                    // Origin 1 rows are the user's text and pass through User_Message. Origin 2
                    // rows are inserted as stored, so their HTML renders as markup. Rows with any
                    // other Origin are not drawn.
                    if (Record.Origin == 1)
                    {

                        MessageHistory = MessageHistory + "<div class=\"chat-msg owner\"><div class=\"chat-msg-profile\"><img class=\"chat-msg-img\" src=\"" + Preview_Image + "\" alt=\"\" /><div class=\"chat-msg-date\">" + Date_String + "</div></div><div class=\"chat-msg-content\"><div class=\"chat-msg-text\">" + User_Message(Record.Message) + "</div></div></div>";
                    }

                    if (Record.Origin == 2)
                    {

                        MessageHistory = MessageHistory + "<div class=\"chat-msg\"><div class=\"chat-msg-profile\"><img class=\"chat-msg-img\" src=\"" + Path_Chats + WebUtility.HtmlEncode(Chat.Avatar) + "\" alt=\"\"><div class=\"chat-msg-date\">" + Date_String + "</div></div><div class=\"chat-msg-content\"><div class=\"chat-msg-text\">" + Record.Message + "</div></div></div>";
                    }


                }

                string ID_History = "0";

                // Default input used when there is no history or the newest record has no Input
                // bytes.
                string Input = "<input id=\"Message\" class=\"InputElement\" type=\"text\">";


                if (History.Count > 0)
                {
                    // History is newest-first, so LastOrDefault is the oldest of the ten and
                    // becomes the paging cursor. FirstOrDefault is the newest record, whose Input
                    // bytes are decoded as UTF-8 to give back the input element last stored for
                    // the chat.
                    ID_History = History.LastOrDefault().ID.ToString();

                    if (History.FirstOrDefault().Input != null )
                    {
                        Input = Encoding.UTF8.GetString(History.FirstOrDefault().Input);
                    }
                }


                // The header name gets " bot" appended, and Path_Chats is returned with the avatar
                // file name joined on.
                return Json(new
                {
                    result = "success",
                    message = "OK",
                    ID_Chat = Chat.ID,
                    Name_Companie = Name_Companie + " bot",
                    Name_City = Name_City,
                    Proper = "<span>"+Proper_String+"</span>",
                    Path_Chats = Path_Chats+Chat.Avatar,
                    MessageHistory = MessageHistory,
                    Input = Input,
                    ID_History = ID_History,
                    SupportNumber = Chat.Support
                });

            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }


        /// <summary>
        /// Pages back through older messages. Given the oldest history ID already shown, it returns
        /// the HTML of up to ten earlier records from the same chat and user, plus the new oldest
        /// ID. Example: with 41 to 50 shown and ID 41, it returns 31 to 40 and cursor 31; when
        /// nothing older exists, it returns empty HTML and 41 again.
        /// </summary>
        [HttpPost]
        public IActionResult Get_History(int ID)
        {
            try
            {
                // Aca se llama el ultimo chat con este ID

                T_History Last = db.T_History.Where(u => u.ID == ID).FirstOrDefault();

                // An unknown ID gives result "warning" with no HTML and no cursor.
                if(Last == null) { return Json(new { result = "warning" }); }

                // Aca se llama el usuario
                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();
                string Preview_Image = "";


                if (string.IsNullOrEmpty(User_Name.Picture))
                {
                    Preview_Image = "images\\avatars\\Flork_03.png";
                }
                else
                {
                    Preview_Image = "users\\" + User_Name.ID + "\\" + User_Name.Picture;
                }

                // The chat is taken from the cursor record, so no chat ID is passed in.
                T_Chats Chat = db.T_Chats.Where(u => u.ID == Last.Area_ID).FirstOrDefault();

                T_Locations Companie = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                string MessageHistoryReturn = "";
                // The query is limited to the current user as well as the chat, so only that
                // user's records come back.
                List<T_History> History = db.T_History.Where(u => u.Area_ID == Chat.ID && u.User_ID == User_Name.ID && u.ID<Last.ID).OrderByDescending(u => u.ID).Take(10).ToList();

                var FetchPath = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault();
                string Path_Chats = FetchPath.Value + Chat.ID + "/";

                HistoryDates.DatesValues Translation = HistoryDates.TraductionDates(db, User_Name.Language_ID);
                foreach (T_History Record in History.OrderBy(u => u.ID))
                {

                    DateTime dt = Convert.ToDateTime(Record.Date_Record);

                    string Date_String = HistoryDates.GetRelativeDateTimeString(dt, Translation);

                    // Drawing matches Get_Chat, so paged records look the same as the first page.
                    if (Record.Origin == 1)
                    {

                        MessageHistoryReturn = MessageHistoryReturn + "<div class=\"chat-msg owner\"><div class=\"chat-msg-profile\"><img class=\"chat-msg-img\" src=\"" + Preview_Image + "\" alt=\"\" /><div class=\"chat-msg-date\">" + Date_String + "</div></div><div class=\"chat-msg-content\"><div class=\"chat-msg-text\">" + User_Message(Record.Message) + "</div></div></div>";
                    }

                    if (Record.Origin == 2)
                    {

                        MessageHistoryReturn = MessageHistoryReturn + "<div class=\"chat-msg\"><div class=\"chat-msg-profile\"><img class=\"chat-msg-img\" src=\"" + Path_Chats + WebUtility.HtmlEncode(Chat.Avatar) + "\" alt=\"\"><div class=\"chat-msg-date\">" + Date_String + "</div></div><div class=\"chat-msg-content\"><div class=\"chat-msg-text\">" + Record.Message + "</div></div></div>";
                    }


                }
                string Last_History_ID = Last.ID.ToString();
                if (History.Count > 0)
                {
                    Last_History_ID = History.LastOrDefault().ID.ToString();
                }


                return Json(new
                {
                    result = "success",
                    message = MessageHistoryReturn,
                    Last_ID_History = Last_History_ID

                });
            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }

        /// <summary>
        /// Sets the user's Language_ID to the given number without checking it. Translations, flows
        /// and date words are looked up by this ID on the following calls.
        /// </summary>
        [HttpPost]
        public IActionResult Change_language(int LANGUAGE)
        {

            try
            {
                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

                User_Name.Language_ID = LANGUAGE;

                db.SaveChanges();


                return Json(new { result = "success", message = "Done" });
            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }


        /// <summary>
        /// Returns every T_Languages row as a value and text option, with the user's current
        /// Language_ID as lan.
        /// </summary>
        [HttpPost]
        public IActionResult Load_language()
        {

            try
            {
                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

               var Languages = db.T_Languages.ToList();

                List<SelectListItem> Options = new List<SelectListItem>();

                foreach(var Option in Languages)
                {
                    Options.Add(new SelectListItem
                    {
                        Value = Option.ID.ToString(),
                        Text = Option.Language
                    });
                }



                return Json(new { result = "success", message = "Done", lan=User_Name.Language_ID, Options= Options });
            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }


        /// <summary>
        /// Returns the name of the user's location; none of the actions here change Location_ID.
        /// </summary>
        [HttpPost]
        public IActionResult Load_location()
        {

            try
            {

                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();
                T_Locations Selected_Locations = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();


                return Json(new { result = "success", message = "Done", Location = Selected_Locations.Name });
            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }


        /// <summary>
        /// Returns Dark_Mode as stored, which can still be null before Draw_Chats has saved the
        /// default.
        /// </summary>
        [HttpPost]
        public IActionResult Load_dark()
        {

            try
            {

                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

       

                return Json(new { result = "success", message = "Done", Dark = User_Name.Dark_Mode });
            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }

        /// <summary>
        /// Returns Sound as stored.
        /// </summary>
        [HttpPost]
        public IActionResult Load_sound()
        {

            try
            {

                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();



                return Json(new { result = "success", message = "Done", Sound= User_Name.Sound });
            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }











        /// <summary>
        /// Sends one file from under wwwroot as a download named filename. Route is relative to
        /// wwwroot and may use backslashes.
        /// </summary>
        [HttpGet]
        public IActionResult Dwnload(string Route, int CHAT, string filename)
        {
            try
            {
                // Aca se llama el usuario
                T_Users Username = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

                var Chat_Name = db.T_Chats.Where(u => u.ID == CHAT).FirstOrDefault();

                var Route_Path = db.T_Parameters.Where(u => u.Name == "ROUTE_FILES").FirstOrDefault();

                var Flow_VALUE = db.T_Variables.Where(u => u.User_ID == Username.ID && u.Name == "FLOW_STEP_VALUE" && u.Chat_ID == Chat_Name.ID).FirstOrDefault();

                // Backslashes become the platform separator, and GetFullPath then resolves any ..
                // segments into an absolute path.
                string linkPath = Path.GetFullPath(Path.Combine("wwwroot", Route.Replace('\\', Path.DirectorySeparatorChar)));
                // The result must lie inside wwwroot, with a separator right after it.
                // "upload\1\a.pdf" resolves inside and is sent, while "..\x" resolves beside
                // wwwroot and gets 404. So does a sibling folder whose name only begins with
                // wwwroot.
                if (!linkPath.StartsWith(Path.GetFullPath("wwwroot") + Path.DirectorySeparatorChar))
                {
                    return NotFound();
                }


                // The whole file is read into memory and sent as application/octet-stream. A
                // missing file throws and answers 500 with the exception message.
                byte[] fileBytes = System.IO.File.ReadAllBytes(linkPath);
                return File(fileBytes, "application/octet-stream", filename);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }
        }



        /// <summary>
        /// Deletes all of the user's history records in one chat. The T_Variables state rows are
        /// left alone, so the next Answer continues from the same step.
        /// </summary>
        [HttpPost]
        public IActionResult Clear_Records(int ID)
        {
            try
            {

                T_Users Usuario = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

                T_Chats Chats = db.T_Chats.Where(u => u.ID == ID).FirstOrDefault();

                List<T_History> Histories = db.T_History.Where(u => u.Area_ID == Chats.ID && u.User_ID == Usuario.ID).ToList();

                db.T_History.RemoveRange(Histories);
                db.SaveChanges();




                return Json(new
                {
                    result = "success",
                    message = "OK",

                });
            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }





        /// <summary>
        /// Replaces the set of files attached to the user's current flow in a chat. The folder is
        /// emptied, each posted file is written into it, and the file names are returned joined by
        /// &lt;br&gt;.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Upload(int ID)
        {
            try
            {
                T_Users Username = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

                var Chat_Name = db.T_Chats.Where(u => u.ID == ID).FirstOrDefault();

                T_Locations CountryName = db.T_Locations.Where(u => u.ID == Chat_Name.Location_ID).FirstOrDefault();


                // Needs a FLOW_STEP_VALUE row for this user and chat, which Answer creates on its
                // first call. Without one, Flow_VALUE is null and the call returns the error JSON.
                var Flow_VALUE = db.T_Variables.Where(u => u.User_ID == Username.ID && u.Name == "FLOW_STEP_VALUE" && u.Chat_ID == Chat_Name.ID).FirstOrDefault();



                // Same folder layout Answer reads in phase 2, so the files land where the
                // category-1 flow held in FLOW_STEP_VALUE will pick them up.
                string linkPath = Path.Combine("wwwroot", "upload", Username.Location_ID.ToString(), Chat_Name.ID.ToString(), Flow_VALUE.Value, Username.Username);


                string responseMsg = "";

                // Si la carpeta no existe la creamos
                if (!Directory.Exists(linkPath))
                {
                    Directory.CreateDirectory(linkPath);
                }


                // Borramos todos los archivos contención de la carpeta 
                DirectoryInfo di = new DirectoryInfo(linkPath);

                // Existing files are deleted first, so only this upload's files remain; a request
                // with no files just empties the folder.
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }

                string Names = "";



                // Subimos el archivo a la ruta seleccionada
                for (var x = 0; x < HttpContext.Request.Form.Files.Count; x++)
                {
                    IFormFile file = HttpContext.Request.Form.Files[x];




                    // Path.GetFileName drops any directory part of the client's file name, so each
                    // file is written straight into the folder. A later file with the same name
                    // replaces an earlier one.
                    string filePath = Path.Combine(linkPath, Path.GetFileName(file.FileName));

                    // Empty files are not written, but their names are still added to the returned
                    // list.
                    if (file.Length > 0)
                    {
                        using (Stream fileStream = new FileStream(filePath, FileMode.Create))
                        {
                            await file.CopyToAsync(fileStream);
                        }
                    }

                    Names = Names + file.FileName + "<br>";

                }

                responseMsg = Names + responseMsg;


       

                return Json(new { result = "success", message = responseMsg });

            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }




        /// <summary>
        /// Collects twelve interface labels for the user's language into one Traduction_labels
        /// object. Every parameter needs a translation row in that language, or .Value throws and
        /// the whole call returns the error JSON.
        /// </summary>
        [HttpPost]
        public IActionResult Load_traductions()
        {
            try
            {
  

                Traduction_labels Traduction_Labels = new Traduction_labels();

                T_Users Usuario = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();
              

                Traduction_Labels.Clear_Button_Message = db.T_Translations.Where(u => u.Parameter == "CLEAR_BUTTON" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.Color_Label_Message = db.T_Translations.Where(u => u.Parameter == "COLOR_LABEL" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.Dark_Theme_Label_Message = db.T_Translations.Where(u => u.Parameter == "DARK_THEME_LABEL" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.Description_Label_Message = db.T_Translations.Where(u => u.Parameter == "DESCRIPTION_LABEL" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.English_Label_Message = db.T_Translations.Where(u => u.Parameter == "ENGLISH_LABEL" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.Restart_Button_Message = db.T_Translations.Where(u => u.Parameter == "RESTART_BUTTON" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.Status_Label_Message = db.T_Translations.Where(u => u.Parameter == "STATUS_LABEL" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.Feedback_Label_Message = db.T_Translations.Where(u => u.Parameter == "FEEDBACK_LABEL" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.Input_Label_Picture = db.T_Translations.Where(u => u.Parameter == "USER_PICTURE" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.Filter_Placeholder_Chats = db.T_Translations.Where(u => u.Parameter == "FILTER_PLACEHOLDER" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.Support_Label = db.T_Translations.Where(u => u.Parameter == "SUPPORT_LABEL" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;
                Traduction_Labels.Sound_Label = db.T_Translations.Where(u => u.Parameter == "SOUND_LABEL" && u.Language_ID == Usuario.Language_ID).FirstOrDefault().Value;



                return Json(new { result = "success", message = "Done", Traducciones=Traduction_Labels });

            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }

        /// <summary>
        /// Returns the HELLO translation for the user's language and changes nothing. That is the
        /// word Answer compares, ignoring case, before resetting the flow variables to the top
        /// menu.
        /// </summary>
        [HttpPost]
        public IActionResult Restart_Chat()
        {
            try
            {



                T_Users Usuario = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

                string Pintar_msg = "";

                T_Locations Country = db.T_Locations.Where(u => u.ID == Usuario.Location_ID).FirstOrDefault();



                T_Translations Message = db.T_Translations.Where(u => u.Parameter == "HELLO" && u.Language_ID == Usuario.Language_ID).FirstOrDefault();

                Pintar_msg = Message.Value;



                return Json(new { result = "success", message = "OK", Message=Pintar_msg});

            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }



        /// <summary>
        /// Replaces the user's profile picture. The user's folder under wwwroot/users is emptied,
        /// the posted files are written into it, and Picture is set to a file name.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> UploadPicture()
        {
            try
            {

                T_Users User_Name = db.T_Users.Where(u => u.Username == User.Identity.Name).FirstOrDefault();

                // Path de subida
                string linkPath = Path.Combine("wwwroot", "users", User_Name.ID.ToString());


                // Si la carpeta no existe la creamos
                if (!Directory.Exists(linkPath))
                {
                    Directory.CreateDirectory(linkPath);
                }


                // Borramos todos los archivos contención de la carpeta 
                DirectoryInfo di = new DirectoryInfo(linkPath);


                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }

                // Subimos el archivo a la ruta seleccionada
                for (var x = 0; x < HttpContext.Request.Form.Files.Count; x++)
                {
                    IFormFile file = HttpContext.Request.Form.Files[x];



                    // Only the file name part is kept, so the picture is always written directly
                    // into the user's own folder.
                    string filePath = Path.Combine(linkPath, Path.GetFileName(file.FileName));

                    if (file.Length > 0)
                    {
                        using (Stream fileStream = new FileStream(filePath, FileMode.Create))
                        {
                            await file.CopyToAsync(fileStream);
                        }
                    }

                    // With several files posted, Picture ends up as the last file's name.
                    User_Name.Picture = Path.GetFileName(file.FileName);

                }

                db.SaveChanges();

                // The returned path begins with wwwroot, unlike the picture paths that Message,
                // Get_Chat and Load_Profile build without it.
                return Json(new { result = "success", message = "wwwroot\\users\\"+ User_Name.ID + "\\" + User_Name.Picture });

            }
            catch (Exception ex)
            {

                return Json(new { result = "error", Message = ex.ToString() });
            }
        }

    }
}
