/*
 * Builds its own purchase-order database in the test and disposes it at the end, instead of using
 * a class fixture. It checks two things: a known PO is exported with header, bill address and
 * per-line site addresses, and an unknown key still yields a Transaction element with no content.
 */
using System.Xml;
using Xunit;

namespace DynamicsGP.Tests
{
    public class PurchaseOrderTests
    {
        [Fact]
        public void PurchaseOrderIsWrittenWithLinesAndSitesAndAnUnknownKeyGivesAnEmptyTransaction()
        {
            using var db = new GPDatabase("purchaseorder.sql");
            XmlDocument response = db.Process("<DOCUMENTTYPE>PURCHASEORDER</DOCUMENTTYPE><TRANSACTIONKEY>PO100-PO,PO999-PO</TRANSACTIONKEY>");

            XmlNodeList txns = response.SelectNodes("/TcBspFrameworkResponse/ResponseData/Transactions/Transaction");
            // Transactions come back in the order of the requested keys, one for each key, whether
            // or not the PO exists.
            Assert.Equal(new[] { "PO100-PO", "PO999-PO" }, txns.Cast<XmlElement>().Select(t => t.GetAttribute("TransactionKey")));
            XmlNode po = txns[0].SelectSingleNode(".//PurchaseOrder[@PO_NUMBER='PO100']");
            Assert.Equal("BUYER1", po.SelectSingleNode("HEADER/BUYERID").InnerText);
            Assert.Equal("Acme Supply", po.SelectSingleNode("HEADER/VENDNAME").InnerText);
            Assert.Equal("1 Main St", po.SelectSingleNode("HEADER/BillAddress/SITEADDRESS1").InnerText);
            Assert.Equal(new[] { "WIDGET 5 North Rd", "GADGET 9 South Rd" },
                po.SelectNodes("LINE").Cast<XmlNode>().Select(l => l["ITEMNMBR"].InnerText + " " + l["SiteAddress"]["SITEADDRESS1"].InnerText));
            // PO999 has no HEADER or LINE anywhere under its transaction.
            Assert.Equal(0, txns[1].SelectNodes(".//HEADER|.//LINE").Count);
            // The suffix "-PO" stays in the key, while the ID is the bare PO number.
            Assert.NotNull(response.SelectSingleNode("//Status[@StatusSeverity='Info'][@TransactionKey='PO100-PO'][@TransactionID='PO100']"));
        }
    }
}
