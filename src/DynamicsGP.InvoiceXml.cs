/*
 * Builds the invoice part of the outgoing XML from header, line and lot element trees.
 * ConsolidateTxn rewrites those trees in place so that invoices sharing a consolidated number
 * become one invoice: it drops the folded headers, merges like lots and lines unless the group's
 * header has bNotConsolidateLikeLineItems set, and copies matching lots under their lines.
 * WriteInvoiceXml then streams each remaining header and its lines to an XmlWriter, renaming
 * source field names, and adds success statuses to _ResponseStatusList. It finds lines by an
 * INV_SOP_LINE_FLAG value that consolidation sets to the consolidated number, so merged lines
 * appear under the surviving header only if consolidation runs first. WriteConsolidatedTxnsXml
 * writes the map from each consolidated number back to its source invoices, and RestructLines
 * regroups the LOT children of each line under one container.
 */
using Microsoft.Dynamics.GP.eConnect;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPBasePlugin
    {
        /// <summary>
        /// Wraps the LOT children of each line in a single LOT container and rebuilds each original
        /// LOT as an element named XML_ECONNECT_taSopLotAuto that holds its fields. Example: a line
        /// with two LOT children ends with one LOT child containing two XML_ECONNECT_taSopLotAuto
        /// elements, in their original order. Lines with no LOT child are left unchanged. Only
        /// direct children named exactly LOT are moved, and the new container is appended after the
        /// line's other fields.
        /// </summary>
        private void RestructLines(ref XElement xLines)
        {
            string sMETHOD_NAME = "RestructLines()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            foreach (XElement xLn in xLines.Elements())
            {
                if (xLn.Element("LOT") != null)
                {
                    XElement xLotParent = new XElement("LOT");
                    // The LOT elements are collected into a list before they are removed, so they
                    // can still be read after they are detached from the line.
                    List<XElement> lstLots = new List<XElement>();
                    foreach (XElement e in xLn.Elements())
                    {
                        if (e.Name.ToString().Equals("LOT"))
                        {
                            lstLots.Add(e);
                        }
                    }
                    // Without this removal the original LOT elements would stay beside the new
                    // container.
                    xLn.Elements().Where(LNE => LNE.Name.ToString().Equals("LOT")).Remove();
                    foreach (XElement xLot in lstLots)
                    {
                        XElement element = new XElement(XML_ECONNECT_taSopLotAuto);
                        // A detached LOT keeps its children, so its fields can still be read here;
                        // only the fields move into the new element, not the LOT tag itself.
                        element.Add(xLot.Elements());
                        xLotParent.Add(element);
                    }
                    xLn.Add(xLotParent);
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Writes one ConsolidatedTransactions block that lists, for each consolidated number
        /// shared by at least two headers, the source invoice numbers folded into it. Example:
        /// headers A→X, B→X and C→C produce one transaction keyed X with entries for A and B, and
        /// C's one-member group writes nothing. The wrapper is written whenever the list is
        /// non-empty, even if no group qualifies. An empty list writes nothing at all.
        /// </summary>
        private void WriteConsolidatedTxnsXml(XmlWriter xmlWriter, List<InvoiceHeader> lstConsoHeader, bool isInvoice2)
        {
            string sMETHOD_NAME = "WriteConsolidatedTxnsXml()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            // Invoice IDs take precedence over posted invoice IDs. If neither collection has
            // entries, the suffix stays empty and the keys equal the raw numbers.
            string sInvoiceTypeSuffix = string.Empty;
            if (_InvoiceTxnIds.Any())
            {
                sInvoiceTypeSuffix = SUFFIX_INV;
            }
            else if (_PostedInvoiceTxnIds.Any())
            {
                sInvoiceTypeSuffix = SUFFIX_INVP;
            }

            if (lstConsoHeader.Any())
            {
                xmlWriter.WriteStartElement("ConsolidatedTransactions");

                foreach (string sConsoKey in lstConsoHeader.Select(hdr1 => hdr1.ConsolidatedSOPNUM).Distinct().ToList())
                {
                    List<InvoiceHeader> headers = lstConsoHeader.Where(hdr2 => hdr2.ConsolidatedSOPNUM == sConsoKey).ToList();
                    // A group of one is a header that was not merged with anything, so it gets no
                    // consolidation entry.
                    if (headers.Count >= 2)
                    {
                        xmlWriter.WriteStartElement(TRANSACTION_TAG);
                        // With _bUseUniqueFrameworkKeys set, the key carries the suffix, for
                        // example X plus SUFFIX_INV; otherwise it is the bare consolidated number.
                        xmlWriter.WriteAttributeString(TRANSACTIONKEY_ATTRIBUTE,
                            _bUseUniqueFrameworkKeys ? sConsoKey + sInvoiceTypeSuffix : sConsoKey);

                        foreach (InvoiceHeader hdr in headers)
                        {
                            xmlWriter.WriteStartElement("ConsolidatedTransaction");
                            // The key element follows the same suffix rule as the group key, while
                            // the ID element always holds the bare initial number.
                            xmlWriter.WriteElementString(TRANSACTIONKEY_ATTRIBUTE, _bUseUniqueFrameworkKeys ? hdr.InitialSOPNUM + sInvoiceTypeSuffix : hdr.InitialSOPNUM);
                            xmlWriter.WriteElementString(TRANSACTIONID_ATTRIBUTE, hdr.InitialSOPNUM);
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                    }
                }
                xmlWriter.WriteEndElement();
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Streams each header in xHeaders as one transaction, nests its matching lines after the
        /// header block, then adds a success status for it. Lines are matched by an
        /// INV_SOP_LINE_FLAG value equal to the header's SOPNUMBE. Every header needs SOPNUMBE and
        /// SOPTYPE children and every line needs an INV_SOP_LINE_FLAG child, or the Value lookups
        /// throw.
        /// </summary>
        private void WriteInvoiceXml(XElement xHeaders, XElement xLines, XElement xLots, XmlWriter xmlWriter, bool isInvoice2)
        {
            string sMETHOD_NAME = "WriteInvoiceXml()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            foreach (XElement xHeader in xHeaders.Elements())
            {
                string sSOPNUM = xHeader.Element("SOPNUMBE").Value;
                string sSOPTYPE = xHeader.Element("SOPTYPE").Value;
                // Same suffix precedence as in WriteConsolidatedTxnsXml. It is worked out again
                // for each header, although the result does not depend on the header.
                string sInvoiceTypeSuffix = string.Empty;
                if (_InvoiceTxnIds.Any())
                {
                    sInvoiceTypeSuffix = SUFFIX_INV;
                }
                else if (_PostedInvoiceTxnIds.Any())
                {
                    sInvoiceTypeSuffix = SUFFIX_INVP;
                }
                string sId = xHeader.Element("SOPNUMBE").Value;

                xmlWriter.WriteStartElement(TRANSACTION_TAG);                
                // Only headers of SOP type 3 get the suffix on their key; other types keep the
                // bare number. Example: SOPNUMBE INV001 of type 3 with unique keys on gives the
                // key INV001 plus the suffix, while the ID attribute stays INV001.
                if (sSOPTYPE.Equals("3") && _bUseUniqueFrameworkKeys)
                {
                    sId = sId + sInvoiceTypeSuffix;
                }

                xmlWriter.WriteAttributeString(TRANSACTIONKEY_ATTRIBUTE, sId);
                xmlWriter.WriteAttributeString(TRANSACTIONID_ATTRIBUTE, sSOPNUM);
                // Two nested elements of the same name are opened here. Together with the
                // transaction element, they are closed by the three WriteEndElement calls after
                // the lines.
                if (isInvoice2)
                {
                    xmlWriter.WriteStartElement("Invoice2");
                    xmlWriter.WriteStartElement("Invoice2");
                }
                else
                {
                    xmlWriter.WriteStartElement("Invoice");
                    xmlWriter.WriteStartElement("Invoice");
                }
                // The number is trimmed here, while the key and ID attributes keep any padding
                // present in SOPNUMBE.
                xmlWriter.WriteAttributeString("INV_NUMBER", sSOPNUM.Trim());
                xmlWriter.WriteStartElement(INV_SOP_HEADER);

                // Leaf fields are renamed to their output names. Fields that have children are
                // copied recursively by ProcessChildElement.
                foreach (XElement e in xHeader.Elements())
                {
                    if (!e.HasElements)
                    {
                        // Matching uses the upper-cased name, but the default branch writes the
                        // name with its original casing.
                        switch (e.Name.ToString().ToUpper())
                        {
                            case DOCAMNT:                                
                                // This continue moves on to the next header field, so DOCAMNT is
                                // left out of the output.
                                continue;                                
                            case "REQSHIPDATE":
                                xmlWriter.WriteElementString("ReqShipDate", e.Value);
                                break;
                            case "SHIPTONAME":
                                xmlWriter.WriteElementString(SHIP_TO_NAME, e.Value);
                                break;
                            case "CCODE":
                                xmlWriter.WriteElementString("CCode", e.Value);
                                break;
                            case "ORIGNUMB":
                                xmlWriter.WriteElementString(ORDER_NUMBER, e.Value);
                                break;
                            case "HTAXAMNT":
                                xmlWriter.WriteElementString("TAXAMNT", e.Value);
                                break;
                            case "DMSTORENUMBER":
                                xmlWriter.WriteElementString("StoreNumber", e.Value);
                                break;
                            case "DMDCCODE":
                                xmlWriter.WriteElementString(DC_CODE, e.Value);
                                break;
                            case "DMMARKFORCODE":
                                xmlWriter.WriteElementString(MARK_FOR_CODE, e.Value);
                                break;
                            case "DMDEPARTMENTNUMBER":
                                xmlWriter.WriteElementString("DepartmentNumber", e.Value);
                                break;
                            case "DMCUSTOMFIELD1":
                                xmlWriter.WriteElementString(CUSTOM_FIELD1, e.Value);
                                break;
                            case "DMCUSTOMFIELD2":
                                xmlWriter.WriteElementString(CUSTOM_FIELD2, e.Value);
                                break;
                            default:
                                xmlWriter.WriteElementString(e.Name.ToString(), e.Value);
                                break;
                        }
                    }
                    else
                    {
                        this.ProcessChildElement(xmlWriter, e);
                    }
                }
                xmlWriter.WriteEndElement();

                // ToList fixes the set of matching lines before writing starts. A line whose flag
                // matches no header in xHeaders is never written.
                foreach (XElement xLine in xLines.Elements().Where(LNE => LNE.Element(INV_SOP_LINE_FLAG).Value.Equals(sSOPNUM)).ToList())
                {
                    xmlWriter.WriteStartElement("LINE");
                    // SOPTYPE comes from the header and is written first in every line, ahead of
                    // the line's own fields.
                    xmlWriter.WriteElementString("SOPTYPE", sSOPTYPE);

                    foreach (XElement e in xLine.Elements())
                    {
                        if (!e.HasElements)
                        {
                            // Line fields with a B prefix map to the unprefixed output name,
                            // LTAXAMNT becomes TAXAMNT and COMMENTn becomes COMMENT_n. FLAG is
                            // dropped, and any other name passes through unchanged.
                            switch (e.Name.ToString().ToUpper())
                            {
                                case "FLAG":                                    
                                    continue;                                    
                                case "BEXTDCOST":
                                    xmlWriter.WriteElementString("EXTDCOST", e.Value);
                                    break;
                                case "BOREXTCST":
                                    xmlWriter.WriteElementString("OREXTCST", e.Value);
                                    break;
                                case "BTRDISAMT":
                                    xmlWriter.WriteElementString("TRDISAMT", e.Value);
                                    break;
                                case "BORTDISAM":
                                    xmlWriter.WriteElementString(ORD_ORTDISAM, e.Value);
                                    break;
                                case "BREQSHIPDATE":
                                    xmlWriter.WriteElementString("ReqShipDate", e.Value);
                                    break;
                                case "BACTLSHIP":
                                    xmlWriter.WriteElementString(ACTLSHIP, e.Value);
                                    break;
                                case "BSHIPMTHD":
                                    xmlWriter.WriteElementString("SHIPMTHD", e.Value);
                                    break;
                                case "BCOMMNTID":
                                    xmlWriter.WriteElementString("COMMNTID", e.Value);
                                    break;
                                case "BPRSTADCD":
                                    xmlWriter.WriteElementString("PRSTADCD", e.Value);
                                    break;
                                case "BSHIPTONAME":
                                    xmlWriter.WriteElementString(SHIP_TO_NAME, e.Value);
                                    break;
                                case "BCNTCPRSN":
                                    xmlWriter.WriteElementString("CNTCPRSN", e.Value);
                                    break;
                                case "BADDRESS1":
                                    xmlWriter.WriteElementString("ADDRESS1", e.Value);
                                    break;
                                case "BADDRESS2":
                                    xmlWriter.WriteElementString("ADDRESS2", e.Value);
                                    break;
                                case "BADDRESS3":
                                    xmlWriter.WriteElementString("ADDRESS3", e.Value);
                                    break;
                                case "BCITY":
                                    xmlWriter.WriteElementString("CITY", e.Value);
                                    break;
                                case "BSTATE":
                                    xmlWriter.WriteElementString("STATE", e.Value);
                                    break;
                                case "BZIPCODE":
                                    xmlWriter.WriteElementString("ZIPCODE", e.Value);
                                    break;
                                case "BCCODE":
                                    xmlWriter.WriteElementString("CCode", e.Value);
                                    break;
                                case "BCOUNTRY":
                                    xmlWriter.WriteElementString("COUNTRY", e.Value);
                                    break;
                                case "BQTYTOINV":
                                    xmlWriter.WriteElementString("QTYTOINV", e.Value);
                                    break;
                                case "BQTYCANCE":
                                    xmlWriter.WriteElementString("QTYCANCE", e.Value);
                                    break;
                                case "LTAXAMNT":
                                    xmlWriter.WriteElementString("TAXAMNT", e.Value);
                                    break;
                                case "COMMENT1":
                                    xmlWriter.WriteElementString("COMMENT_1", e.Value);
                                    break;
                                case "COMMENT2":
                                    xmlWriter.WriteElementString("COMMENT_2", e.Value);
                                    break;
                                case "COMMENT3":
                                    xmlWriter.WriteElementString("COMMENT_3", e.Value);
                                    break;
                                case "COMMENT4":
                                    xmlWriter.WriteElementString("COMMENT_4", e.Value);
                                    break;
                                case "CSTPONBR":
                                    // A merged line can hold a comma-joined list of POs; if every
                                    // part is blank, an empty value is written instead. Example:
                                    // two blank POs merged as ", " split into "" and " ", both
                                    // blank, so CSTPONBR is written empty, while "P1, " is written
                                    // unchanged.
                                    if (e.Value.Split(',').All(po => string.IsNullOrWhiteSpace(po)))
                                    {
                                        xmlWriter.WriteElementString("CSTPONBR", string.Empty);
                                        break;
                                    }
                                    else
                                    {
                                        xmlWriter.WriteElementString("CSTPONBR", e.Value);
                                    }
                                    break;
                                default:
                                    xmlWriter.WriteElementString(e.Name.ToString(), e.Value);
                                    break;
                            }
                        }
                        else
                        {
                            // Lots attached to the line during consolidation arrive here as nested
                            // elements.
                            this.ProcessChildElement(xmlWriter, e);
                        }
                    }
                    xmlWriter.WriteEndElement();
                }
                // Closes the inner invoice element, then the outer invoice element, then the
                // transaction element.
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                // Invoice and PostedInvoice statuses follow the same precedence as the suffix. If
                // neither ID collection has entries, a non-Invoice2 transaction is written with no
                // status. Each status carries the key sId and the bare SOPNUMBE.
                if (!isInvoice2)
                {
                    if (_InvoiceTxnIds.Any())
                    {
                        _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_TRANSACTION_SUCCESSFUL, TransactionMode.Import, "Invoice", sId, sSOPNUM));
                    }
                    else if (_PostedInvoiceTxnIds.Any())
                    {
                        _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_TRANSACTION_SUCCESSFUL, TransactionMode.Import, "PostedInvoice", sId, sSOPNUM));
                    }
                }
                else
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_TRANSACTION_SUCCESSFUL, TransactionMode.Import, "Invoice2", sId, sSOPNUM));
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Copies an element and its subtree to the writer under the same names, recursing into any
        /// child that has children of its own. Leaf children named INV_SOP_LINE_FLAG or SOPNUMBE
        /// are left out at every depth, which strips those grouping fields from attached lots; the
        /// name comparison is case-sensitive. An element with no children is written as an empty
        /// element.
        /// </summary>
        private void ProcessChildElement(XmlWriter xmlWriter, XElement element)
        {
            xmlWriter.WriteStartElement(element.Name.ToString());
            foreach (XElement e in element.Elements())
            {
                if (!e.HasElements)
                {
                    if (!(e.Name.ToString() == INV_SOP_LINE_FLAG) && !(e.Name.ToString() == "SOPNUMBE"))
                        xmlWriter.WriteElementString(e.Name.ToString(), e.Value);
                }
                else {
                    this.ProcessChildElement(xmlWriter, e);
                }
            }
            xmlWriter.WriteEndElement();
        }   

        /// <summary>
        /// Rewrites the header, line and lot trees in place so that each group of invoices sharing
        /// a consolidated number becomes one invoice. Headers are handled first, then lots, then
        /// lines. ConsolidatedLots sets the lot flags to the consolidated number, and the line step
        /// needs those flags when it attaches lots to merged lines. An empty list leaves all three
        /// trees unchanged.
        /// </summary>
        private void ConsolidateTxn(List<InvoiceHeader> lstConsoHeader, ref XElement xHeaders, ref XElement xLines, ref XElement xLots)
        {
            string sMETHOD_NAME = "ConsolidateTxn()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            if (lstConsoHeader.Any())
            {
                this.ConsolidatedHeader(lstConsoHeader, ref xHeaders);
                // Lot merging is skipped when there are no lots.
                if (xLots.HasElements)
                {
                    this.ConsolidatedLots(lstConsoHeader, ref xLots);
                }
                this.ConsolidatedLinesAndLots(lstConsoHeader, ref xLines, ref xLots);
            }
            
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);            
        }

        private void ConsolidatedLots(List<InvoiceHeader> lstConsoHeader, ref XElement xLots)
        {
            string sMETHOD_NAME = "ConsolidatedLots()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            Dictionary<string, List<XElement>> ConsolidatedLots = new Dictionary<string, List<XElement>>();
            foreach (InvoiceHeader hdr in lstConsoHeader)
            {
                // Lots of invoices not in the list are never picked up, so they stay unchanged.
                List<XElement> lots = xLots.Elements().Where(lt => hdr.InitialSOPNUM == lt.Element("SOPNUMBE").Value).ToList();
                if (!ConsolidatedLots.ContainsKey(hdr.ConsolidatedSOPNUM))
                {
                    ConsolidatedLots.Add(hdr.ConsolidatedSOPNUM, lots);
                }
                else
                {
                    ConsolidatedLots[hdr.ConsolidatedSOPNUM].AddRange(lots);
                }
            }

            foreach (KeyValuePair<string, List<XElement>> pair in ConsolidatedLots)
            {
                // The group's setting comes from the header whose initial number equals the
                // consolidated number. If no header in the list has that number, FirstOrDefault
                // returns null and this throws.
                if (!lstConsoHeader.Where(e => e.InitialSOPNUM == pair.Key).FirstOrDefault().bNotConsolidateLikeLineItems)
                {
                    Dictionary<string, XElement> dicTestLot = new Dictionary<string, XElement>();
                    decimal dTotalQty = 0;
                    for (int i = 0; i < pair.Value.Count(); i++)
                    {
                        XElement element = pair.Value[i];
                        // Every lot in a merging group is re-keyed to the consolidated number,
                        // including lots that are kept unmerged, so later lookups by flag find
                        // them.
                        element.Element(INV_SOP_LINE_FLAG).Value = pair.Key;
                        string strTestItem = element.Element("ITEMNMBR").Value;
                        string strLotNumber = element.Element("LOTNUMBR").Value;
                        // The key joins item and lot number with a pipe, so the same lot number on
                        // different items stays separate.
                        string strTestLotnumbr = strTestItem + "|" + strLotNumber;
                        if (dicTestLot.ContainsKey(strTestLotnumbr))
                        {
                            // Quantities are parsed with decimal.Parse under the current culture,
                            // so a non-numeric QUANTITY throws a FormatException. The total is
                            // written back as text onto the first lot seen.
                            dTotalQty = decimal.Parse(element.Element("QUANTITY").Value) + decimal.Parse(dicTestLot[strTestLotnumbr].Element("QUANTITY").Value);
                            dicTestLot[strTestLotnumbr].Element("QUANTITY").Value = dTotalQty.ToString();
                            // Removes the duplicate from xLots. The loop walks the list rather
                            // than the tree, so the removal does not disturb the iteration.
                            element.Remove();
                        }
                        else
                        {
                            dicTestLot.Add(strTestLotnumbr, element);
                        }
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Deletes from xHeaders every header whose invoice was folded into a different one,
        /// keeping only headers whose initial number equals their consolidated number. Example: A→A
        /// and B→A keeps header A and removes header B. Headers that match no entry in the list are
        /// kept.
        /// </summary>
        private void ConsolidatedHeader(List<InvoiceHeader> lstConsoHeader, ref XElement xHeaders)
        {
            string sMETHOD_NAME = "ConsolidatedHeader()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            List<InvoiceHeader> hdrs = lstConsoHeader.Where(e => e.InitialSOPNUM != e.ConsolidatedSOPNUM).ToList();
            foreach (InvoiceHeader hdr in hdrs)
            {
                xHeaders.Elements().Where(hr => hr.Element("SOPNUMBE").Value == hdr.InitialSOPNUM).Remove();
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Groups lines by consolidated number, then for each group either keeps the lines separate
        /// or merges them by item, and attaches lots. In both cases each line's flag ends up as the
        /// consolidated number, which is how WriteInvoiceXml later places it under the surviving
        /// header. Lines of invoices not in the list are left alone.
        /// </summary>
        private void ConsolidatedLinesAndLots(List<InvoiceHeader> lstConsoHeader, ref XElement xLines, ref XElement xLots)
        {
            string sMETHOD_NAME = "ConsolidatedLines()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            Dictionary<string, List<XElement>> ConsolidatedLines = new Dictionary<string, List<XElement>>();
            foreach (InvoiceHeader hdr in lstConsoHeader)
            {
                List<XElement> lines = xLines.Elements().Where(li => hdr.InitialSOPNUM == li.Element("SOPNUMBE").Value).ToList();
                if (!ConsolidatedLines.ContainsKey(hdr.ConsolidatedSOPNUM))
                {
                    ConsolidatedLines.Add(hdr.ConsolidatedSOPNUM, lines);
                }
                else
                {
                    ConsolidatedLines[hdr.ConsolidatedSOPNUM].AddRange(lines);
                }
            }
           
            // The same FirstOrDefault lookup as in ConsolidatedLots decides each group's handling.
            // A consolidated number that matches no initial number throws.
            foreach (KeyValuePair<string, List<XElement>> pair in ConsolidatedLines)
            {
                //Map lot elements to line elements

                if (lstConsoHeader.Where(e => e.InitialSOPNUM == pair.Key).FirstOrDefault().bNotConsolidateLikeLineItems)
                {                    
                    // These groups keep every line. Lots are matched while the line still has its
                    // original flag, because ConsolidatedLots left the lots of these groups with
                    // their original flags; the line's flag is rewritten only afterwards.
                    for (int i = 0; i < pair.Value.Count(); i++)
                    {
                        XElement element = pair.Value[i];
                        if (xLots.HasElements)
                        {
                            CombineLineAndLot(ref element, xLots);
                        }
                        element.Element(INV_SOP_LINE_FLAG).Value = pair.Key;
                    }
                }
                else
                {
                    Dictionary<string, XElement> dictLines = new Dictionary<string, XElement>();
                    decimal dTotalQty = 0;
                    string actualSopNbre = string.Empty;
                    string cstpo = string.Empty;
                    // Lines are visited in list order, with headers in input order.
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        XElement element = pair.Value[i];
                        element.Element(INV_SOP_LINE_FLAG).Value = pair.Key;
                        string strITEMNMBR = element.Element("ITEMNMBR").Value;
                        // The flag was just set to the group key, so the key is in effect
                        // consolidated number plus item, and like items from different invoices
                        // collide here.
                        string strCheck = element.Element(INV_SOP_LINE_FLAG).Value + "|" + strITEMNMBR;
                        
                        if (dictLines.ContainsKey(strCheck))
                        {
                            dTotalQty = decimal.Parse(element.Element("QUANTITY").Value) + decimal.Parse(dictLines[strCheck].Element("QUANTITY").Value);
                            actualSopNbre = element.Element("SOPNUMBE").Value + ", " + dictLines[strCheck].Element("SOPNUMBE").Value;
                            cstpo = element.Element("CSTPONBR").Value + ", " + dictLines[strCheck].Element("CSTPONBR").Value;
                            dictLines[strCheck].Element("QUANTITY").Value = dTotalQty.ToString();
                            dictLines[strCheck].Element("SOPNUMBE").Value = actualSopNbre;
                            dictLines[strCheck].Element("CSTPONBR").Value = cstpo;
                            // The duplicate line is removed from xLines. The list still holds it,
                            // so indexing carries on.
                            element.Remove();
                        }
                        else
                        {
                            dictLines.Add(strCheck, element);
                        }
                    }

                    // Lots are attached only after merging, once per surviving line, so each
                    // merged line receives all lots of its item that carry the consolidated flag.
                    foreach (string key in dictLines.Keys)
                    {
                        if (xLots.HasElements)
                        {
                            this.CombineLineWithLots(dictLines[key], xLots);
                        }
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Adds to a line every lot with the same item number and the same INV_SOP_LINE_FLAG value.
        /// Because each lot already belongs to xLots, the line receives a copy and the lot stays in
        /// xLots. With no match the line is unchanged.
        /// </summary>
        private void CombineLineWithLots(XElement xLine, XElement xLots)
        {
            string sMETHOD_NAME = "CombineLineWithLots()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            string sItemCode = xLine.Element("ITEMNMBR").Value;
            string sSOPNUM = xLine.Element(INV_SOP_LINE_FLAG).Value;
            List<XElement> lots = xLots.Elements().Where(lot => sItemCode == lot.Element("ITEMNMBR").Value && sSOPNUM == lot.Element(INV_SOP_LINE_FLAG).Value).ToList();
            if (lots.Count > 0)
            {
                foreach (XElement xLot in lots)
                {
                    xLine.Add(xLot);
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Adds to a line every lot that matches its flag, item number and LNITMSEQ line sequence,
        /// so two lines of the same item on one invoice each get only their own lots. As in
        /// CombineLineWithLots, the line receives a copy and the lot stays in xLots. The line needs
        /// all three fields, and a lot missing one of them can make the lookup throw.
        /// </summary>
        private void CombineLineAndLot(ref XElement line, XElement xLots)
        {
            string sMETHOD_NAME = "CombineLineAndLot()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            string sSOPNUM = line.Element(INV_SOP_LINE_FLAG).Value;
            string sItemCode = line.Element("ITEMNMBR").Value;
            string sLineNum = line.Element(LNITMSEQ).Value;
            List<XElement> lots = xLots.Elements().Where(lot => (lot.Element(INV_SOP_LINE_FLAG).Value == sSOPNUM &&
                                                                    lot.Element("ITEMNMBR").Value == sItemCode &&
                                                                    lot.Element(LNITMSEQ).Value == sLineNum)).ToList();
            if (lots.Count > 0)
            {
                foreach (XElement xLot in lots)
                {
                    line.Add(xLot);
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

    }
}
