/*
 * Maps T_Languages; Code is capped at two characters, and the context makes both text columns
 * non-Unicode.
 */
using System.ComponentModel.DataAnnotations;


namespace Chat_Bot.Models
{
    public class T_Languages
    {
        public int ID { get; set; }

        [StringLength(2)]
        public string? Code { get; set; }

        [StringLength(150)]
        public string? Language { get; set; }
    }
}
