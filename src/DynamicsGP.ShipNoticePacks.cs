/*
 * Validates shipment-notice requests against the database and writes shipment, pack, pallet and
 * consolidation rows. Every stored procedure call shown here goes through the shared
 * _GPStoredProcedure object, whose StoredProcedureName is set right before each execute. A request
 * is first checked for missing or unknown order and item numbers, and a copy enriched with
 * per-order and per-item values is returned. Header readers turn shipment and order elements into
 * ShipmentHeader and OrderHeader objects, and GetAsnType sends the ship type to the database as a
 * numeric code. The pack and pallet exports walk the order's Pack, Tare and Item elements in
 * document order, number line sequences from 16384 in steps of 16384, and hand one row per item
 * per pack to InsertPackDetail. With no packs, the export writes one row per item through
 * InsertShipmentDetailForSOI instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPBasePlugin
    {
        /// <summary>
        /// Works on a parsed copy of the request, not on xmlRequest itself. It throws when there
        /// are no order or item numbers, when any of them is empty, or when the database reports
        /// one as unknown. Otherwise it appends an OverrridInoviceQtyWithQtyfulfi element beside
        /// each order number and an ITEM_TROP element beside each item number, and returns the
        /// enriched copy.
        /// </summary>
        private XmlDocument CheckOrderItemInGP(XmlNode xmlRequest)
        {
            var sMethodName = "CheckOrderItemInGP()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            var doc = XDocument.Parse(xmlRequest.OuterXml);
            IEnumerable<XElement> orderNumbers = doc.Descendants(ORDER_NUMBER);
            if(orderNumbers.Count() == 0)
            {
                throw new Exception(MESSAGE_ORDER_NUMBER_EMPTY);
            }
            IEnumerable<XElement> items = doc.Descendants(ITEM_NUMBER);
            if (items.Count() == 0)
            {
                throw new Exception(MESSAGE_ITEM_NUMBER_EMPTY);
            }
            // A separate document holds only the order and item numbers under one XML_ORDER root,
            // so the stored procedure receives exactly those values as its XML parameter.
            XDocument requestNode = new XDocument();
            XElement parameterNode = new XElement(XML_ORDER);
            requestNode.Add(parameterNode);
            foreach (var element in orderNumbers)
            {
                if (string.IsNullOrEmpty(element.Value))
                {
                    throw new Exception(MESSAGE_ORDER_NUMBER_EMPTY);
                }
                else
                {
                    // Each element already has a parent in doc, so LINQ to XML adds a copy here.
                    // The original stays in doc, and its Parent is used later to attach the
                    // returned values.
                    parameterNode.Add(element);
                }
            }
            foreach (var element in items)
            {
                if (string.IsNullOrEmpty(element.Value))
                {
                    throw new Exception(MESSAGE_ITEM_NUMBER_EMPTY);
                }
                else
                {
                    parameterNode.Add(element);
                }
            }
            LogTrace(string.Format("Execute {0}, Parameters:{1}", TC_Check_Order_Item_ExistsInGP, requestNode.ToString()));
            // The shared procedure object keeps whatever name was set last, so the name must be
            // assigned immediately before each execute call in this file.
            _GPStoredProcedure.StoredProcedureName = TC_Check_Order_Item_ExistsInGP;
            // The result is read by table name. The ORDER_NUMBER table carries OrderCount and
            // OverrridInoviceQtyWithQtyfulfi per order, and the ITEM_NUMBER table carries
            // ItemCount and ITEM_TROP per item.
            var result = _GPStoredProcedure.ExecuteDataSet(requestNode.ToString());
            var notFoundOrderData = from order in result.Tables[ORDER_NUMBER].AsEnumerable()
                                    where order.Field<int>("OrderCount") == 0
                                    select order.Field<string>(ORDER_NUMBER);
            // The first order with a zero count throws, so only one unknown order number is
            // reported per call. Items are not checked until every order passes.
            foreach (string o in notFoundOrderData)
            {
                throw new Exception(string.Format(MESSAGE_ORDER_NUMBER_NOT_FOUND, o));
            }
            foreach (var element in orderNumbers)
            {
                // Looks up the row whose order number equals this element's text. With no matching
                // row, FirstOrDefault on an int yields 0, so the appended element holds "0". With
                // duplicate rows, the first one wins.
                XElement subnode= new XElement("OverrridInoviceQtyWithQtyfulfi");
                subnode.Value = (from order in result.Tables[ORDER_NUMBER].AsEnumerable()
                                 where order.Field<string>(ORDER_NUMBER) == element.Value
                                 select order.Field<int>("OverrridInoviceQtyWithQtyfulfi")).FirstOrDefault().ToString();
                element.Parent.Add(subnode);
            }
            var notFoundItemData = from order in result.Tables[ITEM_NUMBER].AsEnumerable()
                                    where order.Field<int>("ItemCount") == 0
                                    select order.Field<string>(ITEM_NUMBER);
            // As with orders, the first unknown item stops the call. The order elements appended
            // above are discarded with doc when this throws.
            foreach (string o in notFoundItemData)
            {
                throw new Exception(string.Format(MESSAGE_ITEM_NUMBER_NOT_FOUND, o));
            }
            foreach (var element in items)
            {
                XElement subnode = new XElement(ITEM_TROP);
                // Only rows with a nonzero ItemCount for the same item number are considered. For
                // example, item "A" with rows (ItemCount 0, ITEM_TROP 5) and (ItemCount 2,
                // ITEM_TROP 7) gets "7", and no match gives "0".
                subnode.Value = (from order in result.Tables[ITEM_NUMBER].AsEnumerable()
                                 where (order.Field<int>("ItemCount") != 0 && order.Field<string>(ITEM_NUMBER) == element.Value)
                                 select order.Field<int>(ITEM_TROP)).FirstOrDefault().ToString();
                element.Parent.Add(subnode);
            }

            // Converts the enriched XDocument back to an XmlDocument through a reader, so callers
            // using XmlNode APIs see the appended elements.
            XmlDocument resultNode = new XmlDocument();
            using (var xmlReader = doc.CreateReader())
            {
                resultNode.Load(xmlReader);
            }
            return resultNode;
        }

        /// <summary>
        /// Copies shipment-level element values into a ShipmentHeader as returned by
        /// GetElementValue. Only PackagingType and TransportationMethod pass through converters
        /// first.
        /// </summary>
        private ShipmentHeader GetShipmentHeader(XmlElement xmlShipment)
        {
            var sMethodName = "GetShipmentHeader()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            var shipment = new ShipmentHeader()
            {
                ShipType = GetElementValue(xmlShipment, SHIP_TYPE),
                AccountingID = GetElementValue(xmlShipment, ACCOUNTING_ID),
                ShipmentID = GetElementValue(xmlShipment, SHIPMENT_ID),
                Description = GetElementValue(xmlShipment, DESCRIPTION),
                SCAC = GetElementValue(xmlShipment, SCAC),
                BillofLading = GetElementValue(xmlShipment, BILL_OF_LADING),
                RequestedShipDate = GetElementValue(xmlShipment, REQUESTED_SHIP_DATE),
                ShipToName = GetElementValue(xmlShipment, SHIP_TO_NAME),
                ShipToAddressLineOne = GetElementValue(xmlShipment, SHIP_TO_ADDRESS_LINE_ONE),
                ShipToCity = GetElementValue(xmlShipment, SHIP_TO_CITY),
                ShipToState = GetElementValue(xmlShipment, SHIP_TO_STATE),
                ShipToZip = GetElementValue(xmlShipment, SHIP_TO_ZIP),
                ShiptoAddressCode = GetElementValue(xmlShipment, SHIP_TO_ADDRESS_CODE),
                CarrierPro = GetElementValue(xmlShipment, CARRIER_PRO),
                ShipVia = GetElementValue(xmlShipment, SHIP_VIA),
                ScheduledDelivery = GetElementValue(xmlShipment, SCHEDULED_DELIVERY),
                PackagingType = GetPackagingType(GetElementValue(xmlShipment, PACKAGING_TYPE)),
                GrossWeight = GetElementValue(xmlShipment, GROSS_WEIGHT),
                GrossWeightUOM = GetElementValue(xmlShipment, GROSS_WEIGHT_UOM),
                NumberofCartonsShipped = GetElementValue(xmlShipment, NUMBER_OF_CARTONS_SHIPPED),
                CarrierTrailer = GetElementValue(xmlShipment, CARRIER_TRAILER),
                TrailerInitital = GetElementValue(xmlShipment, TRAILER_INITITAL),
                DCCode = GetElementValue(xmlShipment, DC_CODE),
                TransportationMethod = GetTransportationMethod(GetElementValue(xmlShipment, TRANSPORTATION_METHOD)),
                OvershipTrigger = GetElementValue(xmlShipment, OVER_SHIP_TRIGGER)
            };

            return shipment;
        }

        /// <summary>
        /// OrderWeight uses the defaulting reader, while the other fields take raw element values.
        /// OverrridInoviceQtyWithQtyfulfi is read from the same element name that
        /// CheckOrderItemInGP appends beside each order number.
        /// </summary>
        private OrderHeader GetSalesOrderHeader(XmlElement xmlOrder)
        {
            var sMethodName = "GetSalesOrderHeader()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            var order = new OrderHeader()
            {
                OrderNumber = GetElementValue(xmlOrder, ORDER_NUMBER),
                PO = GetElementValue(xmlOrder, PO),
                OrderWeight = GetElementValueWithDefault(xmlOrder, ORDER_WEIGHT),
                StoreNumber = GetElementValue(xmlOrder, "StoreNumber"),
                MarkForCode = GetElementValue(xmlOrder, MARK_FOR_CODE),
                ShipToType = GetShipToType(GetElementValue(xmlOrder, SHIP_TO_TYPE)),
                Department = GetElementValue(xmlOrder, DEPARTMENT),
                OrderLadingQuantity = GetElementValue(xmlOrder, ORDER_LADING_QUANTITY),
                CustomField1 = GetElementValue(xmlOrder, CUSTOM_FIELD1),
                CustomField2 = GetElementValue(xmlOrder, CUSTOM_FIELD2),
                SOPType = GetElementValue(xmlOrder, "SOPTYPE"),
                Freight = GetElementValue(xmlOrder, FREIGHT),
                UsrDefnd1 = GetElementValue(xmlOrder, USRDEFND1),
                UsrDefnd2 = GetElementValue(xmlOrder, USRDEFND2),
                UsrDefnd3 = GetElementValue(xmlOrder, USRDEFND3),
                UsrDefnd4 = GetElementValue(xmlOrder, USRDEFND4),
                UsrDefnd5 = GetElementValue(xmlOrder, USRDEFND5),
                OverrridInoviceQtyWithQtyfulfi = GetElementValue(xmlOrder, "OverrridInoviceQtyWithQtyfulfi"),
                BatchNum = GetElementValue(xmlOrder, "BACHNUMB")
            };
            return order;
        }

        /// <summary>
        /// Converts the ship type to its position in a fixed list and asks the database for the ASN
        /// type of the order with that code. The first cell of the first row is parsed as an int,
        /// so an empty result or non-numeric value throws.
        /// </summary>
        private int GetAsnType(string sShipType, string sOrderNumber)
        {
            var sMethodName = "GetAsnType()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            // List order defines the codes sent. SHIPMENT_TYPE_SOPI is 1 and
            // SHIPMENT_TYPE_PALLET_STANDARD is 5, and the leading empty string makes an empty ship
            // type 0. Reordering the list changes every code.
            var lTypes = new List<string> { string.Empty, SHIPMENT_TYPE_SOPI, SHIPMENT_TYPE_SOIP, SHIPMENT_TYPE_SOI, SHIPMENT_TYPE_PALLET_PICK_PACK, SHIPMENT_TYPE_PALLET_STANDARD };

            var iType = lTypes.IndexOf(sShipType);
            // An unknown ship type gives IndexOf -1, which is folded into 0, the same code as an
            // empty ship type.
            iType = iType < 0 ? 0 : iType;

            _GPStoredProcedure.StoredProcedureName = TC_GET_ASN_TYPE;

            LogTrace(string.Format("Execute {0}, Parameters:{1},{2}", TC_GET_ASN_TYPE, sOrderNumber, iType));
            return int.Parse(_GPStoredProcedure.ExecuteDataTable(new object[] { sOrderNumber, iType }).Rows[0][0].ToString());
        }

        private DataTable GetUnitPriceFromSO(string sOrderNumber, string sItem, string sLnItmSeq = null)
        {
            var sMethodName = "GetUnitPriceFromSO()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            LogTrace(string.Format("Execute {0}, Parameters:{1},{2}", "TC_Get_Unit_Price_FROM_SO", sOrderNumber, sItem, sLnItmSeq));
            _GPStoredProcedure.StoredProcedureName = "TC_Get_Unit_Price_FROM_SO";
            // When sLnItmSeq is omitted, null is passed as the third procedure parameter.
            return _GPStoredProcedure.ExecuteDataTable(new object[] { sOrderNumber, sItem, sLnItmSeq });
        }

        /// <summary>
        /// Decides whether a shipment belongs to a multi-order consolidation. With more than one
        /// order it returns true, and only the first order (index 0) sets sConsoverify to
        /// "Consolidate" and sConso to its shipment ID. Later orders leave both refs untouched, so
        /// they keep the first shipment's ID. For a single order, only sConsoverify is cleared;
        /// sConso keeps its previous value.
        /// </summary>
        private bool CheckIsConsolidateShipment(int iOrderCount, int iOrderIndex, string sShipmentID, ref string sConsoverify, ref string sConso)
        {
            var sMethodName = "CheckIsConsolidateShipment()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            bool bIsConsolidate;
            if (iOrderCount > 1)
            {
                bIsConsolidate = true;
                if (iOrderIndex == 0)
                {
                    sConsoverify = "Consolidate";
                    sConso = sShipmentID;
                }
            }
            else
            {
                bIsConsolidate = false;
                sConsoverify = "";
            }

            return bIsConsolidate;
        }

        /// <summary>
        /// Returns the item's own ordered quantity unless the overship trigger equals
        /// OVERSHIP_IGNORE. In that case the quantity comes from the distinct-item dictionaries,
        /// and a matching entry is a precondition.
        /// </summary>
        private string ModifyOrderQty(ItemInfo item, Dictionary<string, ItemInfo> ItemsDistinct, Dictionary<string, ItemInfo> ItemsDistinctWithSeq, string sOvershipTrigger)
        {
            var sOrderedQty = item.OrderedQuantity;
            if (!string.IsNullOrEmpty(sOvershipTrigger) && sOvershipTrigger == OVERSHIP_IGNORE) // overship
            {

                ItemInfo data;
                // Items without a line sequence are looked up by trimmed item number, for example
                // "A100". Items with a sequence use trimmed item number, ":" and the untrimmed
                // sequence, for example "A100:16384". LNITMSEQ must not be null.
                if (item.LNITMSEQ.Trim() == String.Empty)
                {
                    ItemsDistinct.TryGetValue(item.ItemNumber.Trim(), out data);
                    sOrderedQty = data.OrderedQuantity;

                }
                else
                {
                    ItemsDistinctWithSeq.TryGetValue(item.ItemNumber.Trim() + ":" + item.LNITMSEQ, out data);
                    sOrderedQty = data.OrderedQuantity;
                }

            }

            return sOrderedQty;
        }

        /// <summary>
        /// Exports pick-and-pack shipments. Each Pack element under the order, taken in document
        /// order, selects the Items entries whose key starts with its 0-based loop id. Each
        /// selected item is written as one pack-detail row with its own QtyLine.
        /// </summary>
        private void ExportPickAndPack(string ShipType, XmlElement xmlOrder, string OrderNumber, string ShipmentID, Dictionary<string, ItemInfo> Items, Dictionary<string, ItemInfo> ItemsDistinct, Dictionary<string, ItemInfo> ItemsDistinctWithSeq, string sOvershipTrigger)
        {
            var sMethodName = "ExportPickAndPack()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            var xmlPackNodeList = xmlOrder.GetElementsByTagName(XML_PACK);
            var iPackCount = xmlPackNodeList.Count;
            var iPack = 0;
            var iPackNo = 0;

            // Line sequence numbers run across all packs of the order, not per pack: 16384, 32768,
            // 49152 and so on, one step per inserted row.
            var iLNITMSEQ = 16384;
            while (iPackCount > 0)
            {
                iPackCount--;
                // iPack is incremented here, so the value later passed to InsertPackDetail is
                // 1-based. The first Pack gets key prefix "P:0" but pack number 1.
                var xmlPack = (XmlElement)xmlPackNodeList.Item(iPack++);
                var Package = new PackageInfo();
                Package.UCC128 = GetElementValue(xmlPack, XML_UCC128);
                Package.TrackingNumber = GetElementValue(xmlPack, XML_TRACKING_NUMBER);
                var packLoopId = $"P:{iPackNo}";
                iPackNo++;
                // Item keys begin with the pack loop id and "I:", so "P:0I:" selects the items of
                // the first Pack and "P:1I:" never matches the items of "P:10".
                foreach (var itemKv in Items.Where(kv => kv.Key.StartsWith(packLoopId + "I:")).ToDictionary(kv => kv.Key, kv => kv.Value))
                {
                    ItemInfo orderedItems;
                    Items.TryGetValue(itemKv.Key, out orderedItems);
                    // Adjusts the ordered quantity before insert, so the overship-ignore rule
                    // applies to every pack row of the item.
                    orderedItems.OrderedQuantity = ModifyOrderQty(orderedItems, ItemsDistinct, ItemsDistinctWithSeq, sOvershipTrigger);
                    InsertPackDetail(ShipType, OrderNumber, ShipmentID, iLNITMSEQ, orderedItems.ItemNumber, orderedItems.QtyLine, orderedItems.OrderedQuantity, Package.UCC128, Package.TrackingNumber, iPack);
                    iLNITMSEQ += 16384;
                }
                // item loop
                LogTrace("END item loop");
            }
        }

        /// <summary>
        /// Exports standard shipments, where each item holds its own Pack elements. The item's
        /// shipped quantity is split evenly across those packs and written as one row per pack.
        /// iPackNo counts packs across all items, starting at 1.
        /// </summary>
        private void ExportStandard(string ShipType, XmlElement xmlOrder, string OrderNumber, string ShipmentID, Dictionary<string, ItemInfo> Items, Dictionary<string, ItemInfo> ItemsDistinct, Dictionary<string, ItemInfo> ItemsDistinctWithSeq, string sOvershipTrigger)
        {
            var sMethodName = "ExportStandard()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            var xmlItemNodeList = xmlOrder.GetElementsByTagName(XML_ITEM);
            var iItemCount = xmlItemNodeList.Count;
            int iItemNo = 0;
            var iPackNo = 0;

            var iLNITMSEQ = 16384;
            foreach (var OrderItem in Items)
            {
                // Pairs the Items entry with the Item element at the same position, so Items must
                // have been filled in the same order as the Item elements appear in the order.
                var xmlItem = (XmlElement)xmlItemNodeList.Item(iItemNo);
                ItemInfo orderedItems;
                Items.TryGetValue(OrderItem.Key, out orderedItems);
                // The shipped quantity is parsed with the invariant culture, so a decimal such as
                // "2.5" must use a dot.
                double dTotalShippedQty = Convert.ToDouble(orderedItems.ShippedQuantity, CultureInfo.InvariantCulture);
                var xmlPackNodeList = xmlItem.GetElementsByTagName(XML_PACK);
                int iPackCount = xmlPackNodeList.Count;
                int iPack = 0;
                // Rounds the per-pack share up when the fraction is .51 or more: 10 units over 3
                // packs gives 10/3+0.49 = 3.82, so 4 per pack, and the last pack gets what is left
                // (4, 4, 2). An item with no Pack elements has nothing to split.
                int dSplit = iPackCount == 0 ? 0 : (Convert.ToUInt16(dTotalShippedQty / iPackCount + 0.49));
                while (iPackCount > 0)
                {
                    iPackNo++;
                    var xmlPack = (XmlElement)xmlItem.GetElementsByTagName(XML_PACK).Item(iPack);
                    var Package = new PackageInfo();
                    Package.UCC128 = GetElementValue(xmlPack, XML_UCC128);
                    var dPackSize = GetElementValueWithDefault(xmlPack, XML_PACK_SIZE);
                    Package.TrackingNumber = GetElementValue(xmlPack, XML_TRACKING_NUMBER);
                    // Once the remainder falls below the share, the share is lowered and stays
                    // lowered, so packs after it get nothing. For example, 5 over 4 packs gives
                    // 5/4+0.49 = 1.74, rounded to 2, and then 2, 2, 1, 0. A share above 65535
                    // makes Convert.ToUInt16 throw OverflowException.
                    if (dSplit > dTotalShippedQty)
                    {
                        dSplit = Convert.ToInt16(dTotalShippedQty);
                    }
                    dTotalShippedQty -= dSplit;
                    orderedItems.OrderedQuantity = ModifyOrderQty(orderedItems, ItemsDistinct, ItemsDistinctWithSeq, sOvershipTrigger);
                    // The split is written as the line quantity, with the running pack number
                    // across all items.
                    InsertPackDetail(ShipType, OrderNumber, ShipmentID, iLNITMSEQ, orderedItems.ItemNumber, dSplit.ToString(CultureInfo.InvariantCulture), orderedItems.OrderedQuantity, Package.UCC128, Package.TrackingNumber, iPackNo);
                    iLNITMSEQ += 16384;
                    iPack++;
                    iPackCount--;
                }
                // pack loop
                iItemCount--;
                iItemNo++;
            }
            // item loop
        }

        /// <summary>
        /// Exports shipments that have no packs: one shipment-detail row per item, carrying its
        /// shipped quantity, line sequence and the quantity to invoice.
        /// </summary>
        private void ExportNoPack(string ShipType, XmlElement xmlOrder, string OrderNumber, string ShipmentID, Dictionary<string, ItemInfo> Items, Dictionary<string, ItemInfo> ItemsDistinct, Dictionary<string, ItemInfo> ItemsDistinctWithSeq, string sOvershipTrigger)
        {
            var sMethodName = "ExportNoPack()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            string sUCC128 = GetElementValue(xmlOrder, XML_UCC128);
            foreach (var OrderItem in Items)
            {
                ItemInfo orderedItems;
                Items.TryGetValue(OrderItem.Key, out orderedItems);
                orderedItems.OrderedQuantity = ModifyOrderQty(orderedItems, ItemsDistinct, ItemsDistinctWithSeq, sOvershipTrigger);
                var OrderQuantityToInvoice = orderedItems.OrderedQuantity;
                // An item flagged as overshipped and not ignored invoices "0". Every other item
                // invoices the ordered quantity after the overship-ignore adjustment.
                if (orderedItems.ItemOvership && !orderedItems.IgnoredItem)//1项超发其他不发
                {
                    OrderQuantityToInvoice = "0";
                }
                InsertShipmentDetailForSOI(ShipmentID, OrderNumber, orderedItems.ItemNumber, orderedItems.ShippedQuantity,
                    OrderQuantityToInvoice, orderedItems.ItemDescription, orderedItems.LNITMSEQ);
            }
        }

        /// <summary>
        /// Exports pallet pick-and-pack shipments. Each Tare element is a pallet, and a pallet row
        /// is created when the database does not already have one for the shipment. The Items
        /// entries of each Pack inside the pallet are then written as pack-detail rows with the
        /// pallet ID.
        /// </summary>
        private void ExportPalletPickAndPack(string ShipType, XmlElement xmlOrder, string OrderNumber, string ShipmentID, Dictionary<string, ItemInfo> Items, Dictionary<string, ItemInfo> ItemsDistinct, Dictionary<string, ItemInfo> ItemsDistinctWithSeq, string sOvershipTrigger)
        {
            var sMethodName = "ExportPalletPickAndPack()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            var xmlTareNodeList = xmlOrder.GetElementsByTagName(XML_TARE);
            var iTareCount = xmlTareNodeList.Count;
            var iTareNo = 0;
            var iPalletNo = 0;
            var iPackNo = 0;
            // Numbers packs 1-based across all tares. It rises once per tare and once more for
            // each pack after the first in that tare, so a first tare with packs 1 and 2 is
            // followed by a second tare starting at 3. A tare with no packs still uses up a
            // number.
            var iPackNoForUCC128 = 0;

            var iLNITMSEQ = 16384;
            while (iTareCount > 0)
            {
                iTareCount--;
                var xmlTare = (XmlElement)xmlTareNodeList.Item(iTareNo++);
                iPackNoForUCC128++;
                var sPalletID = GetElementValue(xmlTare, XML_PALLET);
                // Every Tare without a pallet value shares the single pallet ID "NA" for this
                // shipment.
                if (string.IsNullOrEmpty(sPalletID))
                {
                    sPalletID = "NA";
                }
                int iPallet = 0;
                LogTrace(string.Format("Execute {0}, Parameters:{1},{2}", TC_Check_PalletID_ExistsInGP, ShipmentID, sPalletID));
                _GPStoredProcedure.StoredProcedureName = TC_Check_PalletID_ExistsInGP;
                var dt = _GPStoredProcedure.ExecuteDataTable(new object[] { ShipmentID, sPalletID });

                // The first cell of the first row is taken as the existing pallet count. No rows
                // counts as 0, and the pallet is then inserted.
                if (dt.Rows.Count > 0)
                {
                    iPallet = Convert.ToInt32(dt.Rows[0][0]);
                }
                if (iPallet < 1)
                {
                    LogTrace(string.Format("Execute {0}, Parameters:{1},{2}", TC_Insert_Pallet, ShipmentID, sPalletID));
                    _GPStoredProcedure.StoredProcedureName = TC_Insert_Pallet;
                    _GPStoredProcedure.ExecuteNonQuery(new object[] { ShipmentID, sPalletID });
                }
                var xmlPackNodeList = xmlTare.GetElementsByTagName(XML_PACK);
                var iPackCount = xmlPackNodeList.Count;
                var iPack = 0;
                while (iPackCount > 0)//pack loop
                {
                    iPackCount--;
                    XmlNode xmlPack = xmlPackNodeList.Item(iPack++);
                    if (iPack > 1)
                    {
                        iPackNoForUCC128++;
                    }
                    var xmlPackElement = (XmlElement)xmlPack;
                    var Package = new PackageInfo();
                    Package.UCC128 = GetElementValue(xmlPackElement, XML_UCC128);
                    Package.TrackingNumber = GetElementValue(xmlPackElement, XML_TRACKING_NUMBER);
                    var xmlItemNodeList = xmlPackElement.GetElementsByTagName(XML_ITEM);
                    var iItemCount = xmlItemNodeList.Count;
                    var iItem = 0;
                    // iPackNo is not reset per pallet, so pack ids keep counting across pallets.
                    // With two packs on pallet 0, the first pack of pallet 1 selects keys starting
                    // "PA:1P:2I:".
                    var packItemLoopId = $"PA:{iPalletNo}P:{iPackNo}";
                    iPackNo++;
                    foreach (var itemKv in Items.Where(kv => kv.Key.StartsWith(packItemLoopId + "I:")).ToDictionary(kv => kv.Key, kv => kv.Value))
                    {

                        XmlNode xmlItemNode = xmlItemNodeList.Item(iItem++);
                        XmlDocument itemDoc = new XmlDocument();
                        itemDoc.AppendChild(itemDoc.ImportNode(xmlItemNode, true));
                        XmlElement xmlItem = itemDoc.DocumentElement;
                        ItemInfo orderedItems;
                        Items.TryGetValue(itemKv.Key, out orderedItems);
                        orderedItems.OrderedQuantity = ModifyOrderQty(orderedItems, ItemsDistinct, ItemsDistinctWithSeq, sOvershipTrigger);
                        // Rows carry the UCC128 pack number and the pallet ID. The line sequence
                        // continues across all pallets and packs of the order.
                        InsertPackDetail(ShipType, OrderNumber, ShipmentID, iLNITMSEQ, orderedItems.ItemNumber, orderedItems.QtyLine, orderedItems.OrderedQuantity, Package.UCC128, Package.TrackingNumber, iPackNoForUCC128, sPalletID);
                        iLNITMSEQ += 16384;
                    }

                    // item loop
                }
                // pack loop
                iPalletNo++;
                LogTrace("END Pallet loop");
            }

            // Tare loop
        }

        /// <summary>
        /// Exports pallet standard shipments. For each item, taken by position as in the standard
        /// export, its Tare elements are walked, each pallet row is created when missing, and the
        /// item's shipped quantity is split across every Pack in those tares.
        /// </summary>
        private void ExportPalletStandard(string ShipType, XmlElement xmlOrder, string OrderNumber, string ShipmentID, Dictionary<string, ItemInfo> Items, Dictionary<string, ItemInfo> ItemsDistinct, Dictionary<string, ItemInfo> ItemsDistinctWithSeq, string sOvershipTrigger)
        {
            var sMethodName = "ExportPalletStandard()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            var xmlItemNodeList = xmlOrder.GetElementsByTagName(XML_ITEM);
            var iItemCount = xmlItemNodeList.Count;
            var iItemNo = 0;
            var iPackNo = 0;
            var iLNITMSEQ = 16384;
            foreach (var OrderItem in Items)
            {
                var xmlItem = (XmlElement)xmlItemNodeList.Item(iItemNo++);

                ItemInfo orderedItems;
                Items.TryGetValue(OrderItem.Key, out orderedItems);
                double dTotalShippedQty = Convert.ToDouble(orderedItems.ShippedQuantity, CultureInfo.InvariantCulture);
                // GetElementsByTagName searches all descendants, so the Tare and Pack elements
                // here are those nested under this Item.
                var xmlTareNodeList = xmlItem.GetElementsByTagName(XML_TARE);
                var iTareCount = xmlTareNodeList.Count;
                int iTareNo = 0;
                var iPackCount = xmlItem.GetElementsByTagName(XML_PACK).Count;
                // Same rounding as the standard export, but the divisor counts every Pack under
                // the item across all Tare elements, so each pack in any pallet gets the same
                // share; an item with no Pack has nothing to split.
                int dSplit = iPackCount == 0 ? 0 : (Convert.ToUInt16(dTotalShippedQty / iPackCount + 0.49));
                while (iTareCount > 0)
                {
                    iTareCount--;
                    var xmlTare = (XmlElement)xmlTareNodeList.Item(iTareNo++);
                    var sPalletID = GetElementValue(xmlTare, XML_PALLET);
                    if (string.IsNullOrEmpty(sPalletID))
                    {
                        sPalletID = "NA";
                    }
                    int iPallet = 0;
                    LogTrace(string.Format("Execute {0}, Parameters:{1},{2}", TC_Check_PalletID_ExistsInGP, ShipmentID, sPalletID));
                    _GPStoredProcedure.StoredProcedureName = TC_Check_PalletID_ExistsInGP;
                    var dt = _GPStoredProcedure.ExecuteDataTable(new object[] { ShipmentID, sPalletID });
                    if (dt.Rows.Count > 0)
                    {
                        iPallet = Convert.ToInt32(dt.Rows[0][0]);
                    }
                    if (iPallet < 1)
                    {
                        LogTrace(string.Format("Execute {0}, Parameters:{1},{2}", TC_Insert_Pallet, ShipmentID, sPalletID));
                        _GPStoredProcedure.StoredProcedureName = TC_Insert_Pallet;
                        _GPStoredProcedure.ExecuteNonQuery(new object[] { ShipmentID, sPalletID });
                    }
                    var iPackCountInPallet = xmlTare.GetElementsByTagName(XML_PACK).Count;
                    var iPack = 0;
                    while (iPackCountInPallet > 0)
                    {
                        iPackNo++;
                        XmlElement xmlPack = (XmlElement)xmlTare.GetElementsByTagName(XML_PACK).Item(iPack);
                        var Package = new PackageInfo();
                        Package.UCC128 = GetElementValue(xmlPack, XML_UCC128);
                        Package.PackSize = GetElementValueWithDefault(xmlPack, XML_PACK_SIZE);
                        Package.TrackingNumber = GetElementValue(xmlPack, XML_TRACKING_NUMBER);
                        // The remainder carries across tares. Once an earlier pallet uses up the
                        // shipped quantity, packs on later pallets receive 0.
                        if (dSplit > dTotalShippedQty)
                        {
                            dSplit = Convert.ToInt16(dTotalShippedQty);
                        }
                        dTotalShippedQty = (dTotalShippedQty - dSplit);
                        orderedItems.OrderedQuantity = ModifyOrderQty(orderedItems, ItemsDistinct, ItemsDistinctWithSeq, sOvershipTrigger);
                        // iPackNo counts packs across all items and pallets, starting at 1, and
                        // the line sequence continues the same way.
                        InsertPackDetail(ShipType, OrderNumber, ShipmentID, iLNITMSEQ, orderedItems.ItemNumber, dSplit.ToString(CultureInfo.InvariantCulture), orderedItems.OrderedQuantity, Package.UCC128, Package.TrackingNumber, iPackNo, sPalletID);
                        iLNITMSEQ += 16384;
                        iPack++;
                        iPackCountInPallet--;//pack loop
                    }
                    // Pallet loop
                }
                // Tare loop
            }

            // item loop
        }

        /// <summary>
        /// Returns the part of an item key before the first "I:", for example "P:3I:7" gives "P:3".
        /// A key without "I:" makes IndexOf return -1, and Substring then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetPackageNumFromItemKey(string itemKey)
        {
            var packLoopIdToken = "I:";
            var padIndex = itemKey.IndexOf(packLoopIdToken);
            var packageNum = itemKey.Substring(0, padIndex);
            return packageNum;
        }

        private void InsertPackageHeader(ShipmentHeader shipment, string sOrderNumber)
        {
            var sMethodName = "InsertPackageHeader()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            // Writes one package header row for the shipment and order, carrying the shipment's
            // overship trigger.
            LogTrace(string.Format("Execute {0}, Parameters:{1},{2},{3}", TC_Insert_PCKHD, shipment.ShipmentID, sOrderNumber, shipment.OvershipTrigger));
            _GPStoredProcedure.StoredProcedureName = TC_Insert_PCKHD;
            _GPStoredProcedure.ExecuteNonQuery(new object[] { shipment.ShipmentID, sOrderNumber, shipment.OvershipTrigger });
        }

        private void InsertCONSO(bool bIsConsolidate, string sOrderNumber, string sConsolidateShipmentID, string sShipmentID)
        {
            var sMethodName = "InsertCONSO()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            // Links a shipment to the consolidating shipment only when consolidation is on and the
            // IDs differ, so the first shipment, whose ID became the consolidation ID, is not
            // linked to itself. The && short-circuits, so sConsolidateShipmentID is not read when
            // bIsConsolidate is false.
            if (bIsConsolidate && !sConsolidateShipmentID.Equals(sShipmentID))
            {
                LogTrace(string.Format("Execute {0}, Parameters:{1},{2},{3}", TC_Insert_CONSO, sConsolidateShipmentID, sShipmentID, sOrderNumber));
                _GPStoredProcedure.StoredProcedureName = TC_Insert_CONSO;
                _GPStoredProcedure.ExecuteNonQuery(new object[] { sConsolidateShipmentID, sShipmentID, sOrderNumber });
            }
        }
    }
}
