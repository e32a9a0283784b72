/*
 * Maps the T_Flows table with ID as the conventional key. Parent, Chat_ID and Language_ID are
 * plain nullable ints with no navigation or foreign key declared.
 */
using System.ComponentModel.DataAnnotations;

namespace Chat_Bot.Models
{
    public class T_Flows
    {
        public int ID { get; set; }

        [StringLength(300)]
        public string? Name { get; set; }
        public int? Parent { get; set; }
        public int? Category { get; set; }

        [StringLength(300)]
        public string? Endpoint { get; set; }

        [StringLength(50)]
        public string? Emoji { get; set; }
        public int? Status { get; set; }

        /// <summary>
        /// At 2500 characters, Prefix is the longest text column in this class.
        /// </summary>
        [StringLength(2500)]
        public string? Prefix { get; set; }
        public int? Chat_ID { get; set; }
        public int? Restriction { get; set; }
        public int? Global { get; set; }
        public int? Language_ID { get; set; }
    }
}
