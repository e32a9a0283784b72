/*
 * Plain data shapes for GIF entries: a response with a required integer ID, a filter that carries
 * only an optional ID, and a save payload whose fields are all nullable.
 */
namespace Chat_Bot.Classes.GIFs
{
    public class GIFs_Response
    {
        public int ID { get; set; }
        public string? Title { get; set; }
        public string? Teaser { get; set; }
        public string? Img { get; set; }
        public string? Description { get; set; }
        public int? Status { get; set; }
    }

    public class GIFs_Filter_Data
    {
        public int? ID { get; set; }
    }

    public class GIFs_Save_Data
    {
        /// <summary>
        /// Unlike GIFs_Response, ID is nullable here, so a save payload may leave it unset.
        /// </summary>
        public int? ID { get; set; }
        public string? Title { get; set; }
        public string? Teaser { get; set; }
        public string? Img { get; set; }
        public string? Description { get; set; }
        public int? Status { get; set; }
    }
}
