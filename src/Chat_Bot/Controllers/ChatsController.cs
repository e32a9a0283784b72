/*
 * Runs three step-by-step chat-bot conversations over HTTP that create, edit and delete T_Chats
 * rows for the caller's location. Each request carries its current step in Body.Status. Each reply
 * carries message texts, a Question that describes the next input widget, and in FlowApi.Status
 * the step the client should send next; -1 means start over. Create inserts a chat from a
 * three-field form. Update and Delete first list the location's chats and store the picked
 * department name in a T_Variables row keyed by Body.Chat and Body.UserId, and later steps find
 * the chat again through that stored name. Each call builds its own database context, so only what
 * is saved to the database carries over between steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Chat_Bot.Classes.Home;
using Chat_Bot.Models;
using Microsoft.AspNetCore.Mvc;

namespace Chat_Bot.Controllers
{
    /// <summary>
    /// Attribute routing maps this controller to api/Chats, and each action's "[action]" template
    /// appends the method name. The three entry points are therefore POST api/Chats/Create,
    /// api/Chats/Update and api/Chats/Delete. With [ApiController], model-validation failures get
    /// an automatic 400 response before the action body runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ChatsController : ControllerBase
    {
        /// <summary>
        /// Create conversation: step 0 sends a blank form, step 1 checks the name and inserts the
        /// chat, and step 2 asks whether to create another. Every branch, errors included, answers
        /// 200 OK, so callers must read the outcome from FlowApi.Status, FlowApi.Success and the
        /// message texts, not from the HTTP status.
        /// </summary>
        [HttpPost("[action]")]
        public ActionResult Create([FromBody] Api_Flow_Body Body)
        {
            using DataDBContext db = new DataDBContext();
            // Reply envelope; whichever branch runs sets its Question, Response and Status just
            // before returning.
            Api_Flow_Response FlowApi = new Api_Flow_Response();
            // Collects this reply's chat messages in display order. The catch block adds to this
            // same list, so any texts added before an exception are sent together with the error
            // text.
            List<ResponseElement> FlowApiResponse = new List<ResponseElement>();
            // Every step that reads Body or touches the database sits inside this try. A missing
            // row, a short input list or a failed save therefore becomes the restart reply from
            // the catch block and does not escape the action.
            try
            {
                // Step 0 ignores the rest of the body and always returns the empty form with next
                // step 1.
                if (Body.Status == 0)
                {
                    FlowApiResponse.Add(new ResponseElement { Text = "¿Puedes enviarme los siguientes datos del chat bot?" });
                    // Step 1 reads the answers back by position: Inputs[0] becomes Department,
                    // Inputs[1] Area and Inputs[2] Description. The order of the rows added here
                    // must match those indexes. If rows are reordered or one is inserted in front,
                    // the values land in the wrong columns.
                    List<QuestionElement.InputListValues> Inputs = new List<QuestionElement.InputListValues>();
                    // First row is the bot name, stored as T_Chats.Department. Update and Delete
                    // later use that name, together with the location, to find the chat.
                    Inputs.Add(new QuestionElement.InputListValues
                    {
                        Question = "Nombre",
                        Response = new QuestionElement.InputListValuesResponse
                        {
                            Input = new QuestionElement.InputListValuesResponseInput
                            {
                                Placeholder = "Ejemplo MES"
                            }
                        }
                    });
                    // Second row, stored as T_Chats.Area and shown as the free text next to each
                    // chat in the Update and Delete lists.
                    Inputs.Add(new QuestionElement.InputListValues
                    {
                        Question = "Area",
                        Response = new QuestionElement.InputListValuesResponse
                        {
                            Input = new QuestionElement.InputListValuesResponseInput
                            {
                                Placeholder = "Ejemplo INGENIERIA INDUSTRIAL"
                            }
                        }
                    });
                    // Third row, stored as T_Chats.Description.
                    Inputs.Add(new QuestionElement.InputListValues
                    {
                        Question = "Descripcion",
                        Response = new QuestionElement.InputListValuesResponse
                        {
                            Input = new QuestionElement.InputListValuesResponseInput
                            {
                                Placeholder = "Ejemplo -Enfocado para resolver problemas del area"
                            }
                        }
                    });
                    // Wraps the three rows in an InputList question, with one header for the
                    // question column and one for the answers.
                    FlowApi.Question = new QuestionElement
                    {
                        InputList = new QuestionElement.InputListElement
                        {
                            QuestionHeader = "Parametros",
                            AnswerHeader = "Respuestas",
                            InputsListValues = Inputs
                        }
                    };
                    FlowApi.Response = FlowApiResponse;
                    // The client returns the filled form with Status 1, which runs the duplicate
                    // check and insert below.
                    FlowApi.Status = 1;
                    return Ok(FlowApi);
                }
                // Step 1 needs Body.ListInputs.Inputs to hold at least three answers. With fewer,
                // the indexing throws and the catch block sends the restart reply.
                if (Body.Status == 1)
                {
                    // The caller's Location_ID scopes both the duplicate check and the new row. If
                    // no user has this ID, Usuario is null, reading its Location_ID throws, and
                    // the request ends in the catch block.
                    T_Users Usuario = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    // Duplicate check on department name within one location. For example, if
                    // location 3 already has "MES", a user in location 3 who submits "MES" gets
                    // the form back, while a user in location 4 can still create "MES".
                    T_Chats ChatRegistered = db.T_Chats.Where(u => u.Department == Body.ListInputs.Inputs[0].Response && u.Location_ID == Usuario.Location_ID).FirstOrDefault();
                    if (ChatRegistered != null)
                    {
                        // The rejected name is HTML-encoded because response texts carry markup
                        // elsewhere in this controller (the detail cards embed <br> and <img>). A
                        // name such as "<b>" is shown as typed.
                        FlowApiResponse.Add(new ResponseElement { Text = "El chat bot con nombre " + WebUtility.HtmlEncode(Body.ListInputs.Inputs[0].Response) + "" +
                            " ya fue creado con anterioridad, intente con otro nombre porfavor" });
                        FlowApiResponse.Add(new ResponseElement { Text = "¿Puedes enviarme los siguientes datos del chat bot?" });
                        // Rebuilds the step-0 form so the user can retry. Any change to the field
                        // order must also be made here and in step 2's "Si" branch, because step 1
                        // reads answers by index.
                        List<QuestionElement.InputListValues> Inputs = new List<QuestionElement.InputListValues>();
                        Inputs.Add(new QuestionElement.InputListValues
                        {
                            Question = "Nombre",
                            Response = new QuestionElement.InputListValuesResponse
                            {
                                Input = new QuestionElement.InputListValuesResponseInput
                                {
                                    Placeholder = "Ejemplo MES"
                                }
                            }
                        });
                        Inputs.Add(new QuestionElement.InputListValues
                        {
                            Question = "Area",
                            Response = new QuestionElement.InputListValuesResponse
                            {
                                Input = new QuestionElement.InputListValuesResponseInput
                                {
                                    Placeholder = "Ejemplo INGENIERIA INDUSTRIAL"
                                }
                            }
                        });
                        Inputs.Add(new QuestionElement.InputListValues
                        {
                            Question = "Descripcion",
                            Response = new QuestionElement.InputListValuesResponse
                            {
                                Input = new QuestionElement.InputListValuesResponseInput
                                {
                                    Placeholder = "Ejemplo -Enfocado para resolver problemas del area"
                                }
                            }
                        });
                        FlowApi.Question = new QuestionElement
                        {
                            InputList = new QuestionElement.InputListElement
                            {
                                QuestionHeader = "Parametros",
                                AnswerHeader = "Respuestas",
                                InputsListValues = Inputs
                            }
                        };
                        FlowApi.Response = FlowApiResponse;
                        // Stays at step 1, so the next submission goes through the duplicate check
                        // again.
                        FlowApi.Status = 1;
                        return Ok(FlowApi);
                    }
                    // New chats start with Status 1, which the Update detail card shows as
                    // Activado, and Global 0. They belong to the caller's location. Avatar is not
                    // set here; it can be filled later through Update step 7.
                    db.T_Chats.Add(new T_Chats
                    {
                        Department = Body.ListInputs.Inputs[0].Response,
                        Area = Body.ListInputs.Inputs[1].Response,
                        Status = 1,
                        Description = Body.ListInputs.Inputs[2].Response,
                        Global = 0,
                        Location_ID = Usuario.Location_ID,

                    });
                    // The insert is committed before the success text is built. If the save fails,
                    // no success message is added and the catch block replies instead.
                    db.SaveChanges();
                    // Encoded for the same reason as the duplicate-name message; the raw name is
                    // what was stored.
                    FlowApiResponse.Add(new ResponseElement { Text = "El chat bot con nombre " + WebUtility.HtmlEncode(Body.ListInputs.Inputs[0].Response) + "" +
                            " fue creado correctamente, le gustaria crear otro chat bot?" });
                    FlowApi.Response = FlowApiResponse;
                    // Success is set only on this path. Every other reply in this controller
                    // leaves it unset on the new Api_Flow_Response.
                    FlowApi.Success = 1;
                    // Step 2 expects the Si/No answer from the select built below.
                    FlowApi.Status = 2;
                    List<QuestionElement.SelectOptions> Selects = new List<QuestionElement.SelectOptions>();
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Si",
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "No",
                    });
                    // Only Select is filled, so this reply carries a dropdown question and no text
                    // input or form.
                    FlowApi.Question = new QuestionElement
                    {

                        Select = new QuestionElement.SelectElement
                        {
                            Default = "Seleccionar una opcion",
                            Options = Selects
                        }
                    };
                    return Ok(FlowApi);
                }
                // Step 2: Body.Message is the chosen option. Only an exact "Si" reopens the form.
                // "No", null, or "si" in another case all end the conversation.
                if (Body.Status == 2)
                {
                    if (Body.Message == "Si")
                    {
                        // Same three-row form as step 0, returned with next step 1, so the user
                        // can create several chats in a row.
                        FlowApiResponse.Add(new ResponseElement { Text = "¿Puedes enviarme los siguientes datos del chat bot?" });
                        List<QuestionElement.InputListValues> Inputs = new List<QuestionElement.InputListValues>();
                        Inputs.Add(new QuestionElement.InputListValues
                        {
                            Question = "Nombre",
                            Response = new QuestionElement.InputListValuesResponse
                            {
                                Input = new QuestionElement.InputListValuesResponseInput
                                {
                                    Placeholder = "Ejemplo MES"
                                }
                            }
                        });
                        Inputs.Add(new QuestionElement.InputListValues
                        {
                            Question = "Area",
                            Response = new QuestionElement.InputListValuesResponse
                            {
                                Input = new QuestionElement.InputListValuesResponseInput
                                {
                                    Placeholder = "Ejemplo INGENIERIA INDUSTRIAL"
                                }
                            }
                        });
                        Inputs.Add(new QuestionElement.InputListValues
                        {
                            Question = "Descripcion",
                            Response = new QuestionElement.InputListValuesResponse
                            {
                                Input = new QuestionElement.InputListValuesResponseInput
                                {
                                    Placeholder = "Ejemplo -Enfocado para resolver problemas del area"
                                }
                            }
                        });
                        FlowApi.Question = new QuestionElement
                        {
                            InputList = new QuestionElement.InputListElement
                            {
                                QuestionHeader = "Parametros",
                                AnswerHeader = "Respuestas",
                                InputsListValues = Inputs
                            }
                        };
                        FlowApi.Response = FlowApiResponse;
                        FlowApi.Status = 1;
                        return Ok(FlowApi);
                    }
                    // Closing reply: asks the user to send "hola" to start again and marks the
                    // conversation finished with Status -1.
                    FlowApiResponse.Add(new ResponseElement { Text = "Envia hola para empezar de nuevo" });
                    FlowApi.Question = new QuestionElement
                    {
                        Input = new QuestionElement.InputElement
                        {
                            Placeholder = "EX: Hola"
                        }
                    };
                    // -1 is the restart marker shared by every dead end and by the error replies
                    // of all three actions.
                    FlowApi.Status = -1;
                    FlowApi.Response = FlowApiResponse;
                    return Ok(FlowApi);
                }
                // Any Status other than 0, 1 or 2 falls through to the restart reply without
                // touching the database.
                FlowApiResponse.Add(new ResponseElement { Text = "Envia hola para empezar de nuevo" });
                FlowApi.Question = new QuestionElement
                {
                    Input = new QuestionElement.InputElement
                    {
                        Placeholder = "EX: Hola"
                    }
                };
                FlowApi.Status = -1;
                FlowApi.Response = FlowApiResponse;
                return Ok(FlowApi);
            }
            catch (Exception e)
            {
                // The exception text is shown to the user, followed by the restart prompt.
                FlowApiResponse.Add(new ResponseElement { Text = "Ocurrio un error general en flows " + e.Message });
                FlowApiResponse.Add(new ResponseElement { Text = "Envia hola para empezar de nuevo" });
                FlowApi.Question = new QuestionElement
                {
                    Input = new QuestionElement.InputElement
                    {
                        Placeholder = "EX: Hola"
                    }
                };
                // Anything saved earlier in the same request stays saved even though the reply
                // restarts the conversation.
                FlowApi.Status = -1;
                FlowApi.Response = FlowApiResponse;
                return Ok(FlowApi);
            }
        }


        /// <summary>
        /// Update conversation: step 0 lists chats; step 1 records the pick, shows its details and
        /// offers a five-option field menu; step 2 routes the menu choice to steps 3–7. Each of
        /// steps 3–7 changes one column, saves, shows the new details and goes back to the menu at
        /// step 2. The loop ends only on an unknown Status, which gets the restart reply, or on an
        /// exception.
        /// </summary>
        [HttpPost("[action]")]
        public ActionResult Update([FromBody] Api_Flow_Body Body)
        {
            using DataDBContext db = new DataDBContext();
            Api_Flow_Response FlowApi = new Api_Flow_Response();
            List<ResponseElement> FlowApiResponse = new List<ResponseElement>();
            // Shared by several branches; each branch that builds a select assigns a fresh list
            // before adding options.
            List<QuestionElement.SelectOptions> Selects;
            // Dropdown placeholder text; each branch that builds a select sets it before use.
            string defaultInput = "";
            string responseText;

            try
            {
                // Step 0: lists every chat in the caller's location, sorted by Department. Each
                // option's Value is the department name and its free text is the area. Step 1
                // expects Body.Message to be one of those values.
                if (Body.Status == 0)
                {
                    Selects = new List<QuestionElement.SelectOptions>();
                    responseText = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                    defaultInput = "Seleccionar una opcion...";
                    var User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    // Location is fetched only for its ID, which is then used to filter chats.
                    var Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();
                    var Chats = db.T_Chats.Where(u => u.Location_ID == Location.ID).OrderBy(u => u.Department).ToList();
                    // If the location has no chats, the select goes out with no options but the
                    // next step is still 1.
                    foreach (var Chat in Chats)
                    {
                        Selects.Add(new QuestionElement.SelectOptions
                        {
                            Value = Chat.Department,
                            freeText = Chat.Area
                        });
                    }
                    FlowApi.Question = new QuestionElement
                    {
                        Select = new QuestionElement.SelectElement
                        {
                            Default = defaultInput,
                            Options = Selects
                        }
                    };
                    FlowApiResponse.Add(new ResponseElement { Text = responseText });
                    FlowApi.Response = FlowApiResponse;
                    FlowApi.Status = 1;
                    return Ok(FlowApi);
                }
                if (Body.Status == 1)
                {
                    // The caller's Location_ID scopes the lookup, because department names are
                    // checked for duplicates only within a location.
                    T_Users Username = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    // Body.Message is the department picked at step 0. If it matches no chat here,
                    // Chat is null, and reading Chat.ID below sends the request to the catch
                    // block.
                    T_Chats Chat = db.T_Chats.Where(u => u.Department == Body.Message && u.Location_ID == Username.Location_ID).FirstOrDefault();
                    // The pick is stored in a T_Variables row keyed by the fixed setting name,
                    // Body.Chat and Body.UserId. Steps 3–7 read its Value to find the same chat
                    // again, since those requests carry only the new field value in Body.Message.
                    var Variable = db.T_Variables.Where(u => u.Name == "API_FLOW_WORKY_SETTINGS_CHATS_AREA" && u.Chat_ID == Body.Chat && u.User_ID == Body.UserId).FirstOrDefault();
                    // Insert-or-update: the first pick in a conversation adds the row, and later
                    // picks overwrite its Value, so repeated selections reuse the same row.
                    if (Variable == null)
                    {
                        db.T_Variables.Add(new T_Variables
                        {
                            Name = "API_FLOW_WORKY_SETTINGS_CHATS_AREA",
                            Value = Body.Message,
                            Chat_ID = Body.Chat,
                            User_ID = Body.UserId
                        });
                    }
                    else
                    {
                        Variable.Value = Body.Message;
                    }
                    // Saved before Chat is read. The selection is stored even when the request
                    // then fails and ends in the catch block.
                    db.SaveChanges();
                    // DEPARTMENT_PICTURES is the URL prefix for avatars, and each chat's images
                    // sit under a folder named after its ID. For example, a prefix "/img/bots/"
                    // and chat ID 12 give "/img/bots/12/" followed by the avatar file name. Step 7
                    // writes files to the matching folder under wwwroot.
                    var Pictures = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault().Value;
                    var BotPictures = Pictures + Chat.ID.ToString() + "/";
                    Selects = new List<QuestionElement.SelectOptions>();
                    String CurrentStatus = "";
                    // Only 0 is shown as Desactivado; every other number is shown as Activado.
                    if (Chat.Status == 0)
                    {
                        CurrentStatus = "Desactivado";
                    }
                    else
                    {
                        CurrentStatus = "Activado";
                    }
                    // Detail card: the user-entered fields are HTML-encoded because the text
                    // itself contains <br> tags and an <img> tag. The prefix and chat ID in the
                    // image source are inserted as they are. Each line starts with an HTML
                    // character reference used as an icon, the same one shown beside the matching
                    // menu option.
                    FlowApiResponse.Add(new ResponseElement
                    {
                        Text = "Seleccionaste el bot " + WebUtility.HtmlEncode(Chat.Department) + " estos son sus datos" +
                       "<br>&#x1F3E2; Departamento: " + WebUtility.HtmlEncode(Chat.Department) +
                       "<br>&#x1F30E; Area: " + WebUtility.HtmlEncode(Chat.Area) +
                       "<br>&#x1F4DD; Descripcion: " + WebUtility.HtmlEncode(Chat.Description) +
                       "<br>&#x1F513; Estatus: " + CurrentStatus +
                        "<br>&#x1F4F7; Foto: <img style=\"height:44px;width:44px\" src=\"" + BotPictures + WebUtility.HtmlEncode(Chat.Avatar) + "\" alt=\"\" />"
                    });
                    responseText = "A continuacion puedes ver las opciones disponibles, utiliza el selector de abajo para elegir";
                    defaultInput = "Seleccionar una opcion...";
                    // These five values must match the exact strings step 2 compares against. If
                    // one is renamed here but not there, choosing it lands in the invalid-option
                    // branch.
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Departamento",
                        freeText = "&#x1F3E2;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Area",
                        freeText = "&#x1F30E;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Descripcion",
                        freeText = "&#x1F4DD;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Estatus",
                        freeText = "&#x1F513;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Foto",
                        freeText = "&#x1F4F7;"
                    });
                    FlowApi.Question = new QuestionElement
                    {
                        Select = new QuestionElement.SelectElement
                        {
                            Default = defaultInput,
                            Options = Selects
                        }
                    };
                    FlowApiResponse.Add(new ResponseElement { Text = responseText });
                    FlowApi.Response = FlowApiResponse;
                    // The menu answer comes back as step 2.
                    FlowApi.Status = 2;
                    return Ok(FlowApi);
                }
                // Step 2 maps the menu choice to a prompt and the step that applies it:
                // Departamento→3, Area→4, Descripcion→5, Estatus→6, Foto→7. The comparisons are
                // exact, so any difference in case or spacing falls through to the invalid-option
                // reply.
                if (Body.Status == 2)
                {
                    if (Body.Message == "Departamento")
                    {
                        FlowApi.Question = new QuestionElement
                        {
                            Input = new QuestionElement.InputElement
                            {
                                Placeholder = "EX MES"
                            }
                        };
                        FlowApiResponse.Add(new ResponseElement { Text = "Enviame el nuevo nombre para asignar como departamento, este es el nombre del bot" });
                        FlowApi.Response = FlowApiResponse;
                        // Step 3 treats the next Body.Message as the new department name.
                        FlowApi.Status = 3;
                        return Ok(FlowApi);
                    }
                    if (Body.Message == "Area")
                    {
                        FlowApi.Question = new QuestionElement
                        {
                            Input = new QuestionElement.InputElement
                            {
                                Placeholder = "EX CALIDAD"
                            }
                        };
                        FlowApiResponse.Add(new ResponseElement { Text = "Enviame la nueva area para asignar" });
                        FlowApi.Response = FlowApiResponse;
                        // Step 4 treats the next Body.Message as the new area.
                        FlowApi.Status = 4;
                        return Ok(FlowApi);
                    }
                    if (Body.Message == "Descripcion")
                    {
                        FlowApi.Question = new QuestionElement
                        {
                            Input = new QuestionElement.InputElement
                            {
                                Placeholder = "EX Aplicaciones de produccion"
                            }
                        };
                        FlowApiResponse.Add(new ResponseElement { Text = "Enviame la nueva descripcion para asignar, usar comas mostrara como salto de linea en cada renglon" });
                        FlowApi.Response = FlowApiResponse;
                        // Step 5 stores the next Body.Message as the description, unchanged.
                        FlowApi.Status = 5;
                        return Ok(FlowApi);
                    }
                    // Offers a fixed select whose two values are the only ones step 6 maps
                    // explicitly.
                    if (Body.Message == "Estatus")
                    {
                        FlowApi.Question = new QuestionElement
                        {
                            Select = new QuestionElement.SelectElement
                            {
                                Default = "Seleccionar una opcion...",
                                Options = new List<QuestionElement.SelectOptions>
                        {
                            new QuestionElement.SelectOptions
                            {
                                Value = "Activado",
                            },
                            new QuestionElement.SelectOptions
                            {
                               Value = "Desactivado",
                            }
                        }
                            }
                        };
                        FlowApiResponse.Add(new ResponseElement { Text = "Selecciona un nuevo estatus para el chat bot" });
                        FlowApi.Response = FlowApiResponse;
                        // Step 6 turns the chosen text back into the numeric status.
                        FlowApi.Status = 6;
                        return Ok(FlowApi);
                    }
                    if (Body.Message == "Foto")
                    {
                        // File question with Multiple false; step 7 reads only UploadesFiles[0].
                        FlowApi.Question = new QuestionElement
                        {
                            File = new QuestionElement.FileElement
                            {
                                Label = "Cargar fotografia",
                                Multiple = false
                            }
                        };
                        FlowApiResponse.Add(new ResponseElement { Text = "Aqui puedes cargar la nueva foto de perfil del chat bot" });
                        FlowApi.Response = FlowApiResponse;
                        // Step 7 expects Body.UploadesFiles to hold the uploaded picture.
                        FlowApi.Status = 7;
                        return Ok(FlowApi);
                    }
                    // Unrecognised choice: sends the same five-option menu again, with an extra
                    // notice first, and stays at step 2. The user can pick again without
                    // reselecting the chat, because the stored selection is untouched.
                    Selects = new List<QuestionElement.SelectOptions>();
                    responseText = "A continuacion puedes ver las opciones disponibles, utiliza el selector de abajo para elegir";
                    defaultInput = "Seleccionar una opcion...";
                    string invalidOptionText = "No se ha elegido una opcion valida";
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Departamento",
                        freeText = "&#x1F3E2;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Area",
                        freeText = "&#x1F30E;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Descripcion",
                        freeText = "&#x1F4DD;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Estatus",
                        freeText = "&#x1F513;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Foto",
                        freeText = "&#x1F4F7;"
                    });
                    FlowApi.Question = new QuestionElement
                    {
                        Select = new QuestionElement.SelectElement
                        {
                            Default = defaultInput,
                            Options = Selects
                        }
                    };
                    FlowApiResponse.Add(new ResponseElement { Text = invalidOptionText });
                    FlowApiResponse.Add(new ResponseElement { Text = responseText });
                    FlowApi.Response = FlowApiResponse;
                    FlowApi.Status = 2;
                    return Ok(FlowApi);
                }
                // Step 3 renames the chat. The chat is found through the department name stored at
                // step 1, so that stored Value is updated to the new name as well. Otherwise steps
                // 4–7 in the same session would search for the old name and find nothing.
                if (Body.Status == 3)
                {
                    // If step 1 never ran for this Body.Chat and user, ChatSave is null. Reading
                    // its Value then throws, and the catch block ends the conversation.
                    var ChatSave = db.T_Variables.Where(u => u.Name == "API_FLOW_WORKY_SETTINGS_CHATS_AREA" && u.Chat_ID == Body.Chat && u.User_ID == Body.UserId).FirstOrDefault();
                    var Username = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    var ChatUpdate = db.T_Chats.Where(u => u.Department == ChatSave.Value && u.Location_ID == Username.Location_ID).FirstOrDefault();
                    ChatUpdate.Department = Body.Message;
                    ChatSave.Value = Body.Message;
                    // The chat row and the variable both change before this one SaveChanges, so
                    // they are written together.
                    db.SaveChanges();
                    // Same picture prefix as step 1, built from the unchanged chat ID, so renaming
                    // never moves the avatar folder.
                    var Pictures = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault().Value;
                    var BotPictures = Pictures + ChatUpdate.ID.ToString() + "/";
                    Selects = new List<QuestionElement.SelectOptions>();
                    String CurrentStatus = "";
                    if (ChatUpdate.Status == 0)
                    {
                        CurrentStatus = "Desactivado";
                    }
                    else
                    {
                        CurrentStatus = "Activado";
                    }
                    FlowApiResponse.Add(new ResponseElement
                    {
                        Text = "Modificaste el bot " + WebUtility.HtmlEncode(ChatUpdate.Department) + " estos son sus nuevos datos" +
                       "<br>&#x1F3E2; Departamento: " + WebUtility.HtmlEncode(ChatUpdate.Department) +
                       "<br>&#x1F30E; Area: " + WebUtility.HtmlEncode(ChatUpdate.Area) +
                       "<br>&#x1F4DD; Descripcion: " + WebUtility.HtmlEncode(ChatUpdate.Description) +
                       "<br>&#x1F513; Estatus: " + CurrentStatus +
                        "<br>&#x1F4F7; Foto: <img style=\"height:44px;width:44px\" src=\"" + BotPictures + WebUtility.HtmlEncode(ChatUpdate.Avatar) + "\" alt=\"\" />"
                    });
                    responseText = "A continuacion puedes ver las opciones disponibles, utiliza el selector de abajo para elegir";
                    defaultInput = "Seleccionar una opcion...";
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Departamento",
                        freeText = "&#x1F3E2;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Area",
                        freeText = "&#x1F30E;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Descripcion",
                        freeText = "&#x1F4DD;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Estatus",
                        freeText = "&#x1F513;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Foto",
                        freeText = "&#x1F4F7;"
                    });
                    FlowApi.Question = new QuestionElement
                    {
                        Select = new QuestionElement.SelectElement
                        {
                            Default = defaultInput,
                            Options = Selects
                        }
                    };
                    FlowApiResponse.Add(new ResponseElement { Text = responseText });
                    FlowApi.Response = FlowApiResponse;
                    FlowApi.Status = 2;
                    return Ok(FlowApi);
                }
                // Step 4 replaces only the area. The stored selection keeps the department name,
                // which has not changed, so no variable update is needed.
                if (Body.Status == 4)
                {
                    var ChatSave = db.T_Variables.Where(u => u.Name == "API_FLOW_WORKY_SETTINGS_CHATS_AREA" && u.Chat_ID == Body.Chat && u.User_ID == Body.UserId).FirstOrDefault();
                    var Username = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    // Same lookup as step 3: the stored department name plus the caller's
                    // location.
                    var ChatUpdate = db.T_Chats.Where(u => u.Department == ChatSave.Value && u.Location_ID == Username.Location_ID).FirstOrDefault();
                    ChatUpdate.Area = Body.Message;
                    db.SaveChanges();
                    var Pictures = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault().Value;
                    var BotPictures = Pictures + ChatUpdate.ID.ToString() + "/";
                    Selects = new List<QuestionElement.SelectOptions>();
                    String CurrentStatus = "";
                    if (ChatUpdate.Status == 0)
                    {
                        CurrentStatus = "Desactivado";
                    }
                    else
                    {
                        CurrentStatus = "Activado";
                    }
                    FlowApiResponse.Add(new ResponseElement
                    {
                        Text = "Modificaste el bot " + WebUtility.HtmlEncode(ChatUpdate.Department) + " estos son sus nuevos datos" +
                       "<br>&#x1F3E2; Departamento: " + WebUtility.HtmlEncode(ChatUpdate.Department) +
                       "<br>&#x1F30E; Area: " + WebUtility.HtmlEncode(ChatUpdate.Area) +
                       "<br>&#x1F4DD; Descripcion: " + WebUtility.HtmlEncode(ChatUpdate.Description) +
                       "<br>&#x1F513; Estatus: " + CurrentStatus +
                        "<br>&#x1F4F7; Foto: <img style=\"height:44px;width:44px\" src=\"" + BotPictures + WebUtility.HtmlEncode(ChatUpdate.Avatar) + "\" alt=\"\" />"
                    });
                    responseText = "A continuacion puedes ver las opciones disponibles, utiliza el selector de abajo para elegir";
                    defaultInput = "Seleccionar una opcion...";
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Departamento",
                        freeText = "&#x1F3E2;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Area",
                        freeText = "&#x1F30E;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Descripcion",
                        freeText = "&#x1F4DD;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Estatus",
                        freeText = "&#x1F513;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Foto",
                        freeText = "&#x1F4F7;"
                    });
                    FlowApi.Question = new QuestionElement
                    {
                        Select = new QuestionElement.SelectElement
                        {
                            Default = defaultInput,
                            Options = Selects
                        }
                    };
                    FlowApiResponse.Add(new ResponseElement { Text = responseText });
                    FlowApi.Response = FlowApiResponse;
                    FlowApi.Status = 2;
                    return Ok(FlowApi);
                }
                // Step 5 replaces the description with Body.Message exactly as sent; the card
                // below shows it HTML-encoded.
                if (Body.Status == 5)
                {
                    var ChatSave = db.T_Variables.Where(u => u.Name == "API_FLOW_WORKY_SETTINGS_CHATS_AREA" && u.Chat_ID == Body.Chat && u.User_ID == Body.UserId).FirstOrDefault();
                    var Username = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    var ChatUpdate = db.T_Chats.Where(u => u.Department == ChatSave.Value && u.Location_ID == Username.Location_ID).FirstOrDefault();
                    ChatUpdate.Description = Body.Message;
                    db.SaveChanges();
                    var Pictures = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault().Value;
                    var BotPictures = Pictures + ChatUpdate.ID.ToString() + "/";
                    Selects = new List<QuestionElement.SelectOptions>();
                    String CurrentStatus = "";
                    if (ChatUpdate.Status == 0)
                    {
                        CurrentStatus = "Desactivado";
                    }
                    else
                    {
                        CurrentStatus = "Activado";
                    }
                    FlowApiResponse.Add(new ResponseElement
                    {
                        Text = "Modificaste el bot " + WebUtility.HtmlEncode(ChatUpdate.Department) + " estos son sus nuevos datos" +
                       "<br>&#x1F3E2; Departamento: " + WebUtility.HtmlEncode(ChatUpdate.Department) +
                       "<br>&#x1F30E; Area: " + WebUtility.HtmlEncode(ChatUpdate.Area) +
                       "<br>&#x1F4DD; Descripcion: " + WebUtility.HtmlEncode(ChatUpdate.Description) +
                       "<br>&#x1F513; Estatus: " + CurrentStatus +
                        "<br>&#x1F4F7; Foto: <img style=\"height:44px;width:44px\" src=\"" + BotPictures + WebUtility.HtmlEncode(ChatUpdate.Avatar) + "\" alt=\"\" />"
                    });
                    responseText = "A continuacion puedes ver las opciones disponibles, utiliza el selector de abajo para elegir";
                    defaultInput = "Seleccionar una opcion...";
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Departamento",
                        freeText = "&#x1F3E2;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Area",
                        freeText = "&#x1F30E;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Descripcion",
                        freeText = "&#x1F4DD;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Estatus",
                        freeText = "&#x1F513;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Foto",
                        freeText = "&#x1F4F7;"
                    });
                    FlowApi.Question = new QuestionElement
                    {
                        Select = new QuestionElement.SelectElement
                        {
                            Default = defaultInput,
                            Options = Selects
                        }
                    };
                    FlowApiResponse.Add(new ResponseElement { Text = responseText });
                    FlowApi.Response = FlowApiResponse;
                    FlowApi.Status = 2;
                    return Ok(FlowApi);
                }
                // Step 6: "Activado" stores 1 and "Desactivado" stores 0. Any other message keeps
                // the initial 0, so an unexpected value also sets the chat to 0.
                if (Body.Status == 6)
                {
                    int Status = 0;
                    if (Body.Message == "Activado")
                    {
                        Status = 1;
                    }
                    else if (Body.Message == "Desactivado")
                    {
                        Status = 0;
                    }
                    var ChatSave = db.T_Variables.Where(u => u.Name == "API_FLOW_WORKY_SETTINGS_CHATS_AREA" && u.Chat_ID == Body.Chat && u.User_ID == Body.UserId).FirstOrDefault();
                    var Username = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    var ChatUpdate = db.T_Chats.Where(u => u.Department == ChatSave.Value && u.Location_ID == Username.Location_ID).FirstOrDefault();
                    // Written only after the chat is found. If the stored selection is missing,
                    // the exception occurs before any change.
                    ChatUpdate.Status = Status;
                    db.SaveChanges();
                    var Pictures = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault().Value;
                    var BotPictures = Pictures + ChatUpdate.ID.ToString() + "/";
                    Selects = new List<QuestionElement.SelectOptions>();
                    String CurrentStatus = "";
                    // Shows the value just saved, so the card confirms the new status.
                    if (ChatUpdate.Status == 0)
                    {
                        CurrentStatus = "Desactivado";
                    }
                    else
                    {
                        CurrentStatus = "Activado";
                    }
                    FlowApiResponse.Add(new ResponseElement
                    {
                        Text = "Modificaste el bot " + WebUtility.HtmlEncode(ChatUpdate.Department) + " estos son sus nuevos datos" +
                       "<br>&#x1F3E2; Departamento: " + WebUtility.HtmlEncode(ChatUpdate.Department) +
                       "<br>&#x1F30E; Area: " + WebUtility.HtmlEncode(ChatUpdate.Area) +
                       "<br>&#x1F4DD; Descripcion: " + WebUtility.HtmlEncode(ChatUpdate.Description) +
                       "<br>&#x1F513; Estatus: " + CurrentStatus +
                        "<br>&#x1F4F7; Foto: <img style=\"height:44px;width:44px\" src=\"" + BotPictures + WebUtility.HtmlEncode(ChatUpdate.Avatar) + "\" alt=\"\" />"
                    });
                    responseText = "A continuacion puedes ver las opciones disponibles, utiliza el selector de abajo para elegir";
                    defaultInput = "Seleccionar una opcion...";
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Departamento",
                        freeText = "&#x1F3E2;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Area",
                        freeText = "&#x1F30E;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Descripcion",
                        freeText = "&#x1F4DD;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Estatus",
                        freeText = "&#x1F513;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Foto",
                        freeText = "&#x1F4F7;"
                    });
                    FlowApi.Question = new QuestionElement
                    {
                        Select = new QuestionElement.SelectElement
                        {
                            Default = defaultInput,
                            Options = Selects
                        }
                    };
                    FlowApiResponse.Add(new ResponseElement { Text = responseText });
                    FlowApi.Response = FlowApiResponse;
                    FlowApi.Status = 2;
                    return Ok(FlowApi);
                }
                // Step 7 stores the uploaded avatar. The folder is the current directory plus
                // "/wwwroot", the prefix and the chat ID. For example, current directory /app,
                // prefix "/img/bots/" and chat ID 12 give /app/wwwroot/img/bots/12, which matches
                // the "/img/bots/12/" URL used by the detail cards.
                if (Body.Status == 7)
                {
                    var ChatSave = db.T_Variables.Where(u => u.Name == "API_FLOW_WORKY_SETTINGS_CHATS_AREA" && u.Chat_ID == Body.Chat && u.User_ID == Body.UserId).FirstOrDefault();
                    var Username = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    var ChatUpdate = db.T_Chats.Where(u => u.Department == ChatSave.Value && u.Location_ID == Username.Location_ID).FirstOrDefault();
                    // Directory.GetCurrentDirectory is the process working directory, so the
                    // target folder depends on where the application was started.
                    string WorkingDirectory = Directory.GetCurrentDirectory();
                    var Pictures = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault();
                    string AvatarPath = WorkingDirectory + "/wwwroot" + Pictures.Value + ChatUpdate.ID.ToString();
                    // The folder is created on the first upload for a chat.
                    // Directory.CreateDirectory also creates any missing parent folders.
                    bool AvatarExist = Directory.Exists(AvatarPath);
                    if (!AvatarExist)
                    {
                        Directory.CreateDirectory(AvatarPath);
                    }
                    // Path.GetFileName keeps only the last segment of the client's file name, so
                    // the file is written directly inside the chat's folder. The trimmed name is
                    // written back into the body, so the path, the Avatar column and the message
                    // all use the same value.
                    Body.UploadesFiles[0].FileName = Path.GetFileName(Body.UploadesFiles[0].FileName);
                    string FinalFilePath = Path.Combine(AvatarPath, Body.UploadesFiles[0].FileName);
                    // File.WriteAllBytes replaces an existing file with the same name. Avatars
                    // uploaded earlier under other names stay in the folder, since nothing here
                    // deletes them. An empty UploadesFiles list throws on the [0] access above and
                    // ends in the catch block.
                    System.IO.File.WriteAllBytes(FinalFilePath, Body.UploadesFiles[0].Content);
                    // Avatar stores only the file name; every display rebuilds the folder from the
                    // prefix and the chat ID.
                    ChatUpdate.Avatar = Body.UploadesFiles[0].FileName;
                    // Saved after the file is written. If the write fails, the Avatar column keeps
                    // its previous value.
                    db.SaveChanges();
                    Selects = new List<QuestionElement.SelectOptions>();
                    String CurrentStatus = "";
                    if (ChatUpdate.Status == 0)
                    {
                        CurrentStatus = "Desactivado";
                    }
                    else
                    {
                        CurrentStatus = "Activado";
                    }
                    // The image source here uses the prefix, the chat ID and the name of the file
                    // just uploaded, not the Avatar column read back from the database.
                    FlowApiResponse.Add(new ResponseElement
                    {
                        Text = "Modificaste el bot " + WebUtility.HtmlEncode(ChatUpdate.Department) + " estos son sus nuevos datos" +
                       "<br>&#x1F3E2; Departamento: " + WebUtility.HtmlEncode(ChatUpdate.Department) +
                       "<br>&#x1F30E; Area: " + WebUtility.HtmlEncode(ChatUpdate.Area) +
                       "<br>&#x1F4DD; Descripcion: " + WebUtility.HtmlEncode(ChatUpdate.Description) +
                       "<br>&#x1F513; Estatus: " + CurrentStatus +
                        "<br>&#x1F4F7; Foto: <img style=\"height:44px;width:44px\" src=\"" + Pictures.Value + ChatUpdate.ID + "\\" + WebUtility.HtmlEncode(Body.UploadesFiles[0].FileName) + "\" alt=\"\" />"
                    });
                    responseText = "A continuacion puedes ver las opciones disponibles, utiliza el selector de abajo para elegir";
                    defaultInput = "Seleccionar una opcion...";
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Departamento",
                        freeText = "&#x1F3E2;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Area",
                        freeText = "&#x1F30E;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Descripcion",
                        freeText = "&#x1F4DD;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Estatus",
                        freeText = "&#x1F513;"
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Foto",
                        freeText = "&#x1F4F7;"
                    });
                    FlowApi.Question = new QuestionElement
                    {
                        Select = new QuestionElement.SelectElement
                        {
                            Default = defaultInput,
                            Options = Selects
                        }
                    };
                    FlowApiResponse.Add(new ResponseElement { Text = responseText });
                    FlowApi.Response = FlowApiResponse;
                    FlowApi.Status = 2;
                    return Ok(FlowApi);
                }
                // Any Status outside 0–7 falls through to the restart reply.
                FlowApiResponse.Add(new ResponseElement { Text = "Envia hola para empezar de nuevo" });
                FlowApi.Question = new QuestionElement
                {
                    Input = new QuestionElement.InputElement
                    {
                        Placeholder = "EX: Hola"
                    }
                };
                FlowApi.Status = -1;
                FlowApi.Response = FlowApiResponse;
                return Ok(FlowApi);
            }
            catch (Exception e)
            {
                // Same error reply as Create: the exception text, the restart prompt, and Status
                // -1.
                FlowApiResponse.Add(new ResponseElement { Text = "Ocurrio un error general en flows " + e.Message });
                FlowApiResponse.Add(new ResponseElement { Text = "Envia hola para empezar de nuevo" });
                FlowApi.Question = new QuestionElement
                {
                    Input = new QuestionElement.InputElement
                    {
                        Placeholder = "EX: Hola"
                    }
                };
                FlowApi.Status = -1;
                FlowApi.Response = FlowApiResponse;
                return Ok(FlowApi);
            }
        }

        /// <summary>
        /// Delete conversation: step 0 lists chats; step 1 records the pick, shows its details and
        /// asks for confirmation; step 2 deletes on "Si" and asks whether to delete another; step 3
        /// lists the chats again on "Si". Any other answer at step 2 or 3 ends with the restart
        /// reply and changes nothing.
        /// </summary>
        [HttpPost("[action]")]
        public ActionResult Delete([FromBody] Api_Flow_Body Body)
        {
            using DataDBContext db = new DataDBContext();
            Api_Flow_Response FlowApi = new Api_Flow_Response();
            List<ResponseElement> FlowApiResponse = new List<ResponseElement>();
            try
            {
                // Same listing as Update step 0: chats in the caller's location, sorted by
                // department, next step 1.
                if (Body.Status == 0)
                {
                    var Selects = new List<QuestionElement.SelectOptions>();
                    string responseText = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                    string defaultInput = "Seleccionar una opcion...";
                    var User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    var Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();
                    var Chats = db.T_Chats.Where(u => u.Location_ID == Location.ID).OrderBy(u => u.Department).ToList();
                    foreach (var Chat in Chats)
                    {
                        Selects.Add(new QuestionElement.SelectOptions
                        {
                            Value = Chat.Department,
                            freeText = Chat.Area
                        });
                    }
                    FlowApi.Question = new QuestionElement
                    {
                        Select = new QuestionElement.SelectElement
                        {
                            Default = defaultInput,
                            Options = Selects
                        }
                    };
                    FlowApiResponse.Add(new ResponseElement { Text = responseText });
                    FlowApi.Response = FlowApiResponse;
                    FlowApi.Status = 1;
                    return Ok(FlowApi);
                }
                // Same selection handling as Update step 1. The chosen department is stored in the
                // T_Variables row keyed by Body.Chat and Body.UserId, so step 2 can find the chat
                // without the name being sent again.
                if (Body.Status == 1)
                {
                    T_Users Username = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                    T_Chats Chat = db.T_Chats.Where(u => u.Department == Body.Message && u.Location_ID == Username.Location_ID).FirstOrDefault();
                    var Variable = db.T_Variables.Where(u => u.Name == "API_FLOW_WORKY_SETTINGS_CHATS_AREA" && u.Chat_ID == Body.Chat && u.User_ID == Body.UserId).FirstOrDefault();
                    if (Variable == null)
                    {
                        db.T_Variables.Add(new T_Variables
                        {
                            Name = "API_FLOW_WORKY_SETTINGS_CHATS_AREA",
                            Value = Body.Message,
                            Chat_ID = Body.Chat,
                            User_ID = Body.UserId
                        });
                    }
                    else
                    {
                        Variable.Value = Body.Message;
                    }
                    // Saved before the chat is read, so the selection is stored even if the name
                    // matches no chat and the request fails below.
                    db.SaveChanges();
                    var Pictures = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault().Value;
                    var BotPictures = Pictures + Chat.ID.ToString() + "/";
                    var Selects = new List<QuestionElement.SelectOptions>();
                    string defaultInput = "";
                    string responseText = "";
                    String CurrentStatus = "";
                    if (Chat.Status == 0)
                    {
                        CurrentStatus = "Desactivado";
                    }
                    else
                    {
                        CurrentStatus = "Activado";
                    }
                    FlowApiResponse.Add(new ResponseElement
                    {
                        Text = "Seleccionaste el bot " + WebUtility.HtmlEncode(Chat.Department) + " estos son sus datos" +
                       "<br>&#x1F3E2; Departamento: " + WebUtility.HtmlEncode(Chat.Department) +
                       "<br>&#x1F30E; Area: " + WebUtility.HtmlEncode(Chat.Area) +
                       "<br>&#x1F4DD; Descripcion: " + WebUtility.HtmlEncode(Chat.Description) +
                       "<br>&#x1F513; Estatus: " + CurrentStatus +
                        "<br>&#x1F4F7; Foto: <img style=\"height:44px;width:44px\" src=\"" + BotPictures + WebUtility.HtmlEncode(Chat.Avatar) + "\" alt=\"\" />"
                    });
                    // The warning says every flow linked to the chat is deleted along with it.
                    // Step 2 also removes the chat's history and variables.
                    responseText = "Estas seguro que deseas eliminar este chat?, esta accion eliminara todos los flujos asociados a el";
                    defaultInput = "Seleccionar una opcion...";
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "Si",
                    });
                    Selects.Add(new QuestionElement.SelectOptions
                    {
                        Value = "No",
                    });
                    FlowApi.Question = new QuestionElement
                    {
                        Select = new QuestionElement.SelectElement
                        {
                            Default = defaultInput,
                            Options = Selects
                        }
                    };
                    FlowApiResponse.Add(new ResponseElement { Text = responseText });
                    FlowApi.Response = FlowApiResponse;
                    // The confirmation answer comes back as step 2.
                    FlowApi.Status = 2;
                    return Ok(FlowApi);
                }
                // Step 2: only an exact "Si" deletes. Any other value goes to the restart reply
                // without any database change.
                if (Body.Status == 2)
                {
                    if (Body.Message == "Si")
                    {
                        var Usuario = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        var ChatVariable = db.T_Variables.Where(u => u.Name == "API_FLOW_WORKY_SETTINGS_CHATS_AREA" && u.Chat_ID == Body.Chat && u.User_ID == Body.UserId).FirstOrDefault();
                        // The chat is found from the stored department name and the caller's
                        // location, the same pair used at step 1.
                        var Chat = db.T_Chats.Where(u => u.Department == ChatVariable.Value && u.Location_ID == Usuario.Location_ID).FirstOrDefault();
                        // Dependent rows are queued for removal before the chat: each flow's log
                        // rows, then the flows, then history rows whose Area_ID is the chat ID,
                        // then variables whose Chat_ID is the chat ID. For example, a chat with
                        // two flows that have 5 and 3 log entries queues 8 log removals and 2 flow
                        // removals.
                        var Flows = db.T_Flows.Where(u => u.Chat_ID == Chat.ID).ToList();
                        foreach (var Flow in Flows)
                        {
                            // One log query per flow. RemoveRange only marks the rows; nothing is
                            // deleted until SaveChanges.
                            var FlowLogs = db.T_Flows_Log.Where(u => u.Flow_ID == Flow.ID).ToList();
                            db.T_Flows_Log.RemoveRange(FlowLogs);
                        }
                        db.T_Flows.RemoveRange(Flows);
                        // History rows point to the chat through Area_ID, not Chat_ID.
                        var History = db.T_History.Where(u => u.Area_ID == Chat.ID).ToList();
                        db.T_History.RemoveRange(History);
                        // Matches on the deleted chat's ID. The selection variable read above is
                        // keyed by Body.Chat, so it is removed here only when Body.Chat equals
                        // that ID.
                        var Variables = db.T_Variables.Where(u => u.Chat_ID == Chat.ID).ToList();
                        db.T_Variables.RemoveRange(Variables);
                        var Variables2 = db.T_Variables.Where(u => u.Chat_ID == Chat.ID).ToList();
                        db.T_Variables.RemoveRange(Variables2);
                        // The chat row is queued last, and this one SaveChanges sends every queued
                        // removal.
                        db.T_Chats.Remove(Chat);
                        db.SaveChanges();

                        // Offers to delete another chat; a "Si" answer at step 3 shows the chat
                        // list again.
                        var Selects = new List<QuestionElement.SelectOptions>();
                        Selects.Add(new QuestionElement.SelectOptions
                        {
                            Value = "Si",
                        });
                        Selects.Add(new QuestionElement.SelectOptions
                        {
                            Value = "No",
                        });
                        FlowApi.Question = new QuestionElement
                        {
                            Select = new QuestionElement.SelectElement
                            {
                                Default = "Seleccionar una opcion...",
                                Options = Selects
                            }
                        };
                        FlowApiResponse.Add(new ResponseElement { Text = "Se elimino correctamente el chat, te gustaria eliminar otro?" });
                        FlowApi.Response = FlowApiResponse;
                        // Step 3 expects the Si/No answer.
                        FlowApi.Status = 3;
                        return Ok(FlowApi);
                    }
                    FlowApiResponse.Add(new ResponseElement { Text = "Envia hola para empezar de nuevo" });
                    FlowApi.Question = new QuestionElement
                    {
                        Input = new QuestionElement.InputElement
                        {
                            Placeholder = "EX: Hola"
                        }
                    };
                    FlowApi.Status = -1;
                    FlowApi.Response = FlowApiResponse;
                    return Ok(FlowApi);
                }
                // Step 3: "Si" lists the location's chats again, now without the deleted one, and
                // returns to step 1. Anything else ends the conversation.
                if (Body.Status == 3)
                {
                    if (Body.Message == "Si")
                    {
                        var Selects = new List<QuestionElement.SelectOptions>();
                        string responseText = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                        string defaultInput = "Seleccionar una opcion...";
                        var User_Name = db.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        var Location = db.T_Locations.Where(u => u.ID == User_Name.Location_ID).FirstOrDefault();
                        var Chats = db.T_Chats.Where(u => u.Location_ID == Location.ID).OrderBy(u => u.Department).ToList();
                        foreach (var Chat in Chats)
                        {
                            Selects.Add(new QuestionElement.SelectOptions
                            {
                                Value = Chat.Department,
                                freeText = Chat.Area
                            });
                        }
                        FlowApi.Question = new QuestionElement
                        {
                            Select = new QuestionElement.SelectElement
                            {
                                Default = defaultInput,
                                Options = Selects
                            }
                        };
                        FlowApiResponse.Add(new ResponseElement { Text = responseText });
                        FlowApi.Response = FlowApiResponse;
                        FlowApi.Status = 1;
                        return Ok(FlowApi);
                    }
                    FlowApiResponse.Add(new ResponseElement { Text = "Envia hola para empezar de nuevo" });
                    FlowApi.Question = new QuestionElement
                    {
                        Input = new QuestionElement.InputElement
                        {
                            Placeholder = "EX: Hola"
                        }
                    };
                    FlowApi.Status = -1;
                    FlowApi.Response = FlowApiResponse;
                    return Ok(FlowApi);
                }
                // Any Status outside 0–3 falls through to the restart reply.
                FlowApiResponse.Add(new ResponseElement { Text = "Envia hola para empezar de nuevo" });
                FlowApi.Question = new QuestionElement
                {
                    Input = new QuestionElement.InputElement
                    {
                        Placeholder = "EX: Hola"
                    }
                };
                FlowApi.Status = -1;
                FlowApi.Response = FlowApiResponse;
                return Ok(FlowApi);
            }
            catch (Exception e)
            {
                // Same error reply as the other actions. Removals are sent only by SaveChanges, so
                // an exception before that call leaves every row in place.
                FlowApiResponse.Add(new ResponseElement { Text = "Ocurrio un error general en flows " + e.Message });
                FlowApiResponse.Add(new ResponseElement { Text = "Envia hola para empezar de nuevo" });
                FlowApi.Question = new QuestionElement
                {
                    Input = new QuestionElement.InputElement
                    {
                        Placeholder = "EX: Hola"
                    }
                };
                FlowApi.Status = -1;
                FlowApi.Response = FlowApiResponse;
                return Ok(FlowApi);
            }
        }
    }
}
