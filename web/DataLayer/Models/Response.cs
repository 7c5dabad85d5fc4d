namespace DataLayer.Models.Response
{
    // The body of every answer: what happened, and the data if any.
    public class ApiResponses<T>
    {
        public ResponseInfo Response { get; set; }
        public T Data { get; set; }
    }

    public class ResponseInfo
    {
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string Errors { get; set; }
    }
}
