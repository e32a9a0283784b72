/*
 * Maps the T_Chats table: an int ID that EF Core treats as the primary key by convention, text
 * columns capped by StringLength, and nullable int columns such as Location_ID, Status and Global
 * with no declared relationships.
 */
using System.ComponentModel.DataAnnotations;

namespace Chat_Bot.Models
{
    public class T_Chats
    {
        public int ID { get; set; }

        [StringLength(200)]
        public string? Department { get; set; }

        [StringLength(200)]
        public string? Area { get; set; }

        [StringLength(150)]
        public string? Avatar { get; set; }

        [StringLength(1500)]
        public string? Description { get; set; }
        public int? Location_ID { get; set; }
        public int? Status { get; set; }
        public int? Global { get; set; }

        [StringLength(500)]
        public string? Support { get; set; }
    }
}
