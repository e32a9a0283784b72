/*
 * Plain property classes with no behaviour, describing the two sides of a chat-flow exchange.
 * Api_Flow_Body carries one turn: the message, user, chat, flow, language, status, remote IP,
 * uploaded files and filled-in question/answer pairs. Api_Flow_Response carries the reply. The
 * reply is a list of ResponseElement items, each able to hold text or a media payload, plus an
 * optional QuestionElement that describes the input control to offer next. Data moves only by
 * setting and reading these properties; no constructor, validation or default value is defined
 * anywhere here.
 */
namespace Chat_Bot.Classes.Home
{
    /// <summary>
    /// Several ints here (UserId, Chat, Flow, Language, Status) are non-nullable, so an unset value
    /// reads as 0 rather than null.
    /// </summary>
    public class Api_Flow_Body
    {
        public string Message { get; set; }
        public string Username { get; set; }
        public int UserId { get; set; }
        public int Chat { get; set; }
        public string ChatName { get; set; }
        public int Flow { get; set; }
        public int Language { get; set; }
        public int Status { get; set; }
        public string RemoteIp { get; set; }
        public List<UploadedFile> UploadesFiles { get; set; }
        /// <summary>
        /// In these answered pairs Response is a plain string. The question-side
        /// QuestionElement.InputListValues instead holds a structured Select or Input under
        /// Response.
        /// </summary>
        public InputList ListInputs { get; set; }
        public class InputList
        {
            public string QuestionHeader { get; set; }
            public string AnswerHeader { get; set; }
            public List<InputListValues> Inputs { get; set; }
            public class InputListValues
            {
                public string Question { get; set; }
                public string Response { get; set; }
            }
        }
        public class UploadedFile
        {
            public string FileName { get; set; }
            /// <summary>
            /// The whole file is held as a byte array inside the object, so each upload's full size
            /// sits in memory for as long as the body does.
            /// </summary>
            public byte[] Content { get; set; }
        }
    }
    /// <summary>
    /// Status, Success and Notification are nullable, so an absent value stays distinguishable from
    /// 0. Question may be left null when no follow-up input is described.
    /// </summary>
    public class Api_Flow_Response
    {
        public List<ResponseElement> Response { get; set; }
        public QuestionElement Question { get; set; }
        public int? Status { get; set; }
        public int? Success { get; set; }
        public int? Notification { get; set; }
    }
    /// <summary>
    /// Every payload slot is an independent property. Nothing in the class stops an element from
    /// setting several of them at once, or none.
    /// </summary>
    public class ResponseElement
    {
        public string Text { get; set; }
        public FileElement File { get; set; }
        public LinkElement Link { get; set; }
        public ImageElement Image { get; set; }
        public VideoElement Video { get; set; }
        public AudioElement Audio { get; set; }
        public CarouselElement Carousel { get; set; }
        public class CarouselElement
        {
            public List<CarouselImage> Images { get; set; }
        }
        public class CarouselImage
        {
            /// <summary>
            /// Default is a flag on each image. No code here limits how many images in one carousel
            /// set it.
            /// </summary>
            public bool Default { get; set; }
            public string FileName { get; set; }
            public byte[] Content { get; set; }
        }
        public class ImageElement
        {
            public string FileName { get; set; }
            public byte[] Content { get; set; }
        }
        public class VideoElement
        {
            public string FileName { get; set; }
            public byte[] Content { get; set; }
        }
        public class AudioElement
        {
            public string FileName { get; set; }
            public byte[] Content { get; set; }
            public bool Autoplay { get; set; }
            public bool Hidden { get; set; }
        }
        public class FileElement
        {
            public string FileName { get; set; }
            public byte[] Content { get; set; }
        }
        public class LinkElement
        {
            public string Link { get; set; }
            public string Text { get; set; }
        }
    }
    /// <summary>
    /// Like ResponseElement, each control slot is a separate property. Nothing here enforces that
    /// only one control is set.
    /// </summary>
    public class QuestionElement
    {
        public InputElement Input { get; set; }
        public AreaElement Area { get; set; }
        public SelectElement Select { get; set; }
        public ListElement List { get; set; }
        /// <summary>
        /// Inside QuestionElement this name resolves to the nested FileElement below (Multiple,
        /// Label), which describes an upload control. It is not ResponseElement.FileElement, which
        /// carries file bytes.
        /// </summary>
        public FileElement File { get; set; }
        public InputListElement InputList { get; set; }
        public class InputListElement
        {
            public string QuestionHeader { get; set; }
            public string AnswerHeader { get; set; }
            /// <summary>
            /// The element type is QuestionElement.InputListValues, whose Response is a
            /// select/input description rather than the string answer used in Api_Flow_Body.
            /// </summary>
            public List<InputListValues> InputsListValues { get; set; }
        }
        public class InputElement
        {
            public string Placeholder { get; set; }
            public string Value { get; set; }
        }
        public class FileElement
        {
            public bool Multiple { get; set; }
            public string Label { get; set; }
        }
        public class AreaElement
        {
            public string Placeholder { get; set; }
        }
        public class ListElement
        {
            public bool Scroll { get; set; }
            public bool Filter { get; set; }
            public List<ListOptions> Options { get; set; }
        }
        public class ListOptions
        {
            public string Value { get; set; }
            public string freeText { get; set; }
        }
        public class SelectElement
        {
            public string Default { get; set; }
            public List<SelectOptions> Options { get; set; }
        }
        public class SelectOptions
        {
            public string Value { get; set; }
            public string freeText { get; set; }
            public bool Selected { get; set; }
        }
        public class InputListValues
        {
            public string Question { get; set; }
            public InputListValuesResponse Response { get; set; }
        }
        /// <summary>
        /// Select and Input are separate properties, so either, both or neither may be filled for
        /// one question.
        /// </summary>
        public class InputListValuesResponse
        {
            public InputListValuesResponseSelect Select { get; set; }
            public InputListValuesResponseInput Input { get; set; }
        }
        public class InputListValuesResponseInput
        {
            public string Placeholder { get; set; }
            public string Value { get; set; }
        }
        public class InputListValuesResponseSelect
        {
            public string Default { get; set; }
            public List<InputListValuesResponseSelectOptions> Options { get; set; }
        }
        public class InputListValuesResponseSelectOptions
        {
            public string Value { get; set; }
            public string freeText { get; set; }
            public bool Selected { get; set; }
        }

    }
}
