/*
 * Plain holder for a product's id and name strings.
 */
namespace enova365.TorbeLor.Infrastructure.Repositories.Aggregates;

public class ResponseInvoiceOrderProductProduct
{
    public string id { get; set; }
    public string name { get; set; }
}
