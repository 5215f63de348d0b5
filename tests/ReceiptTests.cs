/*
 * Imports vendor receipts (ADVANCESHIPNOTICE for VENDOR partners) as eConnect match-invoice
 * documents. Each test then checks both the response status and what was stored in
 * ECONNECT_DOCUMENTS. The fixture database is shared, and Stored selects by receipt number, so
 * each test uses its own number: RCT1, RCT2 or RCT3. With a repeated number, Assert.Single would
 * see rows from another test.
 */
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace DynamicsGP.Tests
{
    public class ReceiptTests : IClassFixture<ReceiptTests.Database>
    {
        public class Database : GPDatabase { public Database() : base("receipt.sql") { } }

        private readonly GPDatabase _db;

        public ReceiptTests(Database db)
        {
            _db = db;
        }

        /// <summary>
        /// Every receipt has two lines. The first names the item directly. The second gives only
        /// the vendor item AC-77 and quantity 7.5, which the plug-in must resolve to a GP item.
        /// vendorDocument is inserted as-is, so an empty string leaves VNDDOCNM out.
        /// </summary>
        private XmlDocument Receipt(string receiptNumber, string vendorDocument)
        {
            return _db.Process("<DOCUMENTTYPE>ADVANCESHIPNOTICE</DOCUMENTTYPE><PARTNERTYPE>VENDOR</PARTNERTYPE><Receipt><taPopEnterMatchInvHdr>" +
                $"<POPRCTNM>{receiptNumber}</POPRCTNM>{vendorDocument}<BACHNUMB>B1</BACHNUMB><VENDORID>ACME</VENDORID></taPopEnterMatchInvHdr>" +
                $"<taPopEnterMatchInvToShpMultiLine><POPRCTNM>{receiptNumber}</POPRCTNM><ITEMNMBR>WIDGET</ITEMNMBR><QTYINVCD>5</QTYINVCD></taPopEnterMatchInvToShpMultiLine>" +
                $"<taPopEnterMatchInvToShpMultiLine><POPRCTNM>{receiptNumber}</POPRCTNM><VNDITNUM>AC-77</VNDITNUM><QTYINVCD>7.5</QTYINVCD></taPopEnterMatchInvToShpMultiLine></Receipt>");
        }

        private List<string> Stored(string receiptNumber)
        {
            // Matches the stored document text on its POPRCTNM element. The receipt number is put
            // straight into the LIKE pattern.
            return _db.Query($"SELECT DOCUMENT FROM ECONNECT_DOCUMENTS WHERE DOCUMENT LIKE '%<POPRCTNM>{receiptNumber}</POPRCTNM>%'");
        }

        [Fact]
        public void ReceiptIsSentToEConnectWithTheVendorItemLookedUp()
        {
            XmlDocument response = Receipt("RCT1", "<VNDDOCNM>INV-9</VNDDOCNM>");

            Assert.NotNull(response.SelectSingleNode("//Status[@StatusSeverity='Info'][@TransactionType='MatchInvoice'][@TransactionKey='RCT1']"));
            XDocument document = XDocument.Parse(Assert.Single(Stored("RCT1")));
            Assert.Equal("INV-9", document.Descendants("taPopEnterMatchInvHdr").Single().Element("VNDDOCNM").Value);
            // The vendor item AC-77 on the second line is stored as item GADGET.
            Assert.Equal(new[] { "WIDGET", "GADGET" }, document.Descendants("taPopEnterMatchInvToShpMultiLine").Select(l => (string)l.Element("ITEMNMBR")));
        }

        [Fact]
        public void QuantitiesWithAPointAreReadAsDecimalsUnderACommaCulture()
        {
            GPDatabase.UnderACommaCulture(() => Receipt("RCT3", "<VNDDOCNM>INV-10</VNDDOCNM>"));

            XDocument document = XDocument.Parse(Assert.Single(Stored("RCT3")));
            // Quantities are stored as sent, "5" and "7.5", even though the call ran under the
            // comma culture.
            Assert.Equal(new[] { "5", "7.5" }, document.Descendants("taPopEnterMatchInvToShpMultiLine").Select(l => (string)l.Element("QTYINVCD")));
        }

        [Fact]
        public void ReceiptWithoutVendorDocumentGetsEConnectsError()
        {
            XmlDocument response = Receipt("RCT2", "");

            XmlElement status = (XmlElement)response.SelectSingleNode("//Status[@StatusSeverity='Error'][@TransactionKey='RCT2']");
            // The status message is eConnect's own text, and the rejected receipt leaves no stored
            // document.
            Assert.Equal("VNDDOCNM is required and cannot be blank.", status.GetAttribute("StatusMessage"));
            Assert.Empty(Stored("RCT2"));
        }
    }
}
