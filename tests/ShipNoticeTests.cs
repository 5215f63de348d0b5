/*
 * Imports outbound ship notices (ADVANCESHIPNOTICE) for sales orders. The tests check the pack,
 * shipment and history rows written to the TC_ tables and the eConnect documents queued for each
 * order. Ship wraps one order in a Shipment with a ship type and an optional overship trigger, and
 * Item and Lot build its contents. Shipped, Documents and One read the outcome back with SQL. All
 * tests share one fixture database, so each uses its own order number to keep their rows apart.
 */
using System.Linq;
using System.Xml;
using Xunit;

namespace DynamicsGP.Tests
{
    public class ShipNoticeTests : IClassFixture<ShipNoticeTests.Database>
    {
        public class Database : GPDatabase { public Database() : base("shipnotice.sql") { } }

        private readonly GPDatabase _db;

        public ShipNoticeTests(Database db)
        {
            _db = db;
        }

        private XmlDocument Ship(string shipType, string order, string content, string trigger = "", string settings = "")
        {
            // settings goes before Shipment at request level. OvershipTrigger is always sent, and
            // is empty when no trigger is given.
            return _db.Process($"<DOCUMENTTYPE>ADVANCESHIPNOTICE</DOCUMENTTYPE>{settings}<Shipment><ShipType>{shipType}</ShipType><ShipmentID>S-{order}</ShipmentID>" +
                $"<OvershipTrigger>{trigger}</OvershipTrigger><Order><OrderNumber>{order}</OrderNumber>{content}</Order></Shipment>");
        }

        private static string Item(string item, int qty, string lots = "")
        {
            return $"<Item><ItemNumber>{item}</ItemNumber><ShippedQuantity>{qty}</ShippedQuantity>{lots}</Item>";
        }

        private static string Lot(string lot, string qty = "")
        {
            // The QUANTITY element is written only when qty is given. Entries with no quantity,
            // such as SN1, stand for a serial.
            return $"<taSopLotAuto><LOTNUMBR>{lot}</LOTNUMBR>{(qty == "" ? "" : $"<QUANTITY>{qty}</QUANTITY>")}</taSopLotAuto>";
        }

        private static string Status(XmlDocument response)
        {
            // Only the first Status element is read, so this suits requests that hold a single
            // order.
            XmlElement status = (XmlElement)response.SelectSingleNode("//Status");
            return status.GetAttribute("StatusSeverity") + ": " + status.GetAttribute("StatusMessage");
        }

        private string One(string sql)
        {
            // Single throws unless the query returns exactly one row, which keeps a test from
            // passing on extra rows.
            return _db.Query(sql).Single();
        }

        private string Documents(string order)
        {
            // Documents for the order are joined in insertion order, one per line. No matching
            // rows give "".
            return string.Join("\n", _db.Query($"SELECT DOCUMENT FROM ECONNECT_DOCUMENTS WHERE DOCUMENT LIKE '%<SOPNUMBE>{order}</SOPNUMBE>%' ORDER BY ID"));
        }

        private string Shipped(string order)
        {
            // Pack lines become "pack:item:quantity:pallet", ordered by line sequence. Shipment
            // history rows become "H:item:quantity" and sort first with key 0. string_agg over no
            // rows is NULL, so COALESCE makes that case "".
            return One("SELECT COALESCE(string_agg(x, '|' ORDER BY s), '') FROM (SELECT LNITMSEQ s, PACKNUMBER || ':' || ITEMNMBR || ':' || QUANTITY::int || ':' || PALLETID x " +
                $"FROM TC_PCKLN WHERE SOPNUMBE = '{order}' UNION ALL SELECT 0, 'H:' || ITEMNMBR || ':' || QTYSHIPPED::int FROM TC_SHIPMENT_HISTORY WHERE SOPNUMBE = '{order}') t");
        }

