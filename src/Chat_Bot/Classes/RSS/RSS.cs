/*
 * Data shapes for RSS entries, matching the GIF shapes: a response with a required ID, an ID-only
 * filter, and a save payload with every field nullable.
 */
namespace Chat_Bot.Classes.RSS
{
    public class RSS_Response
    {
        public int ID { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? Image { get; set; }
        public int? Status { get; set; }
    }

    public class RSS_Filter_Data
    {
        public int? ID { get; set; }
    }

    public class RSS_Save_Data
    {
        public int? ID { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? Image { get; set; }
        public int? Status { get; set; }
    }
}
