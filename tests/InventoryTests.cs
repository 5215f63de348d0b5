/*
 * Checks the INVENTORYREPORT and CATALOG document types against the inventory data set. The checks
 * cover per-site rows, sums across sites, and the filters for inactive items, item types, site and
 * class. All tests share one fixture database and only read from it, so their order does not
 * matter. Run fails a test unless the response status is Successful. The unknown-class test calls
 * Process directly because it expects an Error status.
 */
using System.Xml;
using Xunit;

namespace DynamicsGP.Tests
{
    public class InventoryTests : IClassFixture<InventoryTests.Database>
    {
        public class Database : GPDatabase { public Database() : base("inventory.sql") { } }

        private readonly GPDatabase _db;

        public InventoryTests(Database db)
        {
            _db = db;
        }

        /// <summary>
        /// The settings text is placed right after DOCUMENTTYPE, so callers pass bare setting
        /// elements.
        /// </summary>
        private XmlDocument Run(string documentType, string settings = "")
        {
            XmlDocument response = _db.Process($"<DOCUMENTTYPE>{documentType}</DOCUMENTTYPE>{settings}");
            Assert.Equal("Successful", response.DocumentElement.GetAttribute("Status"));
            return response;
        }

        private static string[] Select(XmlNode node, string xpath)
        {
            // For attribute matches InnerText is the attribute value, which lets "Item/@Name"
            // return names.
            return node.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        [Fact]
        public void InventoryReportListsEachActiveItemAtEachSite()
        {
            XmlNode items = Run("INVENTORYREPORT").SelectSingleNode("//Transaction/ITEM_IMPORT/Items");

            // Rows come one per item and site, ordered by item and then site. Z300 is missing
            // because inactive items are left out by default.
            Assert.Equal(new[] { "A100 EAST", "A100 WEST", "K200 EAST", "K200 WEST" },
                items.SelectNodes("Item").Cast<XmlNode>().Select(i => i.Attributes["Name"].Value + " " + i["LOCNCODE"].InnerText));
            XmlNode a100West = items.SelectSingleNode("Item[@Name='A100'][LOCNCODE='WEST']");
            Assert.Equal(4m, decimal.Parse(a100West["QtyAvailable"].InnerText));
            Assert.Equal("Widget", a100West["ITEMDESC"].InnerText);
            // Elements that have no value in this report, such as QTYONPO here, are expected to be
            // left out rather than written empty.
            Assert.Null(a100West["QTYONPO"]);
        }

        [Theory]
        [InlineData("", "A100:15:12,K200:7:7")]
        [InlineData("<INCLUDEINACTIVEITEMS>1</INCLUDEINACTIVEITEMS>", "A100:15:12,K200:7:7,Z300:1:1")]
        [InlineData("<ITEMTYPES>Kit, Discontinued</ITEMTYPES>", "K200:7:7")]
        [InlineData("<SITE>WEST</SITE>", "A100:5:4,K200:3:3")]
        public void SumAcrossSitesGivesOneItemWithSummedQuantities(string settings, string expected)
        {
            XmlDocument response = Run("INVENTORYREPORT", "<SUMACROSSSITE>1</SUMACROSSSITE>" + settings);

            // Each item becomes "name:on hand:available", rounded to whole numbers. For example,
            // A100 on hand is 15: 10 at EAST plus 5 at WEST, matching the catalog sites. Filtering
            // to WEST leaves A100 at 5 on hand and 4 available.
            Assert.Equal(expected, string.Join(",", response.SelectNodes("//Items/Item").Cast<XmlNode>().Select(i =>
                $"{i.Attributes["Name"].Value}:{decimal.Parse(i["QTYONHND"].InnerText):0}:{decimal.Parse(i["QtyAvailable"].InnerText):0}")));
            // Summed rows carry no site code at all.
            Assert.Empty(response.SelectNodes("//Items/Item/LOCNCODE").Cast<XmlNode>());
        }

        [Fact]
        public void CatalogListsItemsWithDetailsSitesAndListPrices()
        {
            // INCLUDEINACTIVEITEMS is given as "true" here and as "1" in the other tests, so both
            // forms count as on.
            XmlNode catalog = Run("CATALOG", "<INCLUDEINACTIVEITEMS>true</INCLUDEINACTIVEITEMS>").SelectSingleNode("//Transaction/Catalog/Catalog");

            Assert.Equal(new[] { "A100", "K200", "Z300" }, Select(catalog, "Item/@Name"));
            XmlNode a100 = catalog.SelectSingleNode("Item[@Name='A100']");
            Assert.Equal(new[] { "Widget", "Each", "1" }, new[] { a100["ITEMDESC"].InnerText, a100["BASEUOFM"].InnerText, a100["LotTrackedSpecify"].InnerText });
            // Sites and list prices are nested under each item. The assertions also fix their
            // order: by site code, and by currency.
            Assert.Equal(new[] { "EAST|East warehouse|10", "WEST|West warehouse|5" }, a100.SelectNodes("Sites/Site").Cast<XmlNode>()
                .Select(s => $"{s["LOCNCODE"].InnerText}|{s["LOCNDSCR"].InnerText}|{decimal.Parse(s["QTYONHND"].InnerText):0.##}").ToArray());
            Assert.Equal(new[] { "EUR|11", "USD|12.5" }, a100.SelectNodes("ListPrices/ListPrice").Cast<XmlNode>()
                .Select(p => $"{p["CURNCYID"].InnerText}|{decimal.Parse(p["LISTPRCE"].InnerText):0.##}").ToArray());
            Assert.Null(a100["LOCNCODE"]);
        }

        [Theory]
        [InlineData("All", "A100,K200,Z300")]
        [InlineData("By Site", "A100,K200")]
        public void CatalogByItemsOtherThanAllLeavesOutItemsWithoutSites(string items, string expected)
        {
            // Only with "All" does Z300 stay in the list. Under either setting, the site filter
            // still limits the Sites lists to WEST, and only two such entries appear.
            XmlDocument response = Run("CATALOG", $"<ITEMS>{items}</ITEMS><SITE>WEST</SITE><INCLUDEINACTIVEITEMS>1</INCLUDEINACTIVEITEMS>");

            Assert.Equal(expected, string.Join(",", Select(response, "//Catalog/Catalog/Item/@Name")));
            Assert.Equal(new[] { "WEST", "WEST" }, Select(response, "//Catalog/Catalog/Item/Sites/Site/LOCNCODE"));
        }

        [Fact]
        public void UnknownClassIsAnError()
        {
            // An unknown class ID fails the whole request rather than returning an empty list.
            XmlDocument response = _db.Process("<DOCUMENTTYPE>INVENTORYREPORT</DOCUMENTTYPE><CLASSID>NOPE</CLASSID>");

            Assert.Equal("Error", response.DocumentElement.GetAttribute("Status"));
            Assert.Contains("Class ID NOPE does not exist", response.SelectSingleNode("//Status/@StatusMessage").Value);
        }
    }
}
