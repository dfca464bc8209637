/*
 * Declares enums for the stages of reading an HTTP request and for HTTP status codes.
 */
namespace SoldeNex.Net.Core.Http
{
    public enum HttpProcessingState
    {
        Unknown, // 0
        RequestLine, // 1
        Header, // 2
        Content, // 3
        Done // 4
    }

    /// <summary>
    /// Values equal the standard HTTP codes, so an int cast yields the code; None is 0.
    /// </summary>
    public enum HttpStatus
    {
        None = 0,
        Continue = 100,
        OK = 200,
        MovedPermanently = 301,
        BadRequest = 400,
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        MethodNotAllowed = 405,
        NotAcceptable = 406,
        LengthRequired = 411,
        InternalServerError = 500,
        NotImplemented = 501,
        BadGateway = 502,
        ServiceUnavailable = 503,
    }
}
