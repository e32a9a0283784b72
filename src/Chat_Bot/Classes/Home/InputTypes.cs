/*
 * Turns a flow's answer into chat HTML and history rows. HtmlInput walks each response element and
 * appends markup for its text, file link, link, image, video, audio and carousel; Save writes any
 * media bytes under wwwroot first so the markup can point at the saved URL. Each element becomes
 * one T_History row, and one SaveChanges commits them all. The question's form comes from
 * Question, which draws the first form it finds in the order Area, Select, List, File, InputList
 * and otherwise falls back to a text input. That HTML is stored as UTF-8 bytes on the last row and
 * returned after the bubbles.
 */
using Chat_Bot.Models;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Chat_Bot.Classes.Home
{
    public static class InputTypes
    {
        // Records each element of the answer as a bot message (T_History, Origin 2), keeps the question's input
        // in the last one, and returns the bubbles followed by the input for the page.
        public static string HtmlInput(DataDBContext db, Api_Flow_Response response, string icon, string path, int chat, int user, decimal? language, string loadingMessage)
        {
            // Chat supplies the avatar file name placed in every bubble.
            T_Chats Chat = db.T_Chats.Where(u => u.ID == chat).FirstOrDefault();
            var FetchPath = db.T_Parameters.Where(u => u.Name == "DEPARTMENT_PICTURES").FirstOrDefault();
            // The avatar folder is the DEPARTMENT_PICTURES value followed by the chat ID and a
            // slash. For chat 5 this is that value plus "5/".
            string Path_Chats = FetchPath.Value + chat + "/";

            // Translation holds the language's words that GetRelativeDateTimeString uses for each
            // bubble's date label.
            HistoryDates.DatesValues Translation = HistoryDates.TraductionDates(db, language);

            // The form is built before the loop so the same string can be stored on the last row
            // and returned after the bubbles.
            string Input = Question(response.Question, icon);
            string Bubbles = "";
            // Last ends as the row of the final element, or stays null when the response has no
            // elements.
            T_History Last = null;

            // A null Response counts as empty. No rows are added and no bubbles are drawn, so the
            // return is only the input HTML, though SaveChanges still runs.
            foreach (ResponseElement Element in response.Response ?? new List<ResponseElement>())
            {
                // One timestamp per element serves both its Date_Record and the relative date
                // label of its bubble, so the two always agree.
                DateTime dt = DateTime.Now;
                string Message = Element.Text ?? "";

                // The file is written to disk but linked through Home/Dwnload. Route and filename
                // are URL-encoded for the query and the visible name is HTML-encoded. The
                // parameters are joined with &amp; because the URL sits inside an HTML attribute.
                if (Element.File != null)
                {
                    Save(path, Element.File.FileName, Element.File.Content);
                    Message += "<a href=\"/Home/Dwnload?Route=" + WebUtility.UrlEncode(path + Element.File.FileName) + "&amp;CHAT=" + chat + "&amp;filename=" + WebUtility.UrlEncode(Element.File.FileName) + "\">&#x1F4CE; " + WebUtility.HtmlEncode(Element.File.FileName) + "</a>";
                }
                if (Element.Link != null)
                {
                    // The href is HTML-encoded. The link's own Text is inserted as given when
                    // present; otherwise the encoded URL is shown as the text.
                    Message += "<a href=\"" + WebUtility.HtmlEncode(Element.Link.Link) + "\" target=\"_blank\">" + (Element.Link.Text ?? WebUtility.HtmlEncode(Element.Link.Link)) + "</a>";
                }
                if (Element.Image != null)
                {
                    // Save returns the site-rooted URL of the written file, which goes straight
                    // into src; the same holds for video and audio below.
                    Message += "<img class=\"chat-msg-media\" src=\"" + Save(path, Element.Image.FileName, Element.Image.Content) + "\" alt=\"\" />";
                }
                if (Element.Video != null)
                {
                    Message += "<video class=\"chat-msg-media\" controls src=\"" + Save(path, Element.Video.FileName, Element.Video.Content) + "\"></video>";
                }
                if (Element.Audio != null)
                {
                    // Autoplay and Hidden each add a bare boolean attribute only when set.
                    Message += "<audio controls" + (Element.Audio.Autoplay ? " autoplay" : "") + (Element.Audio.Hidden ? " hidden" : "") + " src=\"" + Save(path, Element.Audio.FileName, Element.Audio.Content) + "\"></audio>";
                }
                if (Element.Carousel != null && Element.Carousel.Images != null)
                {
                    Message += "<div class=\"chat-msg-carousel\">";
                    // Images with the larger Default value come first. LINQ ordering is stable, so
                    // ties keep the order in which they were sent.
                    foreach (var Image in Element.Carousel.Images.OrderByDescending(u => u.Default))
                    {
                        Message += "<img class=\"chat-msg-media\" src=\"" + Save(path, Image.FileName, Image.Content) + "\" alt=\"\" />";
                    }
                    Message += "</div>";
                }

                // Each element gets its own bot row with Origin 2, keyed to the chat through
                // Area_ID and to the user through User_ID.
                Last = new T_History
                {
                    Area_ID = chat,
                    User_ID = user,
                    Origin = 2,
                    Date_Record = dt,
                    Message = Message
                };
                // The row is only tracked here; it reaches the database with the others, and with
                // Input set below, at the single SaveChanges.
                db.T_History.Add(Last);

                string Date_String = HistoryDates.GetRelativeDateTimeString(dt, Translation);
                // Bubbles are concatenated in element order, and Message is inserted as HTML,
                // unencoded.
                Bubbles = Bubbles + "<div class=\"chat-msg\"><div class=\"chat-msg-profile\"><img class=\"chat-msg-img\" src=\"" + Path_Chats + Chat.Avatar + "\" alt=\"\"><div class=\"chat-msg-date\">" + Date_String + "</div></div><div class=\"chat-msg-content\"><div class=\"chat-msg-text\">" + Message + "</div></div></div>";
            }

            // Only the final row carries the form, so the form saved is the one the user must
            // answer next.
            if (Last != null)
            {
                Last.Input = Encoding.UTF8.GetBytes(Input);
            }
            db.SaveChanges();

            return Bubbles + Input;
        }

        // Writes a returned file under wwwroot at path + name and gives its URL.
        private static string Save(string path, string name, byte[] content)
        {
            // Backslashes in path become the platform separator so the folder under wwwroot
            // resolves on any OS. CreateDirectory does nothing when the folder already exists.
            string Folder = Path.Combine("wwwroot", path.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Folder);
            // WriteAllBytes replaces a file with the same name. A null content writes an empty
            // file.
            System.IO.File.WriteAllBytes(Path.Combine(Folder, name), content ?? new byte[0]);
            // The URL uses forward slashes and a leading slash. For example, path "files\5\" and
            // name "a.png" give "/files/5/a.png".
            return "/" + (path + name).Replace('\\', '/');
        }

        // Option text may hold character references (the emoji) but no markup.
        private static string NoMarkup(string text) => text?.Replace("<", "&lt;").Replace(">", "&gt;");

        // The footer input for the question: every form carries the class InputElement.
        private static string Question(QuestionElement question, string icon)
        {
            // Each check uses ?. so a null question reaches the text input at the end, where null
            // placeholder and value become empty attribute text.
            if (question?.Area != null)
            {
                return "<textarea id=\"Message\" class=\"InputElement\" placeholder=\"" + WebUtility.HtmlEncode(question.Area.Placeholder) + "\"></textarea>";
            }
            if (question?.Select != null)
            {
                // The first option is a disabled, preselected prompt, so no real option counts as
                // chosen until the user picks one.
                string Select = "<select id=\"Message\" class=\"InputElement\" data-send=\"change\"><option value=\"\" disabled selected>" + WebUtility.HtmlEncode(question.Select.Default) + "</option>";
                foreach (var Option in question.Select.Options ?? new List<QuestionElement.SelectOptions>())
                {
                    // Each option shows the icon, its freeText and its value. The value attribute
                    // holds only the value, which is what the tests match with option
                    // value="Chats".
                    Select += "<option value=\"" + WebUtility.HtmlEncode(Option.Value) + "\"" + (Option.Selected ? " selected" : "") + ">" + icon + " " + NoMarkup(Option.freeText) + " " + WebUtility.HtmlEncode(Option.Value) + "</option>";
                }
                return Select + "</select>";
            }
            if (question?.List != null)
            {
                // Scroll adds a CSS class. Filter adds a text box ahead of the option buttons.
                string List = "<div class=\"InputElement InputList" + (question.List.Scroll ? " Scroll" : "") + "\">";
                if (question.List.Filter)
                {
                    List += "<input class=\"ListFilter\" type=\"text\">";
                }
                foreach (var Option in question.List.Options ?? new List<QuestionElement.ListOptions>())
                {
                    // Options are type="button" so clicking one does not submit a form; each
                    // carries its value in the value attribute.
                    List += "<button type=\"button\" class=\"ListOption\" value=\"" + WebUtility.HtmlEncode(Option.Value) + "\">" + icon + " " + NoMarkup(Option.freeText) + " " + WebUtility.HtmlEncode(Option.Value) + "</button>";
                }
                return List + "</div>";
            }
            if (question?.File != null)
            {
                // The file input has the id Files and takes several files only when Multiple is
                // set.
                return "<label class=\"InputElement\">" + WebUtility.HtmlEncode(question.File.Label) + " <input id=\"Files\" type=\"file\"" + (question.File.Multiple ? " multiple" : "") + "></label>";
            }
            if (question?.InputList != null)
            {
                // This draws a two-column table with one row per InputsListValues entry. The
                // header cells come from QuestionHeader and AnswerHeader.
                string Table = "<table class=\"InputElement InputTable\"><thead><tr><th>" + WebUtility.HtmlEncode(question.InputList.QuestionHeader) + "</th><th>" + WebUtility.HtmlEncode(question.InputList.AnswerHeader) + "</th></tr></thead><tbody>";
                foreach (var Row in question.InputList.InputsListValues ?? new List<QuestionElement.InputListValues>())
                {
                    Table += "<tr><td>" + WebUtility.HtmlEncode(Row.Question) + "</td><td>";
                    // A row gets a select only when its Response has one. Otherwise it gets a text
                    // input, including when Response or its Input is null.
                    if (Row.Response?.Select != null)
                    {
                        // Unlike the top-level select, this prompt option is neither disabled nor
                        // preselected.
                        Table += "<select><option value=\"\">" + WebUtility.HtmlEncode(Row.Response.Select.Default) + "</option>";
                        foreach (var Option in Row.Response.Select.Options ?? new List<QuestionElement.InputListValuesResponseSelectOptions>())
                        {
                            Table += "<option value=\"" + WebUtility.HtmlEncode(Option.Value) + "\"" + (Option.Selected ? " selected" : "") + ">" + NoMarkup(Option.freeText) + " " + WebUtility.HtmlEncode(Option.Value) + "</option>";
                        }
                        Table += "</select>";
                    }
                    else
                    {
                        Table += "<input type=\"text\" placeholder=\"" + WebUtility.HtmlEncode(Row.Response?.Input?.Placeholder) + "\" value=\"" + WebUtility.HtmlEncode(Row.Response?.Input?.Value) + "\">";
                    }
                    Table += "</td></tr>";
                }
                return Table + "</tbody></table>";
            }
            // The fallback text input has the id Message, like the textarea and the select.
            return "<input id=\"Message\" class=\"InputElement\" type=\"text\" placeholder=\"" + WebUtility.HtmlEncode(question?.Input?.Placeholder) + "\" value=\"" + WebUtility.HtmlEncode(question?.Input?.Value) + "\">";
        }
    }
}
