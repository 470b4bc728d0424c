namespace SytaRel.Models.PipeMsg
{
    /// <summary>
    /// A command to an engine program over its pipe, or its reply, as JSON.
    /// </summary>
    public class PipeMsg<T>
    {
        public int Cmd { get; set; }
        public int Code { get; set; }
        public T Data { get; set; }
    }

    public class CloudLogin
    {
        public int Cloud_type { get; set; }
        public string Success_text { get; set; }
    }
}
