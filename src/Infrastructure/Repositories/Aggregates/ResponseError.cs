/*
 * Carries an error code and its description as returned in an error response.
 */
namespace enova365.TorbeLor.Infrastructure.Repositories.Aggregates;

public class ResponseError
{
#pragma warning disable CA1716
    public string error { get; set; }
#pragma warning restore CA1716
    public string error_description { get; set; }
}
