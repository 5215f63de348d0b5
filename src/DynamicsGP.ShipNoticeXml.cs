/*
 * Turns a shipment against a Dynamics GP sales order into two eConnect XML documents. GetOrderInfo
 * reads the order's header values once through the shared stored-procedure object, and Build945Xml
 * passes that dictionary to every builder. BuildAsn945XmlRemoveLot fills the first document with
 * zero-quantity line records for lot- or serial-tracked lines. While doing so it checks that lot
 * quantities and serial counts add up to the shipped quantity, and it reports any mismatch through
 * ref parameters. The second document, written through one XmlWriter, carries lot and serial
 * records, line inserts with fulfilled quantities, the header, user-defined fields and tracking
 * numbers. BuildAsn945XmlRemoveLot must run first, because it sets the hasLot and hasSerial flags
 * that BuildSopLineItems reads.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Xml;

using Microsoft.Dynamics.GP.eConnect;
using Microsoft.Dynamics.GP.eConnect.Serialization;
using System.Transactions;
using Obdalia.Int.Pub.Log;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPPlugin.BSPBasePlugin
    {
        /// <summary>
        /// Returns header values for one order as trimmed strings keyed by column name, taken only
        /// from the first row the stored procedure returns. If no row comes back, the dictionary is
        /// empty, and the builders that index it directly (for example dOrderInfo["DOCID"]) throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> GetOrderInfo(string sOrderNumber)
        {
            LogTrace(string.Format("Execute {0}, Parameters:{1}", TC_Get_Order_Info, sOrderNumber));
            // The procedure object is shared across the class, so its name has to be set right
            // before each ExecuteDataTable call; otherwise the call runs whichever procedure was
            // set last.
            _GPStoredProcedure.StoredProcedureName = TC_Get_Order_Info;
            DataTable ds = _GPStoredProcedure.ExecuteDataTable(sOrderNumber);
            Dictionary<string, string> dOrderInfo = new Dictionary<string, string>();
            if (ds.Rows.Count > 0)
            {
                // A database NULL arrives as DBNull rather than null, so the null test does not
                // catch it. DBNull.ToString() is empty, so the stored value is still "".
                dOrderInfo.Add("DOCID", ds.Rows[0]["DOCID"] == null ? "" : ds.Rows[0]["DOCID"].ToString().Trim());
                dOrderInfo.Add(ORD_DOCDATE, ds.Rows[0][ORD_DOCDATE] == null ? "" : ds.Rows[0][ORD_DOCDATE].ToString().Trim());
                dOrderInfo.Add("CUSTNMBR", ds.Rows[0]["CUSTNMBR"] == null ? "" : ds.Rows[0]["CUSTNMBR"].ToString().Trim());
                dOrderInfo.Add("BACHNUMB", ds.Rows[0]["BACHNUMB"] == null ? "" : ds.Rows[0]["BACHNUMB"].ToString().Trim());
                dOrderInfo.Add(ORD_XCHGRATE, ds.Rows[0][ORD_XCHGRATE] == null ? "" : ds.Rows[0][ORD_XCHGRATE].ToString().Trim());
                dOrderInfo.Add("CURNCYID", ds.Rows[0]["CURNCYID"] == null ? "" : ds.Rows[0]["CURNCYID"].ToString().Trim());
                dOrderInfo.Add(ORD_ORTDISAM, ds.Rows[0][ORD_ORTDISAM] == null ? "" : ds.Rows[0][ORD_ORTDISAM].ToString().Trim());
                dOrderInfo.Add(ORD_ORFRTAMT, ds.Rows[0][ORD_ORFRTAMT] == null ? "" : ds.Rows[0][ORD_ORFRTAMT].ToString().Trim());
                dOrderInfo.Add(ORD_ORMISCAMT, ds.Rows[0][ORD_ORMISCAMT] == null ? "" : ds.Rows[0][ORD_ORMISCAMT].ToString().Trim());
            }

            return dOrderInfo;
        }

        #region 945 
        /// <summary>
        /// Writes the first document into xmlDocument: one line record per lot- or serial-bearing
        /// line, with QUANTITY and QTYFULFI at 0 and update-if-exists set, followed by a header
        /// record. Both item dictionaries are checked against Lots and Serials. Any mismatch sets
        /// lotsMatch or serialsMatch to false and appends the item number to the matching string.
        /// Flags set on ItemsWithSeq entries are stored back by key, so later builders can read
        /// them.
        /// </summary>
        private void BuildAsn945XmlRemoveLot(XmlDocument xmlDocument, Dictionary<string, ItemInfo> Items,
                                                Dictionary<string, ItemInfo> ItemsWithSeq,
                                                Dictionary<string,LotInfo> Lots, OrderHeader order,
                                                Dictionary<string, string> dOrderInfo,
                                                ref bool lotsMatch, ref string lotsDontMatch, 
                                                Dictionary<string,SerialInfo> Serials,
                                                ref bool serialsMatch, ref string serialsDontMatch)
        {
            string sModuleName = "BuildAsn945XmlRemoveLot()";
            LogMethodStarted(_sCLASS_NAME, sModuleName);

            // Fragment conformance keeps the writer from emitting an XML declaration. The buffered
            // stream is loaded into xmlDocument once every element is closed.
            MemoryStream xmlStream = new MemoryStream();
            XmlWriter xmlWriterLot;
            XmlWriterSettings XmlWriterSettings = new XmlWriterSettings();
            XmlWriterSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlWriterLot = XmlWriter.Create(xmlStream, XmlWriterSettings);

            // The root and transaction-type elements opened here stay open until the two
            // WriteEndElement calls near the end. The items wrapper below closes after both item
            // loops.
            xmlWriterLot.WriteStartElement(XML_ECONNECT);
            // With two strings, this overload takes a local name and a namespace URI. The
            // attribute is left open and is closed implicitly when the next element starts.
            xmlWriterLot.WriteStartAttribute(XML_ECONNECT_ATTRIBUTE, XML_ECONNECT_ATTRIBUTE_VALUE);
            xmlWriterLot.WriteStartElement(XML_ECONNECT_SOP_TRANSACTION_TYPE);
            // This only switches the Configuration setting on when the class flag is set. It
            // writes nothing into the XML and never turns the setting back off.
            if (_bReuseBaseTransaction)
            {
                Configuration.ReuseBaseTransaction = true;
            }

           
            xmlWriterLot.WriteStartElement(XML_ECONNECT_taSopLineIvcInsert_Items);
           
            foreach (KeyValuePair<string, ItemInfo> Item in Items)
            {
                ItemInfo i = Item.Value;

                decimal totalLotsQty = 0;
                decimal totalSerialsQty = 0;
                // ShippedQuantity must parse as an invariant-culture number; otherwise
                // Convert.ToDecimal throws FormatException.
                decimal orderQty =Convert.ToDecimal(i.ShippedQuantity, CultureInfo.InvariantCulture);
                string lnitmSeq = i.LNITMSEQ;
                string itemNumber = i.ItemNumber;

                // Lots are matched by the item-number prefix of their key, so every sequence of an
                // item adds to one total. Example: keys "942:1" with 3 and "942:2" with 2 give
                // totalLotsQty 5 for item 942.
                foreach (KeyValuePair<string, LotInfo> l in Lots)
                {
                    LotInfo o = l.Value;
                    // Keys must contain a colon. Without one, IndexOf returns -1 and Substring
                    // throws ArgumentOutOfRangeException.
                    string keyItemNumber = l.Key.Substring(0, l.Key.IndexOf(':'));
                    if (keyItemNumber == itemNumber)
                    {
                        LogTrace("KVP Key: " + l.Key + ", LNITMSEQ " + lnitmSeq + ", qty: " + o.Quantity+", shipped qty:"+orderQty.ToString());
                        totalLotsQty += Convert.ToDecimal(o.Quantity, CultureInfo.InvariantCulture);
                        i.hasLot = true; //set to true for all items + seq number, e.g. 942 + 1, 942 + 2.
                    }
                }

                // Each serial entry whose key prefix matches counts as one unit, so the serial
                // total is a count, not a sum of quantities.
                foreach (KeyValuePair<string, SerialInfo> l in Serials)
                {
                    string keyItemNumber = l.Key.Substring(0, l.Key.IndexOf(':'));//find all items + seq number, e.g. 942 + 1, 942 + 2.
                    if (keyItemNumber == itemNumber)
                    {
                        totalSerialsQty++;
                        i.hasSerial = true; //set to true for all items + seq number, e.g. 942 + 1, 942 + 2.
                    }
                }

                // A line is written when lots were matched, or when the tracking option is "2"
                // even if no serials were found for it.
                if (i.hasLot || i.ItemTrackOp == "2") //has lot
                {
                    if (i.hasLot)//has Lot
                    {
                        LogTrace("item: " + i.ItemNumber + ", lot qty:" + totalLotsQty + ", ship qty: " + orderQty.ToString());
                        // Decimal comparison ignores scale, so a lot total of "5.00" matches a
                        // shipped quantity of "5".
                        if (totalLotsQty != orderQty)
                        {
                            lotsMatch = false;
                            // Entries accumulate as "942, 943, " with a trailing separator.
                            // Because the string is passed by ref, earlier contents from the
                            // caller are kept.
                            lotsDontMatch += i.ItemNumber + ", ";
                        }
                    }
                    if (i.ItemTrackOp == "2")//has serial
                    {
                        LogTrace("item: " + i.ItemNumber + ", serial qty:" + totalSerialsQty + ", ship qty: " + orderQty.ToString());
                        if (totalSerialsQty != orderQty)
                        {
                            serialsMatch = false;
                            serialsDontMatch += i.ItemNumber + ", ";
                        }
                    }

                    //write items that have lot

                    xmlWriterLot.WriteStartElement(XML_ECONNECT_taSopLineIvcInsert);
                    WriteXmlElement(xmlWriterLot, "SOPTYPE", order.SOPType);
                    WriteXmlElement(xmlWriterLot, "DOCID", dOrderInfo["DOCID"]);
                    WriteXmlElement(xmlWriterLot, "SOPNUMBE", order.OrderNumber);
                    WriteXmlElement(xmlWriterLot, "CUSTNMBR", dOrderInfo["CUSTNMBR"]);
                    WriteXmlElement(xmlWriterLot, ORD_DOCDATE, dOrderInfo[ORD_DOCDATE]);
                    // Zero quantities with TOTALQTY at the ordered amount reset the line. Lot
                    // auto-allocation is switched off here; the second document's line records
                    // switch it on for lines with lots.
                    WriteXmlElement(xmlWriterLot, QUANTITY, "0");
                    WriteXmlElement(xmlWriterLot, QTYFULFI, "0");
                    WriteXmlElement(xmlWriterLot, TOTALQTY, i.OrderedQuantity);
                    WriteXmlElement(xmlWriterLot, ITEMNMBR, i.ItemNumber);
                    WriteXmlElement(xmlWriterLot, LNITMSEQ, i.LNITMSEQ);
                    WriteXmlElement(xmlWriterLot, UPDATE_IF_EXISTS, "1");

                    WriteXmlElement(xmlWriterLot, LOT_AUTOALLOCATELOT, "0");

                    WriteXmlElement(xmlWriterLot, USRDEFND5, "TC_Lot");
                    xmlWriterLot.WriteEndElement();
                }

            }


            //write items with seq number
            var matchedItemsInLotsAndShipments = from sl in ItemsWithSeq.Values.AsEnumerable()
                                                 group sl by sl.ItemNumber into g
                                                 select new { itemnumber = g.Key, shipQty = g.Sum(s => decimal.Parse(s.ShippedQuantity, CultureInfo.InvariantCulture)) };

            // The grouping sums shipped quantity per item across its sequences. Example: "942:1"
            // shipped 3 and "942:2" shipped 2 give shipQty 5. GroupBy reads all of ItemsWithSeq on
            // the first iteration, so the write-backs inside this loop do not disturb it.
            foreach (var lot in matchedItemsInLotsAndShipments)
            {
                decimal totalLotsQty = 0;
                decimal totalSerialsQty = 0;
                foreach (KeyValuePair<string, LotInfo> l in Lots)
                {
                    LotInfo o = l.Value;
                    string keyItemNumber = l.Key.Substring(0, l.Key.IndexOf(':'));
                    if (keyItemNumber == lot.itemnumber)
                    {
                        LogTrace("KVP Key: " + l.Key + ", LNITMSEQ " + l.Value.LNITMSEQ + ", qty: " + o.Quantity);
                        totalLotsQty += Convert.ToDecimal(o.Quantity, CultureInfo.InvariantCulture);
                        // The rebuilt "item:seq" key must use the same form as the ItemsWithSeq
                        // keys, or the lookup below misses.
                        string newItemNumberKey = lot.itemnumber + ":" + l.Value.LNITMSEQ;//find all items + seq number, e.g. 942 + 1, 942 + 2.
                        ItemInfo sItemInfo;
                        // When the "item:seq" key is absent, TryGetValue sets sItemInfo to the
                        // type's default. If ItemInfo is a class, that is null and the next line
                        // throws.
                        ItemsWithSeq.TryGetValue(newItemNumberKey, out sItemInfo);
                        sItemInfo.hasLot = true; //set to true for all items + seq number, e.g. 942 + 1, 942 + 2.
                        // Writing the entry back by key makes the flag stick whether ItemInfo is a
                        // class or a struct. If ItemInfo is a struct and the key was absent, this
                        // adds a default entry instead.
                        ItemsWithSeq[newItemNumberKey] = sItemInfo;
                    }
                   
                }

                // The lot total is checked only when some lot matched the item, so an item with no
                // lots never marks a lot mismatch here.
                if (totalLotsQty > 0)
                {
                    LogTrace("item: " + lot.itemnumber + ", lot qty:" + totalLotsQty + ", ship qty: " + lot.shipQty);
                    if (totalLotsQty != lot.shipQty)
                    {
                        lotsMatch = false;
                        lotsDontMatch += lot.itemnumber + ", ";
                    }
                }

                foreach (KeyValuePair<string, SerialInfo> l in Serials)
                {
                    string keyItemNumber = l.Key.Substring(0, l.Key.IndexOf(':'));
                    if (keyItemNumber == lot.itemnumber)
                    {
                        totalSerialsQty++;
                        string newItemNumberKey = lot.itemnumber + ":" + l.Value.LNITMSEQ;//find all items + seq number, e.g. 942 + 1, 942 + 2.
                        ItemInfo sItemInfo;
                        ItemsWithSeq.TryGetValue(newItemNumberKey, out sItemInfo);
                        sItemInfo.hasSerial = true; //set to true for all items + seq number, e.g. 942 + 1, 942 + 2.
                        ItemsWithSeq[newItemNumberKey] = sItemInfo;
                    }

                }

                // Likewise, serial counts are compared only when at least one serial matched.
                // Example: two serials against shipQty 3 flag the item.
                if (totalSerialsQty > 0)
                {
                    LogTrace("item: " + lot.itemnumber + ", serial qty:" + totalSerialsQty + ", ship qty: " + lot.shipQty);
                    if (totalSerialsQty != lot.shipQty)
                    {
                        serialsMatch = false;
                        serialsDontMatch += lot.itemnumber + ", ";
                    }
                }

            }//for each item in summed items

            //update items

            foreach (KeyValuePair<string, ItemInfo> Item in ItemsWithSeq)
            {
                ItemInfo sItemDetail = Item.Value;


                // Only entries flagged in the loops above get a zero-quantity record. Unflagged
                // sequence lines are left to the second document.
                if (sItemDetail.hasLot || sItemDetail.hasSerial)  //send items that have lots or serial numbers.
                {
                    xmlWriterLot.WriteStartElement(XML_ECONNECT_taSopLineIvcInsert);
                    WriteXmlElement(xmlWriterLot, "SOPTYPE", order.SOPType);
                    WriteXmlElement(xmlWriterLot, "DOCID", dOrderInfo["DOCID"]);
                    WriteXmlElement(xmlWriterLot, "SOPNUMBE", order.OrderNumber);
                    WriteXmlElement(xmlWriterLot, "CUSTNMBR", dOrderInfo["CUSTNMBR"]);
                    WriteXmlElement(xmlWriterLot, ORD_DOCDATE, dOrderInfo[ORD_DOCDATE]);
                    WriteXmlElement(xmlWriterLot, QUANTITY, "0");
                    WriteXmlElement(xmlWriterLot, QTYFULFI, "0");
                    WriteXmlElement(xmlWriterLot, TOTALQTY, sItemDetail.OrderedQuantity);
                    WriteXmlElement(xmlWriterLot, ITEMNMBR, sItemDetail.ItemNumber);
                    WriteXmlElement(xmlWriterLot, LNITMSEQ, sItemDetail.LNITMSEQ);
                    WriteXmlElement(xmlWriterLot, UPDATE_IF_EXISTS, "1");

                    WriteXmlElement(xmlWriterLot, LOT_AUTOALLOCATELOT, "0");

                    WriteXmlElement(xmlWriterLot, USRDEFND5, "TC_Lot");
                    xmlWriterLot.WriteEndElement();
                }


               
            }//for each item that already has lot or serial

            // Closes the line items wrapper. The header record that follows sits inside the
            // transaction-type element.
            xmlWriterLot.WriteEndElement();

            //write back store on order header
            xmlWriterLot.WriteStartElement(XML_ECONNECT_taSopHdrIvcInsert);
            WriteXmlElement(xmlWriterLot, "SOPNUMBE", order.OrderNumber);
            // An order without its own batch number falls back to the class-level BACHNUMB value.
            WriteXmlElement(xmlWriterLot, "BACHNUMB", string.IsNullOrEmpty(order.BatchNum) ? BACHNUMB : order.BatchNum);
            WriteXmlElement(xmlWriterLot, ORD_DOCDATE, dOrderInfo[ORD_DOCDATE]);
            WriteXmlElement(xmlWriterLot, "DOCID", dOrderInfo["DOCID"]);
            WriteXmlElement(xmlWriterLot, "SOPTYPE", order.SOPType);

            // UPDATE_EXISTING set to "1" makes this header an update of the existing order rather
            // than a new one.
            WriteXmlElement(xmlWriterLot, UPDATE_EXISTING, "1");
            WriteXmlElement(xmlWriterLot, "CUSTNMBR", dOrderInfo["CUSTNMBR"]);
            WriteXmlElement(xmlWriterLot, USRDEFND5, "TC_Lot");
            xmlWriterLot.WriteEndElement();

            // These close the transaction-type element and then the root, matching the two
            // elements opened at the start.
            xmlWriterLot.WriteEndElement();
            xmlWriterLot.WriteEndElement();
            xmlWriterLot.Flush();

            // The stream has to be rewound before Load. Reading from the end would find no root
            // element and throw XmlException.
            xmlStream.Position = 0;
            xmlDocument.Load(xmlStream);
        }

        


        /// <summary>
        /// Appends one taSopLotAuto record per lot to a writer the caller already has open inside
        /// the transaction element. The caller owns the writer and closes the outer elements.
        /// </summary>
        private void BuildAsn945LotXml(XmlWriter xmlWriterLot,  Dictionary<string, LotInfo> Lots, OrderHeader order, Dictionary<string, string> dOrderInfo)
        {
           
            string sModuleName = "BuildAsn945XmlLot()";
            LogMethodStarted(_sCLASS_NAME, sModuleName);
            // With no lots, nothing is written, not even an empty wrapper element.
            if (Lots.Count > 0)
            {
                xmlWriterLot.WriteStartElement(XML_ECONNECT_taSopLotAuto_Items);
                LogTrace("1");
                // Add the lot numbers we need to link
                foreach (KeyValuePair<string, LotInfo> Lot in Lots)
                {
                    LotInfo l = Lot.Value;
                    xmlWriterLot.WriteStartElement(XML_ECONNECT_taSopLotAuto);
                    WriteXmlElement(xmlWriterLot, "SOPTYPE", order.SOPType);
                    WriteXmlElement(xmlWriterLot, "DOCID", dOrderInfo["DOCID"]);
                    WriteXmlElement(xmlWriterLot, "SOPNUMBE", order.OrderNumber);
                    WriteXmlElement(xmlWriterLot, "CUSTNMBR", dOrderInfo["CUSTNMBR"]);
                    WriteXmlElement(xmlWriterLot, LNITMSEQ, l.LNITMSEQ);
                    WriteXmlElement(xmlWriterLot, ITEMNMBR, l.ItemNumber);
                    WriteXmlElement(xmlWriterLot, "LOTNUMBR", l.LotNumber);
                    WriteXmlElement(xmlWriterLot, QUANTITY, l.Quantity);
                    WriteXmlElement(xmlWriterLot, LOT_EXPNDATE, l.EXPNDATE);
                    // A blank AutoCreateLot value defaults to "1".
                    WriteXmlElement(xmlWriterLot, LOT_AUTOCREATELOT, string.IsNullOrWhiteSpace(l.AutoCreateLot) ? "1" : l.AutoCreateLot);
                    // The location element is included only when a location is given.
                    if (!string.IsNullOrWhiteSpace(l.LocnCode))
                    {
                        WriteXmlElement(xmlWriterLot, "LOCNCODE", l.LocnCode);
                    }
                    xmlWriterLot.WriteEndElement();
                }
                xmlWriterLot.WriteEndElement();
            }
        }


        /// <summary>
        /// Appends one taSopSerial record per serial to the caller's open writer. Like the lot
        /// builder, it writes nothing at all when Serials is empty.
        /// </summary>
        private void BuildAsn945SerialXml(XmlWriter xmlWriterSerial, Dictionary<string, SerialInfo> Serials, OrderHeader order, Dictionary<string, string> dOrderInfo)
        {

            string sModuleName = "BuildAsn945SerialXml()";
            LogMethodStarted(_sCLASS_NAME, sModuleName);
            if (Serials.Count > 0)
            {
                xmlWriterSerial.WriteStartElement(XML_ECONNECT_taSopSerial_Items);
                // Add the serial numbers we need to link
                foreach (KeyValuePair<string, SerialInfo> Serial in Serials)
                {
                    SerialInfo s = Serial.Value;
                    xmlWriterSerial.WriteStartElement(XML_ECONNECT_taSopSerial);
                    
                    WriteXmlElement(xmlWriterSerial, "SOPTYPE", order.SOPType);
                    WriteXmlElement(xmlWriterSerial, "DOCID", dOrderInfo["DOCID"]);
                    WriteXmlElement(xmlWriterSerial, "SOPNUMBE", order.OrderNumber);
                    WriteXmlElement(xmlWriterSerial, LNITMSEQ, s.LNITMSEQ);
                    WriteXmlElement(xmlWriterSerial, ITEMNMBR, s.ItemNumber);
                    WriteXmlElement(xmlWriterSerial, SERIAL_SERIALNUMBER, s.SerialNumber);
                    // Unlike the lot records, the location is written for every serial, whatever
                    // its value.
                    WriteXmlElement(xmlWriterSerial, "LOCNCODE", s.LocnCode);
                    xmlWriterSerial.WriteEndElement();
                }
                xmlWriterSerial.WriteEndElement();
            }
        }

        /// <summary>
        /// Builds both documents for one shipment. The order info is fetched once and shared. The
        /// first document comes from BuildAsn945XmlRemoveLot, and the second is written here into
        /// xmlDocumentLot with lot and serial records, line inserts, header and tracking numbers.
        /// The ref flags and strings come back with the lot and serial check results.
        /// </summary>
        private void Build945Xml(XmlElement xmlOrder, XmlDocument xmlDocument,XmlDocument xmlDocumentLot, Dictionary<string, ItemInfo> Items, Dictionary<string,ItemInfo> ItemsWithSeq, Dictionary<string,LotInfo> Lots, OrderHeader order,
                                                        ref bool lotsMatch, ref string lotsDontMatch,
                                                        Dictionary<string, SerialInfo> Serials, ref bool serialsMatch, ref string serialsDontMatch,string sOvershipTrigger)
        {
            Dictionary<string, string> dOrderInfo = GetOrderInfo(order.OrderNumber);

            // This must come before BuildSopLineItems, since it sets the hasLot and hasSerial
            // flags that decide the lot and serial auto-allocation elements.
            BuildAsn945XmlRemoveLot(xmlDocument, Items, ItemsWithSeq, Lots, order, dOrderInfo, ref lotsMatch,ref lotsDontMatch,Serials,ref serialsMatch,ref serialsDontMatch);

            MemoryStream xmlStream = new MemoryStream();
            XmlWriter xmlWriterLot;
            XmlWriterSettings XmlWriterSettings = new XmlWriterSettings();
            XmlWriterSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlWriterLot = XmlWriter.Create(xmlStream, XmlWriterSettings);

            xmlWriterLot.WriteStartElement(XML_ECONNECT);
            xmlWriterLot.WriteStartAttribute(XML_ECONNECT_ATTRIBUTE, XML_ECONNECT_ATTRIBUTE_VALUE);
            xmlWriterLot.WriteStartElement(XML_ECONNECT_SOP_TRANSACTION_TYPE);
            if(_bReuseBaseTransaction)
            {
                Configuration.ReuseBaseTransaction = true;
            }

            // Lot and serial records come first inside the transaction element, ahead of the line
            // items wrapper.
            BuildAsn945LotXml(xmlWriterLot, Lots, order, dOrderInfo);
            BuildAsn945SerialXml(xmlWriterLot, Serials, order, dOrderInfo);

            // One items wrapper holds line records from both dictionaries; it is closed right
            // after the second BuildSopLineItems call.
            xmlWriterLot.WriteStartElement(XML_ECONNECT_taSopLineIvcInsert_Items);//items that don't have seq number, e.g. 942.
            LogTrace("Generate Item without seq number xml for eConect");
            BuildSopLineItems(xmlWriterLot, Items, order, dOrderInfo, sOvershipTrigger);
          
    
            LogTrace("Generate Item with seq number xml for eConect");
            BuildSopLineItems(xmlWriterLot, ItemsWithSeq, order, dOrderInfo, sOvershipTrigger);
           
            xmlWriterLot.WriteEndElement();
            //write back store, rtv on order header

            BuildSopHeader(xmlWriterLot, order, dOrderInfo,xmlDocument);

            //build sop tracking number
            BuildSopTrackingNumber(xmlWriterLot, xmlOrder, order, dOrderInfo, xmlDocument);

            // These close the transaction-type element and the root opened at the top of this
            // method.
            xmlWriterLot.WriteEndElement();
            xmlWriterLot.WriteEndElement();
            xmlWriterLot.Flush();
            // Rewinding is needed before Load, as in the first document.
            xmlStream.Position = 0;
            xmlDocumentLot.Load(xmlStream);
        }

        /// <summary>
        /// Writes one line-insert record per item not marked IgnoredItem. Quantities are derived
        /// from the item's ordered, cancelled and back-order fields. A nonzero exchange rate on the
        /// order triggers a per-line database lookup for prices and unit of measure.
        /// </summary>
        private void BuildSopLineItems(XmlWriter xmlWriterLot,Dictionary<string, ItemInfo> Items, OrderHeader order, Dictionary<string,string> dOrderInfo, string sOvershipTrigger)
        {
            string sModuleName = "BuildSopLineItems()";
            LogMethodStarted(_sCLASS_NAME, sModuleName);

            foreach (KeyValuePair<string, ItemInfo> Item in Items)
            {
                ItemInfo sItemDetail = Item.Value;

               
                //QTYFULFILL = ineligible, don't insert this Item
                if (!sItemDetail.IgnoredItem)
                {
                    xmlWriterLot.WriteStartElement(XML_ECONNECT_taSopLineIvcInsert);
                    WriteXmlElement(xmlWriterLot, "SOPTYPE", order.SOPType);
                    WriteXmlElement(xmlWriterLot, "DOCID", dOrderInfo["DOCID"]);
                    WriteXmlElement(xmlWriterLot, "SOPNUMBE", order.OrderNumber);
                    WriteXmlElement(xmlWriterLot, "CUSTNMBR", dOrderInfo["CUSTNMBR"]);
                    WriteXmlElement(xmlWriterLot, ORD_DOCDATE, dOrderInfo[ORD_DOCDATE]);
                    LogTrace(string.Format("OverrridInoviceQtyWithQtyfulfi:{0}",
                        order.OverrridInoviceQtyWithQtyfulfi));
                    // Any value other than "1" takes the derived-quantity path. "1" takes QTYFULFI
                    // from TotalShipQty instead.
                    if (order.OverrridInoviceQtyWithQtyfulfi!="1")
                    {
                        LogTrace(string.Format("Item:{0} OrderQty:{1} QTYCANCE:{2} BackOrderQTY:{3} RemainingQty:{4} PreBackOrderQty:{5}",
                        sItemDetail.ItemNumber,
                        sItemDetail.OrderedQuantity,
                        sItemDetail.QTYCANCE,
                        string.IsNullOrEmpty(sItemDetail.BackOrderQty) ? string.Empty : sItemDetail.BackOrderQty,
                        sItemDetail.RemainingQty,
                        string.IsNullOrEmpty(sItemDetail.PreBackOrderQty) ? 
                            string.Empty : sItemDetail.PreBackOrderQty));
                        string sQUANTITY = Convert.ToString(Convert.ToDouble(sItemDetail.OrderedQuantity, CultureInfo.InvariantCulture) - Convert.ToDouble(sItemDetail.QTYCANCE, CultureInfo.InvariantCulture) - Convert.ToDouble(sItemDetail.BackOrderQty, CultureInfo.InvariantCulture)- Convert.ToDouble(sItemDetail.PreBackOrderQty, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        // QTYFULFI also subtracts the remaining quantity. Example: with the
                        // figures above and a remaining quantity of 3, QUANTITY is 7 and QTYFULFI
                        // is "4".
                        string sQTYFULFI = Convert.ToString(Convert.ToDouble(sItemDetail.OrderedQuantity, CultureInfo.InvariantCulture) - Convert.ToDouble(sItemDetail.QTYCANCE, CultureInfo.InvariantCulture) - Convert.ToDouble(sItemDetail.BackOrderQty, CultureInfo.InvariantCulture) - Convert.ToDouble(sItemDetail.PreBackOrderQty, CultureInfo.InvariantCulture) - Convert.ToDouble(sItemDetail.RemainingQty, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

                        WriteXmlElement(xmlWriterLot, QUANTITY, sQUANTITY);

                        // An overshipped item uses the shortage option only when the trigger
                        // equals OVERSHIP_OVERRIDE. Other items fall through to the computed
                        // fulfilled quantity.
                        if (sItemDetail.ItemOvership && sOvershipTrigger == OVERSHIP_OVERRIDE)
                        {
                            WriteXmlElement(xmlWriterLot, QTY_SHRT_OPT, sItemDetail.QtyShrtOpt);

                            // For any other shortage option, QTYFULFI, QTYCANCE and TOTALQTY are
                            // left out of the record entirely.
                            if (sItemDetail.QtyShrtOpt == OVERRIDE_SHORTAGE)
                            {
                                WriteXmlElement(xmlWriterLot, QTYFULFI, sQUANTITY);
                                WriteXmlElement(xmlWriterLot, QTYCANCE, sItemDetail.QTYCANCE);
                                WriteXmlElement(xmlWriterLot, TOTALQTY, sItemDetail.OrderedQuantity);//default to ordered qty
                            }
                        }
                        else
                        {
                            WriteXmlElement(xmlWriterLot, QTYFULFI, sQTYFULFI);
                            WriteXmlElement(xmlWriterLot, QTYCANCE, sItemDetail.QTYCANCE);
                            WriteXmlElement(xmlWriterLot, TOTALQTY, sItemDetail.OrderedQuantity);//default to ordered qty
                        }
                    }
                    else
                    {
                        LogTrace(string.Format("Item:{0} OrderQty:{1} QTYCANCE:{2} TotalShipQty:{3} ",
                        sItemDetail.ItemNumber,
                        sItemDetail.OrderedQuantity,
                        sItemDetail.QTYCANCE,
                        sItemDetail.TotalShipQty
                       ));
                        string sQUANTITY = Convert.ToString(Convert.ToDouble(sItemDetail.OrderedQuantity, CultureInfo.InvariantCulture) - Convert.ToDouble(sItemDetail.QTYCANCE, CultureInfo.InvariantCulture) - Convert.ToDouble(sItemDetail.BackOrderQty, CultureInfo.InvariantCulture) - Convert.ToDouble(sItemDetail.PreBackOrderQty, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        // Parsing and re-formatting normalizes the text. Example: "5.000" becomes
                        // "5".
                        string sQTYFULFI = Convert.ToString(Convert.ToDouble(sItemDetail.TotalShipQty, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        WriteXmlElement(xmlWriterLot, QUANTITY, sQUANTITY);
                        // On this path the overship handling does not depend on sOvershipTrigger.
                        if (sItemDetail.ItemOvership)
                        {
                            WriteXmlElement(xmlWriterLot, QTY_SHRT_OPT, sItemDetail.QtyShrtOpt);

                            if (sItemDetail.QtyShrtOpt == OVERRIDE_SHORTAGE)
                            {
                                WriteXmlElement(xmlWriterLot, QTYFULFI, sQUANTITY);
                                WriteXmlElement(xmlWriterLot, QTYCANCE, sItemDetail.QTYCANCE);
                                WriteXmlElement(xmlWriterLot, TOTALQTY, sItemDetail.OrderedQuantity);//default to ordered qty
                            }
                        }
                        else
                        {
                            WriteXmlElement(xmlWriterLot, QTYFULFI, sQTYFULFI);
                            WriteXmlElement(xmlWriterLot, QTYCANCE, sItemDetail.QTYCANCE);
                            WriteXmlElement(xmlWriterLot, TOTALQTY, sItemDetail.OrderedQuantity);//default to ordered qty
                        }
                    }
                    WriteXmlElement(xmlWriterLot, ITEMNMBR, sItemDetail.ItemNumber);
                    WriteXmlElement(xmlWriterLot, LNITMSEQ, sItemDetail.LNITMSEQ);
                    // A null ship date is only logged, and the element is omitted.
                    if (sItemDetail.ACTLSHIP == null)
                    {
                        _LogMgr.LogMessage("sItemDetail.ACTLSHIP is null!");
                    }
                    else
                    {

                        WriteXmlElement(xmlWriterLot, ACTLSHIP, sItemDetail.ACTLSHIP);
                        _LogMgr.LogMessage("sItemDetail.ACTLSHIP:" + sItemDetail.ACTLSHIP);
                    }
                    WriteXmlElement(xmlWriterLot, UPDATE_IF_EXISTS, "1");
                    // Lot auto-allocation is requested only for lines flagged during the first
                    // pass.
                    if (sItemDetail.hasLot)
                    {
                        WriteXmlElement(xmlWriterLot, LOT_AUTOALLOCATELOT, "1");
                    }

                    // LOT_ALLOCATE is set to "1" on every line, with or without lots.
                    WriteXmlElement(xmlWriterLot, LOT_ALLOCATE, "1");
                    if (!string.IsNullOrEmpty(sItemDetail.UsrDefnd1))
                    {
                        WriteXmlElement(xmlWriterLot, USRDEFND1, sItemDetail.UsrDefnd1);
                    }
                    if (!string.IsNullOrEmpty(sItemDetail.UsrDefnd2))
                    {
                        WriteXmlElement(xmlWriterLot, USRDEFND2, sItemDetail.UsrDefnd2);
                    }
                    if (!string.IsNullOrEmpty(sItemDetail.UsrDefnd3))
                    {
                        WriteXmlElement(xmlWriterLot, USRDEFND3, sItemDetail.UsrDefnd3);
                    }
                    if (!string.IsNullOrEmpty(sItemDetail.UsrDefnd4))
                    {
                        WriteXmlElement(xmlWriterLot, USRDEFND4, sItemDetail.UsrDefnd4);
                    }
                   
                    // USRDEFND5 is always "TC_Lot". User-defined fields 1–4 are written only when
                    // non-empty.
                    WriteXmlElement(xmlWriterLot, USRDEFND5, "TC_Lot");
                    //if item tracked by serial
                    if (sItemDetail.ItemTrackOp == "2" && sItemDetail.hasSerial)
                    {
                        // Serial auto-allocation needs both tracking option "2" and serials
                        // matched in the first pass.
                        WriteXmlElement(xmlWriterLot, SERIAL_AUTOALLOCATESERIAL, "1");
                    }

                    //SalesOrder transaction in eConnect doesn't have ORUNTPRC tag for back order items.
                    //Retrieve unit price from DB, and build xmlString manually for these types of SO item.
                    
                    
                    if (decimal.Parse(dOrderInfo[ORD_XCHGRATE]) != 0)
                    {
                        
                        // This runs only when the order's exchange rate is nonzero. That rate is
                        // parsed with decimal.Parse in the current culture, so an empty value
                        // throws. The lookup is made once per line, and the result must have at
                        // least one row, because the first row is read without a check.
                        DataTable dtItemsDetailBySO = GetUnitPriceFromSO(order.OrderNumber, sItemDetail.ItemNumber,sItemDetail.LNITMSEQ);
                        WriteXmlElement(xmlWriterLot, UNITPRCE, dtItemsDetailBySO.Rows[0]["ORUNTPRC"].ToString());
                        WriteXmlElement(xmlWriterLot, XTNDPRCE, dtItemsDetailBySO.Rows[0]["OXTNDPRC"].ToString());
                        WriteXmlElement(xmlWriterLot, UOFM, dtItemsDetailBySO.Rows[0][UOFM].ToString());
                        WriteXmlElement(xmlWriterLot, CURNCYID, dOrderInfo[CURNCYID]);
                    }
                    else
                    {
                        // At a zero exchange rate, no price is sent, and only the item's own unit
                        // of measure is written.
                        WriteXmlElement(xmlWriterLot, UOFM, sItemDetail.UOM);
                    }
                    
                    xmlWriterLot.WriteEndElement();
                }
            }
           
       }


        /// <summary>
        /// Writes the order header record followed by a taSopUserDefined record into the caller's
        /// open transaction element. Amount fields depend on the exchange rate from dOrderInfo, and
        /// user-defined fields on which order values are non-empty.
        /// </summary>
        private void BuildSopHeader(XmlWriter xmlWriterLot, OrderHeader order, Dictionary<string, string> dOrderInfo, XmlDocument xmlDocument)
        {
            string sModuleName = "BuildSopHeader()";
            LogMethodStarted(_sCLASS_NAME, sModuleName);

            xmlWriterLot.WriteStartElement(XML_ECONNECT_taSopHdrIvcInsert);
            WriteXmlElement(xmlWriterLot, "SOPNUMBE", order.OrderNumber);
            WriteXmlElement(xmlWriterLot, "BACHNUMB", string.IsNullOrEmpty(order.BatchNum) ? BACHNUMB : order.BatchNum);
            WriteXmlElement(xmlWriterLot, ORD_DOCDATE, dOrderInfo[ORD_DOCDATE]);
            WriteXmlElement(xmlWriterLot, "DOCID", dOrderInfo["DOCID"]);
            WriteXmlElement(xmlWriterLot, "SOPTYPE", order.SOPType);
            WriteXmlElement(xmlWriterLot, "CUSTNMBR", dOrderInfo["CUSTNMBR"]);
            // A nonzero rate sends trade discount, freight and miscellaneous amounts. At zero,
            // only freight supplied on the order is sent.
            if (decimal.Parse(dOrderInfo[ORD_XCHGRATE]) != 0)
            {
                WriteXmlElement(xmlWriterLot, "TRDISAMT", dOrderInfo[ORD_ORTDISAM]);
                // Freight on the incoming order takes precedence over the freight amount stored
                // with the order in GP.
                if (!string.IsNullOrEmpty(order.Freight))
                {
                    WriteXmlElement(xmlWriterLot, FREIGHT, order.Freight);
                }
                else
                {
                    WriteXmlElement(xmlWriterLot, FREIGHT, dOrderInfo[ORD_ORFRTAMT]);
                }
                
                WriteXmlElement(xmlWriterLot, "MISCAMNT", dOrderInfo[ORD_ORMISCAMT]);
            }
            else
            {
                if (!string.IsNullOrEmpty(order.Freight))
                {
                    WriteXmlElement(xmlWriterLot, FREIGHT, order.Freight);
                }
            }
            // UPDATE_EXISTING set to "1" again updates the existing header rather than creating
            // one.
            WriteXmlElement(xmlWriterLot, UPDATE_EXISTING, "1");
            if (!string.IsNullOrEmpty(order.UsrDefnd1))
            {
                WriteXmlElement(xmlWriterLot, USRDEFND1, order.UsrDefnd1);
            }
            if (!string.IsNullOrEmpty(order.UsrDefnd2))
            {
                WriteXmlElement(xmlWriterLot, USRDEFND2, order.UsrDefnd2);
            }
            if (!string.IsNullOrEmpty(order.UsrDefnd3))
            {
                WriteXmlElement(xmlWriterLot, USRDEFND3, order.UsrDefnd3);
            }
            if (!string.IsNullOrEmpty(order.UsrDefnd4))
            {
                WriteXmlElement(xmlWriterLot, USRDEFND4, order.UsrDefnd4);
            }
            // The header always gets "TC_Lot" in USRDEFND5; the order's own fifth value goes only
            // to the user-defined record below.
            WriteXmlElement(xmlWriterLot, USRDEFND5, "TC_Lot");
            xmlWriterLot.WriteEndElement();

            // This record repeats the order's user-defined values under different element names
            // and adds a fifth. Each is written only when non-empty.
            xmlWriterLot.WriteStartElement("taSopUserDefined");
            WriteXmlElement(xmlWriterLot, "SOPTYPE", order.SOPType);
            WriteXmlElement(xmlWriterLot, "SOPNUMBE", order.OrderNumber);
            if (!string.IsNullOrEmpty(order.UsrDefnd1))
            {
                WriteXmlElement(xmlWriterLot, "USERDEF1", order.UsrDefnd1);
            }
            if (!string.IsNullOrEmpty(order.UsrDefnd2))
            {
                WriteXmlElement(xmlWriterLot, "USERDEF2", order.UsrDefnd2);
            }
            if (!string.IsNullOrEmpty(order.UsrDefnd3))
            {
                WriteXmlElement(xmlWriterLot, "USRDEF03", order.UsrDefnd3);
            }
            if (!string.IsNullOrEmpty(order.UsrDefnd4))
            {
                WriteXmlElement(xmlWriterLot, "USRDEF04", order.UsrDefnd4);
            }
            // This is the only place where order.UsrDefnd5 is written.
            if (!string.IsNullOrEmpty(order.UsrDefnd5))
            {
                WriteXmlElement(xmlWriterLot, "USRDEF05", order.UsrDefnd5);
            }
            xmlWriterLot.WriteEndElement();
        }
        #endregion

        
    }
}
