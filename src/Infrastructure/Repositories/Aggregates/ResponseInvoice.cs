/*
 * Mirrors the nested shape of an invoice response so it can be filled from the service's data: an
 * invoice links to an order and to a run user, and an order links to its own run user and its
 * product lines. Fields whose shape is not relied on are typed as object, so they accept any
 * value. Dates arrive as strings; read-only companion properties ending in D turn them into Soneta
 * Date values on demand. No type here holds logic beyond those conversions.
 */
using Soneta.Types;

namespace enova365.TorbeLor.Infrastructure.Repositories.Aggregates;

/// <summary>
/// Top-level invoice record; the buyer is described by isCompany with either companyName or
/// firstname and lastname, plus nip and address.
/// </summary>
public class ResponseInvoice
{
    public string url { get; set; }
    public string id { get; set; }
    public string status { get; set; }
    public bool isCompany { get; set; }
    public string companyName { get; set; }
    public string firstname { get; set; }
    public string lastname { get; set; }
    public string nip { get; set; }
    public string address { get; set; }
    public bool sendToEmail { get; set; }
    public string sendAddress { get; set; }
    /// <summary>
    /// Typed as object, so the content is kept as received and not interpreted here.
    /// </summary>
    public object file { get; set; }
    public string dateCreate { get; set; }
    public string dateStatus { get; set; }
    /// <summary>
    /// The order may carry its own runUser as well, so the same run user can appear twice in one
    /// response.
    /// </summary>
    public ResponseInvoiceOrder order { get; set; }
    public ResponseInvoiceRunuser runUser { get; set; }
}

public class ResponseInvoiceOrder
{
    public string id { get; set; }
    public string token { get; set; }
    public string type { get; set; }
    public string status { get; set; }
    public object parameters { get; set; }
    /// <summary>
    /// Nullable so that a missing price stays distinct from a price of zero.
    /// </summary>
    public decimal? price { get; set; }
    public string dateCreate { get; set; }
    /// <summary>
    /// Not stored: every read parses the current dateCreate string again through
    /// Tools.ParseStringToDate, so setting dateCreate changes this value.
    /// </summary>
    public Date dateCreateD => Tools.ParseStringToDate(this.dateCreate);
    public string dateModified { get; set; }
    public object user { get; set; }
    public ResponseInvoiceRunuser runUser { get; set; }
    /// <summary>
    /// Product lines of the order; each line has its own price and amount.
    /// </summary>
    public ResponseInvoiceOrderProduct[] runUserProducts { get; set; }
    public object gift { get; set; }
}

/// <summary>
/// Participant record with personal and address details, payment flags, invoice preferences and
/// consent flags.
/// </summary>
public class ResponseInvoiceRunuser
{
    public string id { get; set; }
    public object club { get; set; }
    public bool isModerated { get; set; }
    public bool isPaid { get; set; }
    public bool hasStartNumber { get; set; }
    public bool hasCoupon { get; set; }
    public string payType { get; set; }
    public string dateCreate { get; set; }
    public Date dateCreateD => Tools.ParseStringToDate(this.dateCreate);
    public string dateModified { get; set; }
    /// <summary>
    /// Like every D property here, this is derived from its string field on each read and cannot be
    /// set.
    /// </summary>
    public Date dateModifiedD => Tools.ParseStringToDate(this.dateModified);
    public string datePayment { get; set; }
    public Date datePaymentD => Tools.ParseStringToDate(this.datePayment);
    public decimal? price { get; set; }
    public string firstname { get; set; }
    public string lastname { get; set; }
    public string street { get; set; }
    public string streetNo { get; set; }
    public string apartament { get; set; }
    public string zip { get; set; }
    public string city { get; set; }
    public string region { get; set; }
    public object yellowChip { get; set; }
    public object tshirtSize { get; set; }
    public bool wantAccommodation { get; set; }
    public object couponCardNo { get; set; }
    public object couponCardDate { get; set; }
    public string birthDate { get; set; }
    public Date birthDateD => Tools.ParseStringToDate(this.birthDate);
    public bool isActive { get; set; }
    public int? sex { get; set; }
    public string phone { get; set; }
    public object phoneAlarm { get; set; }
    public string addMethod { get; set; }
    public object startNumberStatus { get; set; }
    public object zone { get; set; }
    public object runnerType { get; set; }
    public object order { get; set; }
    public object user { get; set; }
    public object startNumber { get; set; }
    public object coupon { get; set; }
    public object score { get; set; }
    public string country { get; set; }
    public object language { get; set; }
    public object image { get; set; }
    public object[] products { get; set; }
    public object exemptPayment { get; set; }
    public object startNumberTransfer { get; set; }
    /// <summary>
    /// When true, the invoice* fields below describe the invoice recipient, which may differ from
    /// the participant's own name and address.
    /// </summary>
    public bool wantInvoice { get; set; }
    public bool invoiceIsCompany { get; set; }
    public string invoiceName { get; set; }
    public string invoiceNip { get; set; }
    public string invoiceAddress { get; set; }
    public bool invoiceSendToEmail { get; set; }
    public string invoiceSendEmail { get; set; }
    public object invoiceSendAddress { get; set; }
    public bool terms { get; set; }
    public bool terms1 { get; set; }
    public bool terms2 { get; set; }
    public bool terms3 { get; set; }
    public bool terms4 { get; set; }
    public bool terms5 { get; set; }
    public bool terms6 { get; set; }
    public bool termsU1 { get; set; }
    public bool termsU2 { get; set; }
    public bool termsU3 { get; set; }
    public bool termsU4 { get; set; }
    public bool termsU5 { get; set; }
    public bool termsU6 { get; set; }
    public bool termsU7 { get; set; }
    public bool debutante { get; set; }
    /// <summary>
    /// Kept separate from price; the two nullable amounts are not combined anywhere in these types.
    /// </summary>
    public decimal? runPrice { get; set; }
}

/// <summary>
/// One product line in an order; product holds the product details.
/// </summary>
public class ResponseInvoiceOrderProduct
{
    public string id { get; set; }
    /// <summary>
    /// The quantity is a nullable double, while price is a nullable decimal.
    /// </summary>
    public double? amount { get; set; }
    public decimal? price { get; set; }
    public bool isPaid { get; set; }
    /// <summary>
    /// A string here, whereas the order's parameters property is an untyped object.
    /// </summary>
    public string parameters { get; set; }
    public ResponseInvoiceOrderProductProduct product { get; set; }
    public object order { get; set; }
}
