/*
 * Sets up the Entity Framework Core context for the chat bot tables: one DbSet per entity class, a
 * provider chosen from an environment connection string, and non-Unicode text columns.
 * OnConfiguring picks PostgreSQL or SQL Server when an instance is first used. OnModelCreating
 * sets only the Unicode flag and leaves keys, table names and lengths to conventions and
 * StringLength attributes. No relationships are declared, so the *_ID columns get no foreign keys
 * from this model.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace Chat_Bot.Models
{
    public class DataDBContext : DbContext
    {
        /// <summary>
        /// EF Core assigns these sets when the context is constructed, so null! only quiets
        /// nullable warnings. By convention each table takes its property's name, for example
        /// T_Flows_Log.
        /// </summary>
        public virtual DbSet<T_Chats> T_Chats { get; set; } = null!;
        public virtual DbSet<T_Chats_Access> T_Chats_Access { get; set; } = null!;
        public virtual DbSet<T_Flow_Access> T_Flow_Access { get; set; } = null!;
        public virtual DbSet<T_Flows> T_Flows { get; set; } = null!;
        public virtual DbSet<T_Flows_Log> T_Flows_Log { get; set; } = null!;
        public virtual DbSet<T_GIFs> T_GIFs { get; set; } = null!;
        public virtual DbSet<T_History> T_History { get; set; } = null!;
        public virtual DbSet<T_Languages> T_Languages { get; set; } = null!;
        public virtual DbSet<T_Locations> T_Locations { get; set; } = null!;
        public virtual DbSet<T_Parameters> T_Parameters { get; set; } = null!;
        public virtual DbSet<T_RSS> T_RSS { get; set; } = null!;
        public virtual DbSet<T_Translations> T_Translations { get; set; } = null!;
        public virtual DbSet<T_Users> T_Users { get; set; } = null!;
        public virtual DbSet<T_Variables> T_Variables { get; set; } = null!;

        /// <summary>
        /// The connection string is taken from the machine variable, then the process variable,
        /// then a built-in default, and its prefix picks the provider. For example,
        /// "host=db;Database=chat" goes to Npgsql because case is ignored, while "Server=db" goes
        /// to SQL Server.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // A machine-level setting wins over a process-level variable of the same name.
            string external_cons = System.Environment.GetEnvironmentVariable("CHAT_BOT_DATABASE_CONNECTION", EnvironmentVariableTarget.Machine);

            // Stand-in for SQL Server: the machine variable is empty outside Windows, so the process one is read too,
            // and a PostgreSQL connection string (Host=...) is handed to Npgsql.
            if (string.IsNullOrEmpty(external_cons))
            {
                external_cons = System.Environment.GetEnvironmentVariable("CHAT_BOT_DATABASE_CONNECTION");
            }
            if (external_cons != null && external_cons.StartsWith("Host=", StringComparison.OrdinalIgnoreCase))
            {
                // This process-wide switch is set before UseNpgsql so the models' DateTime?
                // columns use Npgsql's legacy timestamp mapping, which does not reject local or
                // unspecified DateTime values.
                AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
                optionsBuilder.UseNpgsql(external_cons);
                // Returning here keeps the SQL Server call below from registering a second
                // provider.
                return;
            }

            // A missing or empty variable falls back to the built-in SQL Server string; any other
            // value is passed through unchanged.
            optionsBuilder.UseSqlServer(string.IsNullOrEmpty(external_cons)
                ? "data source=203.0.113.10;initial catalog=Chatbot;persist security info=True;user id=sa;password=<DB_PASSWORD>;MultipleActiveResultSets=True;App=EntityFramework;TrustServerCertificate=true;"
                : external_cons);
        }

        /// <summary>
        /// Together with each StringLength, IsUnicode(false) yields varchar(n) instead of
        /// nvarchar(n) on SQL Server, for example varchar(200) for T_Chats.Department. Every string
        /// property of the entities is listed here except T_Users.Password, which stays Unicode.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<T_Chats>(entity =>
                {
                    entity.Property(e => e.Department).IsUnicode(false);
                    entity.Property(e => e.Area).IsUnicode(false);
                    entity.Property(e => e.Avatar).IsUnicode(false);
                    entity.Property(e => e.Description).IsUnicode(false);
                    entity.Property(e => e.Support).IsUnicode(false);
                });
            
            modelBuilder.Entity<T_Flows>(entity =>
                {
                    entity.Property(e => e.Name).IsUnicode(false);
                    entity.Property(e => e.Endpoint).IsUnicode(false);
                    entity.Property(e => e.Emoji).IsUnicode(false);
                    entity.Property(e => e.Prefix).IsUnicode(false);
                });

            modelBuilder.Entity<T_History>(entity => entity.Property(e => e.Message).IsUnicode(false));

            modelBuilder.Entity<T_Languages>(entity =>
                {
                    entity.Property(e => e.Code).IsUnicode(false);
                    entity.Property(e => e.Language).IsUnicode(false);
                });

            modelBuilder.Entity<T_Locations>(entity =>
                {
                    entity.Property(e => e.Identifier).IsUnicode(false);
                    entity.Property(e => e.Name).IsUnicode(false);
                });

            modelBuilder.Entity<T_Parameters>(entity =>
                {
                    entity.Property(e => e.Name).IsUnicode(false);
                    entity.Property(e => e.Value).IsUnicode(false);
                });

            modelBuilder.Entity<T_Translations>(entity =>
                {
                    entity.Property(e => e.Parameter).IsUnicode(false);
                    entity.Property(e => e.Value).IsUnicode(false);
                });

            modelBuilder.Entity<T_Users>(entity =>
                {
                    entity.Property(e => e.Username).IsUnicode(false);
                    entity.Property(e => e.Display_Name).IsUnicode(false);
                    entity.Property(e => e.Theme_Color).IsUnicode(false);
                    entity.Property(e => e.Picture).IsUnicode(false);
                });

            modelBuilder.Entity<T_Variables>(entity =>
                {
                    entity.Property(e => e.Name).IsUnicode(false);
                    entity.Property(e => e.Value).IsUnicode(false);
                });
        }
    }
}
