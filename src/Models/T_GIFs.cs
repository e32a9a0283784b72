/*
 * Entity for a stored GIF entry, with length limits on its text fields and a Date field that
 * neither GIF data shape carries.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Chat_Bot.Models
{
    public class T_GIFs
    {
        public int ID { get; set; }

        /// <summary>
        /// StringLength limits the column size and also fails validation on longer values.
        /// </summary>
        [StringLength(250)]
        public string? Title { get; set; }

        [StringLength(500)]
        public string? Teaser { get; set; }

        [StringLength(500)]
        public string? Img { get; set; }

        [StringLength(1500)]
        public string? Description { get; set; }
        public int? Status { get; set; }
        public DateTime? Date { get; set; }
    }
}
