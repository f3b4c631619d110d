/*
 * The HTTP methods an API request can be sent with.
 */
namespace enova365.TorbeLor.UI.Models;

public enum ApiRequestSenderMethodType
{
    Get,
    Post,
    Patch,
    Delete,
}
