/*
 * Maps T_Locations rows, each with an Identifier, a Name and a nullable Language_ID that is not
 * declared as a foreign key.
 */
using System.ComponentModel.DataAnnotations;

namespace Chat_Bot.Models
{
    public class T_Locations
    {
        public int ID { get; set; }

        [StringLength(500)]
        public string? Identifier { get; set; }
        public int? Language_ID { get; set; }

        [StringLength(250)]
        public string? Name { get; set; }
    }
}
