/*
 * Runs two step-by-step chat conversations: one grants a set of users access to a node in a tree
 * of flows, and the other revokes it. Each POST carries a step number in Body.Status, and the
 * matching branch reads or writes per-user state in T_Variables. That state is the chosen chat's
 * ID and the current flow ID, both keyed by Body.UserId and Body.Chat. The branch then replies
 * with text plus a select, textarea or input question, and sets the reply's Status to the step the
 * client should send next. Step 0 lists chats, step 1 stores the chat and lists top-level flows,
 * step 2 descends one level per message until a Category 1 flow is picked, step 3 applies the
 * change along that flow's path to the root, and step 4 restarts or ends. Any exception becomes a
 * 200 reply with Status -1.
 */
using Chat_Bot.Models;
using Chat_Bot.Classes.Home;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Chat_Bot.Controllers
{
    /// <summary>
    /// Routes to api/Access, and the [action] templates below make the endpoints api/Access/Create
    /// and api/Access/Delete, both POST.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class AccessController : ControllerBase
    {
        /// <summary>
        /// Handles one message of the grant conversation. Body.Status picks the branch.
        /// Body.Message is the user's answer: a department, a flow name, a list of usernames, or
        /// Si/No. Body.UserId is the operator whose location limits the chat list, and together
        /// with Body.Chat it keys the stored state. Every path, including failures, returns 200 OK
        /// with an Api_Flow_Response.
        /// </summary>
        [HttpPost("[action]")]
        public ActionResult Create([FromBody] Api_Flow_Body Body)
        {
            // One context per request, disposed when the action returns, so each branch saves its
            // changes before it returns.
            using(var ctx = new DataDBContext())
            {
                // Reply pieces shared by all branches; only one branch runs per request, so
                // List_Options is filled at most once.
                Api_Flow_Response Response = new Api_Flow_Response();
                List<ResponseElement> List_Response = new List<ResponseElement>();
                List<QuestionElement.SelectOptions> List_Options = new List<QuestionElement.SelectOptions>();
                try
                {
                    // Step 0, the start of the conversation: chats are limited to the operator's
                    // location and sorted by Department. Each option carries Department as its
                    // value and Area as freeText, and the department string is what step 1 matches
                    // on.
                    if (Body.Status == 0)
                    {
                        var Response_Text = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                        var Question = "Seleccionar una opcion...";

                        // A missing user or location makes the dereference in the next query
                        // throw, which lands in the catch block and yields a Status -1 reply.
                        var User = ctx.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        var Location = ctx.T_Locations.Where(u => u.ID == User!.Location_ID).FirstOrDefault();
                        var List_Chats = ctx.T_Chats.Where(u => u.Location_ID == Location!.ID).OrderBy(u => u.Department).ToList();
                        foreach (var item in List_Chats)
                        {
                            List_Options.Add(new QuestionElement.SelectOptions
                            {
                                Value = item.Department,
                                freeText = item.Area
                            });
                        }

                        Response.Question = new QuestionElement
                        {
                            Select = new QuestionElement.SelectElement
                            {
                                Default = Question,
                                Options = List_Options
                            }
                        };
                        List_Response.Add(new ResponseElement
                        {
                            Text = Response_Text
                        });
                        Response.Response = List_Response;
                        // Status 1 routes the department the client sends next into the step-1
                        // branch.
                        Response.Status = 1;
                        return Ok(Response);
                    }
                    else if (Body.Status == 1)
                    {
                        // Step 1: Body.Message is the department picked from step 0's list. The
                        // chat is matched by department within the operator's location, and if two
                        // chats there share a department, FirstOrDefault takes whichever row the
                        // database returns first.
                        var User = ctx.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        var Location = ctx.T_Locations.Where(u => u.ID == User!.Location_ID).FirstOrDefault();
                        var Chat = ctx.T_Chats.Where(u => u.Department == Body.Message && u.Location_ID == Location!.ID).FirstOrDefault();
                        // Upsert of the selected-chat variable: the row for this name, Body.UserId
                        // and Body.Chat holds the chosen chat's ID as text, which steps 2 and 3
                        // parse back with Convert.ToInt32.
                        var Chat_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();
                        // If the department matched no chat, Chat! throws in either branch below
                        // and the catch block replies.
                        if (Chat_Variable == null)
                        {
                            ctx.T_Variables.Add(new T_Variables
                            {
                                Chat_ID = Body.Chat,
                                Name = "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT",
                                User_ID = Body.UserId,
                                Value = Chat!.ID.ToString()
                            });
                        }
                        else
                        {
                            Chat_Variable.Value = Chat!.ID.ToString();
                        }
                        // Saved on its own, so the chosen chat is stored even if anything after it
                        // throws.
                        ctx.SaveChanges();

                        // Resets the current-flow pointer to "0", which stands for the root:
                        // top-level flows have Parent 0, and step 3's upward walk stops at Parent
                        // 0. Entering step 1 again therefore always restarts at the top of the
                        // tree.
                        var Flow_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();
                        if (Flow_Variable == null)
                        {
                            Flow_Variable = new T_Variables
                            {
                                Chat_ID = Body.Chat,
                                Name = "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS",
                                User_ID = Body.UserId,
                                Value = "0"
                            };
                            ctx.T_Variables.Add(Flow_Variable);
                        }
                        else
                        {
                            Flow_Variable.Value = "0";
                        }
                        ctx.SaveChanges();
                        // Always 0 here, since the variable was just set to "0" in both branches
                        // above.
                        var Flow_ID = Convert.ToInt32(Flow_Variable!.Value);

                        var Response_Text = "A continuacion puedes ver los flujos disponibles, utiliza el selector de abajo para elegir";
                        var Question = "Seleccionar una opcion...";

                        // Top-level flows of the chosen chat, sorted by name. The name is what the
                        // client sends back in step 2, and Emoji goes into freeText.
                        var List_Flows = ctx.T_Flows.Where(u => u.Chat_ID == Chat!.ID && u.Parent == Flow_ID).OrderBy(u => u.Name).ToList();
                        foreach (var item in List_Flows)
                        {
                            List_Options.Add(new QuestionElement.SelectOptions
                            {
                                Value = item.Name,
                                freeText = item.Emoji
                            });
                        }
                        Response.Question = new QuestionElement
                        {
                            Select = new QuestionElement.SelectElement
                            {
                                Default = Question,
                                Options = List_Options
                            }
                        };
                        List_Response.Add(new ResponseElement
                        {
                            Text = Response_Text
                        });
                        // Status 2 sends the next message to the descend branch.
                        Response.Status = 2;
                        Response.Response = List_Response;
                        return Ok(Response);
                    }
                    else if (Body.Status == 2)
                    {
                        // Step 2 moves one level down the tree. Example: with the stored flow at
                        // 0, a message matching flow 7 (Parent 0) stores "7", and the next step-2
                        // message is matched among flows whose Parent is 7.
                        var User = ctx.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        var Location = ctx.T_Locations.Where(u => u.ID == User!.Location_ID).FirstOrDefault();
                        var Chat_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();
                        // A missing selected-chat variable, for example when step 1 was skipped
                        // for this UserId and Chat, throws here.
                        var Chat_ID = Convert.ToInt32(Chat_Variable!.Value);
                        var Chat = ctx.T_Chats.Where(u => u.ID == Chat_ID).FirstOrDefault();

                        var Flow_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();
                        // The current flow is 0 right after step 1; otherwise it is the flow
                        // picked by the previous step-2 message.
                        var Flow_ID = Convert.ToInt32(Flow_Variable!.Value);
                        // Matched by exact name among the current flow's children in the stored
                        // chat. A name that is not one of those options finds nothing, and Flow!
                        // throws on the next line, ending in the catch block.
                        var Flow = ctx.T_Flows.Where(u => u.Name == Body.Message && u.Chat_ID == Chat!.ID && u.Parent == Flow_ID).FirstOrDefault();
                        // Saved before branching, so that step 3 or the next step-2 call reads the
                        // newly picked flow.
                        Flow_Variable.Value = Flow!.ID.ToString();
                        ctx.SaveChanges();

                        // Category 1 ends the descent and asks for usernames in a textarea; step 3
                        // then grants access to this flow and all its ancestors. Any other
                        // category lists this flow's children and stays on Status 2.
                        if (Flow!.Category == 1)
                        {
                            List_Response.Add(new ResponseElement
                            {
                                Text = "Porfavor, comparteme los usuarios que tendran acceso al modulo completo"
                            });
                            // The placeholder shows two lines because step 3 splits the answer on
                            // line breaks, one username per line.
                            Response.Question = new QuestionElement
                            {
                                Area = new QuestionElement.AreaElement
                                {
                                    Placeholder = "uidxxxxx" + "\r\n" + "uifxxxxx"
                                }
                            };
                            Response.Status = 3;
                            Response.Response = List_Response;
                            return Ok(Response);
                        }
                        else
                        {
                            var Response_Text = "A continuacion puedes ver los flujos disponibles, utiliza el selector de abajo para elegir";
                            var Question = "Seleccionar una opcion...";

                            // Children of the flow just picked, sorted by name; a flow with no
                            // children yields a select with no options.
                            var List_Flows = ctx.T_Flows.Where(u => u.Chat_ID == Chat!.ID && u.Parent == Flow!.ID).OrderBy(u => u.Name).ToList();
                            foreach (var item in List_Flows)
                            {
                                List_Options.Add(new QuestionElement.SelectOptions
                                {
                                    Value = item.Name,
                                    freeText = item.Emoji
                                });
                            }
                            Response.Question = new QuestionElement
                            {
                                Select = new QuestionElement.SelectElement
                                {
                                    Default = Question,
                                    Options = List_Options
                                }
                            };
                            List_Response.Add(new ResponseElement
                            {
                                Text = Response_Text
                            });
                            // Stays on Status 2, so the next pick descends another level.
                            Response.Status = 2;
                            Response.Response = List_Response;
                            return Ok(Response);
                        }


                    }
                    else if (Body.Status == 3)
                    {
                        // Step 3 splits the textarea into usernames. Because TrimEntries also
                        // strips the "\r" left by Windows line breaks and RemoveEmptyEntries drops
                        // blank lines, "uid1\r\n\r\n uid2" becomes ["uid1", "uid2"].
                        var Data = Body.Message.Split("\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                        // Reloads the chat and the current flow from the variables written in
                        // steps 1 and 2; the current flow is the Category 1 flow picked last.
                        var Chat_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();

                        var Chat_ID = Convert.ToInt32(Chat_Variable!.Value);
                        var Chat = ctx.T_Chats.Where(u => u.ID == Chat_ID).FirstOrDefault();

                        var Flow_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();
                        var Flow_ID = Convert.ToInt32(Flow_Variable!.Value);

                        // Matched by both ID and chat, so a stored flow ID that does not belong to
                        // the stored chat finds nothing and throws at Actual_flow!.
                        var Actual_flow = ctx.T_Flows.Where(u => u.Chat_ID == Chat!.ID && u.ID == Flow_ID).FirstOrDefault();

                        //path
                        List<decimal?> List_Child_Flows = new List<decimal?>();
                        // Walks from the selected flow up the Parent links, collecting IDs until a
                        // flow whose Parent is 0 has been added. Example: flow 12 with Parent 7,
                        // and flow 7 with Parent 0, gives [12, 7]. Index 0 is always the selected
                        // flow and the last entry is the top-level one.
                        bool Loop = false;
                        decimal? ID = Actual_flow!.ID;
                        decimal? KEY = Actual_flow.Parent;

                        while (Loop == false)
                        {
                            List_Child_Flows.Add(ID);
                            // Checked after the add, so the top-level flow itself is included in
                            // the path.
                            if (KEY == 0)
                            {
                                Loop = true;
                            }
                            else
                            {
                                // Each ancestor is looked up in the same chat; a Parent ID with no
                                // flow in that chat makes Actual_flow! throw.
                                Actual_flow = ctx.T_Flows.Where(u => u.Chat_ID == Chat!.ID && u.ID == KEY).FirstOrDefault();
                                ID = Actual_flow!.ID;
                                KEY = Actual_flow.Parent;
                            }
                        }
                        // Usernames that have no T_Users row get no access and are listed back in
                        // the reply.
                        List<string> Users_No_Access = new List<string>();
                        var Text_Users = "";
                        //add users
                        foreach (var item in List_Child_Flows)
                        {
                            // Path IDs are decimal?, and they are converted to int for the access
                            // rows.
                            var Item_ID = (int)item!.Value;
                            // Each username is looked up once per flow in the path, so an unknown
                            // name is added to Users_No_Access once per level; the Distinct below
                            // collapses those repeats.
                            foreach (var Username in Data)
                            {
                                var User = ctx.T_Users.Where(u => u.Username == Username).FirstOrDefault();
                                if (User == null)
                                {
                                    Users_No_Access.Add(Username);
                                }
                                else
                                {
                                    // This query reads the database, not pending additions: rows
                                    // added in this loop stay unsaved until the SaveChanges after
                                    // the chat-access loop. A row already saved by an earlier
                                    // request is never added twice.
                                    var Flow_Access = ctx.T_Flow_Access.Where(u => u.User_ID == User.ID && u.Flow_ID == Item_ID).FirstOrDefault();
                                    if (Flow_Access == null)
                                    {
                                        // Added to the context only; the single save comes after
                                        // the chat-access loop.
                                        ctx.T_Flow_Access.Add(new T_Flow_Access
                                        {
                                            Flow_ID = Item_ID,
                                            User_ID = User.ID
                                        });
                                    }
                                }
                            }
                        }

                        // Each known user also gets access to the chat itself, in addition to
                        // every flow on the path.
                        foreach (var Username in Data)
                        {
                            var User = ctx.T_Users.Where(u => u.Username == Username).FirstOrDefault();
                            if (User != null)
                            {
                                // An existing chat-access row is left as it is, so across requests
                                // there is at most one row added per user and chat.
                                var Chat_Access = ctx.T_Chats_Access.Where(u => u.User_ID == User.ID && u.Chat_ID == Chat!.ID).FirstOrDefault();
                                if (Chat_Access == null)
                                {
                                    ctx.T_Chats_Access.Add(new T_Chats_Access
                                    {
                                        Chat_ID = Chat!.ID,
                                        User_ID = User.ID
                                    });
                                }
                            }
                        }
                        // One save commits every flow and chat access row from this step together.
                        ctx.SaveChanges();

                        // Example: one unknown name with a three-flow path was added three times
                        // and becomes a single entry.
                        Users_No_Access = Users_No_Access.Distinct().ToList();
                        foreach (var item in Users_No_Access)
                        {
                            // Names are separated by <br>, matching the markup already used in the
                            // message text below.
                            Text_Users += item + "<br>";
                        }

                        // The text differs only in whether it lists users who must log in to the
                        // platform before access can be created for them.
                        if (Users_No_Access.Count > 0)
                        {
                            List_Response.Add(new ResponseElement
                            {
                                Text = "Accesos generados correctamente, sin embargo algunos usuarios no fue posible," +
                        "es necesario que los siguientes usuarios ingresen primero a la plataforma por primera vez antes de generar su acceso" +
                        "<br>" + Text_Users + "<br><br>" +
                        "le gustaria generar accesos a otro modulo?"
                            });
                        }
                        else
                        {
                            List_Response.Add(new ResponseElement
                            {
                                Text = "Accesos generados correctamente, le gustaria generar accesos a otro modulo?"
                            });
                        }
                        // Si/No select; step 4 compares the answer with the exact string "Si".
                        Response.Question = new QuestionElement
                        {
                            Select = new QuestionElement.SelectElement
                            {
                                Default = "Seleccionar una opcion...",
                                Options = new List<QuestionElement.SelectOptions>
                                    {
                                        new QuestionElement.SelectOptions
                                        {
                                            Value = "Si"
                                        },
                                        new QuestionElement.SelectOptions
                                        {
                                            Value = "No"
                                        }
                                    }
                            }
                        };
                        // Success is set only on this completion reply; the other replies here
                        // never set it.
                        Response.Success = 1;
                        Response.Status = 4;
                        Response.Response = List_Response;
                        return Ok(Response);
                    }
                    else if (Body.Status == 4)
                    {
                        // Step 4: an exact, case-sensitive "Si" repeats step 0's chat list with
                        // Status 1, and step 1 then overwrites both variables. Anything else ends
                        // the conversation.
                        if (Body.Message == "Si")
                        {
                            var Response_Text = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                            var Question = "Seleccionar una opcion...";

                            var User = ctx.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                            var Location = ctx.T_Locations.Where(u => u.ID == User!.Location_ID).FirstOrDefault();
                            var List_Chats = ctx.T_Chats.Where(u => u.Location_ID == Location!.ID).OrderBy(u => u.Department).ToList();
                            foreach (var item in List_Chats)
                            {
                                List_Options.Add(new QuestionElement.SelectOptions
                                {
                                    Value = item.Department,
                                    freeText = item.Area
                                });
                            }

                            Response.Question = new QuestionElement
                            {
                                Select = new QuestionElement.SelectElement
                                {
                                    Default = Question,
                                    Options = List_Options
                                }
                            };
                            List_Response.Add(new ResponseElement
                            {
                                Text = Response_Text
                            });
                            Response.Response = List_Response;
                            Response.Status = 1;
                            return Ok(Response);
                        }
                        else
                        {
                            List_Response.Add(new ResponseElement
                            {
                                Text = "Envia hola para empezar de nuevo"
                            });
                            Response.Question = new QuestionElement
                            {
                                Input = new QuestionElement.InputElement
                                {
                                    Placeholder = "EX: Hola"
                                }
                            };
                            // Status -1 matches no branch, so a message sent back with it falls
                            // into the final else and gets the same restart prompt.
                            Response.Status = -1;
                            Response.Response = List_Response;
                            return Ok(Response);
                        }
                    }
                    else
                    {
                        // Any step number not handled above, including -1, gets the restart
                        // prompt.
                        List_Response.Add(new ResponseElement
                        {
                            Text = "Envia hola para empezar de nuevo"
                        });
                        Response.Question = new QuestionElement
                        {
                            Input = new QuestionElement.InputElement
                            {
                                Placeholder = "EX: Hola"
                            }
                        };
                        Response.Status = -1;
                        Response.Response = List_Response;
                        return Ok(Response);
                    }
                }
                catch (Exception e)
                {
                    // Every failure, from a missing row to non-numeric text in a variable, is
                    // shown in the chat with the exception message, and the response is still 200
                    // OK.
                    List_Response.Add(new ResponseElement
                    {
                        Text = "Ocurrio un error general en flows " + e.Message
                    });
                    Response.Question = new QuestionElement
                    {
                        Input = new QuestionElement.InputElement
                        {
                            Placeholder = "Di hola para empezar de nuevo"
                        }
                    };
                    Response.Response = List_Response;
                    Response.Status = -1;
                    return Ok(Response);
                }

            }

        }

        /// <summary>
        /// Revoke counterpart of Create. Steps 0, 1, 2 and 4 work the same with different prompt
        /// text, while step 3 removes access rows instead of adding them. It uses the same
        /// T_Variables names, so a grant and a revoke conversation with the same UserId and Chat
        /// overwrite each other's selection.
        /// </summary>
        [HttpPost("[action]")]
        public ActionResult Delete([FromBody] Api_Flow_Body Body)
        {
            // One context per request, disposed on return; every save happens inside the branch
            // that needs it.
            using (var ctx = new DataDBContext())
            {
                Api_Flow_Response Response = new Api_Flow_Response();
                List<ResponseElement> List_Response = new List<ResponseElement>();
                List<QuestionElement.SelectOptions> List_Options = new List<QuestionElement.SelectOptions>();
                try
                {
                    // Step 0: the same location-limited chat list as Create, ending in Status 1.
                    if (Body.Status == 0)
                    {
                        var Response_Text = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                        var Question = "Seleccionar una opcion...";

                        var User = ctx.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        var Location = ctx.T_Locations.Where(u => u.ID == User!.Location_ID).FirstOrDefault();
                        var List_Chats = ctx.T_Chats.Where(u => u.Location_ID == Location!.ID).OrderBy(u => u.Department).ToList();
                        foreach (var item in List_Chats)
                        {
                            List_Options.Add(new QuestionElement.SelectOptions
                            {
                                Value = item.Department,
                                freeText = item.Area
                            });
                        }

                        Response.Question = new QuestionElement
                        {
                            Select = new QuestionElement.SelectElement
                            {
                                Default = Question,
                                Options = List_Options
                            }
                        };
                        List_Response.Add(new ResponseElement
                        {
                            Text = Response_Text
                        });
                        Response.Response = List_Response;
                        Response.Status = 1;
                        return Ok(Response);
                    }
                    else if (Body.Status == 1)
                    {
                        // Step 1: the same chat lookup and variable upserts as Create's step 1.
                        var User = ctx.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        var Location = ctx.T_Locations.Where(u => u.ID == User!.Location_ID).FirstOrDefault();
                        var Chat = ctx.T_Chats.Where(u => u.Department == Body.Message && u.Location_ID == Location!.ID).FirstOrDefault();
                        var Chat_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();
                        if (Chat_Variable == null)
                        {
                            // Kept in Chat_Variable here because the chat ID is parsed back from
                            // it after the saves below.
                            Chat_Variable = new T_Variables
                            {
                                Chat_ID = Body.Chat,
                                Name = "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT",
                                User_ID = Body.UserId,
                                Value = Chat!.ID.ToString()
                            };
                            ctx.T_Variables.Add(Chat_Variable);
                        }
                        else
                        {
                            Chat_Variable.Value = Chat!.ID.ToString();
                        }
                        ctx.SaveChanges();

                        var Flow_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();
                        if (Flow_Variable == null)
                        {
                            Flow_Variable = new T_Variables
                            {
                                Chat_ID = Body.Chat,
                                Name = "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS",
                                User_ID = Body.UserId,
                                Value = "0"
                            };
                            ctx.T_Variables.Add(Flow_Variable);
                        }
                        else
                        {
                            Flow_Variable.Value = "0";
                        }
                        ctx.SaveChanges();
                        // Parsed back from the variables just saved: the chosen chat's ID, and 0
                        // for the root.
                        var Chat_ID = Convert.ToInt32(Chat_Variable!.Value);
                        var Flow_ID = Convert.ToInt32(Flow_Variable!.Value);

                        var Response_Text = "A continuacion puedes ver los flujos disponibles, utiliza el selector de abajo para elegir";
                        var Question = "Seleccionar una opcion...";

                        // The filter uses the parsed Chat_ID, which is the same value as Chat.ID
                        // stored above.
                        var List_Flows = ctx.T_Flows.Where(u => u.Chat_ID == Chat_ID && u.Parent == Flow_ID).OrderBy(u => u.Name).ToList();
                        foreach (var item in List_Flows)
                        {
                            List_Options.Add(new QuestionElement.SelectOptions
                            {
                                Value = item.Name,
                                freeText = item.Emoji
                            });
                        }
                        Response.Question = new QuestionElement
                        {
                            Select = new QuestionElement.SelectElement
                            {
                                Default = Question,
                                Options = List_Options
                            }
                        };
                        List_Response.Add(new ResponseElement
                        {
                            Text = Response_Text
                        });
                        Response.Status = 2;
                        Response.Response = List_Response;
                        return Ok(Response);
                    }
                    else if (Body.Status == 2)
                    {
                        // Step 2: descend by name among the current flow's children, exactly as in
                        // Create.
                        var User = ctx.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                        var Location = ctx.T_Locations.Where(u => u.ID == User!.Location_ID).FirstOrDefault();
                        var Chat_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();
                        var Chat_ID = Convert.ToInt32(Chat_Variable!.Value);
                        var Chat = ctx.T_Chats.Where(u => u.ID == Chat_ID).FirstOrDefault();

                        var Flow_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();
                        var Flow_ID = Convert.ToInt32(Flow_Variable!.Value);
                        var Flow = ctx.T_Flows.Where(u => u.Name == Body.Message && u.Chat_ID == Chat!.ID && u.Parent == Flow_ID).FirstOrDefault();
                        Flow_Variable.Value = Flow!.ID.ToString();
                        ctx.SaveChanges();

                        // Category 1 asks for the users whose access will be removed; any other
                        // category lists the children and stays on Status 2.
                        if (Flow!.Category == 1)
                        {
                            List_Response.Add(new ResponseElement
                            {
                                Text = "Porfavor, comparteme los usuarios que sera eliminado su acceso"
                            });
                            Response.Question = new QuestionElement
                            {
                                Area = new QuestionElement.AreaElement
                                {
                                    Placeholder = "uidxxxxx" + "\r\n" + "uifxxxxx"
                                }
                            };
                            Response.Status = 3;
                            Response.Response = List_Response;
                            return Ok(Response);
                        }
                        else
                        {
                            var Response_Text = "A continuacion puedes ver los flujos disponibles, utiliza el selector de abajo para elegir";
                            var Question = "Seleccionar una opcion...";

                            var List_Flows = ctx.T_Flows.Where(u => u.Chat_ID == Chat!.ID && u.Parent == Flow!.ID).OrderBy(u => u.Name).ToList();
                            foreach (var item in List_Flows)
                            {
                                List_Options.Add(new QuestionElement.SelectOptions
                                {
                                    Value = item.Name,
                                    freeText = item.Emoji
                                });
                            }
                            Response.Question = new QuestionElement
                            {
                                Select = new QuestionElement.SelectElement
                                {
                                    Default = Question,
                                    Options = List_Options
                                }
                            };
                            List_Response.Add(new ResponseElement
                            {
                                Text = Response_Text
                            });
                            Response.Status = 2;
                            Response.Response = List_Response;
                            return Ok(Response);
                        }


                    }
                    else if (Body.Status == 3)
                    {
                        // Step 3 splits the textarea into trimmed, non-empty usernames, one per
                        // line.
                        var Data = Body.Message.Split("\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                        var Chat_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_CHAT" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();

                        var Chat_ID = Convert.ToInt32(Chat_Variable!.Value);
                        var Chat = ctx.T_Chats.Where(u => u.ID == Chat_ID).FirstOrDefault();

                        var Flow_Variable = ctx.T_Variables.Where(u => u.Name == "PRINOFEN_FLOWS_SETTINGS_FLOWS_SELECTED_FLOWS" && u.User_ID == Body.UserId && u.Chat_ID == Body.Chat).FirstOrDefault();
                        var Flow_ID = Convert.ToInt32(Flow_Variable!.Value);

                        // The stored flow must belong to the stored chat, or Actual_flow! throws.
                        var Actual_flow = ctx.T_Flows.Where(u => u.Chat_ID == Chat!.ID && u.ID == Flow_ID).FirstOrDefault();

                        //path
                        List<decimal?> List_Child_Flows = new List<decimal?>();
                        bool Loop = false;
                        // The same upward walk as in Create: the selected flow first, then each
                        // ancestor up to the top-level flow. The removal below relies on this
                        // child-before-parent order.
                        decimal? ID = Actual_flow!.ID;
                        decimal? KEY = Actual_flow.Parent;

                        while (Loop == false)
                        {
                            List_Child_Flows.Add(ID);
                            if (KEY == 0)
                            {
                                Loop = true;
                            }
                            else
                            {
                                Actual_flow = ctx.T_Flows.Where(u => u.Chat_ID == Chat!.ID && u.ID == KEY).FirstOrDefault();
                                ID = Actual_flow!.ID;
                                KEY = Actual_flow.Parent;
                            }
                        }
                        
                        // Unknown usernames are skipped here and are not reported in the reply.
                        foreach (var item in List_Child_Flows)
                        {
                            foreach (var Username in Data)
                            {
                                var User = ctx.T_Users.Where(u => u.Username == Username).FirstOrDefault();
                                if (User != null)
                                {
                                    // item is the decimal? path ID, compared directly with
                                    // Flow_ID.
                                    var Flow_Access = ctx.T_Flow_Access.Where(u => u.User_ID == User.ID && u.Flow_ID == item).FirstOrDefault();
                                    // A parent flow keeps its access while the user still has access to another flow under it.
                                    if (Flow_Access != null && (item == List_Child_Flows[0] || !ctx.T_Flow_Access.Any(a => a.User_ID == User.ID && ctx.T_Flows.Any(f => f.ID == a.Flow_ID && f.Parent == item))))
                                    {
                                        // The selected flow's row is always removed when present,
                                        // while an ancestor's row is removed only if no row
                                        // remains on any direct child of it. Example: path [12,
                                        // 7], and the user has rows for 12, 7 and 9, where 9 is
                                        // another child of 7. Row 12 is removed and 7 stays
                                        // because of 9; without the row for 9, 7 would go too.
                                        ctx.T_Flow_Access.Remove(Flow_Access);
                                        // Saved right away, so the Any check for the next ancestor
                                        // no longer sees this row. If the save were deferred, the
                                        // child row would still count and every ancestor would
                                        // keep its access.
                                        ctx.SaveChanges();
                                    }
                                }
                            }
                            
                        }
                        

                        // Every removal was already saved inside the loop.
                        ctx.SaveChanges();

                        // The same reply is sent whether or not any row was removed.
                        List_Response.Add(new ResponseElement
                        {
                            Text = "Accesos removidos correctamente, le gustaria remover accesos a otro modulo?"
                        });
                        Response.Question = new QuestionElement
                        {
                            Select = new QuestionElement.SelectElement
                            {
                                Default = "Seleccionar una opcion...",
                                Options = new List<QuestionElement.SelectOptions>
                                    {
                                        new QuestionElement.SelectOptions
                                        {
                                            Value = "Si"
                                        },
                                        new QuestionElement.SelectOptions
                                        {
                                            Value = "No"
                                        }
                                    }
                            }
                        };
                        // Status 4 sends the Si/No answer to step 4.
                        Response.Success = 1;
                        Response.Status = 4;
                        Response.Response = List_Response;
                        return Ok(Response);
                    }
                    else if (Body.Status == 4)
                    {
                        // Step 4: an exact "Si" restarts at the chat list; anything else ends with
                        // Status -1.
                        if (Body.Message == "Si")
                        {
                            var Response_Text = "A continuacion puedes ver los chats disponibles, utiliza el selector de abajo para elegir";
                            var Question = "Seleccionar una opcion...";

                            var User = ctx.T_Users.Where(u => u.ID == Body.UserId).FirstOrDefault();
                            var Location = ctx.T_Locations.Where(u => u.ID == User!.Location_ID).FirstOrDefault();
                            var List_Chats = ctx.T_Chats.Where(u => u.Location_ID == Location!.ID).OrderBy(u => u.Department).ToList();
                            foreach (var item in List_Chats)
                            {
                                List_Options.Add(new QuestionElement.SelectOptions
                                {
                                    Value = item.Department,
                                    freeText = item.Area
                                });
                            }

                            Response.Question = new QuestionElement
                            {
                                Select = new QuestionElement.SelectElement
                                {
                                    Default = Question,
                                    Options = List_Options
                                }
                            };
                            List_Response.Add(new ResponseElement
                            {
                                Text = Response_Text
                            });
                            Response.Response = List_Response;
                            Response.Status = 1;
                            return Ok(Response);
                        }
                        else
                        {
                            List_Response.Add(new ResponseElement
                            {
                                Text = "Envia hola para empezar de nuevo"
                            });
                            Response.Question = new QuestionElement
                            {
                                Input = new QuestionElement.InputElement
                                {
                                    Placeholder = "EX: Hola"
                                }
                            };
                            // Status -1 falls into the final else on the next message.
                            Response.Status = -1;
                            Response.Response = List_Response;
                            return Ok(Response);
                        }
                    }
                    else
                    {
                        // Any step number not handled above, including -1, gets the restart
                        // prompt.
                        List_Response.Add(new ResponseElement
                        {
                            Text = "Envia hola para empezar de nuevo"
                        });
                        Response.Question = new QuestionElement
                        {
                            Input = new QuestionElement.InputElement
                            {
                                Placeholder = "EX: Hola"
                            }
                        };
                        Response.Status = -1;
                        Response.Response = List_Response;
                        return Ok(Response);
                    }
                }
                catch (Exception e)
                {
                    // Any exception is reported in the chat with its message and still returns 200
                    // OK with Status -1.
                    List_Response.Add(new ResponseElement
                    {
                        Text = "Ocurrio un error general en flows " + e.Message
                    });
                    Response.Question = new QuestionElement
                    {
                        Input = new QuestionElement.InputElement
                        {
                            Placeholder = "Di hola para empezar de nuevo"
                        }
                    };
                    Response.Response = List_Response;
                    Response.Status = -1;
                    return Ok(Response);
                }

            }

        }
    }
}
