/*
 * Turns ship-notice request XML into item, lot and serial entries, and writes purchase-order XML
 * from stored-procedure results. Each ValidateInfoFor method walks one order layout: plain items,
 * items holding tares, packs, tares holding packs, or items with no packs. It checks item numbers
 * and tracking numbers against the validation DataSet and fills the caller's dictionaries, where
 * AddItemDictionary and AddLotDictionary sum quantities when a key repeats. Pack-based layouts
 * first stamp Line and LNITMSEQ nodes into each pack through AppendLineNode. POGenerate pairs
 * GetHeaderValue with WritePOHeader and GetLineValue with WritePOLine, and these share
 * _GPStoredProcedure with AppendLineNode.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Dynamics.GP.eConnect;
using Microsoft.Dynamics.GP.eConnect.Serialization;
using TCLog = Obdalia.Int.Pub.Log;
using System.Data;
using System.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using System.Collections.Generic;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPBasePlugin
    {
        /// <summary>
        /// Maps one item element to a WMISOLIN. LNITMSEQ is the row position times 16384, so row 1
        /// gives "16384" and row 3 gives "49152", which spaces lines by a fixed step. A row above
        /// 131071 pushes the product past the int range.
        /// </summary>
        private WMISOLIN GetWMISoLineInfoFromXml(XmlElement item, int row)
        {
            WMISOLIN wMISOLIN = new WMISOLIN
            {
                LNITMSEQ = (row * 16384).ToString(),
                INSTRS1 = GetElementValue(item, @"INSTRS1"),
                INSTRS2 = GetElementValue(item, @"INSTRS2"),
                INSTRS3 = GetElementValue(item, @"INSTRS3"),
                INSTRS4 = GetElementValue(item, @"INSTRS4"),
                INSTRS5 = GetElementValue(item, @"INSTRS5"),
                INSTRS6 = GetElementValue(item, @"INSTRS6"),
                INSTRS7 = GetElementValue(item, @"INSTRS7")
            };
            return wMISOLIN;
        }

        /// <summary>
        /// Copies the order-level instruction, shipping-rule, ship-to and reference fields into a
        /// WMISOHDR. Each value is looked up by the tag name written beside it.
        /// </summary>
        private WMISOHDR GetWMISoHeaderInfoFromXml(XmlElement order)
        {
            WMISOHDR wMISOHDR = new WMISOHDR
            {
                INSTRS1 = GetElementValue(order, @"INSTRS1"),
                INSTRS2 = GetElementValue(order, @"INSTRS2"),
                INSTRS3 = GetElementValue(order, @"INSTRS3"),
                INSTRS4 = GetElementValue(order, @"INSTRS4"),
                INSTRS5 = GetElementValue(order, @"INSTRS5"),
                INSTRS6 = GetElementValue(order, @"INSTRS6"),
                INSTRS7 = GetElementValue(order, @"INSTRS7"),
                RBI_Backorders_Allowed = GetElementValue(order, @"RBI_Backorders_Allowed"),
                RBI_Ship_Complete_Only = GetElementValue(order, @"RBI_Ship_Complete_Only"),
                RBI_Priority = GetElementValue(order, @"RBI_Priority"),
                RBI_Cancel_Date = GetElementValue(order, @"RBI_Cancel_Date"),
                RBI_DoNot_Ship_Before_Da = GetElementValue(order, @"RBI_DoNot_Ship_Before_Da"),
                RBI_Ship_Payment_Type = GetElementValue(order, @"RBI_Ship_Payment_Type"),
                RBI_Ship_Pay_Account_Num = GetElementValue(order, @"RBI_Ship_Pay_Account_Num"),
                ShipTo_1 = GetElementValue(order, @"ShipTo_1"),
                ShipTo_2 = GetElementValue(order, @"ShipTo_2"),
                ShipTo_3 = GetElementValue(order, @"ShipTo_3"),
                ShipTo_4 = GetElementValue(order, @"ShipTo_4"),
                ShipTo_5 = GetElementValue(order, @"ShipTo_5"),
                RBI_VENDOR_NUMBER = GetElementValue(order, @"RBI_VENDOR_NUMBER"),
                RBI_MERCHANDISE_TYPE = GetElementValue(order, @"RBI_MERCHANDISE_TYPE"),
                RBI_DEPARTMENT_NUMBER = GetElementValue(order, @"RBI_DEPARTMENT_NUMBER"),
                RBI_STORE_NUMBER = GetElementValue(order, @"RBI_STORE_NUMBER"),
                RBI_WAREHOUSE_CODE = GetElementValue(order, @"RBI_WAREHOUSE_CODE"),
                RBI_Label_Text = GetElementValue(order, @"RBI_Label_Text")
            };
            return wMISOHDR;
        }

        /// <summary>
        /// Handles the layout where items sit at the top level and each item carries tare elements
        /// that hold packs. For each item it records lots, checks the item number and adds the item
        /// under a position-based key. It then checks every pallet ID length and pack tracking
        /// number below that item.
        /// </summary>
        private void ValidateInfoForPalletStandardType(XmlElement xmlOrder, string sOrderNumber,
            Dictionary<string, ItemInfo> dicItems, Dictionary<string, LotInfo> dicLots, DataSet dsSOValidationInfo)
        {
            string sMethodName = "ValidateInfoForPalletStandardType()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            XmlNodeList xmllstItem = xmlOrder.GetElementsByTagName(XML_ITEM);
            string sTrackingNumber;
            int line = 0;
            // Neither counter changes in this method, so every item is stamped with pallet
            // sequence "0" and pack sequence "0".
            int packSeqNum = 0;
            int palletSeqNum = 0;
            foreach (XmlNode item in xmllstItem)
            {
                XmlElement xeItem = (XmlElement)item;
                ItemInfo itemObj = GetItemInfoFromXml(xeItem);

                itemObj.PackSeqNum = packSeqNum.ToString();
                itemObj.PalletSeqNum = palletSeqNum.ToString();
                itemObj.IgnoredItem = false;
                itemObj.ItemOvership = false;

                ProcessLot(xeItem, itemObj, dicLots); 

                ValidateItemInGP(itemObj.ItemNumber, dsSOValidationInfo);
                // Items are keyed by LNITMSEQ when it is present, otherwise by item number. Adding
                // the running index gives keys like "I:16384index:0" and "I:16384index:1", so
                // within one call two elements for the same line stay separate instead of being
                // summed.
                string itemKey = itemObj.LNITMSEQ.Trim() == "" ? itemObj.ItemNumber.Trim() : itemObj.LNITMSEQ.Trim();
                itemKey = string.Format("I:{0}index:{1}", itemKey, line);
                AddItemDictionary(dicItems, itemKey, itemObj);
                foreach (XmlNode tare in xeItem.GetElementsByTagName(XML_TARE))
                {                    
                    XmlElement xeTare = (XmlElement)tare;
                    string palletId = GetElementValue(xeTare, XML_PALLET);
                    // A trimmed ID of 26 characters throws and one of 25 passes. A null or empty
                    // ID skips the check.
                    if (!string.IsNullOrEmpty(palletId) && palletId.Trim().Length > 25)
                    {
                        throw new Exception("Pallet ID length should be less than 25!", new Exception("Pallet ID length should be less than 25!"));
                    }
                    foreach (XmlNode pack in xeTare.GetElementsByTagName(XML_PACK))
                    {
                        XmlElement xePack = (XmlElement)pack;
                        sTrackingNumber = GetElementValue(xePack, XML_TRACKING_NUMBER);
                        if (!string.IsNullOrEmpty(sTrackingNumber))
                        {
                            // Only non-empty pack tracking numbers are checked against the
                            // validation DataSet.
                            CheckTrackingNumberExistsInGP(sTrackingNumber, dsSOValidationInfo, "");
                        }
                    }
                }
                // line counts item elements only, not tares or packs, so it matches the item's
                // position in xmllstItem.
                line++;
            }
        }

        /// <summary>
        /// Handles tares that contain packs that contain items. The pallet counter advances per
        /// tare and the pack counter per pack. The pack counter is never reset for a new tare, so
        /// packs are numbered across the whole order. For example, two tares with two packs each
        /// give packs 0 and 1 on pallet 0 and packs 2 and 3 on pallet 1.
        /// </summary>
        private void ValidateInfoForPalletPickAndPackType(XmlElement xmlOrder, string sOrderNumber,
            Dictionary<string, ItemInfo> dicItems, Dictionary<string, LotInfo> dicLots, DataSet dsSOValidationInfo,
            Dictionary<string, SerialInfo> dicSerials)
        {
            string sMethodName = "ValidateInfoForPalletPickAndPackType()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            // This dictionary lives across all packs of the order, so an item number seen in an
            // earlier pack reuses its fetched line sequence instead of calling the stored
            // procedure again. currentLine carries the latest sequence from one AppendLineNode
            // call to the next.
            Dictionary<string, string> itemSeqDictionary = new Dictionary<string, string>();
            string currentLine = "0";
            XmlNodeList xmllstTare = xmlOrder.GetElementsByTagName(XML_TARE);
            string sTrackingNumber;
            int palletSeqNum = 0;
            int packSeqNum = 0;
            foreach (XmlNode tare in xmllstTare)
            {
                XmlElement xeTare = (XmlElement)tare;
                string palletId = GetElementValue(xeTare, XML_PALLET);
                if (!string.IsNullOrEmpty(palletId) && palletId.Trim().Length > 25)
                {
                    // Unlike the pallet standard path, this one records the error in
                    // _sStatusSeverity and _sStatusMessage before throwing.
                    _sStatusSeverity = STATUS_SEVERITY_ERROR;
                    _sStatusMessage = "Pallet ID length should be less than 25!";
                    throw new Exception(_sStatusMessage, new Exception(_sStatusMessage));
                }
                foreach (XmlNode pack in xeTare.GetElementsByTagName(XML_PACK))
                {
                    XmlElement xePack = (XmlElement)pack;
                    // A pack that already holds a Line element is left as it is. Otherwise its
                    // children are rebuilt with Line and LNITMSEQ nodes before its items are read
                    // below.
                    if (xePack.GetElementsByTagName("Line").Count == 0)
                    {
                        // Setting InnerXml replaces only the pack's children and keeps the pack
                        // element and its attributes. xePack is the same node, so the tracking
                        // lookup and item loop below see the rebuilt content.
                        pack.InnerXml = AppendLineNode(pack.OuterXml, sOrderNumber, ref currentLine, itemSeqDictionary);
                    }

                    sTrackingNumber = GetElementValue(xePack, XML_TRACKING_NUMBER);
                    if (!string.IsNullOrEmpty(sTrackingNumber))
                    {
                        CheckTrackingNumberExistsInGP(sTrackingNumber, dsSOValidationInfo, "");
                    }
                    foreach (XmlNode item in xePack.GetElementsByTagName(XML_ITEM))
                    {
                        // Each item is imported as a deep copy into its own document. Everything
                        // that reads or processes it works on that copy, and nothing done to
                        // xeItem reaches the request document.
                        XmlDocument xmlItemDoc = new XmlDocument();
                        xmlItemDoc.AppendChild(xmlItemDoc.ImportNode(item, true));
                        XmlElement xeItem = xmlItemDoc.DocumentElement;

                        ItemInfo itemObj = GetItemInfoFromXml(xeItem);

                        itemObj.PackSeqNum = packSeqNum.ToString();
                        itemObj.PalletSeqNum = palletSeqNum.ToString();
                        itemObj.IgnoredItem = false;
                        itemObj.ItemOvership = false;

                        ValidateItemInGP(itemObj.ItemNumber, dsSOValidationInfo);

                        string itemKey = itemObj.LNITMSEQ.Trim() == "" ? itemObj.ItemNumber.Trim() : itemObj.LNITMSEQ.Trim();

                        // The key combines pallet, pack and line, for example "PA:1P:2I:16384".
                        // The same item twice in one pack sums its quantities, while the same item
                        // in a different pack becomes its own entry.
                        string key = string.Format("PA:{0}P:{1}I:{2}", itemObj.PalletSeqNum, itemObj.PackSeqNum, itemKey);
                        AddItemDictionary(dicItems, key, itemObj);

                        // For items whose track option is "2", the taSopLotAuto entries are read
                        // as serial numbers. All other items go through lot handling, which skips
                        // entries whose LotNumber is empty.
                        if (itemObj.ItemTrackOp == "2")
                        {
                            ProcessSerial(xeItem, itemObj, dicSerials);
                        }
                        else
                        {
                            ProcessLot(xeItem, itemObj, dicLots);
                        }


                    }
                    // The counter moves after every pack, even one with no items, so sequence
                    // numbers follow document order.
                    packSeqNum++;
                }
                palletSeqNum++;
            }
        }

        /// <summary>
        /// Works like the pallet pick-and-pack path without the tare level. It walks packs in
        /// order, stamps line numbers where needed and checks tracking numbers. Items are keyed by
        /// pack position, for example "P:0I:16384".
        /// </summary>
        private void ValidateInfoForPickAndPackType(XmlElement xmlOrder, string sOrderNumber,
            Dictionary<string, ItemInfo> dicItems, Dictionary<string, LotInfo> dicLots, DataSet dsSOValidationInfo,
            Dictionary<string, SerialInfo> dicSerials)
        {
            string sMethodName = "ValidateInfoForPickAndPackType()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            Dictionary<string, string> itemSeqDictionary = new Dictionary<string, string>();
            string currentLine = "0";
            XmlNodeList xmllstPack = xmlOrder.GetElementsByTagName(XML_PACK);
            string sTrackingNumber;
            int packSeqNum = 0;
            foreach (XmlNode pack in xmllstPack)
            {
                XmlElement xePack = (XmlElement)pack;
                if (xePack.GetElementsByTagName("Line").Count == 0)
                {
                    pack.InnerXml = AppendLineNode(pack.OuterXml, sOrderNumber, ref currentLine, itemSeqDictionary);
                }

                sTrackingNumber = GetElementValue(xePack, XML_TRACKING_NUMBER);
                if (!string.IsNullOrEmpty(sTrackingNumber))
                {
                    CheckTrackingNumberExistsInGP(sTrackingNumber, dsSOValidationInfo, "");
                }
                foreach (XmlNode item in xePack.GetElementsByTagName(XML_ITEM))
                {
                    XmlDocument xmlItemDoc = new XmlDocument();
                    xmlItemDoc.AppendChild(xmlItemDoc.ImportNode(item, true));
                    XmlElement xeItem = xmlItemDoc.DocumentElement;

                    ItemInfo itemObj = GetItemInfoFromXml(xeItem);

                    // This layout never sets PalletSeqNum; only the pack position goes into the
                    // item and its key.
                    itemObj.PackSeqNum = packSeqNum.ToString();
                    itemObj.IgnoredItem = false;
                    itemObj.ItemOvership = false;

                    ValidateItemInGP(itemObj.ItemNumber, dsSOValidationInfo);

                    string itemKey = itemObj.LNITMSEQ.Trim() == "" ? itemObj.ItemNumber.Trim() : itemObj.LNITMSEQ.Trim();

                    string key = string.Format("P:{0}I:{1}", itemObj.PackSeqNum, itemKey);
                    AddItemDictionary(dicItems, key, itemObj);
                    if (itemObj.ItemTrackOp == "2")
                    {
                        ProcessSerial(xeItem, itemObj, dicSerials);
                    }
                    else
                    {
                        ProcessLot(xeItem, itemObj, dicLots);
                    }

                }
                packSeqNum++;
            }
        }

        /// <summary>
        /// Handles items that each list their own packs. An item's pack tracking numbers are
        /// checked before its item number. Keys carry the running index as in the pallet standard
        /// path, and only lots are processed, never serials.
        /// </summary>
        private void ValidateInfoForStandardType(XmlElement xmlOrder, string sOrderNumber,
            Dictionary<string, ItemInfo> dicItems, Dictionary<string, LotInfo> dicLots, DataSet dsSOValidationInfo)
        {
            string sMethodName = "ValidateInfoForStandardType()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            XmlNodeList xmllstItem = xmlOrder.GetElementsByTagName(XML_ITEM);
            string sTrackingNumber;
            int line = 0;
            foreach (XmlNode item in xmllstItem)
            {
                XmlElement xeItem = (XmlElement)item;
                ItemInfo itemObj = GetItemInfoFromXml(xeItem);

                itemObj.IgnoredItem = false;
                itemObj.ItemOvership = false;

                foreach (XmlNode pack in xeItem.GetElementsByTagName(XML_PACK))
                {
                    XmlElement xePack = (XmlElement)pack;
                    sTrackingNumber = GetElementValue(xePack, XML_TRACKING_NUMBER);
                    if (!string.IsNullOrEmpty(sTrackingNumber))
                    {
                        CheckTrackingNumberExistsInGP(sTrackingNumber, dsSOValidationInfo, "");
                    }

                }

                ValidateItemInGP(itemObj.ItemNumber, dsSOValidationInfo);

                // Here lots are recorded after the item number check, whereas the pallet standard
                // path records them before it.
                ProcessLot(xeItem, itemObj, dicLots);
                string itemKey = itemObj.LNITMSEQ.Trim() == "" ? itemObj.ItemNumber.Trim() : itemObj.LNITMSEQ.Trim();
                itemKey = string.Format("I:{0}index:{1}", itemKey, line);
                AddItemDictionary(dicItems, itemKey, itemObj);
                line++;
            }
        }

        /// <summary>
        /// Handles orders whose items have no pack or tare level. The key is just "I:" plus
        /// LNITMSEQ or the item number, so two elements for the same line merge their shipped and
        /// line quantities in AddItemDictionary.
        /// </summary>
        private void ValidateInfoForNoPickType(XmlElement xmlOrder, string sShipType, string sOrderNumber,
            Dictionary<string, ItemInfo> dicItems, Dictionary<string, LotInfo> dicLots, DataSet dsSOValidationInfo)
        {
            string sMethodName = "ValidateInfoForNoPickType()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            XmlNodeList xmllstItem = xmlOrder.GetElementsByTagName(XML_ITEM);

            foreach (XmlNode item in xmllstItem)
            {
                XmlElement xeItem = (XmlElement)item;
                ItemInfo itemObj = GetItemInfoFromXml(xeItem);

                itemObj.IgnoredItem = false;
                itemObj.ItemOvership = false;

                ValidateItemInGP(itemObj.ItemNumber, dsSOValidationInfo);

                ProcessLot(xeItem, itemObj, dicLots);

                string itemKey = itemObj.LNITMSEQ.Trim() == "" ? itemObj.ItemNumber.Trim() : itemObj.LNITMSEQ.Trim();
                string key = string.Format("I:{0}", itemKey);

                AddItemDictionary(dicItems, key, itemObj);
            }
        }
        /// <summary>
        /// Adds the item under sKey, or, when the key already exists, folds the new quantities into
        /// the stored entry. Apart from its quantities, everything in itemDetails is then dropped.
        /// Values are parsed and written with the invariant culture, so "2.5" plus "1" is stored as
        /// "3.5" whatever the server's decimal separator.
        /// </summary>
        private void AddItemDictionary(Dictionary<string, ItemInfo> dicItems, string sKey, ItemInfo itemDetails)
        {
            if (dicItems.ContainsKey(sKey))
            {
                ItemInfo itemInfo;
                dicItems.TryGetValue(sKey, out itemInfo);

                LogTrace("AddItemDictionary() combine " + itemDetails.ItemNumber + " ShippedQuantity " + itemInfo.ShippedQuantity + "+" +
                    itemDetails.ShippedQuantity + " QtyLine " + itemInfo.QtyLine + "+" + itemDetails.QtyLine);

                // Convert.ToDecimal returns 0 for a null string but throws FormatException for an
                // empty or non-numeric one.
                Decimal qtyShipped = Convert.ToDecimal(itemInfo.ShippedQuantity, CultureInfo.InvariantCulture) +
                                     Convert.ToDecimal(itemDetails.ShippedQuantity, CultureInfo.InvariantCulture);
                itemInfo.ShippedQuantity = Convert.ToString(qtyShipped, CultureInfo.InvariantCulture);

                Decimal qtyLine = Convert.ToDecimal(itemInfo.QtyLine, CultureInfo.InvariantCulture) +
                                     Convert.ToDecimal(itemDetails.QtyLine, CultureInfo.InvariantCulture);
                itemInfo.QtyLine = Convert.ToString(qtyLine, CultureInfo.InvariantCulture);

                dicItems[sKey] = itemInfo;
            }
            else
            {
                LogTrace("AddItemDictionary() new");
                dicItems.Add(sKey, itemDetails);
            }
        }

        /// <summary>
        /// Gathers every descendant taSopLotAuto of the item and tags it with the item's number and
        /// LNITMSEQ. It merges each into dicLots under "item:LNITMSEQ:lot", for example
        /// "ABC:16384:L1", so the same lot seen twice on one line has its quantities summed by
        /// AddLotDictionary.
        /// </summary>
        private void ProcessLot(XmlElement ItemRoot, ItemInfo itemDetails, Dictionary<string, LotInfo> dicLots)
        {
            foreach (XmlNode lotItem in ItemRoot.GetElementsByTagName(XML_ECONNECT_taSopLotAuto))
            {
                XmlElement xeLotItem = (XmlElement)lotItem;
                LotInfo lotObj = GetLotInfoFromXml(xeLotItem);
                lotObj.ItemNumber = itemDetails.ItemNumber;
                lotObj.LNITMSEQ = itemDetails.LNITMSEQ;
                if (lotObj.LotNumber != "")
                {
                    string key = lotObj.ItemNumber.Trim() + ":" + lotObj.LNITMSEQ + ":" + lotObj.LotNumber.Trim();
                    AddLotDictionary(dicLots, key, lotObj);
                }
            }
        }

        /// <summary>
        /// Reads serials from the same taSopLotAuto elements that lots use. LOTNUMBR is taken as
        /// the serial number and LOCNCODE comes through GetElementValueWithDefault. Entries with an
        /// empty serial are skipped.
        /// </summary>
        private void ProcessSerial(XmlElement ItemRoot, ItemInfo itemDetails, Dictionary<string, SerialInfo> dicSerials)
        {
            foreach (XmlNode serialNumberNode in ItemRoot.GetElementsByTagName(XML_ECONNECT_taSopLotAuto))
            {
                XmlElement xeSerialItem = (XmlElement)serialNumberNode;
                SerialInfo serialObj = new SerialInfo();
                serialObj.ItemNumber = itemDetails.ItemNumber;
                serialObj.LNITMSEQ = itemDetails.LNITMSEQ;
                serialObj.SerialNumber = GetElementValue(xeSerialItem, "LOTNUMBR");
                serialObj.LocnCode = GetElementValueWithDefault(xeSerialItem, "LOCNCODE");

                if (serialObj.SerialNumber != "")
                {
                    string key = serialObj.ItemNumber.Trim() + ":" + serialObj.LNITMSEQ.Trim() + ":" +
                                    serialObj.SerialNumber.Trim();

                    // When the item:line:serial key repeats, the first entry is kept and later
                    // ones are ignored, so no quantity is summed.
                    if (!dicSerials.ContainsKey(key))
                    {
                        dicSerials.Add(key, serialObj);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the AddItemDictionary merge rule to a lot's Quantity. On a repeated key the new
        /// quantity is added to the stored lot, so "3" plus "2" becomes "5", and the new LotInfo's
        /// other fields are discarded.
        /// </summary>
        private void AddLotDictionary(Dictionary<string, LotInfo> dicLots, string sKey, LotInfo lot)
        {
            if (dicLots.ContainsKey(sKey))
            {
                LotInfo lotInfo;
                dicLots.TryGetValue(sKey, out lotInfo);

                Decimal qtyShipped = Convert.ToDecimal(lotInfo.Quantity, CultureInfo.InvariantCulture) + Convert.ToDecimal(lot.Quantity, CultureInfo.InvariantCulture);
                lotInfo.Quantity = qtyShipped.ToString(CultureInfo.InvariantCulture);

                dicLots[sKey] = lotInfo;
            }
            else
            {
                dicLots.Add(sKey, lot);
            }
        }

        /// <summary>
        /// Works on a copy of one pack: it loads the pack's outer XML into a new document, gives
        /// each item a line sequence and returns the pack's new inner XML for the caller to assign.
        /// A sequence comes from dicItemsSeq when the item number is already known. Otherwise it
        /// comes from TC_Get_Item_LineSeqNo, called with the order number, the item number and
        /// sCurrentLine as an int. sCurrentLine is passed by ref, so later packs continue from the
        /// latest sequence.
        /// </summary>
        private string AppendLineNode(string sPackNodeXml, string sOrderNumber, ref string sCurrentLine, Dictionary<string, string> dicItemsSeq)
        {
            string sItemSeqNum;
            XmlDocument newPackXML = new XmlDocument();
            newPackXML.LoadXml(sPackNodeXml);
            XmlNodeList childList = newPackXML.SelectNodes(string.Format("//{0}", XML_ITEM));
            string sKeyItemNumber = string.Empty;
            foreach (XmlNode childNode in childList)
            {
                sKeyItemNumber = GetElementValue((XmlElement)childNode, ITEM_NUMBER);
                if (dicItemsSeq.ContainsKey(sKeyItemNumber))
                {
                    sItemSeqNum = dicItemsSeq[sKeyItemNumber];
                    // For a repeat item, sCurrentLine becomes the value Last() yields from
                    // dicItemsSeq rather than this item's own sequence.
                    sCurrentLine = dicItemsSeq.Last().Value;
                }
                else
                {
                    LogTrace(string.Format("Execute {0}, Parameters:{1},{2},{3}", TC_Get_Item_LineSeqNo, sOrderNumber, sKeyItemNumber, sCurrentLine));
                    _GPStoredProcedure.StoredProcedureName = TC_Get_Item_LineSeqNo;
                    // The sequence is the first column of the first returned row, and a result
                    // with no rows makes Rows[0] throw. Convert.ToInt32 throws if sCurrentLine is
                    // not numeric; both callers start it at "0".
                    sItemSeqNum = _GPStoredProcedure.ExecuteDataTable(new object[] { sOrderNumber, sKeyItemNumber, Convert.ToInt32(sCurrentLine) }).Rows[0][0].ToString();
                    sCurrentLine = sItemSeqNum;
                    dicItemsSeq.Add(sKeyItemNumber, sItemSeqNum);
                }

                // An LNITMSEQ already on the item overrides the looked-up value and is used for
                // the Line node and the lot tags. Otherwise the looked-up value is appended as a
                // new LNITMSEQ.
                if (childNode.SelectSingleNode("./LNITMSEQ") == null)
                {
                    XmlElement xElementEle = newPackXML.CreateElement("LNITMSEQ");
                    xElementEle.InnerText = sItemSeqNum;
                    childNode.AppendChild(xElementEle);
                }
                else
                {
                    sItemSeqNum = childNode.SelectSingleNode("./LNITMSEQ").InnerText;
                }

                XmlElement lineEle = newPackXML.CreateElement("Line");
                lineEle.InnerText = sItemSeqNum;
                // The Line node goes right after the item's first child.
                childNode.InsertAfter(lineEle, childNode.FirstChild);

                // The relative path matches only direct taSopLotAuto children of the item. Each
                // one gets the sequence as an LNITMSEQ first child.
                foreach (XmlNode lotNode in childNode.SelectNodes(XML_ECONNECT_taSopLotAuto))
                {
                    XmlElement xElement = newPackXML.CreateElement("LNITMSEQ");
                    xElement.InnerText = sItemSeqNum;
                    lotNode.InsertBefore(xElement, lotNode.FirstChild);
                }
            }
            // The loaded string is an element's outer XML with no declaration, so FirstChild is
            // the pack element and this returns its rebuilt children.
            return newPackXML.FirstChild.InnerXml;
        }
        
        /// <summary>
        /// Writes one Transaction element for each id in _PurchaseOrderTxnIds. Its key is the id
        /// plus SUFFIX_PO when unique framework keys are on, otherwise the bare id. Inside it,
        /// WritePOHeader opens a nested PurchaseOrder for each header row, which stays open while
        /// that order's LINE elements are written and is closed at the end of the try. The two
        /// closes after the row loop then end the outer PurchaseOrder and the Transaction.
        /// </summary>
        private void POGenerate(XmlNode xmlRequest, XmlWriter xmlWriter)
        {
            string MethodName = "POGenerate()";
            LogMethodStarted(_sCLASS_NAME, MethodName);

            Connect(xmlRequest);
            string sMessageKey = "";
            if (_bUseUniqueFrameworkKeys)
            {
                sMessageKey = SUFFIX_PO;
            }

            foreach (string PONum in _PurchaseOrderTxnIds)
            {
                xmlWriter.WriteStartElement(TRANSACTION_TAG);
                xmlWriter.WriteAttributeString(TRANSACTIONKEY_ATTRIBUTE, PONum + sMessageKey);
                xmlWriter.WriteAttributeString(TRANSACTIONID_ATTRIBUTE, PONum);
                xmlWriter.WriteStartElement("PurchaseOrder");
                // Lines are fetched again for each header row. A failure while writing is logged
                // and rethrown, so later ids are not written and get no success status.
                foreach (DataRow DrH in GetHeaderValue(PONum).Rows)
                {
                    try
                    {
                        WritePOHeader(DrH, xmlWriter, PONum);

                        foreach (DataRow drL in GetLineValue(PONum).Rows)
                        {
                            WritePOLine(drL, xmlWriter);
                        }
                        xmlWriter.WriteEndElement();
                    }
                    catch (Exception ex)
                    {
                        LogTrace("Error Write Purchase Order Xml:" + ex.ToString());
                        LogException(ex);
                        throw;
                    }
                }

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                // The Info status is added only after the transaction element is fully written.
                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_TRANSACTION_SUCCESSFUL,TransactionMode.Import, _sDocumentType, PONum + sMessageKey, PONum));

            }
            LogMethodEnded(_sCLASS_NAME, MethodName);
        }

        /// <summary>
        /// Writes one LINE element with a child for each listed column, then a nested site-address
        /// element with the location columns, and closes both. DBNull columns become empty strings
        /// through ToString. A column name missing from the row makes the indexer throw, and that
        /// exception is rethrown wrapped with the method name.
        /// </summary>
        private void WritePOLine(DataRow DR, XmlWriter xmlWriter)
        {
            string MethodName = "WritePOLine()";

            LogMethodStarted(_sCLASS_NAME, MethodName);
            try
            {
                List<string> LineNodes = new List<string>()
                {  
                    "ADDRESS1",
                    "ADDRESS2",
                    "ADDRESS3",
                    "ADRSCODE",
                    "BCKTXAMT",
                    "BSIVCTTL",
                    "BackoutTradeDiscTax",
                    "CCode",
                    "CITY",
                    "CMMTTEXT",
                    "CMPNYNAM",
                    "CONTACT",
                    "COUNTRY",
                    CURNCYID,
                    "CostCatID",
                    "FAX",
                    IV_ITEM_FREE_ON_BOARD,
                    "ITEMDESC",
                    ITEMNMBR,
                    "LOCNCODE",
                    "Landed_Cost_Group_ID",
                    "LineNumber",
                    "NONINVEN",
                    ORD,
                    "PHONE1",
                    "PHONE2",
                    "PHONE3",
                    "PLNNDSPPLID",
                    "POLNESTA",
                    PONUMBER,
                    "POTYPE",
                    PRMDATE,
                    PRMSHPDTE,
                    "ProjNum",
                    QTYCANCE,
                    QUANTITY,
                    RELEASEBYDATE,
                    REQDATE,
                    "REQSTDBY",
                    "SHIPMTHD",
                    "STATE",
                    "TAXAMNT",
                    UNITCOST,
                    UOFM,
                    VENDORID,
                    "VNDITDSC",
                    IV_VENDOR_ITEM_NUM,
                    "ZIPCODE",
                    "SOPNUMBE"
                };
                xmlWriter.WriteStartElement("LINE");
                string sFieldValue = string.Empty;
                foreach (string item in LineNodes)
                {
                    sFieldValue = (DR[item] != null) ? DR[item].ToString().Trim() : "";
                    WriteXmlElement(xmlWriter, item, sFieldValue);
                }

                List<string> SiteAddress = new List<string>()
                {
                    "SITELOCNCODE",
                    IV_LOCNDSCR,
                    "NOTEINDX",
                    "SITEADDRESS1",
                    "SITEADDRESS2",
                    "SITEADDRESS3",
                    "SITECITY",
                    "SITESTATE",
                    "SITEZIPCODE",
                    "SITECOUNTRY",
                    "SITEPHONE1",
                    "SITEPHONE2",
                    "SITEPHONE3",
                    "FAXNUMBR",
                    "Location_Segment",
                    "STAXSCHD",
                    "PCTAXSCH",
                    "INCLDDINPLNNNG",
                    "PORECEIPTBIN",
                    "PORETRNBIN",
                    "SOFULFILLMENTBIN",
                    "SORETURNBIN",
                    "BOMRCPTBIN",
                    "MATERIALISSUEBIN",
                    "MORECEIPTBIN",
                    "REPAIRISSUESBIN",
                    "WMSINT",
                    "PICKTICKETSITEOPT",
                    "BINBREAK",
                    "SITECCode",
                    "DECLID"
                };
                xmlWriter.WriteStartElement(XML_SITE_ADDRESS);
                sFieldValue = string.Empty;
                foreach (string item in SiteAddress)
                {
                    sFieldValue = (DR[item] != null) ? DR[item].ToString().Trim() : "";
                    WriteXmlElement(xmlWriter, item, sFieldValue);
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }

            catch (Exception ex)
            {
                LogException(ex);
                throw new Exception("Error in WritePOLine:", ex);
            }
            LogMethodEnded(_sCLASS_NAME, MethodName);
        }

        /// <summary>
        /// Opens a PurchaseOrder element with a PO_NUMBER attribute, then writes the header element
        /// with a child for each header column and a site-bill block inside it. Only the header
        /// element is closed here; POGenerate ends the PurchaseOrder after writing its lines.
        /// </summary>
        private void WritePOHeader(DataRow DR, XmlWriter xmlWriter, string sPONumber)
        {
            string MethodName = "WritePOHeader()";
            LogMethodStarted(_sCLASS_NAME, MethodName);
            xmlWriter.WriteStartElement("PurchaseOrder");
            xmlWriter.WriteAttributeString("PO_NUMBER", sPONumber);
            xmlWriter.WriteStartElement(XML_HEADER);
            try
            {
                List<string> HeaderValue = new List<string>()
                {  
                    "ADDRESS1",
                    "ADDRESS2",
                    "ADDRESS3",
                    "BCKTXAMT",
                    "BUYERID",
                    "BackoutFreightTaxAmt",
                    "BackoutMiscTaxAmt",
                    "BackoutTradeDiscTax",
                    "CCode",
                    "CITY",
                    "CMMTTEXT",
                    "CMPNYNAM",
                    "CNTRLBLKTBY",
                    "CONFIRM1",
                    "CONTACT",
                    "CONTENDDTE",
                    "COUNTRY",
                    CURNCYID,
                    "CUSTNMBR",
                    "DISAMTAV",
                    ORD_DOCDATE,
                    "DSCPCTAM",
                    "DUEDATE",
                    "FAX",
                    "FRTSCHID",
                    "FRTTXAMT",
                    "HOLD",
                    "MSCCHAMT",
                    "MSCSCHID",
                    "MSCTXAMT",
                    "PHONE1",
                    "PHONE2",
                    "PHONE3",
                    PONUMBER,
                    "POSTATUS",
                    "POTYPE",
                    "PRBTADCD",
                    PRMDATE,
                    PRMSHPDTE,
                    "PRSTADCD",
                    "PURCHADDRESS1",
                    "PURCHADDRESS2",
                    "PURCHADDRESS3",
                    "PURCHCCode",
                    "PURCHCITY",
                    "PURCHCMPNYNAM",
                    "PURCHCONTACT",
                    "PURCHCOUNTRY",
                    "PURCHFAX",
                    "PURCHPHONE1",
                    "PURCHPHONE2",
                    "PURCHPHONE3",
                    "PURCHSTATE",
                    "PURCHZIPCODE",
                    "PYMTRMID",
                    REQDATE,
                    "REQTNDT",
                    "SHIPMTHD",
                    "STATE",
                    SUBTOTAL,
                    "TAXAMNT",
                    "TAXSCHID",
                    "TIME1",
                    "TRDISAMT",
                    "TXRGNNUM",
                    "VADCDPAD",
                    IV_VENDOR_NAME,
                    VENDORID,
                    "ZIPCODE",
                    "POPCONTNUM"
                };

                string sFieldValue = string.Empty;
                foreach (string item in HeaderValue)
                {
                    sFieldValue = (DR[item] != null) ? DR[item].ToString().Trim() : "";
                    WriteXmlElement(xmlWriter, item, sFieldValue);
                }

                //WRITE SitBill TAG 
                List<string> SiteBillHeader = new List<string>()
                {
                     "SITELOCATNID",
                     "SITELOCATNNM",
                     "SITEADRSCODE",
                     "SITEADRCNTCT",
                     "SITEADDRESS1",
                     "SITEADDRESS2",
                     "SITEADDRESS3",
                     "SITECITY",
                     "SITECOUNTY",
                     "SITESTATE",
                     "SITEZIPCODE",
                     "SITECOUNTRY",
                     "SITEPHONE1",
                     "SITEPHONE2",
                     "SITEPHONE3",
                     "SITEFAXNUMBR",
                     "SITECCode"
                     
                };
                xmlWriter.WriteStartElement(XML_SITE_Bill);
                sFieldValue = string.Empty;
                foreach (string item in SiteBillHeader)
                {
                    sFieldValue = (DR[item] != null) ? DR[item].ToString().Trim() : "";
                    WriteXmlElement(xmlWriter, item, sFieldValue);
                }
                xmlWriter.WriteEndElement();

                // Closes the header element. The PurchaseOrder opened above stays open so the
                // caller can write LINE elements into it.
                xmlWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                LogException(ex);
                throw new Exception("Error in WritePOHeader:", ex);
            }
            LogMethodEnded(_sCLASS_NAME, MethodName);
        }

        /// <summary>
        /// Returns the trimmed text wrapped in a CDATA section as a raw string. A null value gives
        /// the empty section "&lt;![CDATA[]]&gt;".
        /// </summary>
        private string CDATAEncapsulator(string data)
        {
            return "<![CDATA[" + (data != null ? data.Trim() : "") + "]]>";
        }

        /// <summary>
        /// Runs TC_Get_Line_Value for one PO number. The procedure name is set on the shared
        /// _GPStoredProcedure right before executing, because GetHeaderValue and AppendLineNode
        /// change it too.
        /// </summary>
        private DataTable GetLineValue(string PONum)
        {
            string MethodName = "GetLineValue()";
            LogMethodStarted(_sCLASS_NAME, MethodName);
            LogTrace(string.Format("Execute {0}, Parameters:{1}", TC_Get_Line_Value, PONum));
            _GPStoredProcedure.StoredProcedureName = TC_Get_Line_Value;
            DataTable dtLineValue = _GPStoredProcedure.ExecuteDataTable(new Object[] { PONum });
            LogMethodEnded(_sCLASS_NAME, MethodName);
            return dtLineValue;
        }

        /// <summary>
        /// Runs TC_Get_Header_Value for one PO number through the shared _GPStoredProcedure.
        /// POGenerate writes one header and its lines for each returned row, so zero rows produce
        /// no inner PurchaseOrder.
        /// </summary>
        private DataTable GetHeaderValue(string PONum)
        {
            string MethodName = " GetHeaderValue()";
            LogMethodStarted(_sCLASS_NAME, MethodName);
            LogTrace(string.Format("Execute {0}, Parameters:{1}", TC_Get_Header_Value, PONum));
            _GPStoredProcedure.StoredProcedureName = TC_Get_Header_Value;
            DataTable dtHeaderValue = _GPStoredProcedure.ExecuteDataTable(new Object[] { PONum });
            LogMethodEnded(_sCLASS_NAME, MethodName);
            return dtHeaderValue;
        }

        /// <summary>
        /// Converts an XElement to an XmlElement. The first reader loads the element into a new
        /// XmlDocument. A second reader then lets ReadNode build the returned element as a node
        /// owned by that document but not placed in its tree. The as cast gives null if ReadNode
        /// returns anything other than an element.
        /// </summary>
        public XmlNode GetXmlNode(XElement element)
        {
            string MethodName = "GetXmlNode()";
            LogMethodStarted(_sCLASS_NAME, MethodName);
            using (XmlReader xmlReader = element.CreateReader())
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(xmlReader);
                XmlElement resultXml = xmlDocument.ReadNode(element.CreateReader()) as XmlElement;
                LogMethodEnded(_sCLASS_NAME, MethodName);
                return resultXml;
            }
        }

        /// <summary>
        /// Builds the receipt document from the request through CreateXMLdoc, between the start and
        /// end log entries.
        /// </summary>
        private void Receipt856(XmlNode xmlRequest)
        {
            string MethodName = "Receipt856()";
            LogMethodStarted(_sCLASS_NAME, MethodName);
            CreateXMLdoc(xmlRequest);            
            LogMethodEnded(_sCLASS_NAME, MethodName);
        }

    }
}