        [Fact]
        public void PickAndPackShipmentIsRecordedAndSentToEConnectWithLotsSerialsAndTrackingNumbers()
        {
            XmlDocument response = Ship("SOPI", "ORD100",
                "<Pack><TrackingNumber>1Z-A</TrackingNumber>" + Item("LOTITEM", 3, Lot("L1", "2") + Lot("L2", "1")) + Item("SERITEM", 1, Lot("SN1")) + "</Pack>" +
                "<Pack><TrackingNumber>1Z-B</TrackingNumber>" + Item("LOTITEM", 2, Lot("L2", "2")) + Item("SERITEM", 1, Lot("SN2")) + "</Pack>");

            Assert.Equal("Info: Transaction Successful", Status(response));
            Assert.Equal("Export", response.SelectSingleNode("//ResponseData/@Mode").Value);
            Assert.Equal("S-ORD100", One("SELECT SHIPMENTID FROM TC_SHIPMENT JOIN TC_PCKHD USING (SHIPMENTID, SOPNUMBE) WHERE SOPNUMBE = 'ORD100'"));
            // Line sequences step by 16384, one per item per pack. LOTITEM totals 3 in pack 1 plus
            // 2 in pack 2, which gives the 5 in the documents below.
            Assert.Equal("16384:1:LOTITEM:3:1Z-A|32768:1:SERITEM:1:1Z-A|49152:2:LOTITEM:2:1Z-B|65536:2:SERITEM:1:1Z-B",
                One("SELECT string_agg(LNITMSEQ || ':' || PACKNUMBER || ':' || ITEMNMBR || ':' || QUANTITY::int || ':' || TRACKINGNUMBER, '|' ORDER BY LNITMSEQ) FROM TC_PCKLN WHERE SOPNUMBE = 'ORD100'"));

            string[] documents = Documents("ORD100").Split('\n');
            Assert.Equal(2, documents.Length);
            Assert.Contains("<QUANTITY>0</QUANTITY><QTYFULFI>0</QTYFULFI><TOTALQTY>5.00000</TOTALQTY><ITEMNMBR>LOTITEM</ITEMNMBR><LNITMSEQ>16384</LNITMSEQ><UpdateIfExists>1</UpdateIfExists><AUTOALLOCATELOT>0</AUTOALLOCATELOT>", documents[0]);
            Assert.DoesNotContain("taSopLotAuto_Items", documents[0]);
            // L2's quantity is summed across packs, 1 plus 2 equals 3. Tracking numbers from both
            // packs go into the same document.
            Assert.Contains("<LNITMSEQ>16384</LNITMSEQ><ITEMNMBR>LOTITEM</ITEMNMBR><LOTNUMBR>L2</LOTNUMBR><QUANTITY>3</QUANTITY>", documents[1]);
            Assert.Contains("<ITEMNMBR>SERITEM</ITEMNMBR><SERLNMBR>SN2</SERLNMBR>", documents[1]);
            Assert.Contains("<QUANTITY>5</QUANTITY><QTYFULFI>5</QTYFULFI>", documents[1]);
            Assert.Contains("<taSopUserDefined>", documents[1]);
            Assert.Contains("<Tracking_Number>1Z-A</Tracking_Number></taSopTrackingNum><taSopTrackingNum><SOPTYPE>2</SOPTYPE><SOPNUMBE>ORD100</SOPNUMBE><Tracking_Number>1Z-B</Tracking_Number>", documents[1]);
        }

        /// <summary>
        /// Each case gives a ship type, an order, the Shipment content, and the rows Shipped should
        /// return.
        /// </summary>
        public static TheoryData<string, string, string, string> PackCases => new TheoryData<string, string, string, string>
        {
            // Eleven packs: the items of pack 10 belong only to pack 11's number, not also to pack 2's.
            { "SOPI", "ORD-SOPI", string.Concat(Enumerable.Range(1, 11).Select(i => "<Pack>" + Item("WIDGET", i) + "</Pack>")),
                string.Join("|", Enumerable.Range(1, 11).Select(i => $"{i}:WIDGET:{i}:")) },
            { "SOIP", "ORD-SOIP", "<Item><ItemNumber>WIDGET</ItemNumber><ShippedQuantity>10</ShippedQuantity><Pack/><Pack/><Pack/></Item>", "1:WIDGET:4:|2:WIDGET:4:|3:WIDGET:2:" },
            { "SOI", "ORD-SOI", Item("WIDGET", 7), "H:WIDGET:7" },
            // Eleven packs on the first pallet: its pack 10 is not also written under pack 1.
            { "Pallet Pick and Pack", "ORD-PPP", "<Tare><PalletID>PAL1</PalletID>" + string.Concat(Enumerable.Range(1, 11).Select(i => "<Pack>" + Item("WIDGET", i) + "</Pack>")) +
                "</Tare><Tare><PalletID>PAL2</PalletID><Pack>" + Item("WIDGET", 1) + "</Pack></Tare>",
                string.Join("|", Enumerable.Range(1, 11).Select(i => $"{i}:WIDGET:{i}:PAL1")) + "|12:WIDGET:1:PAL2" },
            { "Pallet Standard", "ORD-PS", "<Item><ItemNumber>WIDGET</ItemNumber><ShippedQuantity>6</ShippedQuantity><Tare><PalletID>PAL1</PalletID><Pack/><Pack/></Tare>" +
                "<Tare><PalletID>PAL2</PalletID><Pack/></Tare></Item>", "1:WIDGET:2:PAL1|2:WIDGET:2:PAL1|3:WIDGET:2:PAL2" },
        };

        [Theory]
        [MemberData(nameof(PackCases))]
        public void EachShipTypeRecordsItsPacks(string shipType, string order, string content, string expected)
        {
            Assert.Equal("Info: Transaction Successful", Status(Ship(shipType, order, content)));
            Assert.Equal(expected, Shipped(order));
        }

