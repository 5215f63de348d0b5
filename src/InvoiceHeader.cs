/*
 * Builds an invoice header from an XML element by reading the child elements named by the
 * constants below and copying each child's text into a property. A missing child becomes an empty
 * string, not null. ConsolidateBasedOn and bNotConsolidateLikeLineItems are never read from the
 * XML, so they stay null and false until a caller sets them.
 */
using System.Data.SqlClient;
using Obdalia.Int.Pub.Log;
using Obdalia.Int.Platform.BSPPlugin;
using System.Xml.Linq;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public class InvoiceHeader
    {
        public const string INV_SOP_NUMBER = "SOPNUMBE";
        public const string INV_CUST_NUMBER = "CUSTNMBR";
        public const string INV_USER_DEFINE_2 = "USERDEF2";
        public const string INV_USER_DEFINE_4 = "USRDEF04";

        /// <summary>
        /// The SOP number child is looked up once per property. It seeds three separate settable
        /// properties that start equal, so a caller can change one and still read the first value
        /// from another.
        /// </summary>
        public InvoiceHeader(XElement ele)
        {           
            // For example, if the element has no SOPNUMBE child, then SOPNUM, InitialSOPNUM and
            // ConsolidatedSOPNUM are all "".
            SOPNUM = ele.Element(INV_SOP_NUMBER) == null ? "" : ele.Element(INV_SOP_NUMBER).Value;
            InitialSOPNUM = ele.Element(INV_SOP_NUMBER) == null ? "" : ele.Element(INV_SOP_NUMBER).Value;
            ConsolidatedSOPNUM = ele.Element(INV_SOP_NUMBER) == null ? "" : ele.Element(INV_SOP_NUMBER).Value;
            CustomerNo = ele.Element(INV_CUST_NUMBER) == null ? "" : ele.Element(INV_CUST_NUMBER).Value;
            USERDEF2 = ele.Element(INV_USER_DEFINE_2) == null ? "" : ele.Element(INV_USER_DEFINE_2).Value;
            USRDEF04 = ele.Element(INV_USER_DEFINE_4) == null ? "" : ele.Element(INV_USER_DEFINE_4).Value;
        }      

        public string ConsolidatedSOPNUM { set; get; }
        public string SOPNUM { set; get; }
        public string USERDEF2 { set; get; }
        public string USRDEF04 { set; get; }
        public string InitialSOPNUM { set; get; }
        public string ConsolidateBasedOn { set; get; }
        public string CustomerNo { set; get; }
        public bool bNotConsolidateLikeLineItems { get; set; }
    }
}
