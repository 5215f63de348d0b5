/*
 * Runs one integration request against Dynamics GP through eConnect and returns a framework
 * response document. ProcessRequest resets the per-request state, calls Connect, and only if that
 * succeeds reads the settings with ReadFrameworkSettings. It then picks a job by document type.
 * Jobs write their transactions into a fragment buffer and add statuses to _ResponseStatusList,
 * which WriteResponse wraps into the final document. GetTransactionKeys supplies the GP numbers
 * for invoice and purchase order jobs and may switch _bUseUniqueFrameworkKeys on, so it must run
 * after ReadFrameworkSettings has set the keys and the document type.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using Microsoft.Dynamics.GP.eConnect;
using Microsoft.Dynamics.GP.eConnect.Serialization;

using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Int.Pub.Log;


#endregion

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPBasePlugin
    {
        private static readonly object PartnerLock = new object();
        /// <summary>
        /// Null until ProcessRequest gives it a fresh list at the start of each request.
        /// </summary>
        private List<string> _ShipmentIds = null;

        #region Start

        /// <summary>
        /// The entry the framework calls: sets up the state of this request, connects, reads the
        /// settings the jobs use, runs the job of the document type and writes the response.
        /// </summary>
        public override XmlDocument ProcessRequest(XmlDocument xmlRequest)
        {
            const string sMETHOD_NAME = "ProcessRequest()";
            _LogMgr = new LogMgr(_sCLASS_NAME);
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            LogTrace(string.Format(REQUEST_STRING, sMETHOD_NAME, xmlRequest.OuterXml));

            // Every collection and flag is recreated per call, so nothing from an earlier request
            // on the same instance carries over into this one.
            _ResponseStatusList = new List<ResponseStatus>();
            _InvoiceTxnIds = new List<string>();
            _Invoice2TxnIds = new List<string>();
            _PostedInvoiceTxnIds = new List<string>();
            _PurchaseOrderTxnIds = new List<string>();
            _ShipmentIds = new List<string>();
            _TxnTypeLookupList = new Dictionary<string, string>();
            _oConfigSettings = new ConfigSettings(xmlRequest);
            // Cleared here because GetTransactionKeys only ever sets it to true.
            _bUseUniqueFrameworkKeys = false;

            // Import unless the advance ship notice branch changes it; the mode also tags any
            // error status added in the catch block.
            TransactionMode transactionMode = TransactionMode.Import;
            StringWriter swResponseData = new StringWriter();
            // If Connect fails, no job runs and the response carries only Connect's error status
            // with empty response data.
            if (Connect(xmlRequest))
            {
                ReadFrameworkSettings();
                // No XML declaration, so the buffered text can be inserted raw into the response's
                // data element by WriteResponse.
                XmlWriter xmlWriter = XmlWriter.Create(swResponseData, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, OmitXmlDeclaration = true });
                try
                {
                    // _sDocumentType was uppercased in ReadFrameworkSettings, so the match does
                    // not depend on the case used in the request.
                    switch (_sDocumentType)
                    {
                        case DOCUMENTTYPE_INVOICE:
                        case DOCUMENTTYPE_POSTEDINVOICE:
                            xmlWriter.WriteStartElement(TRANSACTIONS_NODE);
                            // txnIds refers to the field list itself, not a copy, so the keys
                            // added next also land in _InvoiceTxnIds or _PostedInvoiceTxnIds.
                            List<string> txnIds = _sDocumentType == DOCUMENTTYPE_INVOICE ? _InvoiceTxnIds : _PostedInvoiceTxnIds;
                            txnIds.AddRange(GetTransactionKeys());
                            foreach (string txnId in txnIds)
                            {
                                // Each key maps to "3"; a key given twice simply overwrites its
                                // own entry.
                                _TxnTypeLookupList[txnId] = "3";
                            }
                            DoInvoice(xmlWriter, txnIds, false);
                            // The second pass reuses the same keys with isInvoice2 true and writes
                            // into the same TRANSACTIONS element as the first pass.
                            if (_ImportInvoice2)
                            {
                                _Invoice2TxnIds.AddRange(txnIds);
                                DoInvoice(xmlWriter, _Invoice2TxnIds, true);
                            }
                            xmlWriter.WriteEndElement();
                            break;
                        case DOCUMENTTYPE_PURCHASEORDER:
                            xmlWriter.WriteStartElement(TRANSACTIONS_NODE);
                            _PurchaseOrderTxnIds.AddRange(GetTransactionKeys());
                            POGenerate(xmlRequest, xmlWriter);
                            xmlWriter.WriteEndElement();
                            break;
                        case DOCUMENTTYPE_INVENTORY_REPORT:
                            xmlWriter.WriteStartElement(TRANSACTIONS_NODE);
                            DoInventoryReport(xmlRequest, xmlWriter);
                            xmlWriter.WriteEndElement();
                            break;
                        case DOCUMENTTYPE_CATALOG:
                            xmlWriter.WriteStartElement(TRANSACTIONS_NODE);
                            DoCatalog(xmlRequest, xmlWriter);
                            xmlWriter.WriteEndElement();
                            break;
                        case DOCUMENTTYPE_ADVANCESHIPNOTICE:
                            // Set before the job runs, so an error thrown by either ASN job is
                            // reported with Export mode; neither job writes to xmlWriter here.
                            transactionMode = TransactionMode.Export;
                            // Only an uppercased vendor partner type takes the receipt path; any
                            // other value, including the customer default, goes to ShipNotice945.
                            if (_PartnerType == PARTNERTYPE_VENDOR)
                            {
                                Receipt856(xmlRequest);
                            }
                            else
                            {
                                ShipNotice945(xmlRequest);
                            }
                            break;
                        default:
                            _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, string.Format(MESSAGE_ERROR_DOCUMENTTYPE_NOT_SUPPORTED, _sDocumentType), transactionMode));
                            break;
                    }
                    // Close flushes the writer into swResponseData; without it, buffered output
                    // could be missing from the response.
                    xmlWriter.Close();
                }
                catch (Exception exc)
                {
                    LogException(exc);
                    // A job that failed has usually recorded its own error already.
                    if (!_ResponseStatusList.Any(status => status.Severity == StatusSeverity.Error))
                    {
                        // Prefers the inner exception's message when one exists, since that is
                        // usually the more specific cause.
                        _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exc.InnerException != null ? exc.InnerException.Message : exc.Message, transactionMode));
                    }
                    // Discards any partly written transactions, so a failed run returns statuses
                    // only and no truncated fragment.
                    swResponseData = new StringWriter();
                }
            }

            XmlDocument xmlResponse = WriteResponse(swResponseData.ToString(), transactionMode);
            LogTrace(string.Format(RESPONSE_STRING, sMETHOD_NAME, xmlResponse.OuterXml));
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
            return xmlResponse;
        }

        /// <summary>
        /// Reads the connection settings, builds the connection string for eConnect and the
        /// stored procedure helper. A blank server or database gives an error status and false.
        /// </summary>
        private bool Connect(XmlNode xmlRequest)
        {
            const string sMETHOD_NAME = "Connect()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            _sDatabaseServer = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SQLSERVER, string.Empty, false);
            _sDatabaseUser = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SQLUSER, string.Empty, false);
            _sDatabasePassword = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SQLPASSWORD, string.Empty, false);
            _sCompanyCode = _oConfigSettings.GetValue(FRAMEWORK_PARAM_COMPANYCODE, string.Empty, false);

            // Server is checked before company code, so if both are blank only the server setting
            // is named. User and password may be blank.
            string sBlankSetting = _sDatabaseServer == string.Empty ? FRAMEWORK_PARAM_SQLSERVER : _sCompanyCode == string.Empty ? FRAMEWORK_PARAM_COMPANYCODE : null;
            if (sBlankSetting != null)
            {
                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, string.Format(MESSAGE_ERROR_BSP_NODE_BLANK, sBlankSetting), TransactionMode.Import));
                LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
                return false;
            }

            _sConn = GetConnectString(_sDatabaseServer, _sCompanyCode, _sDatabaseUser, _sDatabasePassword);
            // Later stored procedure calls go through this helper, which shares the connection
            // string and timeout set here.
            _GPStoredProcedure = new DynamicsGPHelper.StoredProcedure(_sConn);
            _GPStoredProcedure.SqlTimeout = SQLCOMMAND_TIMEOUT;

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
            return true;
        }

        /// <summary>
        /// Reads the framework settings the jobs use into their fields.
        /// </summary>
        private void ReadFrameworkSettings()
        {
            // Runs only after a successful Connect. Document type and partner type are uppercased
            // for the comparisons in ProcessRequest.
            _sDocumentType = _oConfigSettings.GetValue(FRAMEWORK_PARAM_DOCUMENT_TYPE, string.Empty, false).ToUpper();
            _PartnerType = _oConfigSettings.GetValue(FRAMEWORK_PARAM_PARTNERTYPE, PARTNERTYPE_CUSTOMER, false).ToUpper();
            _sTransactionKeys = _oConfigSettings.GetValue(FRAMEWORK_PARAM_TRANSACTIONKEY, string.Empty, false);
            // When true, invoice jobs run DoInvoice a second time for the same keys.
            _ImportInvoice2 = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_IMPORT_INVOICEANDASN, false, false);
            _sItems = _oConfigSettings.GetValue(FRAMEWORK_PARAM_ITEMS, IV_ITEMS_ALL, false);
            _bSumAcrossSite = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_SUM_ACROSS_SITE, false, false);
            _sItemTypes = _oConfigSettings.GetValue(FRAMEWORK_PARAM_ITEM_TYPES, IV_ITEMS_TYPE_ALL, false);
            _sItemInfoRangeFrom = _oConfigSettings.GetValue(FRAMEWORK_PARAM_ITEM_INFO_RANGE_FROM, string.Empty, false);
            _sItemInfoRangeTo = _oConfigSettings.GetValue(FRAMEWORK_PARAM_ITEM_INFO_RANGE_TO, string.Empty, false);
            _sRanges = _oConfigSettings.GetValue(FRAMEWORK_PARAM_RANGES, IV_ITEMS_RANGES_ALL, false);
            _sIncludeInactiveItems = _oConfigSettings.GetValue(FRAMEWORK_PARAM_INCLUDE_INACTIVEITEMS, "0", false);
            _sLocationCode = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SITE, IV_ITEMS_ALL, false);
            _sClassID = _oConfigSettings.GetValue(FRAMEWORK_PARAM_CLASS_ID, IV_ITEMS_ALL, false);
            _bReuseBaseTransaction = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_REUSE_TRANSACTIONS, false, false);
            _bAllowDuplicateTrackingNoForShipment = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ALLOW_DUPLICATE_TRACKING_NO_FOR_SHIPMENT, false, false);
            _bErrorIfLineNumberMismatch = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ERROR_IF_LINENUMBER_MISMATCH, false, false);
        }

        /// <summary>
        /// The GP numbers of the comma-separated TRANSACTIONKEY. A key that ends in the document
        /// type's suffix turns unique framework keys on and loses the suffix.
        /// </summary>
        private List<string> GetTransactionKeys()
        {
            // Any document type other than invoice or posted invoice uses the purchase order
            // suffix.
            string sSuffix = _sDocumentType == DOCUMENTTYPE_INVOICE ? SUFFIX_INV : _sDocumentType == DOCUMENTTYPE_POSTEDINVOICE ? SUFFIX_INVP : SUFFIX_PO;
            List<string> lstKeys = new List<string>();
            // Example: " A1 , , B2 " splits into " A1 ", " ", " B2 "; trimming and the empty
            // filter leave A1 and B2.
            foreach (string sKey in _sTransactionKeys.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(key => key.Trim()).Where(key => key != string.Empty))
            {
                if (sKey.EndsWith(sSuffix, StringComparison.OrdinalIgnoreCase))
                {
                    // One suffixed key is enough to set the flag for the whole request, even if
                    // other keys carry no suffix.
                    _bUseUniqueFrameworkKeys = true;
                    // Only a trailing match is stripped; a suffix elsewhere in the key is kept.
                    lstKeys.Add(sKey.Substring(0, sKey.Length - sSuffix.Length));
                }
                else
                {
                    lstKeys.Add(sKey);
                }
            }
            return lstKeys;
        }

        /// <summary>
        /// Reads, consolidates and writes the invoices of txnIds.
        /// </summary>
        private void DoInvoice(XmlWriter xmlWriter, List<string> txnIds, bool isInvoice2)
        {
            const string sMETHOD_NAME = "DoInvoice()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            // Passed by ref, so QueryTxn and the later steps may replace these elements as well as
            // fill them.
            XElement xHeaders = new XElement(XML_HEADER);
            XElement xLines = new XElement(XML_LINE);
            XElement xLots = new XElement(XML_LOT);
            List<InvoiceHeader> lstInvoiceHeader = new List<InvoiceHeader>();
            List<InvoiceHeader> lstConsoHeader = new List<InvoiceHeader>();

            // Fills the header, line and lot elements and both header lists from the GP numbers in
            // txnIds.
            QueryTxn(ref xHeaders, ref xLines, ref xLots, ref lstInvoiceHeader, ref lstConsoHeader, txnIds, isInvoice2);
            // Consolidated headers are merged into the elements before the lines are restructured
            // and written, so the written XML already reflects consolidation.
            ConsolidateTxn(lstConsoHeader, ref xHeaders, ref xLines, ref xLots);
            RestructLines(ref xLines);
            WriteInvoiceXml(xHeaders, xLines, xLots, xmlWriter, isInvoice2);
            // Written after the invoice XML and into the same writer, so consolidated transactions
            // follow the invoices in the output.
            WriteConsolidatedTxnsXml(xmlWriter, lstConsoHeader, isInvoice2);

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// The TcBspFrameworkResponse: one Status per response status, then the response data.
        /// </summary>
        private XmlDocument WriteResponse(string sResponseData, TransactionMode transactionMode)
        {
            // Error outranks Warning, which outranks everything else; Info alone or an empty list
            // gives successful. Example: Warning then Error gives error.
            string sStatus = _ResponseStatusList.Any(status => status.Severity == StatusSeverity.Error) ? STATUS_SEVERITY_ERROR
                : _ResponseStatusList.Any(status => status.Severity == StatusSeverity.Warning) ? STATUS_SEVERITY_WARNING : STATUS_SEVERITY_SUCCESSFUL;

            StringWriter swResponse = new StringWriter();
            using (XmlWriter xmlWriter = XmlWriter.Create(swResponse, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                xmlWriter.WriteStartElement(FRAMEWORK_RESPONSE_NODE);
                xmlWriter.WriteAttributeString(RESPONSE_STATUS_ATTRIBUTE, sStatus);
                xmlWriter.WriteStartElement(RESPONSE_STATUS_NODE);
                foreach (ResponseStatus status in _ResponseStatusList)
                {
                    xmlWriter.WriteStartElement(STATUS_NODE);
                    // The code is the enum's number, for example 3 for Error, while the severity
                    // attribute carries its name.
                    xmlWriter.WriteAttributeString(STATUSCODE_ATTRIBUTE, ((int)status.Severity).ToString());
                    xmlWriter.WriteAttributeString(STATUSSEVERITY_ATTRIBUTE, status.Severity.ToString());
                    xmlWriter.WriteAttributeString(STATUSMESSAGE_ATTRIBUTE, status.Message);
                    xmlWriter.WriteAttributeString(TRANSACTIONTYPE_ATTRIBUTE, status.TransactionType);
                    xmlWriter.WriteAttributeString(TRANSACTIONKEY_ATTRIBUTE, status.TransactionKey);
                    xmlWriter.WriteAttributeString(TRANSACTIONID_ATTRIBUTE, status.TransactionID);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement(RESPONSE_DATA_NODE);
                // The enum name, for example Import or Export, is written, not its number.
                xmlWriter.WriteAttributeString(RESPONSE_DATA_MODE_ATTRIBUTE, transactionMode.ToString());
                // Inserted unescaped, so the job output must be well-formed XML or LoadXml below
                // throws.
                xmlWriter.WriteRaw(sResponseData);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }

            XmlDocument xmlResponse = new XmlDocument();
            // Reparsing gives the framework an XmlDocument and would fail on malformed raw data.
            xmlResponse.LoadXml(swResponse.ToString());
            return xmlResponse;
        }

        #endregion
    }
}
