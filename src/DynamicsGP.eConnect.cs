/*
 * Private helpers of the GP plugin that move data into Dynamics GP through eConnect. They look up
 * an item number from a vendor item number with a stored procedure, turn eConnectType documents
 * into XML text, submit that text, and turn any eConnect failure into status fields. They also
 * build SQL Server connection strings and fill eConnect payables transaction and match line
 * objects from XML fragments. A typical path serializes a document with eConnectToString, which
 * relies on SerializeXML, then hands the string to eConnectEntry. The helpers share class state:
 * the stored procedure object, the connection string in _sConn, the status severity and message
 * fields, and the shipment ids passed to DeleteShipment on failure.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Dynamics.GP.eConnect.Serialization;
using Obdalia.Int.Platform.BSPPlugin;
using System.Xml.Linq;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPBasePlugin
    {

        #region Private Methods

        /// <summary>
        /// Returns the GP item number for a vendor's item number, or an empty string when the
        /// stored procedure yields no rows. When several rows match, only the first row's ITEMNMBR
        /// is used. Exceptions from the query are not caught; the finally block still logs the
        /// method end before they propagate.
        /// </summary>
        private string getITEMNMBRfromVNDITNUM(string VENDORID, string VNDITNUM)
        {
            const string sMETHOD_NAME = "getITEMNMBRfromVNDITNUM()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            string sitem = string.Empty;

            try
            {
                LogTrace(string.Format("Execute {0}, Parameters:{1},{2}", TC_Get_ItemBR, VENDORID, VNDITNUM));
                // The stored procedure object is shared class state, so its name is set on every
                // call before executing. Parameters are passed by position: vendor first, then
                // vendor item number.
                _GPStoredProcedure.StoredProcedureName = TC_Get_ItemBR;
                System.Data.DataTable dt = _GPStoredProcedure.ExecuteDataTable(new object[] { VENDORID, VNDITNUM });
                // An empty result is not an error; the empty string tells the caller that no item
                // matched.
                if (dt.Rows.Count > 0)
                {
                    // ToString turns a DBNull column value into an empty string, the same result
                    // as when no row is found.
                    sitem = dt.Rows[0]["ITEMNMBR"].ToString();
                }
            }
            finally
            {
                LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
            }
            return sitem;
        }

        /// <summary>
        /// Writes the document as UTF-8 XML into a memory stream and reads it back as text. The
        /// xmlString argument is only the fallback: it is returned unchanged when serialization
        /// throws, after the error is logged, so the caller decides what a failure yields.
        /// </summary>
        private string SerializeXML(string xmlString, eConnectType eConnect)
        {
            const string sMETHOD_NAME = "SerializeXML()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            try
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8))
                    {
                        using (StreamReader memStreamReader = new StreamReader(stream))
                        {
                            // Because the writer uses UTF-8, the XML declaration the serializer
                            // emits names that encoding.
                            XmlSerializer XmlSer = new XmlSerializer(typeof(eConnectType));
                            XmlSer.Serialize(sw, eConnect);
                            // Flush pushes the writer's buffered text into the stream; without it
                            // the reader could find an empty or partial stream.
                            sw.Flush();
                            // Rewinds to the start, because writing left the position at the end.
                            // The reader detects the UTF-8 byte order mark written by the writer,
                            // so the mark does not appear in the returned string.
                            stream.Seek(0, SeekOrigin.Begin);
                            xmlString = memStreamReader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Both the full exception text and the exception itself are logged, and nothing is
                // rethrown.
                LogTrace("serialize..." + ex.ToString());
                LogException(ex);
            }
            // Reached both on success and after a caught failure, since the catch above handles
            // every exception type.
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
            return xmlString;
        }

        /// <summary>
        /// Submits an eConnect XML document over the connection string in _sConn and records the
        /// outcome in _sStatusSeverity and _sStatusMessage. The flag picks the call: false, the
        /// default, uses CreateTransactionEntity, and true uses CreateEntity. Only
        /// eConnectException is caught; any other exception propagates without setting the status
        /// fields or logging the method end.
        /// </summary>
        private void eConnectEntry(string eConnectXMLstring, bool bCreateEntity = false)
        {
            const string sMETHOD_NAME = "eConnectEntry()";

            try
            {
                LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

                // The eConnect helper is disposed at the end of the block, including when the call
                // throws.
                using (TCeConnectMethods tcm = new TCeConnectMethods())
                {

                    // The whole XML document is traced before it is submitted.
                    LogTrace("eConnect..." + eConnectXMLstring);

                    if (bCreateEntity == false)
                        tcm.CreateTransactionEntity(_sConn, eConnectXMLstring);
                    else
                        tcm.CreateEntity(_sConn, eConnectXMLstring);

                    // Status is set to OK only after the eConnect call has returned without
                    // throwing.
                    _sStatusSeverity = STATUS_SEVERITY_INFO;
                    _sStatusMessage = STATUS_MESSAGE_OK;

                }

            }
            catch (Microsoft.Dynamics.GP.eConnect.eConnectException eConnectException)
            {
                // On an eConnect failure the shipments held in _ShipmentIds are deleted first,
                // before the message is worked out. If DeleteShipment throws, the status fields
                // below are not updated.
                DeleteShipment(_ShipmentIds);
                LogTrace("2" + eConnectException.ToString());
                _sStatusSeverity = STATUS_SEVERITY_ERROR;

                // With no inner exception, the readable message has to be cut out of the
                // exception's full ToString text by searching for markers.
                if (eConnectException.InnerException == null)
                {
                    string mssgStart = "Error Description = ";
                    string mssgEnd = "Node";
                    string eString = eConnectException.ToString();
                    // Both markers are searched across the whole text, so indx1 is the first
                    // "Node" anywhere, not necessarily the one that follows the description.
                    int indx0 = eString.IndexOf(mssgStart);
                    int indx1 = eString.IndexOf(mssgEnd);
                    LogTrace("1;" + indx0.ToString() + indx1.ToString());
                    // The message is taken from just after "Error Description = " up to two
                    // characters before the first "Node", dropping the separator between them. If
                    // either marker is missing, it is cut from the exception's own text below.
                    string s = indx0 < 0 || indx1 < indx0 ? "" : eString.Substring(indx0 + mssgStart.Length, indx1 - indx0 - mssgStart.Length - 2);
                    // When the first description is this generic message, the search is repeated
                    // on the text after the first "Node" to pick up the next description. For
                    // example, with "Error Description = Pre Custom Business Logic returned an
                    // error value\r\nNode ... Error Description = Vendor on hold\r\nNode", s
                    // becomes "Vendor on hold".
                    if (s == "Pre Custom Business Logic returned an error value")
                    {
                        // From here on, indx0 and indx1 are positions within the shortened string,
                        // and the check below tests those positions.
                        s = eString.Substring(indx1 + mssgEnd.Length);
                        indx0 = s.IndexOf(mssgStart);
                        indx1 = s.IndexOf(mssgEnd);
                        s = indx0 < 0 || indx1 < indx0 ? "" : s.Substring(indx0 + mssgStart.Length, indx1 - indx0 - mssgStart.Length - 2);
                    }
                    LogTrace("2..." + s);
                    // An index below 5 means the description marker was missing or sat at the very
                    // start, so the message is instead cut from the exception's own text, between
                    // its type name and the first stack frame. A missing "Node" is handled the same
                    // way.
                    if (indx0 < 5 || indx1 < indx0)
                    {
                        // Fallback markers select the text after the exception type name and
                        // before the first eConnect stack frame. As in the first cut, the two
                        // characters before the frame marker are dropped.
                        mssgStart = "Microsoft.Dynamics.GP.eConnect.eConnectException: ";
                        mssgEnd = " at Microsoft.Dynamics.GP.eConnect";
                        indx0 = eString.IndexOf(mssgStart);
                        indx1 = eString.IndexOf(mssgEnd);
                        LogTrace("3");
                        s = eString.Substring(indx0 + mssgStart.Length, indx1 - indx0 - mssgStart.Length - 2);

                        LogTrace("s mess:" + s);
                    }
                    LogTrace("4");
                    // Whichever cut was taken becomes the status message.
                    _sStatusMessage = s;
                }
                else
                {
                    // When there is an inner exception, its message is used instead of parsing the
                    // outer exception's text.
                    if (eConnectException.InnerException.Message != null)
                    {

                        // Keeps only the text after the last '=', skipping the '=' and the one
                        // character after it. With a message like "Error = Vendor not found" this
                        // yields "Vendor not found"; a message without '=' is kept whole.
                        string sInnerMessage = eConnectException.InnerException.Message;
                        int iEquals = sInnerMessage.LastIndexOf('=');
                        // Math.Min keeps the start index within the string when '=' is the last or
                        // second-to-last character, giving an empty result instead of an
                        // exception; for example, "A=" yields "".
                        _sStatusMessage = iEquals < 0 ? sInnerMessage : sInnerMessage.Substring(Math.Min(iEquals + 2, sInnerMessage.Length));

                    }
                    else
                    {
                        // Falls back to the inner exception's full text, which includes its type
                        // name.
                        _sStatusMessage = eConnectException.InnerException.ToString();
                    }
                }
            }
            // Logged after a handled eConnect failure as well as on success.
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);

        }

        /// <summary>
        /// Builds a SQL Server connection string. Windows integrated security is used only when
        /// both user and password are empty strings; if either has a value, or either is null, SQL
        /// authentication is used with the values given. For example, ("SRV01", "CO1") yields "Data
        /// Source=SRV01;Initial Catalog=CO1;integrated security=SSPI;persist security
        /// info=False;packet size=4096;".
        /// </summary>
        private string GetConnectString(string sDatabaseServer, string sCompanyCode, string sDatabaseUser = "", string sDatabasePassword = "")
        {

            string sConnect = string.Empty;
            if (sDatabaseUser == "" && sDatabasePassword == "")
            {
                sConnect = "Data Source=" + sDatabaseServer + ";" +
                            "Initial Catalog=" + sCompanyCode + ";" +
                            "integrated security=SSPI;" + "persist security info=False;" +
                            "packet size=4096;";
            }
            else
            {
                // The SQL authentication form adds MultipleActiveResultSets=True and leaves the
                // packet size at its default. The server, catalog, user and password are inserted
                // exactly as passed.
                sConnect = "Data Source=" + sDatabaseServer + ";" +
                            "Initial Catalog=" + sCompanyCode + ";" +
                            "User ID=" + sDatabaseUser + ";" +
                            "Password=" + sDatabasePassword + ";;" +
                            "MultipleActiveResultSets=True;";
            }
            return sConnect;
        }

        /// <summary>
        /// Passes an empty string as SerializeXML's fallback, so a serialization failure yields an
        /// empty string rather than null.
        /// </summary>
        private string eConnectToString(eConnectType eConnect)
        {
            string xmlString = String.Empty;
            const string sMETHOD_NAME = "eConnectToString()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            xmlString = SerializeXML(xmlString, eConnect);

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);

            return xmlString;


        }

        /// <summary>
        /// Builds a payables transaction from one XML node. Absent elements leave their defaults on
        /// the object, while a present but non-numeric value makes the numeric parses throw a
        /// FormatException. The parses take a point as the decimal separator in any culture.
        /// </summary>
        private taPMTransactionInsert ParsetaPMTransactionInsert(string sNodeXml)
        {
            // XElement.Parse throws an XmlException on malformed text. Element lookups use names
            // without a namespace and match only direct children of the root, so elements in a
            // namespace or nested deeper are treated as absent.
            XElement xElement = XElement.Parse(sNodeXml);
            taPMTransactionInsert taInsert = new taPMTransactionInsert();

            // Value is the concatenated text of the element and its descendants. Strings are
            // trimmed and stored without validation, so an empty element sets an empty string
            // rather than leaving the default.
            if (xElement.Element("BACHNUMB") != null)
                taInsert.BACHNUMB = xElement.Element("BACHNUMB").Value.Trim();

            if (xElement.Element("VCHNUMWK") != null)
                taInsert.VCHNUMWK = xElement.Element("VCHNUMWK").Value.Trim();

            if (xElement.Element("VENDORID") != null)
                taInsert.VENDORID = xElement.Element("VENDORID").Value.Trim();

            if (xElement.Element("DOCNUMBR") != null)
                taInsert.DOCNUMBR = xElement.Element("DOCNUMBR").Value.Trim();

            // Short fields are parsed with the current culture and accept only integer text. An
            // empty element or text such as "1.0" throws FormatException, and values outside
            // -32768 to 32767 throw OverflowException.
            if (xElement.Element("DOCTYPE") != null)
                taInsert.DOCTYPE = short.Parse(xElement.Element("DOCTYPE").Value.Trim());

            // The element name comes from the DOCAMNT constant rather than a literal, so the
            // element read is whatever that constant holds.
            if (xElement.Element(DOCAMNT) != null)
                taInsert.DOCAMNT = decimal.Parse(xElement.Element(DOCAMNT).Value.Trim(), CultureInfo.InvariantCulture);

            // Date fields such as this one are kept as trimmed strings; no date format is checked
            // here.
            if (xElement.Element(ORD_DOCDATE) != null)
                taInsert.DOCDATE = xElement.Element(ORD_DOCDATE).Value.Trim();

            if (xElement.Element("PSTGDATE") != null)
                taInsert.PSTGDATE = xElement.Element("PSTGDATE").Value.Trim();

            if (xElement.Element("VADCDTRO") != null)
                taInsert.VADCDTRO = xElement.Element("VADCDTRO").Value.Trim();

            if (xElement.Element("VADDCDPR") != null)
                taInsert.VADDCDPR = xElement.Element("VADDCDPR").Value.Trim();

            if (xElement.Element("PYMTRMID") != null)
                taInsert.PYMTRMID = xElement.Element("PYMTRMID").Value.Trim();

            if (xElement.Element("TAXSCHID") != null)
                taInsert.TAXSCHID = xElement.Element("TAXSCHID").Value.Trim();

            if (xElement.Element("DUEDATE") != null)
                taInsert.DUEDATE = xElement.Element("DUEDATE").Value.Trim();

            // Amounts use decimal.Parse's default Number style with the invariant culture, so a
            // leading sign and ',' group separators are accepted; for example, "1,234.50" becomes
            // 1234.50.
            if (xElement.Element("DSCDLRAM") != null)
                taInsert.DSCDLRAM = decimal.Parse(xElement.Element("DSCDLRAM").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("DISCDATE") != null)
                taInsert.DISCDATE = xElement.Element("DISCDATE").Value.Trim();

            if (xElement.Element("PRCHAMNT") != null)
                taInsert.PRCHAMNT = decimal.Parse(xElement.Element("PRCHAMNT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("CHRGAMNT") != null)
                taInsert.CHRGAMNT = decimal.Parse(xElement.Element("CHRGAMNT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("CASHAMNT") != null)
                taInsert.CASHAMNT = decimal.Parse(xElement.Element("CASHAMNT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("CAMCBKID") != null)
                taInsert.CAMCBKID = xElement.Element("CAMCBKID").Value.Trim();

            if (xElement.Element("CDOCNMBR") != null)
                taInsert.CDOCNMBR = xElement.Element("CDOCNMBR").Value.Trim();

            if (xElement.Element("CAMTDATE") != null)
                taInsert.CAMTDATE = xElement.Element("CAMTDATE").Value.Trim();

            if (xElement.Element("CAMPMTNM") != null)
                taInsert.CAMPMTNM = xElement.Element("CAMPMTNM").Value.Trim();

            if (xElement.Element("CHEKAMNT") != null)
                taInsert.CHEKAMNT = decimal.Parse(xElement.Element("CHEKAMNT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("CHAMCBID") != null)
                taInsert.CHAMCBID = xElement.Element("CHAMCBID").Value.Trim();

            if (xElement.Element("CHEKDATE") != null)
                taInsert.CHEKDATE = xElement.Element("CHEKDATE").Value.Trim();

            if (xElement.Element("CAMPYNBR") != null)
                taInsert.CAMPYNBR = xElement.Element("CAMPYNBR").Value.Trim();

            if (xElement.Element("CRCRDAMT") != null)
                taInsert.CRCRDAMT = decimal.Parse(xElement.Element("CRCRDAMT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("CCAMPYNM") != null)
                taInsert.CCAMPYNM = xElement.Element("CCAMPYNM").Value.Trim();

            if (xElement.Element("CHEKNMBR") != null)
                taInsert.CHEKNMBR = xElement.Element("CHEKNMBR").Value.Trim();

            if (xElement.Element("CARDNAME") != null)
                taInsert.CARDNAME = xElement.Element("CARDNAME").Value.Trim();

            if (xElement.Element("CCRCTNUM") != null)
                taInsert.CCRCTNUM = xElement.Element("CCRCTNUM").Value.Trim();

            if (xElement.Element("CRCARDDT") != null)
                taInsert.CRCARDDT = xElement.Element("CRCARDDT").Value.Trim();

            if (xElement.Element("CHEKBKID") != null)
                taInsert.CHEKBKID = xElement.Element("CHEKBKID").Value.Trim();

            if (xElement.Element("TRXDSCRN") != null)
                taInsert.TRXDSCRN = xElement.Element("TRXDSCRN").Value.Trim();

            if (xElement.Element("TRDISAMT") != null)
                taInsert.TRDISAMT = decimal.Parse(xElement.Element("TRDISAMT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("TAXAMNT") != null)
                taInsert.TAXAMNT = decimal.Parse(xElement.Element("TAXAMNT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("FRTAMNT") != null)
                taInsert.FRTAMNT = decimal.Parse(xElement.Element("FRTAMNT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("TEN99AMNT") != null)
                taInsert.TEN99AMNT = decimal.Parse(xElement.Element("TEN99AMNT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("MSCCHAMT") != null)
                taInsert.MSCCHAMT = decimal.Parse(xElement.Element("MSCCHAMT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("PORDNMBR") != null)
                taInsert.PORDNMBR = xElement.Element("PORDNMBR").Value.Trim();

            if (xElement.Element("SHIPMTHD") != null)
                taInsert.SHIPMTHD = xElement.Element("SHIPMTHD").Value.Trim();

            if (xElement.Element("DISAMTAV") != null)
                taInsert.DISAMTAV = decimal.Parse(xElement.Element("DISAMTAV").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("DISTKNAM") != null)
                taInsert.DISTKNAM = decimal.Parse(xElement.Element("DISTKNAM").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("APDSTKAM") != null)
                taInsert.APDSTKAM = decimal.Parse(xElement.Element("APDSTKAM").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("MDFUSRID") != null)
                taInsert.MDFUSRID = xElement.Element("MDFUSRID").Value.Trim();

            if (xElement.Element("POSTEDDT") != null)
                taInsert.POSTEDDT = xElement.Element("POSTEDDT").Value.Trim();

            // Two spellings are accepted for this field. PTDURID wins when present; otherwise
            // PTDUSRID is read. Both fill PTDUSRID, and if neither is present the field keeps its
            // default.
            if (xElement.Element("PTDURID") != null)
                taInsert.PTDUSRID = xElement.Element("PTDURID").Value.Trim();
            else
                if (xElement.Element("PTDUSRID") != null)
                taInsert.PTDUSRID = xElement.Element("PTDUSRID").Value.Trim();

            if (xElement.Element("PCHSCHID") != null)
                taInsert.PCHSCHID = xElement.Element("PCHSCHID").Value.Trim();

            if (xElement.Element("FRTSCHID") != null)
                taInsert.FRTSCHID = xElement.Element("FRTSCHID").Value.Trim();

            if (xElement.Element("MSCSCHID") != null)
                taInsert.MSCSCHID = xElement.Element("MSCSCHID").Value.Trim();

            if (xElement.Element("PRCTDISC") != null)
                taInsert.PRCTDISC = decimal.Parse(xElement.Element("PRCTDISC").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("Tax_Date") != null)
                taInsert.Tax_Date = xElement.Element("Tax_Date").Value.Trim();

            if (xElement.Element("CURNCYID") != null)
                taInsert.CURNCYID = xElement.Element("CURNCYID").Value.Trim();

            // The exchange rate element is named by the ORD_XCHGRATE constant and parses like the
            // other amounts.
            if (xElement.Element(ORD_XCHGRATE) != null)
                taInsert.XCHGRATE = decimal.Parse(xElement.Element(ORD_XCHGRATE).Value.Trim(), CultureInfo.InvariantCulture);

            // Same two-spelling rule as above: RATEPID wins when present, and both spellings fill
            // RATETPID.
            if (xElement.Element("RATEPID") != null)
                taInsert.RATETPID = xElement.Element("RATEPID").Value.Trim();
            else
                if (xElement.Element("RATETPID") != null)
                taInsert.RATETPID = xElement.Element("RATETPID").Value.Trim();

            // The expiration date is read from the element named by the LOT_EXPNDATE constant.
            if (xElement.Element(LOT_EXPNDATE) != null)
                taInsert.EXPNDATE = xElement.Element(LOT_EXPNDATE).Value.Trim();

            if (xElement.Element("EXCHDATE") != null)
                taInsert.EXCHDATE = xElement.Element("EXCHDATE").Value.Trim();

            if (xElement.Element("EXGTBDSC") != null)
                taInsert.EXGTBDSC = xElement.Element("EXGTBDSC").Value.Trim();

            if (xElement.Element("EXTBLSRC") != null)
                taInsert.EXTBLSRC = xElement.Element("EXTBLSRC").Value.Trim();

            // RATEEXPR and the short fields that follow use the same parsing rules as DOCTYPE.
            if (xElement.Element("RATEEXPR") != null)
                taInsert.RATEEXPR = short.Parse(xElement.Element("RATEEXPR").Value.Trim());

            if (xElement.Element("DYSTINCR") != null)
                taInsert.DYSTINCR = short.Parse(xElement.Element("DYSTINCR").Value.Trim());

            if (xElement.Element("RATEVARC") != null)
                taInsert.RATEVARC = decimal.Parse(xElement.Element("RATEVARC").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("TRXDTDEF") != null)
                taInsert.TRXDTDEF = short.Parse(xElement.Element("TRXDTDEF").Value.Trim());

            if (xElement.Element("RTCLCMTD") != null)
                taInsert.RTCLCMTD = short.Parse(xElement.Element("RTCLCMTD").Value.Trim());

            if (xElement.Element("PRVDSLMT") != null)
                taInsert.PRVDSLMT = short.Parse(xElement.Element("PRVDSLMT").Value.Trim());

            if (xElement.Element("DATELMTS") != null)
                taInsert.DATELMTS = short.Parse(xElement.Element("DATELMTS").Value.Trim());

            if (xElement.Element("TIME1") != null)
                taInsert.TIME1 = xElement.Element("TIME1").Value.Trim();

            if (xElement.Element("BatchCHEKBKID") != null)
                taInsert.BatchCHEKBKID = xElement.Element("BatchCHEKBKID").Value.Trim();

            // A textual value such as "true" in CREATEDIST or RequesterTrx throws FormatException,
            // since only integer text is accepted.
            if (xElement.Element("CREATEDIST") != null)
                taInsert.CREATEDIST = short.Parse(xElement.Element("CREATEDIST").Value.Trim());

            if (xElement.Element("RequesterTrx") != null)
                taInsert.RequesterTrx = short.Parse(xElement.Element("RequesterTrx").Value.Trim());

            // The five user-defined fields are read from elements named by the USRDEFND1 to
            // USRDEFND5 constants.
            if (xElement.Element(USRDEFND1) != null)
                taInsert.USRDEFND1 = xElement.Element(USRDEFND1).Value.Trim();

            if (xElement.Element(USRDEFND2) != null)
                taInsert.USRDEFND2 = xElement.Element(USRDEFND2).Value.Trim();

            if (xElement.Element(USRDEFND3) != null)
                taInsert.USRDEFND3 = xElement.Element(USRDEFND3).Value.Trim();

            if (xElement.Element(USRDEFND4) != null)
                taInsert.USRDEFND4 = xElement.Element(USRDEFND4).Value.Trim();

            if (xElement.Element(USRDEFND5) != null)
                taInsert.USRDEFND5 = xElement.Element(USRDEFND5).Value.Trim();

            // The object is returned even when none of the known elements was found, with every
            // field at its default.
            return taInsert;

        }

        /// <summary>
        /// Builds a taPopEnterMatchInvLine_ItemsTaPopEnterMatchInvLine from one XML node in the
        /// same way as ParsetaPMTransactionInsert. Absent elements keep their defaults and strings
        /// are trimmed. Decimals parse with the invariant culture, while int and short fields use
        /// the current culture. Malformed XML, empty numeric elements and out-of-range integers
        /// throw, and nothing is caught here.
        /// </summary>
        private taPopEnterMatchInvLine_ItemsTaPopEnterMatchInvLine ParsetaPopEnterMatchInvLine_ItemsTaPopEnterMatchInvLine(string sNodeXml)
        {
            XElement xElement = XElement.Parse(sNodeXml);
            taPopEnterMatchInvLine_ItemsTaPopEnterMatchInvLine taInsert = new taPopEnterMatchInvLine_ItemsTaPopEnterMatchInvLine();

            if (xElement.Element("POPRCTNM") != null)
                taInsert.POPRCTNM = xElement.Element("POPRCTNM").Value.Trim();

            if (xElement.Element("VENDORID") != null)
                taInsert.VENDORID = xElement.Element("VENDORID").Value.Trim();

            // UNITCOST, PONUMBER, UOFM and the vendor item number are located through class
            // constants rather than literal element names.
            if (xElement.Element(UNITCOST) != null)
                taInsert.UNITCOST = decimal.Parse(xElement.Element(UNITCOST).Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("EXTDCOST") != null)
                taInsert.EXTDCOST = decimal.Parse(xElement.Element("EXTDCOST").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("POPMtchShpRcpt") != null)
                taInsert.POPMtchShpRcpt = xElement.Element("POPMtchShpRcpt").Value.Trim();

            // ShipRCPTLNNM, RCPTLNNM, POLNENUM and AUTOCOST are parsed as int and the other
            // whole-number fields as short, so the accepted range differs by field.
            if (xElement.Element("ShipRCPTLNNM") != null)
                taInsert.ShipRCPTLNNM = int.Parse(xElement.Element("ShipRCPTLNNM").Value.Trim());

            if (xElement.Element(PONUMBER) != null)
                taInsert.PONUMBER = xElement.Element(PONUMBER).Value.Trim();

            if (xElement.Element("QTYINVCD") != null)
                taInsert.QTYINVCD = decimal.Parse(xElement.Element("QTYINVCD").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("Revalue_Inventory") != null)
                taInsert.Revalue_Inventory = short.Parse(xElement.Element("Revalue_Inventory").Value.Trim());

            if (xElement.Element("ITEMNMBR") != null)
                taInsert.ITEMNMBR = xElement.Element("ITEMNMBR").Value.Trim();

            if (xElement.Element("RCPTLNNM") != null)
                taInsert.RCPTLNNM = int.Parse(xElement.Element("RCPTLNNM").Value.Trim());

            // VNDITNUM is filled from the element named by IV_VENDOR_ITEM_NUM. ITEMNMBR comes only
            // from its own element here and is not looked up through getITEMNMBRfromVNDITNUM.
            if (xElement.Element(IV_VENDOR_ITEM_NUM) != null)
                taInsert.VNDITNUM = xElement.Element(IV_VENDOR_ITEM_NUM).Value.Trim();

            if (xElement.Element("VNDITDSC") != null)
                taInsert.VNDITDSC = xElement.Element("VNDITDSC").Value.Trim();

            if (xElement.Element("VarianceAccount") != null)
                taInsert.VarianceAccount = xElement.Element("VarianceAccount").Value.Trim();

            if (xElement.Element(UOFM) != null)
                taInsert.UOFM = xElement.Element(UOFM).Value.Trim();

            if (xElement.Element("NONINVEN") != null)
                taInsert.NONINVEN = short.Parse(xElement.Element("NONINVEN").Value.Trim());

            if (xElement.Element("AUTOCOST") != null)
                taInsert.AUTOCOST = int.Parse(xElement.Element("AUTOCOST").Value.Trim());

            if (xElement.Element("Purchase_IV_Item_Taxable") != null)
                taInsert.Purchase_IV_Item_Taxable = short.Parse(xElement.Element("Purchase_IV_Item_Taxable").Value.Trim());

            if (xElement.Element("Purchase_Item_Tax_Schedu") != null)
                taInsert.Purchase_Item_Tax_Schedu = xElement.Element("Purchase_Item_Tax_Schedu").Value.Trim();

            if (xElement.Element("Purchase_Site_Tax_Schedu") != null)
                taInsert.Purchase_Site_Tax_Schedu = xElement.Element("Purchase_Site_Tax_Schedu").Value.Trim();

            // This TAXAMNT is the line's own amount, read with the same invariant-culture decimal
            // rules as the transaction parser.
            if (xElement.Element("TAXAMNT") != null)
                taInsert.TAXAMNT = decimal.Parse(xElement.Element("TAXAMNT").Value.Trim(), CultureInfo.InvariantCulture);

            if (xElement.Element("RequesterTrx") != null)
                taInsert.RequesterTrx = short.Parse(xElement.Element("RequesterTrx").Value.Trim());

            if (xElement.Element("POLNENUM") != null)
                taInsert.POLNENUM = int.Parse(xElement.Element("POLNENUM").Value.Trim());

            if (xElement.Element("AutoInvoice") != null)
                taInsert.AutoInvoice = short.Parse(xElement.Element("AutoInvoice").Value.Trim());

            if (xElement.Element("CURNCYID") != null)
                taInsert.CURNCYID = xElement.Element("CURNCYID").Value.Trim();

            if (xElement.Element("LandedCost") != null)
                taInsert.LandedCost = short.Parse(xElement.Element("LandedCost").Value.Trim());

            if (xElement.Element("ProjNum") != null)
                taInsert.ProjNum = xElement.Element("ProjNum").Value.Trim();

            if (xElement.Element("CostCatID") != null)
                taInsert.CostCatID = xElement.Element("CostCatID").Value.Trim();

            // The user-defined fields use the same USRDEFND constants as the transaction parser.
            if (xElement.Element(USRDEFND1) != null)
                taInsert.USRDEFND1 = xElement.Element(USRDEFND1).Value.Trim();

            if (xElement.Element(USRDEFND2) != null)
                taInsert.USRDEFND2 = xElement.Element(USRDEFND2).Value.Trim();

            if (xElement.Element(USRDEFND3) != null)
                taInsert.USRDEFND3 = xElement.Element(USRDEFND3).Value.Trim();

            if (xElement.Element(USRDEFND4) != null)
                taInsert.USRDEFND4 = xElement.Element(USRDEFND4).Value.Trim();

            if (xElement.Element(USRDEFND5) != null)
                taInsert.USRDEFND5 = xElement.Element(USRDEFND5).Value.Trim();
            // The line is returned even when no known element was found, with every field at its
            // default.
            return taInsert;

        }
        #endregion
    }
}
