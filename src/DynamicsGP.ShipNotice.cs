/*
 * Turns each order of a ship notice request into GP shipment rows and two eConnect documents, and
 * adds one response status per order. ShipNotice945 drives the path: it validates the order's
 * items by ASN type against the TC_Get_SO_ValidationInfo dataset, folds them into distinct lines
 * carrying GP quantities, inserts the shipment, pack header, CONSO and per-type export rows, then
 * builds and submits the documents. Every database call goes through the shared
 * _GPStoredProcedure, whose StoredProcedureName is set just before each Execute call. The current
 * order's shipment ids collect in _ShipmentIds for DeleteShipment, and eConnect outcomes are read
 * back from _sStatusSeverity and _sStatusMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPBasePlugin
    {
        #region Ship notice (945)

        /// <summary>
        /// The 945 path: checks the request's orders and items in GP, then for each shipment and
        /// order validates the items, records the order's shipment and packs and sends the
        /// clearing and then the allocation document to eConnect. One status per order. A lot or
        /// serial mismatch or an eConnect rejection removes the order's shipment; an exception
        /// ends the request and leaves the shipments already recorded.
        /// </summary>
        private void ShipNotice945(XmlNode xmlRequest)
        {
            const string sMETHOD_NAME = "ShipNotice945()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            // Shipments are read from the document CheckOrderItemInGP returns, not from xmlRequest
            // itself.
            XmlDocument xmlChecked = CheckOrderItemInGP(xmlRequest);
            foreach (XmlElement xmlShipment in xmlChecked.GetElementsByTagName(XML_SHIPMENT))
            {
                ShipmentHeader shipment = GetShipmentHeader(xmlShipment);
                // Captured once per shipment because shipment.ShipmentID is overwritten with the
                // id TC_Insert_Shipment returns; each order of the shipment still sends this
                // original id to the procedure.
                string sShipmentID = shipment.ShipmentID;
                // Both strings are reset per shipment and carried from order to order through the
                // ref parameters of CheckIsConsolidateShipment.
                string sConsoverify = string.Empty;
                string sConso = string.Empty;
                XmlNodeList xmllstOrder = xmlShipment.GetElementsByTagName(XML_ORDER);
                for (int iOrder = 0; iOrder < xmllstOrder.Count; iOrder++)
                {
                    XmlElement xmlOrder = (XmlElement)xmllstOrder[iOrder];
                    OrderHeader order = GetSalesOrderHeader(xmlOrder);
                    // A blank or absent SOP type falls back to the sales order type, which is also
                    // what TC_Insert_Shipment and the eConnect documents receive.
                    order.SOPType = string.IsNullOrEmpty(order.SOPType) ? SOP_TYPE_SALES_ORDER : order.SOPType;

                    LogTrace(string.Format("Execute {0}, Parameters:{1}", TC_Get_SO_ValidationInfo, order.OrderNumber));
                    // The procedure object is shared, so its name has to be set right before each
                    // call. Table 0 of the result holds the order lines that the item checks below
                    // search.
                    _GPStoredProcedure.StoredProcedureName = TC_Get_SO_ValidationInfo;
                    DataSet dsSOValidationInfo = _GPStoredProcedure.ExecuteDataSet(order.OrderNumber);

                    // Filled by the validator chosen below; dicSerials is only passed to types 1
                    // and 4, so it stays empty for the other types.
                    Dictionary<string, ItemInfo> dicItems = new Dictionary<string, ItemInfo>();
                    Dictionary<string, LotInfo> dicLots = new Dictionary<string, LotInfo>();
                    Dictionary<string, SerialInfo> dicSerials = new Dictionary<string, SerialInfo>();
                    // Any type other than 1 to 5 throws before this order's shipment is inserted,
                    // ending the request; shipments of earlier orders stay recorded.
                    int iAsnType = GetAsnType(shipment.ShipType, order.OrderNumber);
                    switch (iAsnType)
                    {
                        case 1: ValidateInfoForPickAndPackType(xmlOrder, order.OrderNumber, dicItems, dicLots, dsSOValidationInfo, dicSerials); break;
                        case 2: ValidateInfoForStandardType(xmlOrder, order.OrderNumber, dicItems, dicLots, dsSOValidationInfo); break;
                        case 3: ValidateInfoForNoPickType(xmlOrder, shipment.ShipType, order.OrderNumber, dicItems, dicLots, dsSOValidationInfo); break;
                        case 4: ValidateInfoForPalletPickAndPackType(xmlOrder, order.OrderNumber, dicItems, dicLots, dsSOValidationInfo, dicSerials); break;
                        case 5: ValidateInfoForPalletStandardType(xmlOrder, order.OrderNumber, dicItems, dicLots, dsSOValidationInfo); break;
                        default: throw new Exception(MESSAGE_SHIPTYPE_ERROR);
                    }

                    // The distinct items: by item number for items without LNITMSEQ, by
                    // "item:LNITMSEQ" otherwise, shipped quantities summed, with the figures of
                    // the order line in GP.
                    Dictionary<string, ItemInfo> dicItemsDistinct = new Dictionary<string, ItemInfo>();
                    Dictionary<string, ItemInfo> dicItemsDistinctWithSeq = new Dictionary<string, ItemInfo>();
                    // Example: item "A100" with blank LNITMSEQ gets key "A100" in
                    // dicItemsDistinct; with LNITMSEQ "16384" it gets "A100:16384" in
                    // dicItemsDistinctWithSeq. A whitespace-only LNITMSEQ counts as blank.
                    Func<ItemInfo, string> fnDistinctKey = item => item.LNITMSEQ.Trim() == string.Empty ? item.ItemNumber.Trim() : item.ItemNumber.Trim() + ":" + item.LNITMSEQ;
                    Func<ItemInfo, Dictionary<string, ItemInfo>> fnDistinctOf = item => item.LNITMSEQ.Trim() == string.Empty ? dicItemsDistinct : dicItemsDistinctWithSeq;
                    foreach (ItemInfo item in dicItems.Values)
                    {
                        // A new ItemInfo is stored so that the GP figures written onto distinct
                        // items below never change the entries of dicItems.
                        AddItemDictionary(fnDistinctOf(item), fnDistinctKey(item), new ItemInfo
                        {
                            ItemNumber = item.ItemNumber, LNITMSEQ = item.LNITMSEQ, ShippedQuantity = item.ShippedQuantity, QtyLine = item.QtyLine,
                            ItemTrackOp = item.ItemTrackOp, ACTLSHIP = item.ACTLSHIP, UsrDefnd1 = item.UsrDefnd1, UsrDefnd2 = item.UsrDefnd2,
                            UsrDefnd3 = item.UsrDefnd3, UsrDefnd4 = item.UsrDefnd4
                        });
                    }
                    // Set when any line overshoots under the ignore trigger; it only turns the
                    // order's success status into a warning.
                    bool bOvershipIgnored = false;
                    foreach (ItemInfo item in dicItemsDistinct.Values.Concat(dicItemsDistinctWithSeq.Values))
                    {
                        // Item numbers are compared trimmed; an item with LNITMSEQ must also match
                        // the row's LNITMSEQ, while a blank LNITMSEQ takes the first row with that
                        // item number.
                        DataRow drLine = dsSOValidationInfo.Tables[0].AsEnumerable().FirstOrDefault(dr => dr[ITEMNMBR].ToString().Trim() == item.ItemNumber.Trim()
                            && (item.LNITMSEQ.Trim() == string.Empty || dr[LNITMSEQ].ToString() == item.LNITMSEQ.Trim()));
                        if (drLine == null)
                        {
                            // With the setting off, the sequence is dropped and the first row for
                            // the item number is used; First throws if the item number is on no
                            // line at all.
                            if (_bErrorIfLineNumberMismatch)
                            {
                                throw new Exception(string.Format(MESSAGE_LINENUMBER_MISMATCH_ERROR, item.LNITMSEQ, item.ItemNumber, order.OrderNumber));
                            }
                            drLine = dsSOValidationInfo.Tables[0].AsEnumerable().First(dr => dr[ITEMNMBR].ToString().Trim() == item.ItemNumber.Trim());
                        }
                        // Example: QUANTITY 10, QTYFULFI 2, shipped "5", QTYCANCE 1, QTYTBAOR 0,
                        // QTYPRBAC 0 gives total shipped 7 and remaining 10 − 1 − 0 − 0 − 7 = 2. A
                        // shipped quantity that is not a number, such as "", makes
                        // Convert.ToDecimal throw.
                        decimal dOrdered = (decimal)drLine[QUANTITY];
                        decimal dTotalShipped = (decimal)drLine[QTYFULFI] + Convert.ToDecimal(item.ShippedQuantity, CultureInfo.InvariantCulture);
                        decimal dRemaining = dOrdered - (decimal)drLine[QTYCANCE] - (decimal)drLine["QTYTBAOR"] - (decimal)drLine["QTYPRBAC"] - dTotalShipped;
                        // Overship: "1" caps what is fulfilled at the order with a warning, "2"
                        // raises the order to what is shipped, anything else is an error.
                        if (dRemaining < 0)
                        {
                            // Flagged in both accepted branches, not only on override, so the
                            // export and document builders see every overshipped line.
                            item.ItemOvership = true;
                            if (shipment.OvershipTrigger == OVERSHIP_IGNORE)
                            {
                                bOvershipIgnored = true;
                            }
                            else if (shipment.OvershipTrigger == OVERSHIP_OVERRIDE)
                            {
                                item.QtyShrtOpt = OVERRIDE_SHORTAGE;
                                // dRemaining is negative here, so the ordered quantity grows by
                                // the overship: shipped 9 instead of 5 above gives remaining −2
                                // and ordered 12.
                                dOrdered -= dRemaining;
                            }
                            else
                            {
                                // Nothing of this order is in GP yet, so the throw leaves only
                                // earlier orders' shipments behind.
                                throw new Exception(MESSAGE_OVERSHIP_ERROR);
                            }
                            // Once the overship has been accepted, the line reports nothing
                            // remaining.
                            dRemaining = 0;
                        }
                        // Written with the invariant culture so the decimal point does not depend
                        // on the server's locale.
                        item.OrderedQuantity = dOrdered.ToString(CultureInfo.InvariantCulture);
                        item.QTYCANCE = ((decimal)drLine[QTYCANCE]).ToString(CultureInfo.InvariantCulture);
                        item.BackOrderQty = ((decimal)drLine["QTYTBAOR"]).ToString(CultureInfo.InvariantCulture);
                        item.PreBackOrderQty = ((decimal)drLine["QTYPRBAC"]).ToString(CultureInfo.InvariantCulture);
                        item.RemainingQty = dRemaining.ToString(CultureInfo.InvariantCulture);
                        item.TotalShipQty = dTotalShipped.ToString(CultureInfo.InvariantCulture);
                        item.UOM = drLine[UOFM].ToString().Trim();
                        item.ItemDescription = drLine["ITEMDESC"].ToString().Trim();
                    }
                    // Copies the overship flag back to each original item; every item has an entry
                    // under its key because the distinct dictionaries were built from these same
                    // items.
                    foreach (ItemInfo item in dicItems.Values)
                    {
                        item.ItemOvership = fnDistinctOf(item)[fnDistinctKey(item)].ItemOvership;
                    }

                    LogTrace(string.Format("Execute {0}, Parameters:{1},{2},{3}", TC_Insert_Shipment, sShipmentID, order.OrderNumber, shipment.ShipType));
                    _GPStoredProcedure.StoredProcedureName = TC_Insert_Shipment;
                    // The first cell of the first row is the shipment id that the pack header,
                    // CONSO, export rows and response status use from here on; an empty result
                    // throws.
                    shipment.ShipmentID = _GPStoredProcedure.ExecuteDataTable(new object[] { sShipmentID, order.OrderNumber, order.SOPType, shipment.ShipType,
                        shipment.BillofLading, shipment.SCAC, shipment.CarrierPro, shipment.RequestedShipDate, shipment.PackagingType,
                        shipment.TransportationMethod, order.ShipToType, shipment.OvershipTrigger }).Rows[0][0].ToString();
                    // Recorded at once so that a lot or serial mismatch below can delete it.
                    _ShipmentIds.Add(shipment.ShipmentID);
                    // Receives the order count and this order's index along with the shared
                    // strings.
                    bool bIsConsolidate = CheckIsConsolidateShipment(xmllstOrder.Count, iOrder, shipment.ShipmentID, ref sConsoverify, ref sConso);
                    // The header and CONSO rows go in before the per-type export writes its detail
                    // rows.
                    InsertPackageHeader(shipment, order.OrderNumber);
                    InsertCONSO(bIsConsolidate, order.OrderNumber, sConso, shipment.ShipmentID);
                    // No default branch: any other value already threw in the validation switch.
                    switch (iAsnType)
                    {
                        case 1: ExportPickAndPack(shipment.ShipType, xmlOrder, order.OrderNumber, shipment.ShipmentID, dicItems, dicItemsDistinct, dicItemsDistinctWithSeq, shipment.OvershipTrigger); break;
                        case 2: ExportStandard(shipment.ShipType, xmlOrder, order.OrderNumber, shipment.ShipmentID, dicItems, dicItemsDistinct, dicItemsDistinctWithSeq, shipment.OvershipTrigger); break;
                        case 3: ExportNoPack(shipment.ShipType, xmlOrder, order.OrderNumber, shipment.ShipmentID, dicItems, dicItemsDistinct, dicItemsDistinctWithSeq, shipment.OvershipTrigger); break;
                        case 4: ExportPalletPickAndPack(shipment.ShipType, xmlOrder, order.OrderNumber, shipment.ShipmentID, dicItems, dicItemsDistinct, dicItemsDistinctWithSeq, shipment.OvershipTrigger); break;
                        case 5: ExportPalletStandard(shipment.ShipType, xmlOrder, order.OrderNumber, shipment.ShipmentID, dicItems, dicItemsDistinct, dicItemsDistinctWithSeq, shipment.OvershipTrigger); break;
                    }

                    XmlDocument xmlClearing = new XmlDocument();
                    XmlDocument xmlAllocation = new XmlDocument();
                    bool bLotsMatch = true;
                    bool bSerialsMatch = true;
                    string sLotsDontMatch = string.Empty;
                    string sSerialsDontMatch = string.Empty;
                    // Fills both documents and reports lot and serial mismatches through the ref
                    // flags and name lists.
                    Build945Xml(xmlOrder, xmlClearing, xmlAllocation, dicItemsDistinct, dicItemsDistinctWithSeq, dicLots, order, ref bLotsMatch, ref sLotsDontMatch,
                        dicSerials, ref bSerialsMatch, ref sSerialsDontMatch, shipment.OvershipTrigger);
                    if (!bLotsMatch || !bSerialsMatch)
                    {
                        // Removes this order's shipment and empties _ShipmentIds; no eConnect
                        // document is sent for the order.
                        DeleteShipment(_ShipmentIds);
                        _sStatusSeverity = STATUS_SEVERITY_ERROR;
                        // Trailing commas and spaces are trimmed from the joined lists, so "L1, "
                        // + "S2, " gives "L1, S2".
                        _sStatusMessage = string.Format(MESSAGE_LOT_SERIAL_MISMATCH, (sLotsDontMatch + sSerialsDontMatch).TrimEnd(',', ' '));
                    }
                    else
                    {
                        // eConnectEntry reports failure through _sStatusSeverity, so the
                        // allocation is only sent when the clearing document did not end in error.
                        eConnectEntry(xmlClearing.OuterXml);
                        if (_sStatusSeverity != STATUS_SEVERITY_ERROR)
                        {
                            eConnectEntry(xmlAllocation.OuterXml);
                        }
                    }
                    // Error takes precedence over the overship warning, which takes precedence
                    // over plain success.
                    bool bError = _sStatusSeverity == STATUS_SEVERITY_ERROR;
                    _ResponseStatusList.Add(new ResponseStatus(bError ? StatusSeverity.Error : bOvershipIgnored ? StatusSeverity.Warning : StatusSeverity.Info,
                        bError ? _sStatusMessage : bOvershipIgnored ? MESSAGE_OVERSHIP_WARNING : STATUS_MESSAGE_TRANSACTION_SUCCESSFUL, TransactionMode.Export,
                        TXN_TYPE_ADVANCE_SHIP_NOTICE, order.OrderNumber, shipment.ShipmentID));
                    // The order is done: a later order's failure removes only its own shipment.
                    _ShipmentIds.Clear();
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Reads one Item element. Absent LNITMSEQ, item number and shipped quantity become "";
        /// QtyLine starts as the shipped quantity.
        /// </summary>
        private ItemInfo GetItemInfoFromXml(XmlElement xeItem)
        {
            // Read once so that ShippedQuantity and QtyLine start from the same text.
            string sShippedQuantity = GetElementValueWithDefault(xeItem, SHIPPED_QUANTITY);
            return new ItemInfo
            {
                ItemNumber = GetElementValueWithDefault(xeItem, ITEM_NUMBER),
                LNITMSEQ = GetElementValueWithDefault(xeItem, LNITMSEQ),
                ShippedQuantity = sShippedQuantity,
                QtyLine = sShippedQuantity,
                OrderedQuantity = GetElementValue(xeItem, ORDERED_QUANTITY),
                ItemDescription = GetElementValue(xeItem, ITEM_DESCRIPTION),
                UOM = GetElementValue(xeItem, UOM),
                ItemTrackOp = GetElementValue(xeItem, ITEM_TROP),
                ACTLSHIP = GetElementValue(xeItem, ACTLSHIP),
                UsrDefnd1 = GetElementValue(xeItem, USRDEFND1),
                UsrDefnd2 = GetElementValue(xeItem, USRDEFND2),
                UsrDefnd3 = GetElementValue(xeItem, USRDEFND3),
                UsrDefnd4 = GetElementValue(xeItem, USRDEFND4)
            };
        }

        /// <summary>
        /// Reads one taSopLotAuto element; the item number and LNITMSEQ come from the item.
        /// </summary>
        private LotInfo GetLotInfoFromXml(XmlElement xeLot)
        {
            return new LotInfo
            {
                LotNumber = GetElementValueWithDefault(xeLot, LOT_LOTNUMBR),
                Quantity = GetElementValueWithDefault(xeLot, LOT_QUANTITY),
                LocnCode = GetElementValue(xeLot, LOT_LOCNCODE),
                AutoCreateLot = GetElementValue(xeLot, LOT_AUTOCREATELOT),
                EXPNDATE = GetElementValue(xeLot, LOT_EXPNDATE)
            };
        }

        /// <summary>
        /// The item must be on one of the order's lines (TC_Get_SO_ValidationInfo's first table).
        /// </summary>
        private void ValidateItemInGP(string sItemNumber, DataSet dsSOValidationInfo)
        {
            // Only the trimmed item number is checked; LNITMSEQ plays no part, and an empty table
            // rejects every item.
            if (!dsSOValidationInfo.Tables[0].AsEnumerable().Any(dr => dr[ITEMNMBR].ToString().Trim() == sItemNumber.Trim()))
            {
                throw new Exception(string.Format(MESSAGE_ITEM_NUMBER_NOT_FOUND, sItemNumber));
            }
        }

        /// <summary>
        /// A tracking number already used in GP (TC_Get_SO_ValidationInfo's second table: order,
        /// tracking number) is an error unless ALLOWDUPLICATETRACKINGNOFORSHIPMENT is on. Numbers
        /// of sOrderNumber itself are not counted when it is not blank.
        /// </summary>
        private void CheckTrackingNumberExistsInGP(string sTrackingNumber, DataSet dsSOValidationInfo, string sOrderNumber)
        {
            // Example: table 1 holds tracking number "1Z9" on order "SO1". Checking "1Z9" for SO1
            // passes; for SO2 it throws. The row's order number is trimmed but sOrderNumber is
            // not, so a blank one matches no row and every use counts.
            if (!_bAllowDuplicateTrackingNoForShipment && dsSOValidationInfo.Tables[1].AsEnumerable().Any(dr =>
                dr[nameof(TrackingNumber.Tracking_Number)].ToString().Trim() == sTrackingNumber.Trim() && dr[SOP_NUMBE].ToString().Trim() != sOrderNumber))
            {
                throw new Exception(string.Format(MESSAGE_TRACKING_NUMBER_EXISTS, sTrackingNumber));
            }
        }

        /// <summary>
        /// Adds one pack line through TC_Insert_PCKLN; the argument order must match the
        /// procedure's parameters. sPalletID stays null unless a caller passes a pallet.
        /// </summary>
        private void InsertPackDetail(string sShipType, string sOrderNumber, string sShipmentID, int iLNITMSEQ, string sItemNumber, string sQuantity,
            string sOrderedQuantity, string sUCC128, string sTrackingNumber, int iPackNo, string sPalletID = null)
        {
            const string sMETHOD_NAME = "InsertPackDetail()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            LogTrace(string.Format("Execute {0}, Parameters:{1},{2},{3},{4},{5},{6}", TC_Insert_PCKLN, sShipmentID, sOrderNumber, iLNITMSEQ, sItemNumber, sQuantity, iPackNo));
            _GPStoredProcedure.StoredProcedureName = TC_Insert_PCKLN;
            _GPStoredProcedure.ExecuteNonQuery(new object[] { sShipmentID, sOrderNumber, iLNITMSEQ, sItemNumber, sQuantity, sOrderedQuantity, sUCC128,
                sTrackingNumber, iPackNo, sPalletID, sShipType });
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Adds one history line for the shipment through TC_Insert_Shipment_History_For_SOI; the
        /// values go in the order the procedure expects.
        /// </summary>
        private void InsertShipmentDetailForSOI(string sShipmentID, string sOrderNumber, string sItemNumber, string sShippedQuantity,
            string sQuantityToInvoice, string sItemDescription, string sLNITMSEQ)
        {
            const string sMETHOD_NAME = "InsertShipmentDetailForSOI()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            LogTrace(string.Format("Execute {0}, Parameters:{1},{2},{3},{4}", TC_Insert_Shipment_History_For_SOI, sShipmentID, sOrderNumber, sItemNumber, sShippedQuantity));
            _GPStoredProcedure.StoredProcedureName = TC_Insert_Shipment_History_For_SOI;
            _GPStoredProcedure.ExecuteNonQuery(new object[] { sShipmentID, sOrderNumber, sItemNumber, sShippedQuantity, sQuantityToInvoice, sItemDescription, sLNITMSEQ });
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// One taSopTrackingNum per distinct tracking number of the order's packs.
        /// </summary>
        private void BuildSopTrackingNumber(XmlWriter xmlWriter, XmlElement xmlOrder, OrderHeader order, Dictionary<string, string> dOrderInfo, XmlDocument xmlDocument)
        {
            // Numbers are trimmed before Distinct, so "T1" and " T1 " give one element; packs with
            // no or blank tracking number are dropped.
            List<string> lstTrackingNumbers = xmlOrder.GetElementsByTagName(XML_PACK).Cast<XmlElement>().Select(xePack => GetElementValueWithDefault(xePack, XML_TRACKING_NUMBER).Trim())
                .Where(sTrackingNumber => sTrackingNumber != string.Empty).Distinct().ToList();
            // With no tracking numbers the items wrapper is not written at all.
            if (lstTrackingNumbers.Count > 0)
            {
                xmlWriter.WriteStartElement(XML_ECONNECT_taSopTrackingNum_Items);
                foreach (string sTrackingNumber in lstTrackingNumbers)
                {
                    xmlWriter.WriteStartElement(XML_ECONNECT_taSopTrackingNum);
                    WriteXmlElement(xmlWriter, SOP_TYPE, order.SOPType);
                    WriteXmlElement(xmlWriter, SOP_NUMBE, order.OrderNumber);
                    WriteXmlElement(xmlWriter, nameof(TrackingNumber.Tracking_Number), sTrackingNumber);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Deletes each listed shipment with its packs, pallets and links, and empties the list.
        /// </summary>
        private void DeleteShipment(List<string> lstShipmentIds)
        {
            const string sMETHOD_NAME = "DeleteShipment()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            // Each id is deleted with its own call to TC_Delete_Shipment.
            foreach (string sShipmentID in lstShipmentIds)
            {
                LogTrace(string.Format("Execute {0}, Parameters:{1}", TC_Delete_Shipment, sShipmentID));
                _GPStoredProcedure.StoredProcedureName = TC_Delete_Shipment;
                _GPStoredProcedure.ExecuteNonQuery(new object[] { sShipmentID });
            }
            // Clears the caller's list itself, which is _ShipmentIds when called from
            // ShipNotice945.
            lstShipmentIds.Clear();
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Each of the three code getters only delegates to NormaliseCode.
        /// </summary>
        private string GetPackagingType(string sPackagingType)
        {
            return NormaliseCode(sPackagingType);
        }

        private string GetTransportationMethod(string sTransportationMethod)
        {
            return NormaliseCode(sTransportationMethod);
        }

        private string GetShipToType(string sShipToType)
        {
            return NormaliseCode(sShipToType);
        }

        /// <summary>
        /// The raw code text trimmed and in upper case; absent gives "".
        /// </summary>
        private string NormaliseCode(string sCode)
        {
            // Example: " ltl " gives "LTL"; null gives "".
            return (sCode ?? string.Empty).Trim().ToUpperInvariant();
        }

        #endregion
    }
}
