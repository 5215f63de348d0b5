/*
 * Holds partner and customer-address values as plain string properties with no logic. Address uses
 * column-style names, and its CUSTNMBR matches the element name that InvoiceHeader reads its
 * customer number from.
 */
namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public class Partner
    {
        public string PARTNER_NUMBER { set; get; }
        public string PARTNER_NAME { set; get; }
    }

    /// <summary>
    /// Every field starts as null; nothing here fills in missing address lines or country.
    /// </summary>
    public class Address
    {
        public string CUSTNAME { get; set; }
        public string CUSTNMBR { get; set; }
        public string ADRSCODE { get; set; }
        public string CNTCPRSN { get; set; }
        public string ADDRESS1 { get; set; }
        public string ADDRESS2 { get; set; }
        public string ADDRESS3 { get; set; }
        public string CITY { get; set; }
        public string STATE { get; set; }
        public string ZIP { get; set; }
        public string COUNTRY { get; set; }


    }
}