        [Theory]
        [InlineData("1", "ORD-OV1", "Warning: Due to overship", "<QUANTITY>5</QUANTITY><QTYFULFI>5</QTYFULFI>")]
        [InlineData("2", "ORD-OV2", "Info: Transaction Successful", "<QUANTITY>7</QUANTITY><QtyShrtOpt>2</QtyShrtOpt><QTYFULFI>7</QTYFULFI>")]
        [InlineData("", "ORD-OV0", "Error: Quantity shipped exceeds the remaining quantity", null)]
        public void OvershipFollowsTheTrigger(string trigger, string order, string status, string allocation)
        {
            // StartsWith is used because the warning and error messages go on past the tested
            // prefix.
            Assert.StartsWith(status, Status(Ship("SOI", order, Item("WIDGET", 7), trigger)));
            if (allocation == null)
            {
                // With no trigger, the overship is rejected and neither a pack row nor a document
                // is written.
                Assert.Equal("", Shipped(order));
                Assert.Equal("", Documents(order));
            }
            else
            {
                Assert.Equal("H:WIDGET:7", Shipped(order));
                // Trigger 1 gives a Warning and allocates 5 of the 7 shipped. Trigger 2 allocates
                // all 7 and records the 2 extra as QtyShrtOpt.
                Assert.Contains(allocation, Documents(order));
            }
        }

        [Fact]
        public void LotsThatDoNotAddUpGiveAnErrorNamingTheItemAndLeaveNoShipment()
        {
            // The lot quantities 1 and 2 add up to 3, not the 4 shipped.
            XmlDocument response = Ship("SOPI", "ORD-LOT", "<Pack>" + Item("LOTITEM", 4, Lot("L1", "1") + Lot("L2", "2")) + "</Pack>");

            Assert.Equal("Error: Lot or serial quantities do not match the shipped quantity for item: LOTITEM", Status(response));
            // The mismatch stops the shipment before anything is written: no shipment, pack lines
            // or documents.
            Assert.Equal("0", One("SELECT count(*) FROM TC_SHIPMENT WHERE SOPNUMBE = 'ORD-LOT'"));
            Assert.Equal("", Shipped("ORD-LOT") + Documents("ORD-LOT"));
        }

        [Fact]
        public void QuantitiesWithAPointAreReadAsDecimalsUnderACommaCulture()
        {
            XmlDocument response = GPDatabase.UnderACommaCulture(() => Ship("SOPI", "ORD-DEC",
                "<Pack><Item><ItemNumber>LOTITEM</ItemNumber><ShippedQuantity>2.5</ShippedQuantity>" + Lot("L1", "1.5") + Lot("L2", "1") + "</Item></Pack>"));

            Assert.Equal("Info: Transaction Successful", Status(response));
            // Under the comma culture, 2.5 must still come through as two and a half, stored as
            // 2.50000. It is split into lots 1.5 and 1.
            Assert.Equal("2.50000", One("SELECT QUANTITY FROM TC_PCKLN WHERE SOPNUMBE = 'ORD-DEC'"));
            Assert.Contains("<QUANTITY>5</QUANTITY><QTYFULFI>2.5</QTYFULFI><QTYCANCE>0.00000</QTYCANCE><TOTALQTY>5.00000</TOTALQTY>", Documents("ORD-DEC"));
        }

        [Fact]
        public void AnEConnectRejectionGivesItsDescriptionAndLeavesNoShipment()
        {
            XmlDocument response = Ship("SOPI", "ORD-REJ", "<Pack>" + Item("WIDGET", 1) + "</Pack>");

            // The eConnect error description becomes the status message, and no shipment rows
            // remain for the order.
            Assert.Equal("Error: DOCID is required and cannot be blank.", Status(response));
            Assert.Equal("0", One("SELECT count(*) FROM TC_SHIPMENT WHERE SOPNUMBE = 'ORD-REJ'"));
            Assert.Equal("", Shipped("ORD-REJ"));
        }

        [Theory]
        [InlineData("ORD-TRK", "", "Error: Tracking number 1Z-OLD already exists in business system.", "")]
        [InlineData("ORD-TRK2", "<ALLOWDUPLICATETRACKINGNOFORSHIPMENT>1</ALLOWDUPLICATETRACKINGNOFORSHIPMENT>", "Info: Transaction Successful", "1:WIDGET:1:")]
        public void ATrackingNumberAlreadyInGPIsAnErrorUnlessDuplicatesAreAllowed(string order, string settings, string status, string shipped)
        {
            // 1Z-OLD is found already in GP unless ALLOWDUPLICATETRACKINGNOFORSHIPMENT is set.
            // Only with the setting does the pack line get written.
            Assert.Equal(status, Status(Ship("SOPI", order, "<Pack><TrackingNumber>1Z-OLD</TrackingNumber>" + Item("WIDGET", 1) + "</Pack>", "", settings)));
            Assert.Equal(shipped, Shipped(order));
        }
    }
}
