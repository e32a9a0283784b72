/*
 * Maps T_Users profile rows: text columns with StringLength caps, nullable int settings such as
 * Dark_Mode, Developer and Sound, and nullable Language_ID and Location_ID with no declared
 * relationships.
 */
using System;
using System.ComponentModel.DataAnnotations;


namespace Chat_Bot.Models
{
   public class T_Users
    {
        public int ID { get; set; }

        [StringLength(500)]
        public string? Username { get; set; }
        public DateTime? Last_Connection { get; set; }

        [StringLength(150)]
        public string? Display_Name { get; set; }

        [StringLength(150)]
        public string? Theme_Color { get; set; }
        public int? Dark_Mode { get; set; }
        public DateTime? Created_Date { get; set; }
        public int? Language_ID { get; set; }
        public int? Location_ID { get; set; }

        [StringLength(250)]
        public string? Picture { get; set; }
        public int? Developer { get; set; }
        public int? Sound { get; set; }

        /// <summary>
        /// Unlike the other text columns, the context leaves this one Unicode, which gives
        /// nvarchar(500) on SQL Server.
        /// </summary>
        [StringLength(500)]
        public string? Password { get; set; }
    }
}
