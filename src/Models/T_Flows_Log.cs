/*
 * Holds two entity classes: T_Flows_Log rows that record a Flow_ID, User_ID, User_Date and Success
 * value, and T_Flow_Access rows that pair a flow with a user.
 */
using System;

namespace Chat_Bot.Models
{
    public class T_Flows_Log
    {
        public int ID { get; set; }
        public int? Flow_ID { get; set; }
        public DateTime? User_Date { get; set; }
        public int? User_ID { get; set; }
        public int? Success { get; set; }
    }

    public class T_Flow_Access
    {
        public int ID { get; set; }
        public int? Flow_ID { get; set; }
        public int? User_ID { get; set; }
    }
}
