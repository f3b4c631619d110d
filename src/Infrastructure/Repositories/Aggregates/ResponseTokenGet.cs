/*
 * Holds the access_token string read from a token reply.
 */
namespace enova365.TorbeLor.Infrastructure.Repositories.Aggregates;

public class ResponseTokenGet
{
    public string access_token { get; set; }
}
