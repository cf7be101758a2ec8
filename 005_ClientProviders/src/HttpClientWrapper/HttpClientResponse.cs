using System.Net;

namespace HttpClientWrapper
{
    /// <summary>
    /// The outcome of one call. StatusCode is 0 when no server answered; Result is set only for a
    /// success status.
    /// </summary>
    public class HttpClientResponse<T>
    {
        public T Result { get; set; }
        public bool IsSuccess { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
