/*
 * Holds two entity classes: T_Parameters name/value pairs capped at 150 and 1500 characters, and
 * T_Translations rows that give a Value for a Parameter under a nullable Language_ID.
 */
using System.ComponentModel.DataAnnotations;

namespace Chat_Bot.Models
{
    public class T_Parameters
    {
        public int ID { get; set; }

        [StringLength(150)]
        public string? Name { get; set; }

        [StringLength(1500)]
        public string? Value { get; set; }
    }

    public class T_Translations
    {
        public int ID { get; set; }

        [StringLength(500)]
        public string? Parameter { get; set; }

        [StringLength(500)]
        public string? Value { get; set; }
        public int? Language_ID { get; set; }
    }
}
