using System;
using System.ComponentModel.DataAnnotations;

namespace Chat_Bot.Models
{
    /// <summary>
    /// Entity for a stored RSS entry, with length-limited text fields and a Date field that the RSS
    /// data shapes lack.
    /// </summary>
    public class T_RSS
    {
        public int ID { get; set; }

        [StringLength(250)]
        public string? Name { get; set; }

        [StringLength(1500)]
        public string? Description { get; set; }

        [StringLength(500)]
        public string? Image { get; set; }
        public int? Status { get; set; }
        /// <summary>
        /// Date exists only on the entity.
        /// </summary>
        public DateTime? Date { get; set; }
    }
}
