/*
 * Checks how the plug-in exports sales invoices from the invoice data set. It covers consolidation
 * by partner and text fields, keeping like lines apart, how transaction keys map to IDs, and the
 * extra Invoice2 output. Every request passes the same partner-level configuration for customer
 * C100 and document Invoice. That configuration turns consolidation on by Text Field 2 and Text
 * Field 4, and a test can slip extra settings into it. The fixture database is shared across the
 * tests and only read.
 */
using System.Xml;
using Xunit;

namespace DynamicsGP.Tests
{
    public class InvoiceTests : IClassFixture<InvoiceTests.Database>
    {
        public class Database : GPDatabase { public Database() : base("invoice.sql") { } }

        /// <summary>
        /// {0} is filled by string.Format with extra partner settings, or with nothing. The text
        /// must therefore hold no other braces.
        /// </summary>
        private const string ConsolidateSettings = "<Settings><UsePartnerLevelSettings>1</UsePartnerLevelSettings><ConsolidateBasedOn>Text Field 2 and Text Field 4</ConsolidateBasedOn>{0}</Settings>";
        private readonly GPDatabase _db;

        public InvoiceTests(Database db)
        {
            _db = db;
        }

        /// <summary>
        /// keys is a comma-separated list that goes into one TRANSACTIONKEY element. extra lands
        /// after it at request level, outside the partner configuration.
        /// </summary>
        private XmlDocument Invoices(string keys, string notConsolidateLikeLines = "", string documentType = "INVOICE", string extra = "")
        {
            return _db.Process($"<DOCUMENTTYPE>{documentType}</DOCUMENTTYPE><TRANSACTIONKEY>{keys}</TRANSACTIONKEY>{extra}",
                ("C100", "Invoice", string.Format(ConsolidateSettings, notConsolidateLikeLines)));
        }

        [Fact]
        public void InvoicesAreConsolidatedPerPartnerAndWrittenWithTaxesTrackingAndLots()
        {
            XmlDocument response = Invoices("INV1001,INV1002,INV2001");

            Assert.Equal("Successful", response.DocumentElement.GetAttribute("Status"));
            // INV1002 gets no Info status of its own: it is folded into INV1001, whose key names
            // the merged transaction.
            Assert.Equal(new[] { "INV1001", "INV2001" }, Select(response, "//Status[@StatusSeverity='Info']/@TransactionID"));
            XmlNode consolidated = response.SelectSingleNode("//Transactions/Transaction[@TransactionKey='INV1001']/Invoice/Invoice");
            Assert.Single(consolidated.SelectNodes("LINE"));
            // The like lines of INV1001 and INV1002 merge into one: 5 plus 3 gives 8, as the next
            // test shows with the lines kept apart. The LOT-A lot quantity is summed to 8 in the
            // same way.
            Assert.Equal(8m, decimal.Parse(consolidated.SelectSingleNode("LINE/QUANTITY").InnerText));
            Assert.Equal(new[] { "LOT-A" }, Select(consolidated, "LINE/LOT/taSopLotAuto/LOTNUMBR"));
            Assert.Equal(8m, decimal.Parse(consolidated.SelectSingleNode("LINE/LOT/taSopLotAuto/QUANTITY").InnerText));
            // ConsolidatedTransactions records which source invoices went into the merged one,
            // including the one whose key it kept.
            Assert.Equal(new[] { "INV1001", "INV1002" }, Select(response, "//ConsolidatedTransactions/Transaction[@TransactionKey='INV1001']/ConsolidatedTransaction/TransactionID"));

            XmlNode single = response.SelectSingleNode("//Transaction[@TransactionKey='INV2001']/Invoice/Invoice");
            // Taxes appear at both levels, each under an element named after its tax detail ID:
            // STATE_TAX on the header and Tax_5_GST on the line.
            Assert.Equal("1Z999", single.SelectSingleNode("Header/Tracking1").InnerText);
            Assert.NotNull(single.SelectSingleNode("Header/Tax/STATE_TAX/STAXAMNT"));
            Assert.NotNull(single.SelectSingleNode("LINE/Tax/Tax_5_GST/STAXAMNT"));
            Assert.Equal(new[] { "LOT-P" }, Select(single, "LINE/LOT/taSopLotAuto/LOTNUMBR"));
        }

