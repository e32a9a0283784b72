/*
 * Maps T_Chats_Access rows, each pairing a nullable Chat_ID with a nullable User_ID.
 */
namespace Chat_Bot.Models
{
    public class T_Chats_Access
    {
        public int ID { get; set; }
        public int? Chat_ID { get; set; }
        public int? User_ID { get; set; }
    }
}
