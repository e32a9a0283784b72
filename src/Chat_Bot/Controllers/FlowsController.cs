/*
 * Runs three chat-driven wizards that add, edit and remove rows of T_Flows, a per-chat tree in
 * which Parent holds the ID of the enclosing flow and 0 marks the top level. Each action is a
 * state machine keyed on Body.Status: a reply carries the prompt text, a select list or form, and
 * usually the Status the client should send back with the user's next answer. Between requests,
 * the chosen chat and the current position in the tree live in two T_Variables rows per UserId and
 * Body.Chat, stored as numeric strings. Status 1 writes those rows, later steps read and move
 * them, and any exception becomes a reply with Status -1 that asks the user to start again.
 */
using Chat_Bot.Classes.Home;
using Chat_Bot.Models;
using Microsoft.AspNetCore.Mvc;

namespace Chat_Bot.Controllers
{
    /// <summary>
    /// Routes resolve to api/Flows/Create, api/Flows/Update and api/Flows/Delete. Each action opens
    /// its own DataDBContext per request and the controller holds no fields, so all continuity
    /// between steps comes from the Status the client echoes and from the T_Variables rows.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class FlowsController : ControllerBase
    {
        // POST: api/Flows/Create
        [HttpPost("[action]")]
        public ActionResult Create([FromBody] Api_Flow_Body Body)
        {
            // The context is disposed when the method leaves, whether through one of the early
            // returns or through the catch block.
            using var db = new DataDBContext();

            // The reply is assembled in place. ResponseArray collects the bot's text bubbles and
            // SelectOptions collects the choices for whichever branch runs; each branch fills at
            // most one of the option lists.
            Api_Flow_Response response = new Api_Flow_Response();
            List<ResponseElement> ResponseArray = new List<ResponseElement>();
            List<QuestionElement.SelectOptions> SelectOptions = new List<QuestionElement.SelectOptions>();

            // Lookups below use FirstOrDefault and then read members of the result. A missing
            // user, location, chat, variable, flow or language therefore raises an exception here,
            // which the catch turns into a restart reply rather than an HTTP error.
            try
            {
                // Status 0 is the entry step and depends on no stored state: it offers the chats
                // of the caller's location.
                if (Body.Status == 0)
                {
                    string text = "";
                    string response_text = "";

                    response_text = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                    text = "Seleccionar una opcion...";

                    // The user's Location_ID selects the location, and the chats at that location
                    // are listed by Department in ascending order.
                    T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                    List<T_Chats> T_Chats = db.T_Chats.Where(u => u.Location_ID == Location.ID).OrderBy(u => u.Department).ToList();

                    foreach (T_Chats chat in T_Chats)
                    {
                        // Department becomes the option value and Area its side text. The client
                        // sends the chosen Value back as Message, and Status 1 matches it against
                        // Department, so the two must stay the same field.
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = chat.Department, freeText = chat.Area });
                    }

                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                    ResponseArray.Add(new ResponseElement() { Text = response_text });

                    response.Response = ResponseArray;
                    // Tells the client to send the chosen department with Status 1.
                    response.Status = 1;

                    return Ok(response);
                }

                else if (Body.Status == 1)
                {
                    string text = "";
                    string response_text = "";

                    // The chat is resolved from the department text within the caller's location.
                    // If two chats there share a Department, the first row returned is used. If
                    // none matches, Chat is null and the Chat.ID read below throws into the catch.
                    T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                    T_Chats Chat = db.T_Chats.Where(u => u.Department == Body.Message && u.Location_ID == Location.ID).FirstOrDefault();

                    // The selected-chat variable is an upsert keyed by Name, UserId and Body.Chat,
                    // which is the conversation's chat rather than the chosen T_Chats row. For
                    // example, user 7 in conversation 3 picking the chat with ID 12 leaves one row
                    // (user 7, chat 3, Value "12"), and choosing again only overwrites Value.
                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    if (Chat_Variable == null)
                    {
                        db.T_Variables.Add(new T_Variables()
                        {
                            Chat_ID = Body.Chat,
                            Name = "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT",
                            User_ID = Body.UserId,
                            Value = Chat.ID.ToString()
                        });
                    }
                    else
                    {
                        Chat_Variable.Value = Chat.ID.ToString();
                    }

                    // Commits the chat choice before the flow-position row is looked up and
                    // written.
                    db.SaveChanges();

                    // The position in the tree is reset to "0" every time a chat is chosen.
                    // Navigation then always starts at the top level, even if an earlier pass left
                    // a deeper flow ID in this row.
                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    if (Flow_Variable == null)
                    {
                        db.T_Variables.Add(new T_Variables()
                        {
                            Chat_ID = Body.Chat,
                            Name = "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS",
                            User_ID = Body.UserId,
                            Value = "0"
                        });
                    }
                    else
                    {
                        Flow_Variable.Value = "0";
                    }

                    // After this save both variables exist for this UserId and Body.Chat. Statuses
                    // 2 to 4 read their Value without a null check, so they rely on this step
                    // having run first.
                    db.SaveChanges();

                    // Top-level flows of the chosen chat are those with Parent 0. They are only
                    // used to decide which menu entries to offer.
                    List<T_Flows> T_Flows = db.T_Flows.Where(u => u.Chat_ID == Chat.ID && u.Parent == 0).OrderBy(u => u.Name).ToList();
                    response_text = "A continuacion puedes ver las opciones de configuracion disponibles, utiliza el selector de abajo para elegir";
                    text = "Seleccionar una opcion...";

                    // "Crear flujo" is offered in every case. "Ver flujos del nodo" is added only
                    // when at least one top-level row has Category 0. For example, roots {A with
                    // Category 0, B with Category 1} give Nodes = 1 and both options; roots {B}
                    // alone, or no roots, give only "Crear flujo".
                    if (T_Flows.Count > 0)
                    {
                        int Nodes = T_Flows.ToList().Where(u => u.Category == 0).Count();
                        if (Nodes > 0)
                        {
                            SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Ver flujos del nodo", freeText = "&#x1F50D;" });
                        }

                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Crear flujo", freeText = "&#x1F195;" });
                    }
                    else
                    {
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Crear flujo", freeText = "&#x1F195;" });
                    }

                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                    ResponseArray.Add(new ResponseElement() { Text = response_text });

                    response.Response = ResponseArray;
                    // Status 2 receives the menu choice made here.
                    response.Status = 2;

                    return Ok(response);
                }

                else if (Body.Status == 2)
                {
                    string text = "";
                    string response_text = "";

                    // Both variables are loaded up front, but they are only read inside the two
                    // recognised menu choices.
                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    // Lists the children of the current flow (Parent equal to the stored flow ID)
                    // in the chosen chat, ordered by name, with each flow's Emoji as side text. An
                    // empty result still returns Status 3 with an empty select.
                    if (Body.Message == "Ver flujos del nodo")
                    {
                        int Chat_ID = Convert.ToInt32(Chat_Variable.Value);
                        int Flow_ID = Convert.ToInt32(Flow_Variable.Value);

                        List<T_Flows> T_Flows = db.T_Flows.Where(u => u.Chat_ID == Chat_ID && u.Parent == Flow_ID).OrderBy(u => u.Name).ToList();
                        response_text = "A continuacion puedes ver los flujos disponibles, utiliza el selector de abajo para elegir";
                        text = "Seleccionar una opcion...";

                        foreach (T_Flows flow in T_Flows)
                        {
                            SelectOptions.Add(new QuestionElement.SelectOptions() { Value = flow.Name, freeText = flow.Emoji });
                        }

                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                        ResponseArray.Add(new ResponseElement() { Text = response_text });

                        // Does not return here. Control falls through to the shared assignment of
                        // Response and the return after the branches.
                        response.Status = 3;
                    }
                    else if (Body.Message == "Crear flujo")
                    {
                        // The order of the entries added to this list sets the indices that Status
                        // 4 reads from Body.ListInputs.Inputs: 0 Nombre, 1 Tipo, 2 Endpoint, 3
                        // Emoji, 4 Estatus, 5 Prefijo, 6 Visibilidad, 7 Lenguaje. Inserting or
                        // reordering an entry shifts every index after it.
                        List<QuestionElement.InputListValues> InputsListValues = new List<QuestionElement.InputListValues>();
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Nombre",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Input = new QuestionElement.InputListValuesResponseInput()
                                {
                                    Placeholder = "Ejemplo Aplicaciones"
                                }
                            }
                        });
                        // The option texts "Flujo" and "Nodo" are compared literally in Status 4.
                        // "Flujo" becomes Category 1, and "Nodo" or any other text becomes
                        // Category 0.
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Tipo",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Select = new QuestionElement.InputListValuesResponseSelect()
                                {
                                    Default = "Seleccionar una opcion...",
                                    Options = new List<QuestionElement.InputListValuesResponseSelectOptions>(){
                                        new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Flujo"  },
                                    new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Nodo"  } }
                                }
                            }
                        });
                        // The endpoint is required only when Tipo is "Flujo". A "Nodo" may be
                        // saved with an empty endpoint.
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Endpoint",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Input = new QuestionElement.InputListValuesResponseInput()
                                {
                                    Placeholder = "Ejemplo https://localhost:7140/api/Controlador/Flujo"
                                }
                            }
                        });
                        // Whatever is typed is stored as Emoji unchanged and later shown as the
                        // side text of the flow in selection lists.
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Emoji",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Input = new QuestionElement.InputListValuesResponseInput()
                                {
                                    Placeholder = "Ejemplo &#x1F3C8;"
                                }
                            }
                        });
                        // Status 4 maps "Activo" to Status 1 and any other answer to 0.
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Estatus",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Select = new QuestionElement.InputListValuesResponseSelect()
                                {
                                    Default = "Seleccionar una opcion...",
                                    Options = new List<QuestionElement.InputListValuesResponseSelectOptions>(){
                                        new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Activo"  },
                                    new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Inactivo"  } }
                                }
                            }
                        });
                        // The prefix text is stored in Prefix as typed, with no checks.
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Prefijo",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Input = new QuestionElement.InputListValuesResponseInput()
                                {
                                    Placeholder = "Ejemplo Selecciona una opcion"
                                }
                            }
                        });
                        // Status 4 maps "Local" to Global 2 and any other answer, including
                        // "Restringido", to 0.
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Visibilidad",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Select = new QuestionElement.InputListValuesResponseSelect()
                                {
                                    Default = "Seleccionar una opcion...",
                                    Options = new List<QuestionElement.InputListValuesResponseSelectOptions>(){
                                        new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Local"  },
                                    new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Restringido"  } }
                                }
                            }
                        });
                        // Every row of T_Languages is offered by its Language text. Status 4 finds
                        // the row again by that text with FirstOrDefault, so if two rows share a
                        // name, the first one returned is the one saved.
                        List<QuestionElement.InputListValuesResponseSelectOptions> Lenguajes = new List<QuestionElement.InputListValuesResponseSelectOptions>();
                        List<T_Languages> T_Languages = db.T_Languages.ToList();
                        foreach (var x in T_Languages)
                        {
                            Lenguajes.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = x.Language });
                        }

                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Lenguaje",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Select = new QuestionElement.InputListValuesResponseSelect()
                                {
                                    Default = "Seleccionar una opcion...",
                                    Options = Lenguajes
                                }
                            }
                        });
                        ResponseArray.Add(new ResponseElement() { Text = "Porfavor, comparteme los datos del nuevo flujo" });

                        // The form's column headings are AnswerHeader and QuestionHeader; its rows
                        // are the inputs built above.
                        response.Question = new QuestionElement()
                        {
                            InputList = new QuestionElement.InputListElement
                            {
                                AnswerHeader = "Parametros",
                                QuestionHeader = "Respuestas",
                                InputsListValues = InputsListValues
                            }
                        };

                        // The filled form comes back with Status 4, which validates it and inserts
                        // the new row.
                        response.Status = 4;
                    }

                    // Shared exit for Status 2. If Message matches neither menu entry, Question
                    // and Status are never assigned on this path and Response is an empty list.
                    response.Response = ResponseArray;

                    return Ok(response);
                }

                else if (Body.Status == 3)
                {
                    string text = "";
                    string response_text = "";

                    T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    // The stored value is parsed back to an int. A non-numeric value makes
                    // Convert.ToInt32 throw a FormatException, which the catch handles.
                    int Chat_ID = Convert.ToInt32(Chat_Variable.Value);
                    T_Chats Chat = db.T_Chats.Where(u => u.ID == Chat_ID).FirstOrDefault();

                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();
                    int Flow_ID = Convert.ToInt32(Flow_Variable.Value);

                    // The user's choice is resolved by exact name among the children of the
                    // current flow in the chosen chat. Status 4 refuses duplicate names under the
                    // same parent, so the name picks out one row. A name that matches nothing
                    // leaves Flow null, and the next line throws.
                    T_Flows Flow = db.T_Flows.Where(u => u.Name == Body.Message && u.Chat_ID == Chat.ID && u.Parent == Flow_ID).FirstOrDefault();
                    // Moves one level down. For example, if the position is "0" and the user picks
                    // "Ventas" with ID 41, the variable becomes "41" and the next listing shows
                    // rows whose Parent is 41.
                    Flow_Variable.Value = Flow.ID.ToString();
                    db.SaveChanges();

                    // Rereading the value just written gives Flow.ID, so the listing below shows
                    // the children of the flow just chosen.
                    Flow_ID = Convert.ToInt32(Flow_Variable.Value);
                    List<T_Flows> T_Flows = db.T_Flows.Where(u => u.Chat_ID == Chat.ID && u.Parent == Flow_ID).OrderBy(u => u.Name).ToList();
                    response_text = "A continuacion puedes ver las opciones de configuracion disponibles, utiliza el selector de abajo para elegir";
                    text = "Seleccionar una opcion...";

                    // The menu rule is the same as in Status 1, now applied to the children of the
                    // chosen flow. "Crear flujo" here creates a child of that flow, because Status
                    // 4 uses the stored position as Parent.
                    if (T_Flows.Count > 0)
                    {
                        int Nodes = T_Flows.ToList().Where(u => u.Category == 0).Count();

                        if (Nodes > 0)
                        {
                            SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Ver flujos del nodo", freeText = "&#x1F50D;" });
                        }

                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Crear flujo", freeText = "&#x1F195;" });
                    }
                    else
                    {
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Crear flujo", freeText = "&#x1F195;" });
                    }

                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                    ResponseArray.Add(new ResponseElement() { Text = response_text });

                    response.Response = ResponseArray;
                    // Returning to Status 2 lets the user alternate between Status 2 and Status 3
                    // to walk deeper. The position goes back to the top level only when a chat is
                    // chosen again in Status 1.
                    response.Status = 2;

                    return Ok(response);
                }

                else if (Body.Status == 4)
                {
                    T_Users Usuario = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Locations Location = db.T_Locations.Where(u => u.ID == Usuario.Location_ID).FirstOrDefault();

                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    // Reads the chosen chat back from the variable saved in Status 1.
                    int Chat_ID = Convert.ToInt32(Chat_Variable.Value);
                    T_Chats Chat = db.T_Chats.Where(u => u.ID == Chat_ID).FirstOrDefault();

                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();
                    // Flow_ID is the current position, which becomes the Parent of the new row.
                    int Flow_ID = Convert.ToInt32(Flow_Variable.Value);

                    // Rejects the form before anything is saved if a flow with the same name
                    // already exists under the same parent in the same chat. The same name under a
                    // different parent, or in a different chat, is allowed.
                    T_Flows T_Flows = db.T_Flows.Where(u => u.Name == Body.ListInputs.Inputs[0].Response && u.Chat_ID == Chat.ID && u.Parent == Flow_ID).FirstOrDefault();

                    if (T_Flows != null)
                    {
                        ResponseArray.Add(new ResponseElement() { Text = "Ya existe un flujo bajo el mismo nombre, le gustaria crear otro flujo?" });
                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = "Seleccionar una opcion...", Options = new List<QuestionElement.SelectOptions>() { new QuestionElement.SelectOptions() { Value = "Si" }, new QuestionElement.SelectOptions() { Value = "No" } } } };

                        // Success is set to 1 even on this rejection. The Si/No question is
                        // answered in Status 5.
                        response.Success = 1;
                        response.Status = 5;
                        response.Response = ResponseArray;
                        return Ok(response);
                    }

                    // Unrecognised or empty answers keep the initial 0. For example, Inputs[1] =
                    // "Flujo" gives 1, while "Nodo", "" or any other text gives 0.
                    int Nodo_Flujo = 0;
                    if (Body.ListInputs.Inputs[1].Response == "Flujo")
                    {
                        Nodo_Flujo = 1;
                    }
                    else if (Body.ListInputs.Inputs[1].Response == "Nodo")
                    {
                        Nodo_Flujo = 0;
                    }

                    int Estatus = 0;
                    if (Body.ListInputs.Inputs[4].Response == "Activo")
                    {
                        Estatus = 1;
                    }
                    else if (Body.ListInputs.Inputs[4].Response == "Inactivo")
                    {
                        Estatus = 0;
                    }

                    // The stored code is 2 for "Local", not 1. For example, Inputs[6] = "Local"
                    // gives Global 2 and "Restringido" gives 0.
                    int Visibilidad = 0;
                    if (Body.ListInputs.Inputs[6].Response == "Local")
                    {
                        Visibilidad = 2;
                    }
                    else if (Body.ListInputs.Inputs[6].Response == "Restringido")
                    {
                        Visibilidad = 0;
                    }

                    // If the chosen text matches no language, Lenguaje is null and the insert
                    // below throws when it reads Lenguaje.ID. The endpoint check runs before that
                    // read.
                    T_Languages Lenguaje = db.T_Languages.Where(u => u.Language == Body.ListInputs.Inputs[7].Response).FirstOrDefault();

                    // Only rows of type "Flujo" (Category 1) need an endpoint. For example, Tipo
                    // "Flujo" with Endpoint "" is refused here, while Tipo "Nodo" with Endpoint ""
                    // passes and is stored with an empty endpoint.
                    if (Nodo_Flujo == 1 && Body.ListInputs.Inputs[2].Response.Length == 0)
                    {
                        ResponseArray.Add(new ResponseElement() { Text = "El flujo debera contener la url del endpoint, le gustaria generar otro flujo?" });
                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = "Seleccionar una opcion...", Options = new List<QuestionElement.SelectOptions>() { new QuestionElement.SelectOptions() { Value = "Si" }, new QuestionElement.SelectOptions() { Value = "No" } } } };

                        response.Success = 1;
                        response.Status = 5;
                        response.Response = ResponseArray;
                        return Ok(response);
                    }

                    // Adds the new row as a child of the current position, so a flow created right
                    // after Status 1 gets Parent 0. Restriction is always 0, and Global takes the
                    // Visibilidad code.
                    db.T_Flows.Add(new T_Flows()
                    {
                        Category = Nodo_Flujo,
                        Chat_ID = Chat.ID,
                        Endpoint = Body.ListInputs.Inputs[2].Response,
                        Emoji = Body.ListInputs.Inputs[3].Response,
                        Status = Estatus,
                        Prefix = Body.ListInputs.Inputs[5].Response,
                        Global = Visibilidad,
                        Language_ID = Lenguaje.ID,
                        Parent = Convert.ToInt32(Flow_Variable.Value),
                        Name = Body.ListInputs.Inputs[0].Response,
                        Restriction = 0,
                    });

                    // Commits the single insert. Nothing was written earlier in this step, so a
                    // rejection above leaves the table unchanged.
                    db.SaveChanges();

                    ResponseArray.Add(new ResponseElement() { Text = "Flujo generado correctamente, le gustaria crear otro flujo?" });
                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = "Seleccionar una opcion...", Options = new List<QuestionElement.SelectOptions>() { new QuestionElement.SelectOptions() { Value = "Si" }, new QuestionElement.SelectOptions() { Value = "No" } } } };

                    response.Success = 1;
                    response.Status = 5;
                    response.Response = ResponseArray;
                    // Status 5 receives the Si/No answer to "create another".
                    return Ok(response);
                }

                else if (Body.Status == 5)
                {
                    // "Si" repeats the Status 0 chat listing and returns Status 1, so the next
                    // chat choice again resets the position to the top level.
                    if (Body.Message == "Si")
                    {
                        string text = "";
                        string response_text = "";

                        response_text = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                        text = "Seleccionar una opcion...";

                        T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                        List<T_Chats> T_Chats = db.T_Chats.Where(u => u.Location_ID == Location.ID).OrderBy(u => u.Department).ToList();

                        foreach (T_Chats chat in T_Chats)
                        {
                            SelectOptions.Add(new QuestionElement.SelectOptions() { Value = chat.Department, freeText = chat.Area });
                        }

                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                        ResponseArray.Add(new ResponseElement() { Text = response_text });

                        response.Response = ResponseArray;
                        response.Status = 1;

                        return Ok(response);
                    }
                    else
                    {
                        // Any answer other than the exact text "Si" ends the wizard with Status -1
                        // and a prompt to greet again.
                        ResponseArray.Add(new ResponseElement() { Text = "Envia hola para empezar de nuevo" });

                        response.Question = new QuestionElement() { Input = new QuestionElement.InputElement() { Placeholder = "EX: Hola" } };
                        response.Status = -1;
                        response.Response = ResponseArray;

                        return Ok(response);
                    }
                }

                // Reached when Status is outside 0 to 5; the reply asks the user to restart.
                ResponseArray.Add(new ResponseElement() { Text = "Envia hola para empezar de nuevo" });

                response.Question = new QuestionElement() { Input = new QuestionElement.InputElement() { Placeholder = "EX: Hola" } };
                response.Status = -1;
                response.Response = ResponseArray;

                return Ok(response);
            }
            catch (Exception ex)
            {
                // The exception's message is appended to the reply text, and the result is still
                // returned with Ok. A failure therefore shows up only as the text and Status -1,
                // not as an HTTP error code.
                ResponseArray.Add(new ResponseElement() { Text = "Ocurrio un error general en flows " + ex.Message });

                response.Question = new QuestionElement() { Input = new QuestionElement.InputElement() { Placeholder = "Di hola para empezar de nuevo" } };
                response.Response = ResponseArray;
                response.Status = -1;

                return Ok(response);
            }
        }


        // POST: api/Flows/Update
        [HttpPost("[action]")]
        public ActionResult Update([FromBody] Api_Flow_Body Body)
        {
            // The edit wizard follows the same step layout and the same two variables as Create.
            // It differs in that Status 1 lists flows directly, Status 2 builds a pre-filled form,
            // and Status 4 updates the row instead of inserting one.
            using var db = new DataDBContext();

            Api_Flow_Response response = new Api_Flow_Response();
            List<ResponseElement> ResponseArray = new List<ResponseElement>();
            List<QuestionElement.SelectOptions> SelectOptions = new List<QuestionElement.SelectOptions>();
            try
            {
                // Identical to Create's entry step: the caller's location chats, with Department
                // as each option's value.
                if (Body.Status == 0)
                {
                    string text = "";
                    string response_text = "";

                    response_text = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                    text = "Seleccionar una opcion...";

                    T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                    List<T_Chats> T_Chats = db.T_Chats.Where(u => u.Location_ID == Location.ID).OrderBy(u => u.Department).ToList();

                    foreach (T_Chats chat in T_Chats)
                    {
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = chat.Department, freeText = chat.Area });
                    }

                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                    ResponseArray.Add(new ResponseElement() { Text = response_text });

                    response.Response = ResponseArray;
                    response.Status = 1;

                    return Ok(response);
                }

                else if (Body.Status == 1)
                {
                    // As in Create, this resolves the chat by department name, stores it, and
                    // resets the position to "0". It then lists the top-level flows themselves
                    // rather than an action menu.
                    string text = "";
                    string response_text = "";

                    T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                    T_Chats Chat = db.T_Chats.Where(u => u.Department == Body.Message && u.Location_ID == Location.ID).FirstOrDefault();

                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    if (Chat_Variable == null)
                    {
                        db.T_Variables.Add(new T_Variables()
                        {
                            Chat_ID = Body.Chat,
                            Name = "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT",
                            User_ID = Body.UserId,
                            Value = Chat.ID.ToString()
                        });
                    }
                    else
                    {
                        Chat_Variable.Value = Chat.ID.ToString();
                    }

                    db.SaveChanges();

                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    if (Flow_Variable == null)
                    {
                        db.T_Variables.Add(new T_Variables()
                        {
                            Chat_ID = Body.Chat,
                            Name = "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS",
                            User_ID = Body.UserId,
                            Value = "0"
                        });
                    }
                    else
                    {
                        Flow_Variable.Value = "0";
                    }

                    db.SaveChanges();

                    // When the variable row was just added, the local Flow_Variable is still null,
                    // so the fallback gives 0. Otherwise its Value was just set to "0". In both
                    // cases the list below holds the top-level flows.
                    int Flow_ID = Flow_Variable != null ? Convert.ToInt32(Flow_Variable.Value) : 0;
                    List<T_Flows> T_Flows = db.T_Flows.Where(u => u.Chat_ID == Chat.ID && u.Parent == Flow_ID).OrderBy(u => u.Name).ToList();
                    response_text = "A continuacion puedes ver los flujos disponibles, utiliza el selector de abajo para elegir";
                    text = "Seleccionar una opcion...";

                    // Each option's Value is the flow Name, which Status 3 uses to find the row
                    // again.
                    foreach (T_Flows flow in T_Flows)
                    {
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = flow.Name, freeText = flow.Emoji });
                    }

                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                    ResponseArray.Add(new ResponseElement() { Text = response_text });

                    response.Response = ResponseArray;
                    // The user's choice of a flow goes to Status 3.
                    response.Status = 3;

                    return Ok(response);
                }

                else if (Body.Status == 2)
                {
                    // Menu step. The stored position here is the flow chosen in Status 3.
                    string text = "";
                    string response_text = "";

                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    // Same drill-down as in Create: it lists the children of the current flow and
                    // sends the next choice back to Status 3.
                    if (Body.Message == "Ver flujos del nodo")
                    {
                        int Chat_ID = Convert.ToInt32(Chat_Variable.Value);
                        int Flow_ID = Convert.ToInt32(Flow_Variable.Value);

                        List<T_Flows> T_Flows = db.T_Flows.Where(u => u.Chat_ID == Chat_ID && u.Parent == Flow_ID).OrderBy(u => u.Name).ToList();
                        response_text = "A continuacion puedes ver los flujos disponibles, utiliza el selector de abajo para elegir";
                        text = "Seleccionar una opcion...";

                        foreach (T_Flows flow in T_Flows)
                        {
                            SelectOptions.Add(new QuestionElement.SelectOptions() { Value = flow.Name, freeText = flow.Emoji });
                        }

                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                        ResponseArray.Add(new ResponseElement() { Text = response_text });

                        response.Status = 3;
                    }
                    else if (Body.Message == "Editar flujo")
                    {
                        // The flow to edit is the current position. The "Editar flujo" option
                        // appears only after Status 3 has stored a flow ID, so this is a real row
                        // rather than the top-level 0.
                        int Chat_ID = Convert.ToInt32(Chat_Variable.Value);
                        int Flow_ID = Convert.ToInt32(Flow_Variable.Value);

                        // The lookup checks both the ID and the chosen chat. If either fails to
                        // match, T_Flows is null and the first prefill below throws.
                        T_Flows T_Flows = db.T_Flows.Where(u => u.Chat_ID == Chat_ID && u.ID == Flow_ID).FirstOrDefault();

                        List<QuestionElement.InputListValues> InputsListValues = new List<QuestionElement.InputListValues>();
                        // Every text input carries Value from the row, so the form opens
                        // pre-filled and the user only changes what they want.
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Nombre",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Input = new QuestionElement.InputListValuesResponseInput()
                                {
                                    Placeholder = "Ejemplo Aplicaciones",
                                    Value = T_Flows.Name
                                }
                            }
                        });


                        // The current type is listed first and marked Selected. For example,
                        // Category 1 gives [Nodo, Flujo (selected)]. A Category other than 0 or 1
                        // leaves the list empty.
                        List<QuestionElement.InputListValuesResponseSelectOptions> Tipo = new List<QuestionElement.InputListValuesResponseSelectOptions>();
                        if (T_Flows.Category == 0)
                        {
                            Tipo.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Nodo", Selected = true });
                            Tipo.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Flujo" });
                        }
                        if (T_Flows.Category == 1)
                        {
                            Tipo.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Nodo" });
                            Tipo.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Flujo", Selected = true });
                        }
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Tipo",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Select = new QuestionElement.InputListValuesResponseSelect()
                                {
                                    Default = "Seleccionar una opcion...",
                                    Options = Tipo
                                }
                            }
                        });
                        // The endpoint, emoji and prefix inputs are filled from the stored row. An
                        // empty stored endpoint shows as an empty input.
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Endpoint",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Input = new QuestionElement.InputListValuesResponseInput()
                                {
                                    Placeholder = "Ejemplo https://localhost:7140/api/Controlador/Flujo",
                                    Value = T_Flows.Endpoint
                                }
                            }
                        });
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Emoji",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Input = new QuestionElement.InputListValuesResponseInput()
                                {
                                    Placeholder = "Ejemplo &#x1F3C8;",
                                    Value = T_Flows.Emoji
                                }
                            }
                        });
                        // Same pattern for status: 0 puts "Inactivo" first and selected, 1 puts
                        // "Activo" first and selected, and any other stored value yields no
                        // options.
                        List<QuestionElement.InputListValuesResponseSelectOptions> Estatus = new List<QuestionElement.InputListValuesResponseSelectOptions>();

                        if (T_Flows.Status == 0)
                        {
                            Estatus.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Inactivo", Selected = true });
                            Estatus.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Activo" });
                        }
                        if (T_Flows.Status == 1)
                        {
                            Estatus.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Activo", Selected = true });
                            Estatus.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Inactivo" });
                        }
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Estatus",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Select = new QuestionElement.InputListValuesResponseSelect()
                                {
                                    Default = "Seleccionar una opcion...",
                                    Options = Estatus
                                }
                            }
                        });
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Prefijo",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Input = new QuestionElement.InputListValuesResponseInput()
                                {
                                    Placeholder = "Ejemplo Selecciona una opcion",
                                    Value = T_Flows.Prefix
                                }
                            }
                        });
                        // Global 0 shows "Restringido" as selected and Global 2 shows "Local".
                        // Other Global values yield an empty list, because only these two codes
                        // are produced by the save step.
                        List<QuestionElement.InputListValuesResponseSelectOptions> Visibilidad = new List<QuestionElement.InputListValuesResponseSelectOptions>();
                        if (T_Flows.Global == 0)
                        {
                            Visibilidad.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Restringido", Selected = true });
                            Visibilidad.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Local" });
                        }
                        if (T_Flows.Global == 2)
                        {
                            Visibilidad.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Local", Selected = true });
                            Visibilidad.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = "Restringido" });

                        }
                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Visibilidad",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Select = new QuestionElement.InputListValuesResponseSelect()
                                {
                                    Default = "Seleccionar una opcion...",
                                    Options = Visibilidad
                                }
                            }
                        });

                        // The language whose ID equals the flow's Language_ID is marked Selected.
                        // The others are listed unmarked, in the order T_Languages returns them.
                        List<QuestionElement.InputListValuesResponseSelectOptions> Lenguajes = new List<QuestionElement.InputListValuesResponseSelectOptions>();
                        List<T_Languages> T_Languages = db.T_Languages.ToList();
                        foreach (var x in T_Languages)
                        {
                            if (x.ID == T_Flows.Language_ID)
                            {
                                Lenguajes.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = x.Language, Selected = true });
                            }
                            else
                            {
                                Lenguajes.Add(new QuestionElement.InputListValuesResponseSelectOptions() { Value = x.Language });
                            }
                        }

                        InputsListValues.Add(new QuestionElement.InputListValues()
                        {
                            Question = "Lenguaje",
                            Response = new QuestionElement.InputListValuesResponse()
                            {
                                Select = new QuestionElement.InputListValuesResponseSelect()
                                {
                                    Default = "Seleccionar una opcion...",
                                    Options = Lenguajes
                                }
                            }
                        });
                        // The inputs keep Create's index order (0 Nombre to 7 Lenguaje), which
                        // Status 4 below reads by position.
                        ResponseArray.Add(new ResponseElement() { Text = "Porfavor, aplica los cambios que deseas generar sobre la tabla" });

                        response.Question = new QuestionElement()
                        {
                            InputList = new QuestionElement.InputListElement
                            {
                                AnswerHeader = "Parametros",
                                QuestionHeader = "Respuestas",
                                InputsListValues = InputsListValues
                            }
                        };

                        // The edited form comes back with Status 4.
                        response.Status = 4;
                    }

                    // Shared exit for Status 2. A Message that matches neither option leaves
                    // Question and Status unassigned, and Response is an empty list.
                    response.Response = ResponseArray;

                    return Ok(response);
                }

                else if (Body.Status == 3)
                {
                    string text = "";
                    string response_text = "";

                    // Status 3 resolves the chosen flow by name, moves the position to it, and
                    // offers the view and edit actions.
                    T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    int Chat_ID = Convert.ToInt32(Chat_Variable.Value);
                    T_Chats Chat = db.T_Chats.Where(u => u.ID == Chat_ID).FirstOrDefault();

                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    int Flow_ID = Convert.ToInt32(Flow_Variable.Value);
                    // The name is matched among the children of the current position, mirroring
                    // Create's Status 3. If no row matches, the next line throws into the catch.
                    T_Flows Flow = db.T_Flows.Where(u => u.Name == Body.Message && u.Chat_ID == Chat.ID && u.Parent == Flow_ID).FirstOrDefault();

                    // Saving the chosen flow's ID both moves navigation down and fixes which row
                    // "Editar flujo" will load.
                    Flow_Variable.Value = Flow.ID.ToString();
                    db.SaveChanges();

                    Flow_ID = Convert.ToInt32(Flow_Variable.Value);
                    List<T_Flows> T_Flows = db.T_Flows.Where(u => u.Chat_ID == Chat.ID && u.Parent == Flow_ID).OrderBy(u => u.Name).ToList();
                    response_text = "A continuacion puedes ver las opciones de configuracion disponibles, utiliza el selector de abajo para elegir";
                    text = "Seleccionar una opcion...";

                    // Unlike Create, "Ver flujos del nodo" is offered whenever the chosen flow has
                    // any child, whatever each child's Category. "Editar flujo" is always offered.
                    if (T_Flows.Count > 0)
                    {
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Ver flujos del nodo", freeText = "&#x1F50D;" });
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Editar flujo", freeText = "&#x1F195;" });
                    }
                    else
                    {
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Editar flujo", freeText = "&#x1F195;" });
                    }

                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                    ResponseArray.Add(new ResponseElement() { Text = response_text });

                    response.Response = ResponseArray;
                    // Back to Status 2, which handles the chosen action.
                    response.Status = 2;

                    return Ok(response);
                }

                else if (Body.Status == 4)
                {
                    T_Users Usuario = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();

                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    // Status 4 reads the chat and position exactly as Status 2 stored them.
                    int Chat_ID = Convert.ToInt32(Chat_Variable.Value);
                    T_Chats Chat = db.T_Chats.Where(u => u.ID == Chat_ID).FirstOrDefault();

                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    int Flow_ID = Convert.ToInt32(Flow_Variable.Value);
                    // The row being edited is loaded by ID alone.
                    T_Flows Flow = db.T_Flows.Where(u => u.ID == Flow_ID).FirstOrDefault();

                    // The name must be unique among the edited flow's siblings (same chat and
                    // Parent), excluding the row itself. For example, renaming flow 41 under
                    // Parent 0 to "Soporte" fails if another top-level flow in the chat has that
                    // name, while resubmitting 41 with its unchanged name passes because u.ID !=
                    // Flow.ID skips it.
                    T_Flows T_Flows = db.T_Flows.Where(u => u.Name == Body.ListInputs.Inputs[0].Response && u.Chat_ID == Chat.ID && u.Parent == Flow.Parent && u.ID != Flow.ID).FirstOrDefault();

                    if (T_Flows != null)
                    {
                        // This rejection returns before any field is changed, so the tracked
                        // entity is saved untouched.
                        ResponseArray.Add(new ResponseElement() { Text = "Ya existe un flujo bajo el mismo nombre, le gustaria generar accesos a otro modulo?" });
                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = "Seleccionar una opcion...", Options = new List<QuestionElement.SelectOptions>() { new QuestionElement.SelectOptions() { Value = "Si" }, new QuestionElement.SelectOptions() { Value = "No" } } } };

                        response.Success = 1;
                        response.Status = 5;
                        response.Response = ResponseArray;
                        return Ok(response);
                    }

                    // Uses the same text-to-code mappings as Create, with unrecognised answers
                    // falling back to 0.
                    int Nodo_Flujo = 0;
                    if (Body.ListInputs.Inputs[1].Response == "Flujo")
                    {
                        Nodo_Flujo = 1;
                    }
                    else if (Body.ListInputs.Inputs[1].Response == "Nodo")
                    {
                        Nodo_Flujo = 0;
                    }

                    int Estatus = 0;
                    if (Body.ListInputs.Inputs[4].Response == "Activo")
                    {
                        Estatus = 1;
                    }
                    else if (Body.ListInputs.Inputs[4].Response == "Inactivo")
                    {
                        Estatus = 0;
                    }

                    int Visibilidad = 0;
                    if (Body.ListInputs.Inputs[6].Response == "Local")
                    {
                        Visibilidad = 2;
                    }
                    else if (Body.ListInputs.Inputs[6].Response == "Restringido")
                    {
                        Visibilidad = 0;
                    }

                    // A language text with no matching row leaves Lenguaje null, and the
                    // assignment below then throws into the catch.
                    T_Languages Lenguaje = db.T_Languages.Where(u => u.Language == Body.ListInputs.Inputs[7].Response).FirstOrDefault();

                    // Same endpoint rule as Create: a "Flujo" needs an endpoint. Because it runs
                    // before any field is assigned, a refusal leaves the row unchanged.
                    if (Nodo_Flujo == 1 && Body.ListInputs.Inputs[2].Response.Length == 0)
                    {
                        ResponseArray.Add(new ResponseElement() { Text = "El flujo debera contener la url del endpoint, le gustaria generar otro flujo ?" });
                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = "Seleccionar una opcion...", Options = new List<QuestionElement.SelectOptions>() { new QuestionElement.SelectOptions() { Value = "Si" }, new QuestionElement.SelectOptions() { Value = "No" } } } };

                        response.Success = 1;
                        response.Status = 5;
                        response.Response = ResponseArray;
                        return Ok(response);
                    }

                    // Overwrites the tracked row in place. ID and Parent are left as they are, so
                    // the flow keeps its place in the tree. Restriction is forced back to 0, and
                    // Chat_ID is set to the chat chosen in Status 1.
                    Flow.Category = Nodo_Flujo;
                    Flow.Chat_ID = Chat.ID;
                    Flow.Endpoint = Body.ListInputs.Inputs[2].Response;
                    Flow.Emoji = Body.ListInputs.Inputs[3].Response;
                    Flow.Status = Estatus;
                    Flow.Prefix = Body.ListInputs.Inputs[5].Response;
                    Flow.Global = Visibilidad;
                    Flow.Language_ID = Lenguaje.ID;
                    Flow.Name = Body.ListInputs.Inputs[0].Response;
                    Flow.Restriction = 0;

                    // One SaveChanges writes all the field changes together.
                    db.SaveChanges();

                    ResponseArray.Add(new ResponseElement() { Text = "Flujo actualizado correctamente, le gustaria actualizar otro flujo?" });
                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = "Seleccionar una opcion...", Options = new List<QuestionElement.SelectOptions>() { new QuestionElement.SelectOptions() { Value = "Si" }, new QuestionElement.SelectOptions() { Value = "No" } } } };

                    response.Success = 1;
                    // Status 5 receives the Si/No answer to "update another".
                    response.Status = 5;
                    response.Response = ResponseArray;
                    return Ok(response);
                }

                else if (Body.Status == 5)
                {
                    // Same ending as Create: "Si" restarts at the chat list with Status 1;
                    // anything else returns Status -1.
                    if (Body.Message == "Si")
                    {
                        string text = "";
                        string response_text = "";

                        response_text = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                        text = "Seleccionar una opcion...";

                        T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                        List<T_Chats> T_Chats = db.T_Chats.Where(u => u.Location_ID == Location.ID).OrderBy(u => u.Department).ToList();

                        foreach (T_Chats chat in T_Chats)
                        {
                            SelectOptions.Add(new QuestionElement.SelectOptions() { Value = chat.Department, freeText = chat.Area });
                        }

                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                        ResponseArray.Add(new ResponseElement() { Text = response_text });

                        response.Response = ResponseArray;
                        response.Status = 1;

                        return Ok(response);
                    }
                    else
                    {
                        ResponseArray.Add(new ResponseElement() { Text = "Envia hola para empezar de nuevo" });

                        response.Question = new QuestionElement() { Input = new QuestionElement.InputElement() { Placeholder = "EX: Hola" } };
                        response.Status = -1;
                        response.Response = ResponseArray;

                        return Ok(response);
                    }
                }

                // Fallback for any Status outside 0 to 5.
                ResponseArray.Add(new ResponseElement() { Text = "Envia hola para empezar de nuevo" });

                response.Question = new QuestionElement() { Input = new QuestionElement.InputElement() { Placeholder = "EX: Hola" } };
                response.Status = -1;
                response.Response = ResponseArray;

                return Ok(response);
            }
            catch (Exception ex)
            {
                // Errors end the conversation with Status -1 and the exception text, returned as
                // an ordinary Ok reply.
                ResponseArray.Add(new ResponseElement() { Text = "Ocurrio un error general en flows " + ex.Message });

                response.Question = new QuestionElement() { Input = new QuestionElement.InputElement() { Placeholder = "Di hola para empezar de nuevo" } };
                response.Response = ResponseArray;
                response.Status = -1;

                return Ok(response);
            }
        }

        // POST: api/Flows/Delete
        [HttpPost("[action]")]
        public ActionResult Delete([FromBody] Api_Flow_Body Body)
        {
            // The removal wizard reuses the navigation of the edit wizard. Status 2 asks for
            // confirmation and Status 4 performs the removal once the answer is "Si".
            using var db = new DataDBContext();

            Api_Flow_Response response = new Api_Flow_Response();
            List<ResponseElement> ResponseArray = new List<ResponseElement>();
            List<QuestionElement.SelectOptions> SelectOptions = new List<QuestionElement.SelectOptions>();

            try
            {
                // Entry step, the same as in the other two actions.
                if (Body.Status == 0)
                {
                    string text = "";
                    string response_text = "";

                    response_text = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                    text = "Seleccionar una opcion...";

                    T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                    List<T_Chats> T_Chats = db.T_Chats.Where(u => u.Location_ID == Location.ID).OrderBy(u => u.Department).ToList();

                    foreach (T_Chats chat in T_Chats)
                    {
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = chat.Department, freeText = chat.Area });
                    }

                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                    ResponseArray.Add(new ResponseElement() { Text = response_text });

                    response.Response = ResponseArray;
                    response.Status = 1;

                    return Ok(response);
                }

                else if (Body.Status == 1)
                {
                    // Stores the chosen chat, resets the position to "0", and lists the top-level
                    // flows by name, as in the edit wizard.
                    string text = "";
                    string response_text = "";

                    T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                    T_Chats Chat = db.T_Chats.Where(u => u.Department == Body.Message && u.Location_ID == Location.ID).FirstOrDefault();

                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    if (Chat_Variable == null)
                    {
                        db.T_Variables.Add(new T_Variables()
                        {
                            Chat_ID = Body.Chat,
                            Name = "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT",
                            User_ID = Body.UserId,
                            Value = Chat.ID.ToString()
                        });
                    }
                    else
                    {
                        Chat_Variable.Value = Chat.ID.ToString();
                    }

                    db.SaveChanges();

                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    if (Flow_Variable == null)
                    {
                        db.T_Variables.Add(new T_Variables()
                        {
                            Chat_ID = Body.Chat,
                            Name = "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS",
                            User_ID = Body.UserId,
                            Value = "0"
                        });
                    }
                    else
                    {
                        Flow_Variable.Value = "0";
                    }

                    db.SaveChanges();

                    // This falls back to 0 when the variable row was just created, and otherwise
                    // reads the "0" just written. In both cases the top-level flows are listed.
                    int Flow_ID = Flow_Variable != null ? Convert.ToInt32(Flow_Variable.Value) : 0;
                    List<T_Flows> T_Flows = db.T_Flows.Where(u => u.Chat_ID == Chat.ID && u.Parent == Flow_ID).OrderBy(u => u.Name).ToList();
                    response_text = "A continuacion puedes ver los flujos disponibles, utiliza el selector de abajo para elegir";
                    text = "Seleccionar una opcion...";

                    foreach (T_Flows flow in T_Flows)
                    {
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = flow.Name, freeText = flow.Emoji });
                    }

                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                    ResponseArray.Add(new ResponseElement() { Text = response_text });

                    response.Response = ResponseArray;
                    // The picked flow name goes to Status 3.
                    response.Status = 3;

                    return Ok(response);
                }

                else if (Body.Status == 2)
                {
                    // Action step for the flow stored as the current position.
                    string text = "";
                    string response_text = "";

                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    // Drills into the children of the current flow and returns Status 3 for the
                    // next pick.
                    if (Body.Message == "Ver flujos del nodo")
                    {
                        int Chat_ID = Convert.ToInt32(Chat_Variable.Value);
                        int Flow_ID = Convert.ToInt32(Flow_Variable.Value);

                        List<T_Flows> T_Flows = db.T_Flows.Where(u => u.Chat_ID == Chat_ID && u.Parent == Flow_ID).OrderBy(u => u.Name).ToList();
                        response_text = "A continuacion puedes ver los flujos disponibles, utiliza el selector de abajo para elegir";
                        text = "Seleccionar una opcion...";

                        foreach (T_Flows flow in T_Flows)
                        {
                            SelectOptions.Add(new QuestionElement.SelectOptions() { Value = flow.Name, freeText = flow.Emoji });
                        }

                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                        ResponseArray.Add(new ResponseElement() { Text = response_text });

                        response.Status = 3;
                    }
                    else if (Body.Message == "Eliminar flujo")
                    {
                        // Asks for Si/No confirmation before removing anything; the answer goes to
                        // Status 4.
                        ResponseArray.Add(new ResponseElement() { Text = "Esta seguro que desea eliminar el flujo?, esta accion eliminara todos los nodos y flujos que esten asociados a el" });
                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = "Seleccionar una opcion...", Options = new List<QuestionElement.SelectOptions>() { new QuestionElement.SelectOptions() { Value = "Si" }, new QuestionElement.SelectOptions() { Value = "No" } } } };

                        response.Status = 4;
                        response.Response = ResponseArray;

                        return Ok(response);
                    }

                    // Reached after the drill-down, or when Message matches neither option; in the
                    // second case Question and Status are left unassigned.
                    response.Response = ResponseArray;

                    return Ok(response);
                }

                else if (Body.Status == 3)
                {
                    // Resolves the picked flow by name, moves the position to it, and offers the
                    // view and remove actions.
                    string text = "";
                    string response_text = "";

                    T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                    T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    int Chat_ID = Convert.ToInt32(Chat_Variable.Value);
                    T_Chats Chat = db.T_Chats.Where(u => u.ID == Chat_ID).FirstOrDefault();

                    T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                    && u.User_ID == Body.UserId
                    && u.Chat_ID == Body.Chat).FirstOrDefault();

                    int Flow_ID = Convert.ToInt32(Flow_Variable.Value);
                    // The name is matched among the children of the current position in the chosen
                    // chat. If no row matches, the next line throws into the catch.
                    T_Flows Flow = db.T_Flows.Where(u => u.Name == Body.Message && u.Chat_ID == Chat.ID && u.Parent == Flow_ID).FirstOrDefault();

                    // The ID saved here is the row that Status 4 will remove if the user confirms.
                    Flow_Variable.Value = Flow.ID.ToString();
                    db.SaveChanges();

                    Flow_ID = Convert.ToInt32(Flow_Variable.Value);
                    List<T_Flows> T_Flows = db.T_Flows.Where(u => u.Chat_ID == Chat.ID && u.Parent == Flow_ID).OrderBy(u => u.Name).ToList();
                    response_text = "A continuacion puedes ver las opciones de configuracion disponibles, utiliza el selector de abajo para elegir";
                    text = "Seleccionar una opcion...";

                    // "Ver flujos del nodo" appears when the flow has any children. "Eliminar
                    // flujo" is always offered, even though Status 4 refuses flows that still have
                    // children.
                    if (T_Flows.Count > 0)
                    {
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Ver flujos del nodo", freeText = "&#x1F50D;" });
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Eliminar flujo", freeText = "&#x1F195;" });
                    }
                    else
                    {
                        SelectOptions.Add(new QuestionElement.SelectOptions() { Value = "Eliminar flujo", freeText = "&#x1F195;" });
                    }

                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                    ResponseArray.Add(new ResponseElement() { Text = response_text });

                    response.Response = ResponseArray;
                    response.Status = 2;

                    return Ok(response);
                }

                else if (Body.Status == 4)
                {

                    // Only the exact answer "Si" removes anything; every other reply falls through
                    // to the "will not be removed" message.
                    if (Body.Message == "Si")
                    {
                        T_Users Usuario = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();

                        T_Variables Chat_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT"
                        && u.User_ID == Body.UserId
                        && u.Chat_ID == Body.Chat).FirstOrDefault();

                        int Chat_ID = Convert.ToInt32(Chat_Variable.Value);
                        T_Chats Chat = db.T_Chats.Where(u => u.ID == Chat_ID).FirstOrDefault();

                        T_Variables Flow_Variable = db.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS"
                        && u.User_ID == Body.UserId
                        && u.Chat_ID == Body.Chat).FirstOrDefault();

                        int Flow_ID = Convert.ToInt32(Flow_Variable.Value);
                        // The target is loaded by ID alone from the stored position.
                        T_Flows Flow = db.T_Flows.Where(u => u.ID == Flow_ID).FirstOrDefault();

                        // Counts rows whose Parent is this flow in any chat, not only the chosen
                        // one. For example, flow 41 with one child gives Children = 1, so nothing
                        // is removed and the user must remove the child first.
                        int Children = db.T_Flows.Where(u => u.Parent == Flow.ID).ToList().Count();

                        if (Children > 0)
                        {
                            ResponseArray.Add(new ResponseElement() { Text = "No es posible eliminar ya que hay nodos/flujos dependiendo de este, porfavor elimine primero las dependencias, le gustaria eliminar otro flujo?" });

                            response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = "Seleccionar una opcion...", Options = new List<QuestionElement.SelectOptions>() { new QuestionElement.SelectOptions() { Value = "Si" }, new QuestionElement.SelectOptions() { Value = "No" } } } };

                            response.Success = 1;
                            response.Status = 5;
                            response.Response = ResponseArray;

                            return Ok(response);
                        }

                        // Log rows that reference the flow are staged for removal together with
                        // the flow. The single SaveChanges below commits both, so no T_Flows_Log
                        // row is left holding the removed ID.
                        List<T_Flows_Log> T_Flows_log = db.T_Flows_Log.Where(u => u.Flow_ID == Flow.ID).ToList();

                        db.T_Flows_Log.RemoveRange(T_Flows_log);

                        db.T_Flows.Remove(Flow);
                        db.SaveChanges();

                        ResponseArray.Add(new ResponseElement() { Text = "Flujo eliminado correctamente, le gustaria eliminar otro flujo?" });

                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = "Seleccionar una opcion...", Options = new List<QuestionElement.SelectOptions>() { new QuestionElement.SelectOptions() { Value = "Si" }, new QuestionElement.SelectOptions() { Value = "No" } } } };

                        response.Success = 1;
                        // After this, the position variable still holds the removed flow's ID.
                        // Status 5 with "Si" leads back to Status 1, which resets it to "0".
                        response.Status = 5;
                        response.Response = ResponseArray;

                        return Ok(response);
                    }

                    // Any reply other than "Si" leaves the data unchanged and offers to start
                    // another removal.
                    ResponseArray.Add(new ResponseElement() { Text = "El flujo no se eliminara, le gustaria eliminar otro flujo?" });

                    response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = "Seleccionar una opcion...", Options = new List<QuestionElement.SelectOptions>() { new QuestionElement.SelectOptions() { Value = "Si" }, new QuestionElement.SelectOptions() { Value = "No" } } } };

                    response.Success = 1;
                    response.Status = 5;
                    response.Response = ResponseArray;

                    return Ok(response);
                }

                else if (Body.Status == 5)
                {
                    // Same ending as the other wizards: "Si" returns to the chat list with Status
                    // 1, and any other answer returns Status -1.
                    if (Body.Message == "Si")
                    {
                        string text = "";
                        string response_text = "";

                        response_text = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                        text = "Seleccionar una opcion...";

                        T_Users User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        T_Locations Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();

                        List<T_Chats> T_Chats = db.T_Chats.Where(u => u.Location_ID == Location.ID).OrderBy(u => u.Department).ToList();

                        foreach (T_Chats chat in T_Chats)
                        {
                            SelectOptions.Add(new QuestionElement.SelectOptions() { Value = chat.Department, freeText = chat.Area });
                        }

                        response.Question = new QuestionElement() { Select = new QuestionElement.SelectElement() { Default = text, Options = SelectOptions } };
                        ResponseArray.Add(new ResponseElement() { Text = response_text });

                        response.Response = ResponseArray;
                        response.Status = 1;

                        return Ok(response);
                    }
                    else
                    {
                        ResponseArray.Add(new ResponseElement() { Text = "Envia hola para empezar de nuevo" });

                        response.Question = new QuestionElement() { Input = new QuestionElement.InputElement() { Placeholder = "EX: Hola" } };
                        response.Status = -1;
                        response.Response = ResponseArray;

                        return Ok(response);
                    }
                }

                // Fallback for any Status outside 0 to 5.
                ResponseArray.Add(new ResponseElement() { Text = "Envia hola para empezar de nuevo" });

                response.Question = new QuestionElement() { Input = new QuestionElement.InputElement() { Placeholder = "EX: Hola" } };
                response.Status = -1;
                response.Response = ResponseArray;

                return Ok(response);
            }
            catch (Exception ex)
            {
                // Errors are reported in the reply text with Status -1, returned through Ok like
                // every other path.
                ResponseArray.Add(new ResponseElement() { Text = "Ocurrio un error general en flows " + ex.Message });

                response.Question = new QuestionElement() { Input = new QuestionElement.InputElement() { Placeholder = "Di hola para empezar de nuevo" } };
                response.Response = ResponseArray;
                response.Status = -1;

                return Ok(response);
            }
        }
    }
}
