/*
 * Authentication outcomes whose values equal the matching HTTP status codes, such as 403 for
 * Forbidden.
 */
namespace Mobile.Core.Models
{
    public enum AuthenticationStatus
    {
        Authorized = 200,
        Forbidden = 403,
        InvalidCredentials = 400,
        RequestTimeout = 408,
        UnexpectedError = 500
    }

}
