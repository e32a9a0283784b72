/*
 * Maps T_History rows that hold a message and its date for a user. Input is a nullable byte array,
 * stored as varbinary(max) on SQL Server or bytea on PostgreSQL.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Chat_Bot.Models
{
  public class T_History
    {
        public int ID { get; set; }
        public int? User_ID { get; set; }
        public int? Area_ID { get; set; }
        public int? Origin { get; set; }

        [StringLength(4000)]
        public string? Message { get; set; }
        public DateTime? Date_Record { get; set; }
        public byte[]? Input { get; set; }
    }
}
