/*
 * Builds XML for sales documents read from Dynamics GP stored procedures, and writes inventory and
 * catalog reports. QueryTxn walks the given document IDs. Each header, with its tracking numbers
 * and taxes, becomes a header element; each line, with its taxes, becomes a line element; lots go
 * to a flat list. FillPropertyToXElement and CombineTxnAndTax shape these elements. Once headers
 * and lines exist, GetImportSettings applies each customer's consolidation settings, lots are
 * nested into the lines of headers that are not consolidated, and ConsolidateDocHeader groups the
 * rest. The readers share one stored-procedure object and set its name right before each run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Xml;
using System.Xml.Linq;
using static Obdalia.Int.Platform.BSPDynamicsGP.DynamicsGPHelper;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPBasePlugin
    {
        /// <summary>
        /// Fills the caller's xHeaders, xLines and xLots in place and replaces lstInvoiceHeader.
        /// lstConsoHeader is assigned only when some header has a consolidation setting; otherwise
        /// the caller's list stays as passed. isInvoice2 only picks which partner config set
        /// GetImportSettings loads.
        /// </summary>
        private void QueryTxn(ref XElement xHeaders, ref XElement xLines, ref XElement xLots, ref List<InvoiceHeader> lstInvoiceHeader, ref List<InvoiceHeader> lstConsoHeader, List<String> txnids, bool isInvoice2)
        {
            var methodName = "QueryTxn()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            try
            {
                #region build Xml data
                DataSet dsDataSet;
                List<TaxInfo> lstTaxInfos;
                List<LOT> lstLOT;
                List<TrackingNumber> lstTrackingNumber;
                // The DataSet, tax, lot and tracking variables above are reused across documents,
                // but each is reassigned before it is read, so no value carries over from one
                // document into the next.
                foreach (string txnid in txnids)
                {
                    #region for SO or Inv or RE
                    // The type comes from the lookup filled earlier and is passed only to GetTxn;
                    // tracking numbers below are always requested with SOP type 3.
                    int iTxnType = GetTxnType(txnid);
                    string sSOPNUMBE = string.Empty;
                    string sLOCNCODE = string.Empty;
                    string sCSTPONBR = string.Empty;

                    // The result must hold a table named by XML_HEADER and one named "LINE",
                    // because both are indexed by name right away.
                    DataSet ds = GetTxn(txnid, iTxnType);
                    List<TxnHeader> lstTxnHeaders = new ModelHandler<TxnHeader>().FillModel(ds.Tables[XML_HEADER]);
                    List<TxnLine> lstTxnLines = new ModelHandler<TxnLine>().FillModel(ds.Tables["LINE"]);

                    #region Import bulit to get SOD.
                    if (lstTxnHeaders != null && lstTxnHeaders.Count > 0)
                    {
                        XElement xInvoiceHeader = new XElement(INV_SOP_HEADER);
                        // Only the first header row is used. If a document returns no header, its
                        // lines are still built, but with empty SOPNUMBE, LOCNCODE and CSTPONBR.
                        TxnHeader txnHeader = lstTxnHeaders[0];
                        sSOPNUMBE = txnHeader.SOPNUMBE.Trim();
                        sLOCNCODE = txnHeader.LOCNCODE.Trim();
                        sCSTPONBR = txnHeader.CSTPONBR.Trim();
                        FillPropertyToXElement(ref xInvoiceHeader, txnHeader, INV_SOP_HEADER, sSOPNUMBE, 0);
                        // Tracking numbers become numbered children in returned order: two rows
                        // give Tracking1 and Tracking2, each holding its trimmed number.
                        lstTrackingNumber = GetTrackingNumber(txnid, 3);
                        if(lstTrackingNumber != null && lstTrackingNumber.Count > 0)
                        {
                            int iTrackingNum = 1;
                            foreach(var trk in lstTrackingNumber)
                            {
                                var xTrk = new XElement("Tracking" + iTrackingNum.ToString());
                                xTrk.Value = trk.Tracking_Number.Trim();
                                xInvoiceHeader.Add(xTrk);
                                iTrackingNum++;
                            }
                        }
                        // Line sequence 0 asks for header-level taxes. Each TaxInfo row becomes
                        // one INV_SOP_HEADER_TAX element, and CombineTxnAndTax then regroups them
                        // under a single tax element inside the header.
                        dsDataSet = GetInvoiceTaxInfo(sSOPNUMBE, 0);
                        lstTaxInfos = new ModelHandler<TaxInfo>().FillModel(dsDataSet.Tables["TaxInfo"]);

                        if (lstTaxInfos != null && lstTaxInfos.Count > 0)
                        {
                            XElement xTxnHeaderTaxs = new XElement("HeaderTaxs");
                            foreach (TaxInfo txnHeaderTax in lstTaxInfos)
                            {
                                XElement xHeaderTax = new XElement(INV_SOP_HEADER_TAX);
                                FillPropertyToXElement(ref xHeaderTax, txnHeaderTax, INV_SOP_HEADER_TAX, sSOPNUMBE, 0);
                                xTxnHeaderTaxs.Add(xHeaderTax);
                            }
                            CombineTxnAndTax(ref xInvoiceHeader, xTxnHeaderTaxs);
                        }
                        xHeaders.Add(xInvoiceHeader);
                    }
                    #endregion
                    #region Import bulit to get SOL.
                    if (lstTxnLines != null && lstTxnLines.Count > 0)
                    {
                        foreach (TxnLine txnline in lstTxnLines)
                        {
                            XElement xTransactionLine = new XElement("Line");
                            FillPropertyToXElement(ref xTransactionLine, txnline, "Line", sSOPNUMBE, 0);
                            // Each line carries the header's location code and customer PO number,
                            // so a line can be read without its header.
                            XElement xtmp = new XElement("LOCNCODE");
                            xtmp.Value = sLOCNCODE;
                            xTransactionLine.Add(xtmp);
                            xtmp = new XElement("CSTPONBR");
                            xtmp.Value = sCSTPONBR;
                            xTransactionLine.Add(xtmp);

                            // This is the same tax procedure as for the header, now keyed by the
                            // line's LNITMSEQ, so each line gets only its own taxes.
                            dsDataSet = GetInvoiceTaxInfo(sSOPNUMBE, txnline.LNITMSEQ);
                            lstTaxInfos = new ModelHandler<TaxInfo>().FillModel(dsDataSet.Tables["TaxInfo"]);

                            if (lstTaxInfos != null && lstTaxInfos.Count > 0)
                            {
                                XElement xTxnLineTaxs = new XElement("LineTaxs");
                                foreach (TaxInfo txnLineTax in lstTaxInfos)
                                {
                                    XElement xLineTax = new XElement(INV_SOP_LINE_TAX);
                                    FillPropertyToXElement(ref xLineTax, txnLineTax, INV_SOP_LINE_TAX, sSOPNUMBE, txnline.LNITMSEQ);
                                    xTxnLineTaxs.Add(xLineTax);
                                }
                                CombineTxnAndTax(ref xTransactionLine, xTxnLineTaxs);
                            }

                            // Lots are not nested here. They go to the flat xLots list, each
                            // tagged with SOP number and item, so CombineLineAndLots can match
                            // them to lines later.
                            lstLOT = GetLots(sSOPNUMBE, txnline.ITEMNMBR.Trim(), txnline.LNITMSEQ.ToString());
                            if (lstLOT != null && lstLOT.Count > 0)
                            {
                                foreach (LOT lot in lstLOT)
                                {
                                    XElement xLot = new XElement("LOT");
                                    FillPropertyToXElement(ref xLot, lot, "LOT", sSOPNUMBE, txnline.LNITMSEQ, txnline.ITEMNMBR.Trim());
                                    // Each lot takes the unit of measure from its line, read from
                                    // the UOFM child that FillPropertyToXElement created from the
                                    // line's properties.
                                    XElement xtmpLot = new XElement(UOFM);
                                    xtmpLot.Value = xTransactionLine.Element(UOFM)?.Value;
                                    xLot.Add(xtmpLot);
                                    xLots.Add(xLot);
                                }
                            }
                            xLines.Add(xTransactionLine);
                        }
                    }
                    #endregion
                    #endregion
                }
                #endregion
                #region Conso
                // Settings and grouping run only when at least one header and one line were built
                // across all documents; otherwise both output lists keep their incoming values.
                if (xHeaders.HasElements && xLines.HasElements)
                {
                    lstInvoiceHeader = GetImportSettings(xHeaders, isInvoice2);

                    // The split comes after GetImportSettings has set ConsolidateBasedOn from
                    // config for every header. Headers with an empty setting are treated as single
                    // documents.
                    List<InvoiceHeader> lstConsoHeaders = lstInvoiceHeader.Where(e => !string.IsNullOrEmpty(e.ConsolidateBasedOn)).ToList();
                    List<InvoiceHeader> lstNormalHeaders = lstInvoiceHeader.Where(e => string.IsNullOrEmpty(e.ConsolidateBasedOn)).ToList();

                    // Only non-consolidated documents get their lots nested into lines; lots of
                    // consolidated documents stay only in xLots.
                    if (lstNormalHeaders.Count > 0 && xLots.HasElements)
                    {
                        #region CombineLineAndLots
                        CombineLineAndLots(lstNormalHeaders, ref xLines, xLots);
                        #endregion
                    }
                    if (lstConsoHeaders.Count != 0)
                    {
                        #region xInvoiceHeader Consolidate based on
                        lstConsoHeader = ConsolidateDocHeader(lstConsoHeaders);
                        #endregion
                    }
                }
                #endregion
                LogMethodEnded(_sCLASS_NAME, methodName);
            }
            catch (Exception exc)
            {
                // log entry and exit
                LogException(exc);

                // add error msg
                if (exc.InnerException != null)
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exc.InnerException.Message, TransactionMode.Import));
                else
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exc.Message, TransactionMode.Import));

                // By this point the error text, with the inner exception's message preferred, is
                // already in _ResponseStatusList for the caller to report.
                throw exc;
            }
        }

        /// <summary>
        /// Nests each lot under the line it belongs to, matching on SOP number, item number and
        /// line sequence, all compared as exact strings. A lot that already sits under xLots is
        /// copied when added to a line, so xLots keeps its own. A line or lot lacking any of those
        /// children makes .Value throw NullReferenceException.
        /// </summary>
        private void CombineLineAndLots(List<InvoiceHeader> lstNormalHeaders, ref XElement xLines, XElement xLots)
        {
            var methodName = "CombineLineAndLots()";
            LogMethodStarted(_sCLASS_NAME, methodName);
                
            foreach (InvoiceHeader header in lstNormalHeaders)
            {
                // InitialSOPNUM holds the header's trimmed SOPNUMBE, and lines carry the trimmed
                // number too, so the exact string comparison below lines them up.
                string sSOPNUM = header.InitialSOPNUM;
                
                 // Lines are matched to headers through the SOPNUMBE child that
                 // FillPropertyToXElement appends to every "Line" element.
                 var xLineList = xLines.Elements().Where(x => x.Element("SOPNUMBE").Value == sSOPNUM).ToList();
            
                foreach (XElement xLine in xLineList)
                {
                    string sLineCode = xLine.Element(ITEMNMBR).Value;
                    // The sequence is compared as text, so lines and lots must format the number
                    // the same way for a lot to be found.
                    string sLineNum = xLine.Element(LNITMSEQ).Value;
                
                    var xLotsList = xLots.Elements().Where(x => x.Element("SOPNUMBE").Value == sSOPNUM
                                                            && x.Element(ITEMNMBR).Value == sLineCode 
                                                            && x.Element(LNITMSEQ).Value == sLineNum).ToList(); 
                    foreach (XElement xlot in xLotsList)
                   {
                       xLine.Add(xlot);
                   }
                }
            }

            LogMethodEnded(_sCLASS_NAME, methodName);
        }

        /// <summary>
        /// Turns a set of tax rows into one INV_SOP_TAX element with one child per row, named after
        /// its tax detail ID and holding that row's fields. \W characters become underscores, and
        /// an ID starting with a digit gets a "Tax_" prefix, since XML names cannot start with one:
        /// "GST 5%" gives GST_5_, and "10-VAT" gives Tax_10_VAT. An empty ID makes Substring throw.
        /// </summary>
        private void CombineTxnAndTax(ref XElement xTxn, XElement xTxnTaxs)
        {
            var methodName = "CombineTxnAndTax()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            XElement xTaxRow = new XElement(INV_SOP_TAX);
            Regex rgx = new Regex("\\W");
            // i only receives TryParse's output; the parsed digit itself plays no further part.
            int i = 0;
            foreach (XElement xTxnTax in xTxnTaxs.Elements())
            {
                XElement xtemp = null;
                // Only the first character is tested, so "1A" and "9" both take the prefixed
                // branch, while "A1" keeps its own name.
                if (!int.TryParse(xTxnTax.Element(INV_SOP_TAX_DTL_ID).Value.Trim().Substring(0, 1), out i))
                {
                    xtemp = new XElement(rgx.Replace(xTxnTax.Element(INV_SOP_TAX_DTL_ID).Value.Trim(), "_"));
                }
                else
                {
                    var str = "Tax_" + xTxnTax.Element(INV_SOP_TAX_DTL_ID).Value;
                    xtemp = new XElement(rgx.Replace(str.Trim(), "_"));
                }
                // The row's children include the tax detail ID, so each renamed element still
                // holds its original ID as a child.
                foreach (XElement xTax in xTxnTax.Elements())
                {
                    xtemp.Add(xTax);
                }
                // Two rows with the same ID give two sibling elements of the same name.
                xTaxRow.Add(xtemp);
            }
            xTxn.Add(xTaxRow);
            LogMethodEnded(_sCLASS_NAME, methodName);
        }

        /// <summary>
        /// Returns headers whose ConsolidateBasedOn equals INV_SOP_TEXT2_TEXT4, customer by
        /// customer in first-seen order. Within each customer they are sorted by USERDEF2 then
        /// USRDEF04, descending, after ConsolidateDocHeaderPerCustomer has set their target
        /// numbers. Headers with any other non-empty setting are left out of the result.
        /// </summary>
        private List<InvoiceHeader> ConsolidateDocHeader(List<InvoiceHeader> lstConsoHeaders)
        {
            var methodName = "ConsolidateDocHeader()";
            LogMethodStarted(_sCLASS_NAME, methodName);
            List<InvoiceHeader> lstConsoHeader = new List<InvoiceHeader>();
            #region Conso by custo
            foreach (string sCustId in lstConsoHeaders.Select(hdr => hdr.CustomerNo).Distinct().ToList())
            {
                #region Conso by F24
                // The sort puts equal USERDEF2/USRDEF04 pairs next to each other. The per-customer
                // pass depends on this, because it compares each header only with the start of the
                // current group.
                List<InvoiceHeader> lstConsoByF24 = lstConsoHeaders.Where(hdr => hdr.ConsolidateBasedOn == INV_SOP_TEXT2_TEXT4 && hdr.CustomerNo == sCustId)
                                                        .OrderByDescending(hdr => hdr.USERDEF2)
                                                        .ThenByDescending(hdr => hdr.USRDEF04).ToList();
                ConsolidateDocHeaderPerCustomer(lstConsoByF24);
                lstConsoHeader.AddRange(lstConsoByF24);
                #endregion
            }
            #endregion
            LogMethodEnded(_sCLASS_NAME, methodName);
            return lstConsoHeader;
        }

        /// <summary>
        /// Walks the sorted list once, starting a group at each header whose pair differs, ignoring
        /// case, from the current group's. That header keeps its own number, and later equal
        /// headers get its InitialSOPNUM as ConsolidatedSOPNUM. Example: A(X,Y), B(X,Y) and C(X,Z)
        /// sort to C, A, B; C starts a group, A starts another, and B gets A's number. Headers
        /// missing either value are skipped and neither join nor break a group.
        /// </summary>
        private void ConsolidateDocHeaderPerCustomer(List<InvoiceHeader> lstConsoByF24)
        {
            var methodName = "ConsolidateDocHeaderPerCustomer()";
            LogMethodStarted(_sCLASS_NAME, methodName);
            if (lstConsoByF24.Any())
            {
                string sF24Value = string.Empty;
                string sF26Value = string.Empty;
                string sFinalSOPNUM = string.Empty;
                foreach (InvoiceHeader invoiceHeader in lstConsoByF24)
                {
                    #region Get Final SOPNumb
                    if (!string.IsNullOrEmpty(invoiceHeader.USERDEF2) && !string.IsNullOrEmpty(invoiceHeader.USRDEF04))
                    {
                        if (invoiceHeader.ConsolidateBasedOn.Equals(INV_SOP_TEXT2_TEXT4) && invoiceHeader.USERDEF2.ToUpper().Equals(sF24Value.ToUpper()) && invoiceHeader.USRDEF04.ToUpper().Equals(sF26Value.ToUpper()))
                        {
                            // Group starters are not given a ConsolidatedSOPNUM here; only the
                            // later members of a group are.
                            invoiceHeader.ConsolidatedSOPNUM = sFinalSOPNUM;
                        }
                        else
                        {
                            sFinalSOPNUM = invoiceHeader.InitialSOPNUM;
                            sF24Value = invoiceHeader.USERDEF2;
                            sF26Value = invoiceHeader.USRDEF04;
                            continue;
                        }
                    }
                    #endregion
                }
            }
            LogMethodEnded(_sCLASS_NAME, methodName);
        }

        /// <summary>
        /// Builds one InvoiceHeader per header element, then sets ConsolidateBasedOn and
        /// bNotConsolidateLikeLineItems from configuration for each distinct customer. Every
        /// header's customer is in that loop, so a ConsolidateBasedOn read from the element is
        /// always overwritten. A header without CUSTNMBR throws; the other fields default to "".
        /// </summary>
        private List<InvoiceHeader> GetImportSettings(XElement xHeaders, bool isInvoice2)
        {
            var methodName = "GetImportSettings()";
            LogMethodStarted(_sCLASS_NAME, methodName);
            List<InvoiceHeader> lstInvoiceHeader = xHeaders.Elements().Select(ele => new InvoiceHeader(ele)
            {
                CustomerNo = ele.Element("CUSTNMBR").Value.Trim(),
                ConsolidateBasedOn = ele.Element("ConsolidateBasedOn")?.Value ?? "",
                InitialSOPNUM = ele.Element("SOPNUMBE")?.Value ?? "",
                USERDEF2 = ele.Element("USERDEFINED2")?.Value ?? "",
                USRDEF04 = ele.Element("USRDEF04")?.Value ?? ""
            }).ToList();

            foreach (string cust in lstInvoiceHeader.Select(hdr => hdr.CustomerNo).Distinct().ToList())
            {
                if (_ImportInvoice2 && isInvoice2)
                {
                    // The partner config has to be loaded before the reads below, which then
                    // answer for this customer. "Invoice2" is used only when both the plugin flag
                    // and the caller's isInvoice2 are set.
                    GetPartnerLevelConfigSettings(cust, "Invoice2");
                }
                else
                {
                    GetPartnerLevelConfigSettings(cust, "Invoice");
                }

                // get import configuration values
                bool bPartnerLevelSetting = _oConfigSettings.GetBoolValue(INV_SOP_USE_PARTNER_LEVEL_SETTING, false);
                // The partner-level flag read just above is passed into both setting reads, so the
                // same customer can get different values depending on it.
                string sConsolidateBasedOn = _oConfigSettings.GetValue(INV_SOP_CONSOLIDATED_BASED_ON, string.Empty, bPartnerLevelSetting);
                bool bNotConsolidateLikeLineItems = _oConfigSettings.GetBoolValue(INV_SOP_NOT_CONSO_LIKE_LINE, false, bPartnerLevelSetting);
                foreach (InvoiceHeader hdr in lstInvoiceHeader.Where(hdr => hdr.CustomerNo == cust).ToList())
                {
                    hdr.ConsolidateBasedOn = sConsolidateBasedOn;
                    hdr.bNotConsolidateLikeLineItems = bNotConsolidateLikeLineItems;
                }
            }
            LogMethodEnded(_sCLASS_NAME, methodName);
            return lstInvoiceHeader;
        }

        /// <summary>
        /// Copies every property of Txn into child elements of xTransaction, then adds extras
        /// depending on elementName. "Line" and "LOT" get SOPNUMBE and the line flag, "LOT" also
        /// gets ITEMNMBR, and the header gets its site-address group. Other element names, such as
        /// the tax elements, get only the properties.
        /// </summary>
        private void FillPropertyToXElement<T>(ref XElement xTransaction, T Txn, string elementName, string SOPNUMBE, int LNITMSEQ, string ITEMNMBR = null) where T : new()
        {
            XElement xSopNumber = new XElement("SOPNUMBE");
            xSopNumber.Value = SOPNUMBE;
            // For header elements, properties whose names start with INV_SOP_SITE are collected
            // here instead of in the header. The group is appended after all other properties.
            XElement xTxnAddress = new XElement(INV_SOP_SITE_ADDRESS);// To be used later for each line
            // Every public property becomes a child element named after it; a null property
            // value gives an empty element.
            foreach (System.Reflection.PropertyInfo prop in Txn.GetType().GetProperties())
            {
                XElement xTemp = new XElement(prop.Name);
                xTemp.Value = Convert.ToString(prop.GetValue(Txn)).Trim();
                // We should look  write the XMl Header.. for the address we need to create the new tag 
                // otherwise the XML is too long to look at !!
                if (elementName.Equals(INV_SOP_HEADER) && prop.Name.StartsWith(INV_SOP_SITE))
                {
                   xTxnAddress.Add(xTemp);
                   continue;
                }
                else
                {
                    xTransaction.Add(xTemp);
                }
            }
            // Lines and lots carry the SOP number twice: as SOPNUMBE, used for matching, and as
            // the line flag element. ITEMNMBR must be passed for "LOT", because otherwise setting
            // the value throws.
            if(elementName == "Line")
            {
                xTransaction.Add(xSopNumber);

                XElement xFlag = new XElement(INV_SOP_LINE_FLAG);
                xFlag.Value = SOPNUMBE;
                xTransaction.Add(xFlag);
            }
            else if (elementName == INV_SOP_HEADER)
            {
                xTransaction.Add(xTxnAddress);
            }
            else if (elementName == "LOT")
            {
                xTransaction.Add(xSopNumber);
                XElement xFlag = new XElement(INV_SOP_LINE_FLAG);
                xFlag.Value = SOPNUMBE;
                xTransaction.Add(xFlag);

                XElement xItemNumber = new XElement("ITEMNMBR");
                xItemNumber.Value = ITEMNMBR;
                xTransaction.Add(xItemNumber);
            }
        }

        /// <summary>
        /// Writes one transaction element with key "0" and an empty ID, holding an IV_ITEM_IMPORT
        /// element filled from the inventory query. The two WriteEndElement calls close the data
        /// element and then the transaction, in that order. On success an Info status is added; on
        /// failure the error is logged, recorded and rethrown.
        /// </summary>
        private void DoInventoryReport(XmlNode xmlRequest, XmlWriter xmlWriter)
        {
            var methodName = "DoInventoryReport()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            try
            {
                #region xml for transaction nodes
                xmlWriter.WriteStartElement(TRANSACTION_TAG);
                xmlWriter.WriteAttributeString(TRANSACTIONKEY_ATTRIBUTE, "0");
                xmlWriter.WriteAttributeString(TRANSACTIONID_ATTRIBUTE, "");
                #endregion

                #region xml for transaction data nodes           
                xmlWriter.WriteStartElement(IV_ITEM_IMPORT);

                InventoryItem item = new InventoryItem();
                InventorySiteDetail itemsite = new InventorySiteDetail();
                
                DataTable dtInventory = GetInventoryInfo();

                if (_bSumAcrossSite == true)
                {
                    // _bSumAcrossSite picks the writer. Only the summing writer receives the site
                    // model; the per-site writer gets just the item model.
                    WriteImportXmlSumInventoryReport(dtInventory, item, itemsite).WriteTo(xmlWriter);
                }
                else
                {
                    WriteImportXmlInventoryReport(dtInventory, item).WriteTo(xmlWriter);
                }

                xmlWriter.WriteEndElement();
                #endregion
                xmlWriter.WriteEndElement();

                // insert post processing messages
                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_TRANSACTION_SUCCESSFUL, TransactionMode.Import, IV_INVENTORY_REPORT, "0", "0"));
                LogMethodEnded(_sCLASS_NAME, methodName);
            }
            catch (Exception exc)
            {
                // log entry and exit
                LogTrace("Error Write Inventory Report Xml: " + exc.ToString());
                LogException(exc);

                // add error msg
                if (exc.InnerException != null)
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exc.InnerException.Message, TransactionMode.Import));
                else
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exc.Message, TransactionMode.Import));

                // preserve callstack
                throw;
            }
        }

        /// <summary>
        /// Uses the same transaction wrapper as DoInventoryReport with key "0", but its data
        /// element is IV_CATALOG. It is filled in one pass from the catalog query, using the item,
        /// site and list price models.
        /// </summary>
        private void DoCatalog(XmlNode xmlRequest, XmlWriter xmlWriter)
        {
            var methodName = "DoCatalog()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            try
            {
                #region xml for transaction nodes
                xmlWriter.WriteStartElement(TRANSACTION_TAG);
                xmlWriter.WriteAttributeString(TRANSACTIONKEY_ATTRIBUTE, "0");
                xmlWriter.WriteAttributeString(TRANSACTIONID_ATTRIBUTE, "");
                #endregion

                #region xml for transaction data nodes           
                xmlWriter.WriteStartElement(IV_CATALOG);

                CatalogItem catalogItem = new CatalogItem();
                CatalogSiteDetail catalogSite = new CatalogSiteDetail();
                CatalogListPrice catalogListPrice = new CatalogListPrice();

                DataTable dtCatalog = GetCatalogInfo();
                WriteImportXmlCatalog(dtCatalog, catalogItem, catalogSite, catalogListPrice).WriteTo(xmlWriter);

                xmlWriter.WriteEndElement();
                #endregion
                xmlWriter.WriteEndElement();

                // insert post processing messages
                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_TRANSACTION_SUCCESSFUL, TransactionMode.Import, IV_CATALOG, "0", "0"));
                LogMethodEnded(_sCLASS_NAME, methodName);
            }
            catch (Exception exc)
            {
                // log entry and exit
                LogTrace("Error WriteCatalog Xml: " + exc.ToString());
                LogException(exc);

                // add error msg
                if (exc.InnerException != null)
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exc.InnerException.Message, TransactionMode.Import));
                else
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exc.Message, TransactionMode.Import));

                // preserve callstack
                throw;
            }
        }

        #region Readers

        /// <summary>
        /// The SOP type of a document, as the start recorded it in the lookup list.
        /// </summary>
        private int GetTxnType(string txnid)
        {
            // The lookup stores the type as text, which is parsed here; a non-numeric value makes
            // int.Parse throw FormatException.
            return int.Parse(_TxnTypeLookupList[txnid]);
        }

        /// <summary>
        /// The document's HEADER and LINE tables, open or posted.
        /// </summary>
        private DataSet GetTxn(string txnid, int soptype)
        {
            LogTrace(string.Format("Execute {0}, Parameters:{1},{2}", TC_Get_Txn, txnid, soptype));
            // All readers share _GPStoredProcedure. The name is set right before each execute, so
            // one call must finish before another reader sets a different name. Arguments are
            // passed in the procedure's parameter order.
            _GPStoredProcedure.StoredProcedureName = TC_Get_Txn;
            return _GPStoredProcedure.ExecuteDataSet(txnid, soptype);
        }

        private List<TrackingNumber> GetTrackingNumber(string txnid, int soptype)
        {
            LogTrace(string.Format("Execute {0}, Parameters:{1},{2}", TC_Get_TrackingNumber, txnid, soptype));
            _GPStoredProcedure.StoredProcedureName = TC_Get_TrackingNumber;
            // The returned rows are mapped to TrackingNumber models through ModelHandler, the same
            // way the header and line tables are mapped.
            return new ModelHandler<TrackingNumber>().FillModel(_GPStoredProcedure.ExecuteDataTable(txnid, soptype));
        }

        /// <summary>
        /// The TaxInfo table of one line; line 0 gives the header taxes.
        /// </summary>
        private DataSet GetInvoiceTaxInfo(string sopnumbe, int lnitmseq)
        {
            LogTrace(string.Format("Execute {0}, Parameters:{1},{2}", TC_Get_Invoice_Tax_Info, sopnumbe, lnitmseq));
            _GPStoredProcedure.StoredProcedureName = TC_Get_Invoice_Tax_Info;
            return _GPStoredProcedure.ExecuteDataSet(sopnumbe, lnitmseq);
        }

        private List<LOT> GetLots(string sopnumbe, string itemnmbr, string lnitmseq)
        {
            LogTrace(string.Format("Execute {0}, Parameters:{1},{2},{3}", TC_Get_Lots, sopnumbe, itemnmbr, lnitmseq));
            _GPStoredProcedure.StoredProcedureName = TC_Get_Lots;
            // The sequence arrives as text and is parsed back to an int for the procedure; a
            // non-numeric value throws FormatException.
            return new ModelHandler<LOT>().FillModel(_GPStoredProcedure.ExecuteDataTable(sopnumbe, itemnmbr, int.Parse(lnitmseq)));
        }

        /// <summary>
        /// Inventory rows filtered by the inventory settings, passed as parameter values.
        /// </summary>
        private DataTable GetInventoryInfo()
        {
            // The same setting values feed both the inventory and the catalog procedure, so both
            // reports apply the same filters.
            object[] paraValues = GetInventorySettingValues();
            LogTrace(string.Format("Execute {0}, Parameters:{1}", TC_Get_Inventory_Info, string.Join(",", paraValues)));
            _GPStoredProcedure.StoredProcedureName = TC_Get_Inventory_Info;
            return _GPStoredProcedure.ExecuteDataTable(paraValues);
        }

        /// <summary>
        /// Catalog rows: RCRDTYPE 1 rows carry the item details and one list price each, other
        /// rows are the item's sites.
        /// </summary>
        private DataTable GetCatalogInfo()
        {
            object[] paraValues = GetInventorySettingValues();
            LogTrace(string.Format("Execute {0}, Parameters:{1}", TC_Get_Catalog_Info, string.Join(",", paraValues)));
            _GPStoredProcedure.StoredProcedureName = TC_Get_Catalog_Info;
            return _GPStoredProcedure.ExecuteDataTable(paraValues);
        }

        /// <summary>
        /// Item types, item range, site range, site, class and inactive flag, in the order of the
        /// inventory procedures' parameters.
        /// </summary>
        private object[] GetInventorySettingValues()
        {
            // The site range is read from configuration on every call, with false as the third
            // argument, while the other values come straight from fields.
            return new object[] { _sItems, _sItemTypes, _sRanges, _sItemInfoRangeFrom, _sItemInfoRangeTo,
                _oConfigSettings.GetValue(FRAMEWORK_PARAM_SITE_RANGE_FROM, string.Empty, false), _oConfigSettings.GetValue(FRAMEWORK_PARAM_SITE_RANGE_TO, string.Empty, false),
                _sLocationCode, _sClassID, _sIncludeInactiveItems };
        }

        #endregion
    }
}
