/*
 * Holds the twelve translated interface labels of one language as plain string properties. The
 * language test reads them from Load_traductions and expects all twelve to be filled for English.
 */
namespace Chat_Bot.Classes.Home
{
    public class Traduction_labels
    {
        public string Clear_Button_Message { get; set; }
        public string Color_Label_Message { get; set; }
        public string Dark_Theme_Label_Message { get; set; }
        public string Description_Label_Message { get; set; }
        public string English_Label_Message { get; set; }
        public string Restart_Button_Message { get; set; }
        public string Status_Label_Message { get; set; }
        public string Feedback_Label_Message { get; set; }
        public string Input_Label_Picture { get; set; }
        public string Filter_Placeholder_Chats { get; set; }
        public string Support_Label { get; set; }
        public string Sound_Label { get; set; }
    }
}
