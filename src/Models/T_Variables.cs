/*
 * Maps T_Variables name/value pairs tied to a nullable User_ID and Chat_ID; Value holds up to 1500
 * characters.
 */
using System.ComponentModel.DataAnnotations;


namespace Chat_Bot.Models
{
    public class T_Variables
    {
        public int ID { get; set; }
        public int? User_ID { get; set; }

        [StringLength(150)]
        public string? Name { get; set; }

        [StringLength(1500)]
        public string? Value { get; set; }
        public int? Chat_ID { get; set; }
    }
}