        [Fact]
        public void NotConsolidateLikeLineItemsKeepsLikeLinesApartWithTheirOwnLots()
        {
            XmlDocument response = Invoices("INV1001,INV1002", "<NotConsolidateLikeLineItems>1</NotConsolidateLikeLineItems>");

            XmlNodeList lines = response.SelectNodes("//Transaction[@TransactionKey='INV1001']/Invoice/Invoice/LINE");
            // Each kept line also carries only its own lot quantity, so lots are not pooled when
            // lines stay apart.
            Assert.Equal(new[] { 5m, 3m }, lines.Cast<XmlNode>().Select(line => decimal.Parse(line.SelectSingleNode("QUANTITY").InnerText)));
            Assert.Equal(new[] { 5m, 3m }, lines.Cast<XmlNode>().Select(line => decimal.Parse(line.SelectSingleNode("LOT/taSopLotAuto/QUANTITY").InnerText)));
        }

        [Fact]
        public void HeaderWithAnEmptyTextFieldStaysUnconsolidated()
        {
            XmlDocument response = Invoices("INV1001,INV1003");

            // INV1003 has an empty text field, so it is not merged even though it shares the
            // partner. It keeps its own transaction with quantity 1.
            Assert.Equal(new[] { "INV1001", "INV1003" }, Select(response, "//Transactions/Transaction/@TransactionKey"));
            Assert.Equal(1m, decimal.Parse(response.SelectSingleNode("//Transaction[@TransactionKey='INV1003']//LINE/QUANTITY").InnerText));
        }

        [Theory]
        [InlineData("INVOICE", "INV2001", "INV2001", "Invoice")]
        [InlineData("INVOICE", "INV2001-INV", "INV2001", "Invoice")]
        [InlineData("POSTEDINVOICE", "INV3001-INVP", "INV3001", "PostedInvoice")]
        public void TransactionKeyKeepsItsSuffixAndTheIdIsTheGPNumber(string documentType, string key, string id, string transactionType)
        {
            // The TransactionKey comes back exactly as sent, while TransactionID drops any suffix.
            // For example "INV3001-INVP" gives ID INV3001 with type PostedInvoice, and "INV2001"
            // with no suffix gives INV2001.
            XmlDocument response = Invoices(key, documentType: documentType);

            XmlElement transaction = (XmlElement)response.SelectSingleNode("//Transactions/Transaction");
            Assert.Equal(key, transaction.GetAttribute("TransactionKey"));
            Assert.Equal(id, transaction.GetAttribute("TransactionID"));
            Assert.Equal(new[] { transactionType }, Select(response, "//Status/@TransactionType"));
        }

        [Fact]
        public void InvoiceAndAsnSettingAlsoWritesTheInvoicesAsInvoice2()
        {
            // The setting adds a second output under Invoice2 with its own status. The Invoice
            // output is still written.
            XmlDocument response = Invoices("INV2001", extra: "<IMPORTINVOICEASINVOICEANDASN>1</IMPORTINVOICEASINVOICEANDASN>");

            Assert.NotNull(response.SelectSingleNode("//Transaction[@TransactionKey='INV2001']/Invoice"));
            Assert.NotNull(response.SelectSingleNode("//Transaction[@TransactionKey='INV2001']/Invoice2/Invoice2/LINE"));
            Assert.Equal(new[] { "Invoice", "Invoice2" }, Select(response, "//Status/@TransactionType"));
        }

        private static string[] Select(XmlNode node, string xpath)
        {
            return node.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }
    }
}
