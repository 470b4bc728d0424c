using System.Collections.Generic;

namespace SytaRel.Models
{
    public class ChatRequestInfo
    {
        public string App_id { get; set; }
        public string Platform { get; set; }
        public string User_id { get; set; }
        public string Conversation_id { get; set; }
        public string Language_code { get; set; }
        public string User_message_content { get; set; }
        public string Channel { get; set; }
        public string Version { get; set; }
        public string Email { get; set; }
    }

    public class ChatResposeInfo
    {
        public int Code { get; set; }
        public string Content { get; set; }
        public string Conversation_id { get; set; }
        public ChatTag Tag { get; set; }
    }

    /// <summary>
    /// The intent and file formats the service read from a question.
    /// </summary>
    public class ChatTag
    {
        public IntentType Intent_type { get; set; }
        public string File_formats { get; set; }
    }

    /// <summary>
    /// The questions a language's chat answers from its own list, by version.
    /// </summary>
    public class ChatLanguage
    {
        public string Language { get; set; }
        public string Version { get; set; }
        public List<string> Keywords { get; set; }
    }

    public class ActivityResult
    {
        public ActivityData Data { get; set; }
    }

    public class ActivityData
    {
        public List<DiscountInfo> List { get; set; }
    }

    public class DiscountInfo
    {
        public int Id { get; set; }
        public List<LangConfig> Lang_configs { get; set; }
    }

    public class LangConfig
    {
        public string Lang_code { get; set; }
        public string Text { get; set; }
    }
}
