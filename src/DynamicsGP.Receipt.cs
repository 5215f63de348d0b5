/*
 * Turns receipt XML into Dynamics GP eConnect documents that match vendor invoices to
 * purchase-order receipts, and submits them. CreateXMLdoc walks each Receipt element and builds a
 * header object and a list of line objects through the two Parse methods. It fills a blank item
 * number from the vendor's item number, serializes one eConnect document per receipt, submits it,
 * and then records a status built from the shared status fields. The file also has converters
 * between XmlNode and XElement, a reflection-based XML writer, a partner configuration loader
 * guarded by PartnerLock, a small holder class and static fields.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Timers;
using System.Xml;
using System.Reflection;
using System.Xml.Linq;

// custom classes
using Obdalia.Int.Pub.Log;
using Obdalia.Int.Platform.BSPPlugin;
//e.connect 
using Microsoft.Dynamics.GP.eConnect;
using Microsoft.Dynamics.GP.eConnect.Serialization;


namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPBasePlugin
    {
        #region Receipts (Asn : Not Applicable)

        /// <summary>
        /// Converts RCT-PO Invoice XML to eConnect object. The input XML is collated
        /// from Trading Connector Document XML and Channel Adapter XML.
        /// </summary>
        /// <param name="sNodeXml">Collated RCT-PO Invoice XML in Xml format</param>
        /// <returns></returns>
        private taPopEnterMatchInvHdr ParsetaPopEnterMatchInvHdr(string sNodeXml)
        {
            // XElement.Parse throws XmlException on malformed input. Each Element lookup below
            // matches only the first direct child with that exact, case-sensitive name in no
            // namespace. An element that is absent leaves its eConnect property at its default
            // value.
            XElement invHdr = XElement.Parse(sNodeXml);
            taPopEnterMatchInvHdr oInvHdr = new taPopEnterMatchInvHdr();
            // document BD

            #region "Document Receipt BizDoc XMl mapped to Receipt BizDoc"

            if (invHdr.Element("POPRCTNM") != null)
            {
                // Trim strips surrounding whitespace, so " R100 " is stored as "R100". An empty
                // element yields an empty string, not null.
                oInvHdr.POPRCTNM = invHdr.Element("POPRCTNM").Value.Trim();
            }

            if (invHdr.Element("VNDDOCNM") != null)
            {
                oInvHdr.VNDDOCNM = invHdr.Element("VNDDOCNM").Value.Trim();
            }

            // Both spellings are accepted because names are matched case-sensitively. If both are
            // present, "Receiptdate" wins, since the else-if never checks the lowercase one. Dates
            // are passed on as trimmed strings, unparsed.
            if (invHdr.Element("Receiptdate") != null)
            {
                oInvHdr.receiptdate = invHdr.Element("Receiptdate").Value.Trim();
            }
            else if (invHdr.Element("receiptdate") != null)
            {
                oInvHdr.receiptdate = invHdr.Element("receiptdate").Value.Trim();
            }


            if (invHdr.Element("BACHNUMB") != null)
            {
                oInvHdr.BACHNUMB = invHdr.Element("BACHNUMB").Value.Trim();
            }

            if (invHdr.Element("VENDORID") != null)
            {
                oInvHdr.VENDORID = invHdr.Element("VENDORID").Value.Trim();
            }


            if (invHdr.Element(SUBTOTAL) != null)
            {
                // decimal.Parse takes a point as the decimal separator and throws FormatException
                // on an empty or non-numeric value. For example, an empty <SUBTOTAL/> element
                // aborts the whole conversion instead of being skipped.
                oInvHdr.SUBTOTAL = decimal.Parse(invHdr.Element(SUBTOTAL).Value.Trim(), CultureInfo.InvariantCulture);
            }


            if (invHdr.Element(IV_VENDOR_NAME) != null)
            {
                oInvHdr.VENDNAME = invHdr.Element(IV_VENDOR_NAME).Value.Trim();
            }

            // Like the other amounts, this is parsed with the invariant culture, so "1,234.50"
            // becomes 1234.50 whatever the machine's regional settings are.
            if (invHdr.Element("TRDISAMT") != null)
            {
                oInvHdr.TRDISAMT = decimal.Parse(invHdr.Element("TRDISAMT").Value.Trim(), CultureInfo.InvariantCulture);
            }

            if (invHdr.Element("FRTAMNT") != null)
            {
                oInvHdr.FRTAMNT = decimal.Parse(invHdr.Element("FRTAMNT").Value.Trim(), CultureInfo.InvariantCulture);
            }
            if (invHdr.Element("MISCAMNT") != null)
            {
                oInvHdr.MISCAMNT = decimal.Parse(invHdr.Element("MISCAMNT").Value.Trim(), CultureInfo.InvariantCulture);
            }
            if (invHdr.Element("TAXAMNT") != null)
            {
                oInvHdr.TAXAMNT = decimal.Parse(invHdr.Element("TAXAMNT").Value.Trim(), CultureInfo.InvariantCulture);
            }

            if (invHdr.Element("TEN99AMNT") != null)
            {
                oInvHdr.TEN99AMNT = decimal.Parse(invHdr.Element("TEN99AMNT").Value.Trim(), CultureInfo.InvariantCulture);
            }

            if (invHdr.Element("PYMTRMID") != null)
            {
                oInvHdr.PYMTRMID = invHdr.Element("PYMTRMID").Value.Trim();
            }
            if (invHdr.Element("DSCPCTAM") != null)
            {
                oInvHdr.DSCPCTAM = decimal.Parse(invHdr.Element("DSCPCTAM").Value.Trim(), CultureInfo.InvariantCulture);
            }


            if (invHdr.Element("DSCDLRAM") != null)
            {
                oInvHdr.DSCDLRAM = decimal.Parse(invHdr.Element("DSCDLRAM").Value.Trim(), CultureInfo.InvariantCulture);
            }

            if (invHdr.Element("DISAVAMT") != null)
            {
                oInvHdr.DISAVAMT = decimal.Parse(invHdr.Element("DISAVAMT").Value.Trim(), CultureInfo.InvariantCulture);
            }

            if (invHdr.Element("USER2ENT") != null)
            {
                oInvHdr.USER2ENT = invHdr.Element("USER2ENT").Value.Trim();
            }

            if (invHdr.Element("TIME1") != null)
            {
                oInvHdr.TIME1 = invHdr.Element("TIME1").Value.Trim();
            }

            if (invHdr.Element("AUTOCOST") != null)
            {
                // int.Parse throws FormatException on an empty or non-numeric value, and
                // OverflowException outside the Int32 range. Either one aborts the whole header
                // conversion.
                oInvHdr.AUTOCOST = int.Parse(invHdr.Element("AUTOCOST").Value.Trim());
            }

            if (invHdr.Element("TAXSCHID") != null)
            {
                oInvHdr.TAXSCHID = invHdr.Element("TAXSCHID").Value.Trim();
            }


            if (invHdr.Element("Purchase_Freight_Taxable") != null)
            {
                // Int16.Parse only accepts -32768 to 32767. A flag such as "1" parses to 1, while
                // "40000" throws OverflowException and aborts the conversion.
                oInvHdr.Purchase_Freight_Taxable = Int16.Parse(invHdr.Element("Purchase_Freight_Taxable").Value.Trim());
            }

            if (invHdr.Element("Purchase_Misc_Taxable") != null)
            {
                oInvHdr.Purchase_Misc_Taxable = Int16.Parse(invHdr.Element("Purchase_Misc_Taxable").Value.Trim());
            }


            if (invHdr.Element("FRTSCHID") != null)
            {
                oInvHdr.FRTSCHID = invHdr.Element("FRTSCHID").Value.Trim();
            }

            if (invHdr.Element("MSCSCHID") != null)
            {
                oInvHdr.MSCSCHID = invHdr.Element("MSCSCHID").Value.Trim();
            }


            if (invHdr.Element("FRTTXAMT") != null)
            {
                oInvHdr.FRTTXAMT = decimal.Parse(invHdr.Element("FRTTXAMT").Value.Trim(), CultureInfo.InvariantCulture);
            }

            if (invHdr.Element("MSCTXAMT") != null)
            {
                oInvHdr.MSCTXAMT = decimal.Parse(invHdr.Element("MSCTXAMT").Value.Trim(), CultureInfo.InvariantCulture);
            }

            if (invHdr.Element("USINGHEADERLEVELTAXES") != null)
            {
                oInvHdr.USINGHEADERLEVELTAXES = Int16.Parse(invHdr.Element("USINGHEADERLEVELTAXES").Value.Trim());
            }


            // The currency and exchange-rate elements are named by constants, and the rate element
            // (ORD_XCHGRATE) fills the XCHGRATE property.
            if (invHdr.Element(CURNCYID) != null)
            {
                oInvHdr.CURNCYID = invHdr.Element(CURNCYID).Value.Trim();
            }

            if (invHdr.Element(ORD_XCHGRATE) != null)
            {
                // decimal keeps the scale it was given, so "1.2500" is stored as 1.2500 with four
                // decimal places.
                oInvHdr.XCHGRATE = decimal.Parse(invHdr.Element(ORD_XCHGRATE).Value.Trim(), CultureInfo.InvariantCulture);
            }

            // Either element fills RATETPID. "RATEPID" is checked first and wins when both are
            // present.
            if (invHdr.Element("RATEPID") != null)
            {
                oInvHdr.RATETPID = invHdr.Element("RATEPID").Value.Trim();
            }
            else if (invHdr.Element("RATETPID") != null)
            {
                oInvHdr.RATETPID = invHdr.Element("RATETPID").Value.Trim();
            }

            // EXPNDATE is taken from the element named by the LOT_EXPNDATE constant.
            if (invHdr.Element(LOT_EXPNDATE) != null)
            {
                oInvHdr.EXPNDATE = invHdr.Element(LOT_EXPNDATE).Value.Trim();
            }

            if (invHdr.Element("EXCHDATE") != null)
            {
                oInvHdr.EXCHDATE = invHdr.Element("EXCHDATE").Value.Trim();
            }

            if (invHdr.Element("EXGTBDSC") != null)
            {
                oInvHdr.EXGTBDSC = invHdr.Element("EXGTBDSC").Value.Trim();
            }

            if (invHdr.Element("EXTBLSRC") != null)
            {
                oInvHdr.EXTBLSRC = invHdr.Element("EXTBLSRC").Value.Trim();
            }

            // Either element fills RATEEXPR. "RATEEEXPR" is checked first, so it wins when both
            // are present.
            if (invHdr.Element("RATEEEXPR") != null)
            {
                oInvHdr.RATEEXPR = Int16.Parse(invHdr.Element("RATEEEXPR").Value.Trim());
            }
            else if (invHdr.Element("RATEEXPR") != null)
            {
                oInvHdr.RATEEXPR = Int16.Parse(invHdr.Element("RATEEXPR").Value.Trim());
            }


            if (invHdr.Element("DYSTINCR") != null)
            {
                oInvHdr.DYSTINCR = Int16.Parse(invHdr.Element("DYSTINCR").Value.Trim());
            }


            if (invHdr.Element("RATEVARC") != null)
            {
                oInvHdr.RATEVARC = decimal.Parse(invHdr.Element("RATEVARC").Value.Trim(), CultureInfo.InvariantCulture);
            }


            if (invHdr.Element("TRXDTDEF") != null)
            {
                oInvHdr.TRXDTDEF = Int16.Parse(invHdr.Element("TRXDTDEF").Value.Trim());
            }

            if (invHdr.Element("RTCLCMTD") != null)
            {
                oInvHdr.RTCLCMTD = Int16.Parse(invHdr.Element("RTCLCMTD").Value.Trim());
            }

            if (invHdr.Element("PRVDSLMT") != null)
            {
                oInvHdr.PRVDSLMT = Int16.Parse(invHdr.Element("PRVDSLMT").Value.Trim());
            }

            if (invHdr.Element("DATELMTS") != null)
            {
                oInvHdr.DATELMTS = Int16.Parse(invHdr.Element("DATELMTS").Value.Trim());
            }

            if (invHdr.Element("DUEDATE") != null)
            {
                oInvHdr.DUEDATE = invHdr.Element("DUEDATE").Value.Trim();
            }
            if (invHdr.Element("DISCDATE") != null)
            {
                oInvHdr.DISCDATE = invHdr.Element("DISCDATE").Value.Trim();
            }
            if (invHdr.Element("NOTETEXT") != null)
            {
                oInvHdr.NOTETEXT = invHdr.Element("NOTETEXT").Value.Trim();
            }

            if (invHdr.Element("RequesterTrx") != null)
            {
                oInvHdr.RequesterTrx = Int16.Parse(invHdr.Element("RequesterTrx").Value.Trim());
            }

            // These two names differ only in case, and both must be checked because lookups are
            // case-sensitive. "CreateDist" wins when both are present.
            if (invHdr.Element("CreateDist") != null)
            {
                oInvHdr.CREATEDIST = Int16.Parse(invHdr.Element("CreateDist").Value.Trim());
            }
            else if (invHdr.Element("CREATEDIST") != null)
            {
                oInvHdr.CREATEDIST = Int16.Parse(invHdr.Element("CREATEDIST").Value.Trim());
            }

            if (invHdr.Element("BackoutTradeDiscTax") != null)
            {
                oInvHdr.BackoutTradeDiscTax = decimal.Parse(invHdr.Element("BackoutTradeDiscTax").Value.Trim(), CultureInfo.InvariantCulture);
            }

            if (invHdr.Element("VADCDTRO") != null)
            {
                oInvHdr.VADCDTRO = invHdr.Element("VADCDTRO").Value.Trim();
            }

            // The five user-defined fields are read from elements named by the USRDEFND1 to
            // USRDEFND5 constants. The line parser reads them the same way.
            if (invHdr.Element(USRDEFND1) != null)
            {
                oInvHdr.USRDEFND1 = invHdr.Element(USRDEFND1).Value.Trim();
            }

            if (invHdr.Element(USRDEFND2) != null)
            {
                oInvHdr.USRDEFND2 = invHdr.Element(USRDEFND2).Value.Trim();
            }

            if (invHdr.Element(USRDEFND3) != null)
            {
                oInvHdr.USRDEFND3 = invHdr.Element(USRDEFND3).Value.Trim();
            }

            if (invHdr.Element(USRDEFND4) != null)
            {
                oInvHdr.USRDEFND4 = invHdr.Element(USRDEFND4).Value.Trim();
            }

            if (invHdr.Element(USRDEFND5) != null)
            {
                oInvHdr.USRDEFND5 = invHdr.Element(USRDEFND5).Value.Trim();
            }

            #endregion

            // Any property that had no matching element keeps its default: null for strings and
            // zero for numbers.
            return oInvHdr;
        }

        /// <summary>
        /// Converts items in Receipt XML to eConnect object. The input XML is collated
        /// from Trading Connector Document XML and Channel Adapter XML.
        /// </summary>
        /// <param name="sNodeXml">Item in Collated XML in Xml format</param>
        /// <returns></returns>
        private taPopEnterMatchInvToShpMultiLine_ItemsTaPopEnterMatchInvToShpMultiLine
            ParsetaPopEnterMatchInvToShpMultiLine_ItemsTaPopEnterMatchInvToShpMultiLine(string sNodeXml)
        {
            // The same rules as the header apply: exact-name lookups, trimmed values,
            // invariant-culture decimals, and a thrown exception on a bad number.
            XElement invLine = XElement.Parse(sNodeXml);

            taPopEnterMatchInvToShpMultiLine_ItemsTaPopEnterMatchInvToShpMultiLine oInvLine =
                new taPopEnterMatchInvToShpMultiLine_ItemsTaPopEnterMatchInvToShpMultiLine();
            // document BD

            if (invLine.Element("POPRCTNM") != null)
            {
                oInvLine.POPRCTNM = invLine.Element("POPRCTNM").Value.Trim();
            }

            if (invLine.Element("POPMtchShpRcpt") != null)
            {
                oInvLine.POPMtchShpRcpt = invLine.Element("POPMtchShpRcpt").Value.Trim();
            }


            if (invLine.Element("QTYINVCD") != null)
            {
                // An invariant-culture parse turns "2.5" into 2.5 invoiced units.
                oInvLine.QTYINVCD = decimal.Parse(invLine.Element("QTYINVCD").Value.Trim(), CultureInfo.InvariantCulture);
            }

            if (invLine.Element("VENDORID") != null)
            {
                oInvLine.VENDORID = invLine.Element("VENDORID").Value.Trim();
            }

            if (invLine.Element(PONUMBER) != null)
            {
                oInvLine.PONUMBER = invLine.Element(PONUMBER).Value.Trim();
            }


            if (invLine.Element("Revalue_Inventory") != null)
            {
                oInvLine.Revalue_Inventory = Int16.Parse(invLine.Element("Revalue_Inventory").Value.Trim());
            }

            if (invLine.Element("ITEMNMBR") != null)
            {
                oInvLine.ITEMNMBR = invLine.Element("ITEMNMBR").Value.Trim();
            }

            if (invLine.Element("ShipRCPTLNNM") != null)
            {
                // ShipRCPTLNNM and IVCLINNO are parsed as Int32, so an empty or non-numeric value
                // throws FormatException.
                oInvLine.ShipRCPTLNNM = int.Parse(invLine.Element("ShipRCPTLNNM").Value.Trim());
            }
            if (invLine.Element(IV_VENDOR_ITEM_NUM) != null)
            {
                // CreateXMLdoc uses this vendor item number to look up ITEMNMBR when the line
                // gives no ITEMNMBR of its own.
                oInvLine.VNDITNUM = invLine.Element(IV_VENDOR_ITEM_NUM).Value.Trim();
            }


            if (invLine.Element("VarianceAccount") != null)
            {
                oInvLine.VarianceAccount = invLine.Element("VarianceAccount").Value.Trim();
            }

            if (invLine.Element("IVCLINNO") != null)
            {
                oInvLine.IVCLINNO = int.Parse(invLine.Element("IVCLINNO").Value.Trim());
            }

            if (invLine.Element("LandedCost") != null)
            {
                // LandedCost and NONINVEN are parsed as Int16 and share the same -32768 to 32767
                // range limit.
                oInvLine.LandedCost = Int16.Parse(invLine.Element("LandedCost").Value.Trim());
            }

            if (invLine.Element("NONINVEN") != null)
            {
                oInvLine.NONINVEN = Int16.Parse(invLine.Element("NONINVEN").Value.Trim());
            }


            if (invLine.Element(USRDEFND1) != null)
            {
                oInvLine.USRDEFND1 = invLine.Element(USRDEFND1).Value.Trim();
            }

            if (invLine.Element(USRDEFND2) != null)
            {
                oInvLine.USRDEFND2 = invLine.Element(USRDEFND2).Value.Trim();
            }

            if (invLine.Element(USRDEFND3) != null)
            {
                oInvLine.USRDEFND3 = invLine.Element(USRDEFND3).Value.Trim();
            }

            if (invLine.Element(USRDEFND4) != null)
            {
                oInvLine.USRDEFND4 = invLine.Element(USRDEFND4).Value.Trim();
            }

            if (invLine.Element(USRDEFND5) != null)
            {
                oInvLine.USRDEFND5 = invLine.Element(USRDEFND5).Value.Trim();
            }


            // Lines are returned one at a time; CreateXMLdoc collects them into the receipt's
            // array.
            return oInvLine;
        }

        /// <summary>
        /// Sends each Receipt of the request to eConnect as a vendor invoice matched to its PO
        /// receipts, and records one status per receipt.
        /// </summary>
        private void CreateXMLdoc(XmlNode xmlRequest)
        {
            const string sMETHOD_NAME = "CreateXMLdoc()";
            // There is no try/finally. An exception from any receipt propagates out, skips the
            // remaining receipts and LogMethodEnded, and leaves statuses already added for earlier
            // receipts in _ResponseStatusList.
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            // An XmlDocument is reduced to its DocumentElement so the request element becomes the
            // root. The node is copied into a new XDocument, so nothing below changes xmlRequest.
            XElement xRequest = XMLNodeToXElement(xmlRequest is XmlDocument ? ((XmlDocument)xmlRequest).DocumentElement : xmlRequest);
            // Descendants finds Receipt elements at any depth, in document order. A request with
            // none sends nothing and adds no status.
            foreach (XElement xReceipt in xRequest.Descendants("Receipt"))
            {
                // A receipt without a header still gets submitted, with every header property at
                // its default, because an empty element is parsed in place of the missing one.
                XElement xHeader = xReceipt.Element("taPopEnterMatchInvHdr") ?? new XElement("taPopEnterMatchInvHdr");
                taPopEnterMatchInvHdr oInvHdr = ParsetaPopEnterMatchInvHdr(xHeader.ToString());
                List<taPopEnterMatchInvToShpMultiLine_ItemsTaPopEnterMatchInvToShpMultiLine> lstInvLines = new List<taPopEnterMatchInvToShpMultiLine_ItemsTaPopEnterMatchInvToShpMultiLine>();
                // Only direct children of the Receipt are read as lines. A receipt with none is
                // submitted with an empty line array.
                foreach (XElement xLine in xReceipt.Elements("taPopEnterMatchInvToShpMultiLine"))
                {
                    taPopEnterMatchInvToShpMultiLine_ItemsTaPopEnterMatchInvToShpMultiLine oInvLine = ParsetaPopEnterMatchInvToShpMultiLine_ItemsTaPopEnterMatchInvToShpMultiLine(xLine.ToString());
                    // A line that gives only the vendor's item number gets GP's item number.
                    if (string.IsNullOrEmpty(oInvLine.ITEMNMBR) && !string.IsNullOrEmpty(oInvLine.VNDITNUM))
                    {
                        // The line's own VENDORID is used when present, otherwise the header's.
                        // For example, a blank line VENDORID with header VENDORID "V1" looks up
                        // the vendor item number under "V1".
                        oInvLine.ITEMNMBR = getITEMNMBRfromVNDITNUM(string.IsNullOrEmpty(oInvLine.VENDORID) ? oInvHdr.VENDORID : oInvLine.VENDORID, oInvLine.VNDITNUM);
                    }
                    lstInvLines.Add(oInvLine);
                }

                eConnectType eConnect = new eConnectType();
                // Each receipt becomes its own eConnect document holding exactly one
                // POPEnterMatchInvType, so each receipt is a separate submission.
                eConnect.POPEnterMatchInvType = new POPEnterMatchInvType[] { new POPEnterMatchInvType { taPopEnterMatchInvHdr = oInvHdr, taPopEnterMatchInvToShpMultiLine_Items = lstInvLines.ToArray() } };
                eConnectEntry(eConnectToString(eConnect));

                // The status reads the shared _sStatusSeverity and _sStatusMessage fields as they
                // stand after the submission. Enum.Parse is case-sensitive and throws if the
                // string is not a StatusSeverity name. POPRCTNM fills both identifiers and is null
                // when the header lacks it.
                _ResponseStatusList.Add(new ResponseStatus((StatusSeverity)Enum.Parse(typeof(StatusSeverity), _sStatusSeverity), _sStatusMessage, TransactionMode.Export, TXN_TYPE_MATCH_INVOICE, oInvHdr.POPRCTNM, oInvHdr.POPRCTNM));
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        #endregion


        /// <summary>
        /// A utility to convert XmlNode to XElement
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static XElement XMLNodeToXElement(System.Xml.XmlNode node)
        {
            // The writer must be disposed before Root is read so its content is flushed into doc;
            // the using statement ends before the return. If node is a whole XmlDocument, Root is
            // its document element.
            XDocument doc = new XDocument();
            using (System.Xml.XmlWriter xmlWriter = doc.CreateWriter())
                node.WriteTo(xmlWriter);

            return doc.Root;
        }

        /// <summary>
        /// A utility to convert XElement to XmlNode
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static XmlNode XElementToXmlNode(XElement element)
        {
            // The new XmlDocument itself is returned, so callers reach the copied element through
            // its DocumentElement. The reader is disposed only after Load has consumed it.
            using (XmlReader xmlReader = element.CreateReader())
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(xmlReader);
                return xmlDocument;
            }
        }

        /// <summary>
        /// A method to convert object in XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t">a generic class object</param>
        /// <param name="xmlWriter">the instance of xmlwriter</param>
        /// <param name="LineNodeNames">whether the object is a line node to set the element name</param>
        /// <param name="bWriteNodeIfNull">whether write element even string is empty</param>
        public void CreateXmlFromObject<T>(T t, XmlWriter xmlWriter, List<string> LineNodeNames = null,
            bool bWriteNodeIfNull = true)
        {
            // A null object or a type with no public instance properties writes nothing at all.
            if (t == null)
                return;

            // Reflection does not guarantee the order of GetProperties, and elements are written
            // in that order, not in the order of LineNodeNames.
            PropertyInfo[] properties = t.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            if (properties.Length == 0)
                return;

            int lineNodeNameIndex = -1;
            foreach (PropertyInfo propertyInfo in properties)
            {
                string propertyName = propertyInfo.Name;

                if (LineNodeNames != null)
                {
                    // With a name list, only properties whose names match an entry
                    // case-insensitively are written, under the entry's own spelling. For example,
                    // the entry "itemNmbr" writes property ITEMNMBR as an element named itemNmbr.
                    lineNodeNameIndex = LineNodeNames.FindIndex(x => x.ToUpper().Equals(propertyName.ToUpper()));

                    if (lineNodeNameIndex < 0)
                        continue;
                }

                System.Object obj = propertyInfo.GetValue(t, null);

                // Only value types and types whose name starts with "String" are written; arrays
                // and nested objects are skipped. A null value becomes an empty string, and
                // ToString formats numbers with the current culture.
                if (propertyInfo.PropertyType.IsValueType ||
                    propertyInfo.PropertyType.Name.StartsWith("String"))
                {
                    // bWriteNodeIfNull picks between WriteXmlElement and WriteXmlElementCheckEmpty
                    // for every written property.
                    if (bWriteNodeIfNull)
                        WriteXmlElement(xmlWriter, (LineNodeNames == null ? propertyName : LineNodeNames[lineNodeNameIndex]), (obj ?? string.Empty).ToString().Trim());
                    else
                        WriteXmlElementCheckEmpty(xmlWriter, (LineNodeNames == null ? propertyName : LineNodeNames[lineNodeNameIndex]), (obj ?? string.Empty).ToString().Trim());
                }
            }
        }


        /// <summary>
        /// Gets partner specific configuration settings for a given Partner AcctId
        /// and Document type
        /// </summary>
        /// <param name="sAcctId"></param>
        /// <param name="sDocument"></param>
        private void GetPartnerLevelConfigSettings(string sAcctId, string sDocument)
        {
            string METHOD_NAME = "GetPartnerLevelConfigSettings()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            // Holding PartnerLock makes the request, the _partnerId assignment and the Add happen
            // together with respect to any other code that takes the same lock.
            lock (PartnerLock)
            {
                string configSettings = RequestTransactionConfiguration(sAcctId, sDocument);
                LogTrace("GetPartnerLevelConfigSettings(); " + sAcctId + ";" + sDocument + ";" + configSettings);

                // _partnerId keeps only the most recent account; each call overwrites it.
                _partnerId = sAcctId;
                _oConfigSettings.Add(configSettings, sAcctId, sDocument);
            }

            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }



        /// <summary>
        /// A plain holder of four string properties, with no logic.
        /// </summary>
        public class CustomerItem
        {
            public string sCustomerNumber { get; set; }
            public string sItemNumber { get; set; }
            public string sHUBNumber { get; set; }
            public string sSKUNumber { get; set; }

        }

		#region RCT-PO Invoice (Service : Create)

		/// <summary>
		/// These fields are static, so a single copy is shared by every DynamicsGP instance and
		/// thread. Their initial values are set once when the type initializes.
		/// </summary>
		private static string Po = string.Empty;
		private static string PoDate = string.Empty;
		private static string VendorId = string.Empty;
		private static decimal totalCost = 0;
		private static string BACHNUMB = "TEST";
		private static string POPRCTNM = "111";
		private static string POPTYPE = string.Empty;
		private static string VNDDOCNM = string.Empty;
		private static string AUTOCOST = "1";

		#endregion
	}


}
