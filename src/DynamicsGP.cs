/*
 * Defines the fixed text and the per-instance state of the DynamicsGP plug-in class, which derives
 * from BSPBasePlugin. The constants fall into a few groups: keys for reading framework settings,
 * literal values those settings may hold, stored-procedure names, XML element and attribute names,
 * record field names, transaction-key suffixes, and message templates. The message templates use
 * {n} slots that a composite-format call fills in argument order. The instance fields start at
 * null, false, zero or their type's default, and keep whatever is assigned for the life of one
 * plug-in object. A value stored by one call therefore stays visible to later calls on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Xsl;
using System.Data.SqlClient;
using System.Data;
using Obdalia.Int.Pub.Log;
using Obdalia.Int.Platform.BSPPlugin;
using Microsoft.Dynamics.GP.eConnect;
using System.Transactions;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
	public partial class DynamicsGP : BSPBasePlugin
	{
		#region Variable Declarations

		// Plug-in Constants
		private const string INTEGRATION_VERSION = "Dynamics GP Integration version: {0}, built for eConnect 18 (GP 2018)";

		// Framework Setting (BSP Parameters) in DB
		private const string FRAMEWORK_PARAM_SQLSERVER = "SQLSERVER.SERVERNAME";
		/// <summary>
		/// Each value in this group is the key text itself. Editing a value changes which setting
		/// is addressed, while renaming the constant leaves the key as it is.
		/// </summary>
		private const string FRAMEWORK_PARAM_SQLUSER = "SQLSERVER.USERNAME";
		private const string FRAMEWORK_PARAM_SQLPASSWORD = "SQLSERVER.PASSWORD";
		private const string FRAMEWORK_PARAM_COMPANYCODE = "DYNAMICSGPDATABASE";
		private const string FRAMEWORK_PARAM_GPUSERNAME = "DYNAMICSGPUSERNAME";
		/// <summary>
		/// This is the only mixed-case key in the group, DynamicsGPPASSWORD. A case-sensitive
		/// comparison against an all-capitals spelling of the same word would not match it.
		/// </summary>
		private const string FRAMEWORK_PARAM_DynamicsGPPASSWORD = "DynamicsGPPASSWORD";
		private const string FRAMEWORK_PARAM_SOFILTERRANGE_NUMBER = "SOFILTERRANGE.TXNSEARCHPERIODNUMBER";
		private const string FRAMEWORK_PARAM_SOFILTERRANGE_INTERVAL = "SOFILTERRANGE.TXNSEARCHPERIODINTERVAL";
		private const string FRAMEWORK_PARAM_DUEDATESELECTION = "DUEDATESELECTION";
		private const string FRAMEWORK_PARAM_REQDATESELECTION = "REQDATESELECTION";

		private const string FRAMEWORK_PARAM_TRANSACTIONKEY = "TRANSACTIONKEY";
		private const string FRAMEWORK_PARAM_DOCUMENT_TYPE = "DOCUMENTTYPE";
		/// <summary>
		/// MATCHNAME.CRITERIA, MATCHNAME.VALUE, MATCHNAME.RANGEFROM and MATCHNAME.RANGETO form one
		/// key family. The same CRITERIA, VALUE, RANGEFROM and RANGETO set of suffixes repeats for
		/// SHIPADDR, BUYERID and DOCUMENTNUMBER below.
		/// </summary>
		private const string FRAMEWORK_PARAM_MATCHCRITERIA = "MATCHNAME.CRITERIA";
		private const string FRAMEWORK_PARAM_BUYERID_MATCHCRITERIA = "BUYERID.CRITERIA";

		private const string FRAMEWORK_PARAM_BATCH = "BATCHNUMBER";
		private const string FRAMEWORK_PARAM_PARTNERTYPE = "PARTNERTYPE";
		private const string FRAMEWORK_PARAM_PRICEVERIFICATION = "PRICEVERIFICATION";
		private const string FRAMEWORK_PARAM_DUPLICATE_PO = "DUPLICATEPO";
		private const string FRAMEWORK_PARAM_PULL_LOTS_FOR_ASN_SOIP = "PULLLOTSFORASNSOIP";
		private const string FRAMEWORK_PARAM_ERROR_IF_LINENUMBER_MISMATCH = "ERRORIFLINENUMBERMISMATCH";
		private const string FRAMEWORK_PARAM_AUTOSELECTION = "AUTOSELECTION";
		private const string FRAMEWORK_PARAM_LotOverride = "OVERRIDELOTSALLOCATEDONSALESORDER";
		private const string FRAMEWORK_PARAM_REUSE_TRANSACTIONS = "REUSEBASETRANSACTION";
		private const string FRAMEWORK_PARAM_PO_FILTER = "POFILTER";
		private const string FRAMEWORK_PARAM_SALES_PROCESS_HOLDS = "SALESPROCESSHOLDS";
		private const string FRAMEWORK_PARAM_ITEM_VERIFICATION = "ITEMVERIFICATION";
		private const string FRAMEWORK_PARAM_TIMEOUT = "TIMEOUT";
		private const string FRAMEWORK_PARAM_ECONNECT = "ECONNECT";
		private const string FRAMEWORK_PARAM_BLUEMOON = "ENABLEBLUEMOON";
		private const string FRAMEWORK_PARAM_EXCLUDEWMI = "EXCLUDEWMI";
		private const string FRAMEWORK_PARAM_UDF = "UDF";
		private const string FRAMEWORK_PARAM_DUPDOCNUMHANDLE = "DUPDOCNUMHANDLE";
		private const string FRAMEWORK_PARAM_CREATE_PAYMENT = "CREATEPAYMENT";
		private const string FRAMEWORK_PARAM_FILEOPENMODE = "FILEOPENMODE";
		private const string FRAMEWORK_PARAM_ITEMTYPE = "ITEMTYPE";
		private const string FRAMEWORK_PARAM_MATCH_SEARCHSTRING = "MATCHNAME.VALUE";
		private const string FRAMEWORK_PARAM_MATCH_RANGE_FROMNAME = "MATCHNAME.RANGEFROM";
		private const string FRAMEWORK_PARAM_MATCH_RANGE_TONAME = "MATCHNAME.RANGETO";

		private const string FRAMEWORK_PARAM_ADDR_CRITERIA = "SHIPADDR.CRITERIA";
		private const string FRAMEWORK_PARAM_ADDR_SEARCHSTRING = "SHIPADDR.VALUE";
		private const string FRAMEWORK_PARAM_ADDR_RANGE_FROMNAME = "SHIPADDR.RANGEFROM";
		private const string FRAMEWORK_PARAM_ADDR_RANGE_TONAME = "SHIPADDR.RANGETO";

		private const string FRAMEWORK_PARAM_BUYERID_SEARCHSTRING = "BUYERID.VALUE";
		private const string FRAMEWORK_PARAM_BUYERID_RANGE_FROMNAME = "BUYERID.RANGEFROM";
		private const string FRAMEWORK_PARAM_BUYERID_RANGE_TONAME = "BUYERID.RANGETO";

		/// <summary>
		/// Each date filter is a STARTDATE and ENDDATE pair under one prefix: DOCUMENTDATE,
		/// SHIPDATE and REQDATE here, and USRDAT01 and USRDAT02 further down. The USRDAT pairs also
		/// have their own SELECTION key.
		/// </summary>
		private const string FRAMEWORK_PARAM_DOCUMENT_STARTDATE = "DOCUMENTDATE.STARTDATE";
		private const string FRAMEWORK_PARAM_DOCUMENT_ENDDATE = "DOCUMENTDATE.ENDDATE";
		private const string FRAMEWORK_PARAM_SHIPDATE_STARTDATE = "SHIPDATE.STARTDATE";
		private const string FRAMEWORK_PARAM_SHIPDATE_ENDDATE = "SHIPDATE.ENDDATE";
		private const string FRAMEWORK_PARAM_REQDATE_STARTDATE = "REQDATE.STARTDATE";
		private const string FRAMEWORK_PARAM_REQDATE_ENDDATE = "REQDATE.ENDDATE";
		private const string FRAMEWORK_PARAM_DOCUMENT_STARTNUMBER = "DOCUMENTNUMBER.RANGEFROM";
		private const string FRAMEWORK_PARAM_DOCUMENT_ENDNUMBER = "DOCUMENTNUMBER.RANGETO";
		private const string FRAMEWORK_PARAM_DOCUMENT_VALUE = "DOCUMENTNUMBER.VALUE";
		private const string FRAMEWORK_PARAM_DOCUMENT_CRITERIA = "DOCUMENTNUMBER.CRITERIA";

		private const string FRAMEWORK_PARAM_ENABLE_CUSTOMER_CREATION = "ENABLECUSTOMERCREATIONONEXPORT";
		private const string FRAMEWORK_PARAM_CUSTOMER_CRITERIA = "CUSTOMERVERIFICATIONONEXPORT";
		private const string FRAMEWORK_PARAM_SHIPTYPE = "SHIPTYPE";

		/// <summary>
		/// Site and item-info filters use the same RANGEFROM and RANGETO suffix pair as the match
		/// keys. RANGES, ITEMS and SITE are bare keys with no dotted prefix.
		/// </summary>
		private const string FRAMEWORK_PARAM_SITE_RANGE_FROM = "SITE.RANGEFROM";
		private const string FRAMEWORK_PARAM_SITE_RANGE_TO = "SITE.RANGETO";
		private const string FRAMEWORK_PARAM_ITEM_TYPES = "ITEMTYPES";
		private const string FRAMEWORK_PARAM_SUM_ACROSS_SITE = "SUMACROSSSITE";
		private const string FRAMEWORK_PARAM_ITEM_INFO_RANGE_FROM = "ITEMINFORANGE.RANGEFROM";
		private const string FRAMEWORK_PARAM_ITEM_INFO_RANGE_TO = "ITEMINFORANGE.RANGETO";
		private const string FRAMEWORK_PARAM_RANGES = "RANGES";
		private const string FRAMEWORK_PARAM_VENDOR = "VENDOR";
		private const string FRAMEWORK_PARAM_SORT_BY = "SORTBY";
		private const string FRAMEWORK_PARAM_INCLUDE_DISCONTINUED_ITEMS = "INCLUDEDISCONTINUEDITEMS";
		private const string FRAMEWORK_PARAM_INCLUDE_INACTIVEITEMS = "INCLUDEINACTIVEITEMS";
		private const string FRAMEWORK_PARAM_ITEMS = "ITEMS";
		private const string FRAMEWORK_PARAM_SITE = "SITE";
		private const string FRAMEWORK_PARAM_CLASS_ID = "CLASSID";
		private const string FRAMEWORK_PARAM_IMPORT_INVOICEANDASN = "IMPORTINVOICEASINVOICEANDASN";

		private const string FRAMEWORK_PARAM_INVENTORY_TYPE = "INVENTORYTYPE";
		private const string FRAMEWORK_PARAM_INTERVAL = "INTERVAL";


		private const string FRAMEWORK_PARAM_ALLOW_DUPLICATE_TRACKING_NO_FOR_SHIPMENT = "ALLOWDUPLICATETRACKINGNOFORSHIPMENT";
		private const string FRAMEWORK_PARAM_USRDAT01_SELECTION = "USRDAT01SELECTION";
		private const string FRAMEWORK_PARAM_USRDAT01_STARTDATE = "USRDAT01.STARTDATE";
		private const string FRAMEWORK_PARAM_USRDAT01_ENDDATE = "USRDAT01.ENDDATE";

		private const string FRAMEWORK_PARAM_USRDAT02_SELECTION = "USRDAT02SELECTION";
		private const string FRAMEWORK_PARAM_USRDAT02_STARTDATE = "USRDAT02.STARTDATE";
		private const string FRAMEWORK_PARAM_USRDAT02_ENDDATE = "USRDAT02.ENDDATE";

		/// <summary>
		/// The key text reads KEEPDUPLICATEDOCONPOEXPORT, with PO before EXPORT, so a lookup has to
		/// use that exact spelling rather than the constant's name.
		/// </summary>
		private const string FRAMEWORK_PARAM_KEEPDUPLICATEDOCONEXPORT = "KEEPDUPLICATEDOCONPOEXPORT";

		// Framework Node in XML Response
		private const string FRAMEWORK_RESPONSE_NODE = "TcBspFrameworkResponse";
		/// <summary>
		/// Both attribute constants and STATUS_NODE further down hold the same text, Status. They
		/// are separate constants, so editing one leaves the others unchanged.
		/// </summary>
		private const string RESPONSE_STATUS_ATTRIBUTE = "Status";
		private const string RESPONSE_STATUS_ATTRIBUTE1 = "Status";
		// Partner Type Constants
		private const string PARTNERTYPE_CUSTOMER = "CUSTOMER";
		/// <summary>
		/// Partner types are upper-case words, while the partner node and field names below use
		/// other casing.
		/// </summary>
		private const string PARTNERTYPE_VENDOR = "VENDOR";
		// Transaction Search Period Interval Constants
		private const string TRANSACTION_SEARCH_PERIOD_INTERVAL_DAYS = "DAY(S)";
		/// <summary>
		/// The interval values include a parenthesised (S). An exact comparison against DAY, WEEK
		/// or MONTH written without it would not match.
		/// </summary>
		private const string TRANSACTION_SEARCH_PERIOD_INTERVAL_MONTHS = "MONTH(S)";
		private const string TRANSACTION_SEARCH_PERIOD_INTERVAL_WEEKS = "WEEK(S)";
		// Document Type Constants
		private const string DOCUMENTTYPE_ALL = "ALL";
		/// <summary>
		/// Document-type values are upper-case words with no spaces or separators, for example
		/// PURCHASEORDERACKNOWLEDGMENT. The transaction-type labels further down are different:
		/// they contain spaces, as in Advance Ship Notice.
		/// </summary>
		private const string DOCUMENTTYPE_INVOICE = "INVOICE";
		private const string DOCUMENTTYPE_PURCHASEORDER = "PURCHASEORDER";
		private const string DOCUMENTTYPE_SALESORDER = "SALESORDER";
		private const string DOCUMENTTYPE_PO_ACKNOWLEDGMENT = "PURCHASEORDERACKNOWLEDGMENT";
		private const string DOCUMENTTYPE_ADVANCESHIPNOTICE = "ADVANCESHIPNOTICE";
		private const string DOCUMENTTYPE_RETURN = "RETURN";
		private const string DOCUMENTTYPE_POSTEDADVANCESHIPNOTICE = "POSTEDADVANCESHIPNOTICE";
		private const string DOCUMENTTYPE_FULFILLMENTORDER = "FULFILLMENTORDER";
		private const string DOCUMENTTYPE_POSTEDINVOICE = "POSTEDINVOICE";
		private const string DOCUMENTTYPE_QUOTE = "QUOTE";
		private const string DOCUMENTTYPE_POSTEDRETURN = "POSTEDRETURN";
		private const string DOCUMENTTYPE_INVENTORY_REPORT="INVENTORYREPORT";
		private const string DOCUMENTTYPE_CATALOG = "CATALOG";

		/// <summary>
		/// Five match keywords are defined. RANGE is the one whose text matches the RANGEFROM and
		/// RANGETO suffixes used by the match setting keys.
		/// </summary>
		private const string MATCHCRITERIA_NONE = "NONE";
		private const string MATCHCRITERIA_STARTSWITH = "STARTSWITH";
		private const string MATCHCRITERIA_CONTAINS = "CONTAINS";
		private const string MATCHCRITERIA_ENDSWITH = "ENDSWITH";
		private const string MATCHCRITERIA_RANGE = "RANGE";

		/// <summary>
		/// XML element names are case-sensitive, so ResponseStatus and Status name different
		/// elements. So do Status and any lower-case spelling of it.
		/// </summary>
		private const string RESPONSE_STATUS_NODE = "ResponseStatus";
		private const string STATUS_NODE = "Status";

		/// <summary>
		/// These attribute names are PascalCase. Under XML's case rules, StatusCode and statuscode
		/// would be two different attributes.
		/// </summary>
		private const string STATUSCODE_ATTRIBUTE = "StatusCode";
		private const string STATUSSEVERITY_ATTRIBUTE = "StatusSeverity";
		private const string STATUSMESSAGE_ATTRIBUTE = "StatusMessage";
		private const string TRANSACTIONKEY_ATTRIBUTE = "TransactionKey";
		private const string TRANSACTIONTYPE_ATTRIBUTE = "TransactionType";
		private const string TRANSACTIONID_ATTRIBUTE = "TransactionID";
		private const string TRANSACTIONS_NODE = "Transactions";
		private const string TRANSACTION_TAG = "Transaction";

		/// <summary>
		/// This is a fixed compiled number. It is independent of the TIMEOUT setting key above,
		/// which is only a key string, so changing this value needs a rebuild.
		/// </summary>
		private const int SQLCOMMAND_TIMEOUT = 300; // Five minutes (300 seconds)		
		private const string RESPONSE_DATA_NODE = "ResponseData";
		private const string RESPONSE_DATA_MODE_ATTRIBUTE = "Mode";

		// Dynamics GP Stored Procedures
		private const string TC_Get_ASN_INFO = "TC_Get_ASN_INFO";
		/// <summary>
		/// Every stored-procedure constant's value repeats its own name exactly. Some names come in
		/// families, such as TC_Get_ASN_PACKAGE and TC_Get_ASN_PACKAGE2, or TC_Get_NextSOP_Number
		/// and TC_Get_NextSOP_Number_For_2018. Each member of such a family is a separate procedure
		/// name, not an alias.
		/// </summary>
		private const string TC_Get_ASN_PACKAGE = "TC_Get_ASN_PACKAGE";
		private const string TC_Get_ASN_NOPACK = "TC_Get_ASN_NOPACK";
		private const string TC_Get_ASN_PACKAGE2 = "TC_Get_ASN_PACKAGE2";
		private const string TC_Get_ASN_NOPACK2 = "TC_Get_ASN_NOPACK2";
		private const string TC_Get_Item_Lots = "TC_Get_Item_Lots";
		private const string TC_Get_Txn = "TC_Get_Txn";
		private const string TC_Get_Txn2 = "TC_Get_Txn2";
		private const string TC_Get_Invoice_Tax_Info = "TC_Get_Invoice_Tax_Info";
		private const string TC_Get_TrackingNumber = "TC_Get_TrackingNumber";
		private const string TC_Get_Lots = "TC_Get_Lots";
		private const string TC_Get_Txn_Info = "TC_Get_Txn_Info";
		private const string TC_Get_Unit_Price = "TC_Get_Unit_Price";
		private const string TC_Get_Unit_Cost = "TC_Get_Unit_Cost";
		private const string TC_Get_Line_Value = "TC_Get_Line_Value";
		private const string TC_Get_Header_Value = "TC_Get_Header_Value";
		private const string TC_Get_ShipmentID = "TC_Get_ShipmentID";
		private const string TC_Insert_Shipment = "TC_Insert_Shipment";
		private const string TC_Insert_PCKLN = "TC_Insert_PCKLN";
		private const string TC_Insert_PCKHD = "TC_Insert_PCKHD";
		private const string TC_Insert_CONSO = "TC_Insert_CONSO";
		private const string TC_Insert_Shipment_History_For_SOI = "TC_Insert_Shipment_History_For_SOI";
		private const string TC_Update_Shipment_Related_Qty = "TC_Update_Shipment_Related_Qty";
		private const string TC_Delete_PCK = "TC_Delete_PCK";
		private const string TC_Check_Order_Item_ExistsInGP = "TC_Check_Order_Item_ExistsInGP";
		private const string TC_Delete_Shipment = "TC_Delete_Shipment";
		private const string TC_Get_Order_Info = "TC_Get_Order_Info";
		private const string TC_Check_PalletID_ExistsInGP = "TC_Check_PalletID_ExistsInGP";
		private const string TC_Insert_Pallet = "TC_Insert_Pallet";
		private const string TC_Get_ReceiptAndQuantity = "TC_Get_ReceiptAndQuantity";
		private const string TC_GET_ASN_TYPE = "TC_GET_ASN_TYPE";
		private const string TC_Get_Address_Info = "TC_Get_Address_Info";
		private const string TC_Get_Item_Info = "TC_Get_Item_Info";
		private const string TC_Get_ItemBR = "TC_Get_ItemBR";
		private const string TC_Get_NextSOP_Number = "TC_Get_NextSOP_Number";
		private const string TC_Get_NextSOP_Number_For_2018 = "TC_Get_NextSOP_Number_For_2018";
		private const string TC_Get_TransactionKeyValuesBatch = "TC_Get_TransactionKeyValuesBatch";
		private const string TC_Update_SONumberBack = "TC_Update_SONumberBack";
		private const string TC_Update_SONumberBack_For_2018 = "TC_Update_SONumberBack_For_2018";
		private const string TC_Get_Partner = "TC_Get_Partner";
		private const string TC_Get_ASN_Conso_List = "TC_Get_ASN_Conso_List";
		private const string TC_Add_To_Conso_List = "TC_Add_To_Conso_List";
		private const string TC_Get_SO_ValidationInfo = "TC_Get_SO_ValidationInfo";
		private const string TC_Get_Item_LineSeqNo = "TC_Get_Item_LineSeqNo";
		private const string TC_Insert_WMISOLIN = "TC_Insert_WMISOLIN";
		private const string TC_Insert_WMISOHDR = "TC_Insert_WMISOHDR";
		private const string TC_Insert_WMI10500 = "TC_Insert_WMI10500";
		private const string TC_Get_Customer_By_Name = "TC_Get_Customer_By_Name";
		private const string TC_Get_Customer_By_ID = "TC_Get_Customer_By_ID";
		private const string TC_Get_Customer_By_Criteria = "TC_Get_Customer_By_Criteria";
		private const string TC_Get_MaxCustomerId_By_Name = "TC_Get_MaxCustomerId_By_Name";
		private const string TC_Get_Created_Txn = "TC_Get_Created_Txn";
		private const string TC_Get_Inventory_Info = "TC_Get_Inventory_Info";
		private const string TC_Get_Catalog_Info = "TC_Get_Catalog_Info";
		private const string TC_Get_SiteID_Info = "TC_Get_SiteID_Info";
		private const string TC_Get_ClassID_Info = "TC_Get_ClassID_Info";

		// Price Verification Constants
		private const string PRICE_VERIFICATION_COMPARE_UNIT_PRICE = "Compare Unit Price";
		/// <summary>
		/// These verification values are full phrases that include spaces and, in one case, a
		/// parenthesised (Warning). A setting value must equal them character for character to
		/// match under an ordinal comparison.
		/// </summary>
		private const string PRICE_VERIFICATION_ASSIGN_EDI_UNIT_PRICE = "Assign EDI Unit Price (Warning)";
		private const string PRICE_VERIFICATION_ASSIGN_GP_UNIT_PRICE = "Assign GP Unit Price";
		/// <summary>
		/// The buy-side and sell-side labels differ only in the words Cost and Price.
		/// </summary>
		private const string PRICE_BUY_SIDE_UNIT_COST = "Unit Cost";
		private const string PRICE_SELL_SIDE_UNIT_PRICE = "Unit Price";

		// Item Verificaiton Constants
		private const string ITEM_VERIFICATION_BAD_DATA_WARNING = "WARNING IF BAD ITEM DATA";
		/// <summary>
		/// The two item-verification modes differ only in WARNING versus ERROR.
		/// ITEM_VERIFICATION_MESSAGE has one {0} slot, so formatting it with SO1001 gives "Order
		/// SO1001 has bad item data."
		/// </summary>
		private const string ITEM_VERIFICATION_BAD_DATA_ERROR = "ERROR IF BAD ITEM DATA";
		private const string ITEM_VERIFICATION_MESSAGE = "Order {0} has bad item data.";

		// Unit Cost Constant
		private const string UNITCOST = "UNITCOST";
		/// <summary>
		/// UNITCOST is a single upper-case word. It differs from the UNITPRCE and UNIT_PRICE field
		/// names declared further down.
		/// </summary>
		private const string DECIMAL_PLACES = "DecimalPlaces";
		/// <summary>
		/// The overship codes are one-character strings, not integers, so any test against them is
		/// a string comparison: 2 matches, but 02 or 2.0 would not. OVERSHIP_OVERRIDE and
		/// OVERRIDE_SHORTAGE both hold 2.
		/// </summary>
		private const string OVERSHIP_IGNORE = "1";
		private const string OVERSHIP_OVERRIDE = "2";
		// Partner Node Constants
		private const string NODE_PARTNER = "Partner";
		/// <summary>
		/// PARTNER_NUMBER and ORD_CUSTNMBR below hold the same text, CUSTNMBR, as independent
		/// constants.
		/// </summary>
		private const string PARTNER_NUMBER = "CUSTNMBR";
		private const string PARTNER_NAME = "CUSTNAME";
		/// <summary>
		/// Holds the class's full name as a literal. It matches the namespace and class declared
		/// here now, but moving or renaming the class leaves this text unchanged.
		/// </summary>
		private const string _sCLASS_NAME = "Obdalia.Int.Platform.BSPDynamicsGP.DynamicsGP";
		/// <summary>
		/// The single {0} slot sits inside the sentence. Formatting with SQLSERVER.SERVERNAME
		/// yields "GP integration setting SQLSERVER.SERVERNAME is empty."
		/// </summary>
		private const string MSG_GP_INTEGRATION_SETTING_EMPTY = "GP integration setting {0} is empty.";

		/// <summary>
		/// Both templates take two arguments in order: {0} comes first and {1} follows the colon.
		/// Formatting REQUEST_STRING with X and &lt;a/&gt; gives "X xmlRequest : &lt;a/&gt;".
		/// </summary>
		private const string REQUEST_STRING = "{0} xmlRequest : {1}";
		private const string RESPONSE_STRING = "{0} xmlResponse : {1}";

		// Shipment Types
		private const string SHIPMENT_TYPE_SOI = "SOI";
		/// <summary>
		/// SOIP and SOPI differ only in the order of their last two letters, so neither can stand
		/// in for the other. The pallet types contain spaces.
		/// </summary>
		private const string SHIPMENT_TYPE_SOIP = "SOIP";
		private const string SHIPMENT_TYPE_SOPI = "SOPI";
		private const string SHIPMENT_TYPE_PALLET_PICK_PACK = "Pallet Pick and Pack";
		private const string SHIPMENT_TYPE_PALLET_STANDARD = "Pallet Standard";

		// Transaction Types
		private const string TXN_TYPE_WAREHOUSE_SHIPPING_ADVICE = "Warehouse Shipping Advice";
		/// <summary>
		/// Most transaction-type labels contain spaces, but MatchInvoice is written as one word.
		/// Sales Order Update begins with the whole Sales Order label, so a prefix test for Sales
		/// Order would match both.
		/// </summary>
		private const string TXN_TYPE_ADVANCE_SHIP_NOTICE = "Advance Ship Notice";
		private const string TXN_TYPE_MATCH_INVOICE = "MatchInvoice";
		private const string TXN_TYPE_INVOICE = "Invoice";
		private const string TXN_SALES_ORDER = "Sales Order";
		private const string TXN_SALES_ORDER_UPDATE = "Sales Order Update";

		// Package Status
		private const string PACKAGE_STATUS_PACKAGED = "Packaged";
		/// <summary>
		/// The two package statuses are whole words. Unpackaged contains Packaged as a substring,
		/// so only an exact comparison keeps them apart.
		/// </summary>
		private const string PACKAGE_STATUS_UNPACKAGED = "Unpackaged";

		// Shipment Fields
		private const string SHIP_TYPE = "ShipType";
		/// <summary>
		/// Field names are matched as written. That includes the hyphen in ShipToAddress-LineOne,
		/// the lower-case t in ShiptoAddressCode next to ShipToName, and the spelling
		/// TrailerInitital.
		/// </summary>
		private const string ACCOUNTING_ID = "AccountingID";
		private const string SHIPMENT_ID = "ShipmentID";
		private const string DESCRIPTION = "Description";
		private const string SCAC = "SCAC";
		private const string BILL_OF_LADING = "BillofLading";
		private const string REQUESTED_SHIP_DATE = "RequestedShipDate";
		private const string SHIP_TO_NAME = "ShipToName";
		private const string SHIP_TO_ADDRESS_LINE_ONE = "ShipToAddress-LineOne";
		private const string SHIP_TO_CITY = "ShipToCity";
		private const string SHIP_TO_STATE = "ShipToState";
		private const string SHIP_TO_ZIP = "ShipToZip";
		private const string SHIP_TO_ADDRESS_CODE = "ShiptoAddressCode";
		private const string CARRIER_PRO = "CarrierPro";
		private const string SHIP_VIA = "ShipVia";
		private const string SCHEDULED_DELIVERY = "ScheduledDelivery";
		private const string PACKAGING_TYPE = "PackagingType";
		private const string GROSS_WEIGHT = "GrossWeight";
		private const string GROSS_WEIGHT_UOM = "GrossWeightUOM";
		private const string NUMBER_OF_CARTONS_SHIPPED = "NumberofCartonsShipped";
		private const string CARRIER_TRAILER = "CarrierTrailer";
		private const string TRAILER_INITITAL = "TrailerInitital";
		private const string DC_CODE = "DCCode";
		private const string TRANSPORTATION_METHOD = "TransportationMethod";
		private const string OVER_SHIP_TRIGGER = "OvershipTrigger";
		/// <summary>
		/// OVERRIDE_SHORTAGE holds the same one-character text, 2, as OVERSHIP_OVERRIDE.
		/// </summary>
		private const string OVERRIDE_SHORTAGE = "2";

		// Order Fields
		private const string ORDER_NUMBER = "OrderNumber";
		/// <summary>
		/// The order fields mix two styles: PascalCase names such as OrderNumber, and upper-case
		/// names such as SOPNUMBE. Several upper-case values repeat under more than one constant,
		/// for example BACH_NUMB and ORD_BACHNUMB.
		/// </summary>
		private const string PO = "PO";
		private const string ORDER_WEIGHT = "OrderWeight";
		private const string STORE_NUMBER = "StoreNumber";
		private const string MARK_FOR_CODE = "MarkForCode";
		private const string SHIP_TO_TYPE = "ShipToType";
		private const string DEPARTMENT = "Department";
		private const string ORDER_LADING_QUANTITY = "OrderLadingQuantity";
		private const string CUSTOM_FIELD1 = "CustomField1";
		private const string CUSTOM_FIELD2 = "CustomField2";
		private const string SOP_TYPE = "SOPTYPE";
		/// <summary>
		/// SOP_NUMBE holds SOPNUMBE. The same text is declared again as INV_SOP_NUMBER, just as
		/// SOP_TYPE and INV_SOP_TYPE both hold SOPTYPE.
		/// </summary>
		private const string SOP_NUMBE = "SOPNUMBE";
		private const string QUANTITY = "QUANTITY";
		private const string QTYFULFI = "QTYFULFI";
		private const string QTYCANCE = "QTYCANCE";
		private const string TOTALQTY = "TOTALQTY";
		private const string ITEMNMBR = "ITEMNMBR";
		private const string BACH_NUMB = "BACHNUMB";
		/// <summary>
		/// UpdateIfExists and UpdateExisting are different strings, and
		/// XML_ECONNECT_UpdatePOIfExist below is a third. None of them can stand in for another.
		/// </summary>
		private const string UPDATE_IF_EXISTS = "UpdateIfExists";
		private const string UPDATE_EXISTING = "UpdateExisting";
		private const string FREIGHT = "FREIGHT";
		private const string ORD_DOCID = "DOCID";
		private const string ORD_DOCDATE = "DOCDATE";
		private const string ORD_CUSTNMBR = "CUSTNMBR";
		private const string ORD_CSTPONBR = "CSTPONBR";
		private const string ORD_BACHNUMB = "BACHNUMB";
		private const string ORD_XCHGRATE = "XCHGRATE";
		private const string ORD_CURNCYID = "CURNCYID";
		private const string ORD_ORTDISAM = "ORTDISAM";
		private const string ORD_ORFRTAMT = "ORFRTAMT";
		private const string ORD_ORMISCAMT = "ORMISCAMT";
		/// <summary>
		/// The sales-order type is kept as the text 2, while the _SOPType field below is an Int32.
		/// Comparing the two requires converting one side first.
		/// </summary>
		private const string SOP_TYPE_SALES_ORDER = "2";

		// Item Fields
		private const string QUANTITY_SHIPPED = "QuantityShipped";
		/// <summary>
		/// QuantityShipped and ShippedQuantity use the same words in reverse order. They are
		/// distinct names and are not interchangeable.
		/// </summary>
		private const string SHIPPED_QUANTITY = "ShippedQuantity";
		private const string ITEM_NUMBER = "ItemNumber";
		private const string ORDERED_QUANTITY = "OrderedQuantity";
		private const string LNITMSEQ = "LNITMSEQ";
		private const string ITEM_DESCRIPTION = "ItemDescription";
		private const string UOM = "UOM";
		private const string UNIT_PRICE = "UnitPrice";
		private const string VENDOR_PART = "VendorPart";
		private const string ITM_PACKED_QTY = "ITMPACKEDQTY";
		private const string QTY_SHRT_OPT = "QtyShrtOpt";
		private const string DEFPRICING = "DEFPRICING";
		private const string XTNDPRCE = "XTNDPRCE";
		private const string DOCAMNT = "DOCAMNT";
		/// <summary>
		/// ITEM_QTYCANCE, ITEM_QTYFULFI and ITEM_QUANTITY repeat the text of QTYCANCE, QTYFULFI and
		/// QUANTITY above as separate constants.
		/// </summary>
		private const string ITEM_QTYCANCE = "QTYCANCE";
		private const string ITEM_QTYFULFI = "QTYFULFI";
		private const string ITEM_QTYORDER = "QTYORDER";
		private const string ITEM_QUANTITY = "QUANTITY";
		/// <summary>
		/// ItemTROP is mixed case, unlike the upper-case item fields around it.
		/// </summary>
		private const string ITEM_TROP = "ItemTROP";
		private const string ACTLSHIP = "ACTLSHIP";
		private const string UNITPRCE = "UNITPRCE";
		private const string CURNCYID = "CURNCYID";
		private const string UOFM = "UOFM";
		private const string PRCLEVEL = "PRCLEVEL";
		private const string HUB_NUMBER = "HUBNumber";
		private const string SKU_NUMBER = "SKUNumber";

		// Inventory Fields
		private const string IV_ITEM_IMPORT = "ITEM_IMPORT";
		/// <summary>
		/// IV_ITEM_NUMBER repeats ITEMNMBR. IV_QTYONHND and IV_ITEM_QTY_ON_HAND both hold QTYONHND.
		/// </summary>
		private const string IV_ITEM_NUMBER = "ITEMNMBR";
		private const string IV_VENDOR_ID = "VENDORID";
		private const string IV_VENDOR_NAME = "VENDNAME";
		private const string IV_VENDOR_ITEM_NUM = "VNDITNUM";
		private const string IV_INVENTORY_REPORT = "Inventory Report";
		private const string IV_CATALOG = "Catalog";
		private const string IV_LOCNDSCR = "LOCNDSCR";
		private const string IV_QTYONHND = "QTYONHND";
		private const string IV_ALTITEM1 = "ALTITEM1";
		private const string IV_ALTITEM2 = "ALTITEM2";
		private const string IV_ITMTRKOP = "ITMTRKOP";
		private const string IV_PRCHSUOM = "PRCHSUOM";
		private const string IV_SELNGUOM = "SELNGUOM";
		private const string IV_CURNCYID = "CURNCYID";
		private const string IV_LISTPRCE = "LISTPRCE";
		private const string IV_RCRDTYPE = "RCRDTYPE";
		private const string IV_ITEM_TYPE_SALES_INVENTORY = "Sales Inventory";
		private const string IV_ITEM_TYPE_DISCONTINUED = "Discontinued";
		private const string IV_ITEM_TYPE_KIT = "Kit";
		private const string IV_ITEM_TYPE_MISC_CHARGES = "Misc Charges";
		private const string IV_ITEM_TYPE_Services = "Services";
		private const string IV_ITEM_TYPE_FLAT_FEE = "Flat Fee";
		private const string IV_ITEM_SHIP_WEIGHT = "ITEMSHWT";
		private const string IV_ITEM_QTY_ON_HAND = "QTYONHND";
		private const string IV_ITEM_QTY_ALLOCATED = "ATYALLOC";
		private const string IV_ITEM_QTY_ON_ORDER = "QTYONORD";
		/// <summary>
		/// QTY_Drop_Shipped is the only inventory field here written in mixed case with
		/// underscores.
		/// </summary>
		private const string IV_ITEM_QTY_DROP_SHIPPED = "QTY_Drop_Shipped";
		private const string IV_ITEM_QTY_BACK_ORDER = "QTYBKORD";
		private const string IV_ITEM_QTY_REQUISITIONED = "QTYRQSTN";
		private const string IV_ITEM_LOCATION_CODE = "LOCNCODE";
		private const string IV_ITEM_FREE_ON_BOARD = "FREEONBOARD";
		private const string IV_ITEM_VENDOR_TYPE = "ITMVNDTY";
		/// <summary>
		/// IV_ITEMS_ALL and IV_ITEMS_RANGES_ALL hold All, while IV_ITEMS_ACCOUNT_ID_ALL and
		/// DOCUMENTTYPE_ALL hold ALL. An ordinal comparison treats the two spellings as different
		/// values.
		/// </summary>
		private const string IV_ITEMS_ALL = "All";
		private const string IV_ITEMS_BY_SITE = "By Site";
		private const string IV_ITEMS_QTY_AVAILABLE = "QtyAvailable";
		private const string IV_ITEMS_TYPE_ALL = "All Item Types";
		/// <summary>
		/// These values have the form prefix.column, with a single dot. The part after the dot
		/// repeats a field name used elsewhere here, such as LOCNCODE or ITMCLSCD.
		/// </summary>
		private const string IV_ITEMS_INVENTORY_TYPE = "Inventory.ITEMTYPE";
		private const string IN_ITEMS_INVENTORY_QTY_SITE = "Qty.LOCNCODE";
		private const string IV_ITEMS_ACCOUNT_ID = "AccountID";
		private const string IV_ITEMS_ACCOUNT_ID_ALL = "ALL";
		private const string IV_ITEMS_RANGES_ALL = "All";
		/// <summary>
		/// The one {0} slot names what is missing. Formatting with Site ID gives "Error: Please
		/// enter Site ID."
		/// </summary>
		private const string IV_ITEMS_MESSAGE_ERROR = "Error: Please enter {0}.";
		private const string IV_ITEMS_CLASS_ID = "Inventory.ITMCLSCD";
		/// <summary>
		/// The field-type names are lower-case int and string.
		/// </summary>
		private const string IV_ITEMS_FIELD_TYPE_INT = "int";
		private const string IV_ITEMS_FIELD_TYPE_STRING = "string";
		private const string IV_ITEMS_GET_CLASSID = "IV40400.ITMCLSCD";
		private const string IV_ITEMS_GET_SITEID = "IV40700.LOCNCODE";
		/// <summary>
		/// Each template takes the rejected ID as {0}. Formatting IV_SITEID_ERROR with WH1 gives
		/// "Error: Site ID WH1 does not exist in Dynamics GP."
		/// </summary>
		private const string IV_CLASSID_ERROR = "Error: Class ID {0} does not exist in Dynamics GP.";
		private const string IV_SITEID_ERROR = "Error: Site ID {0} does not exist in Dynamics GP.";

		// Invoice Fields
		private const string INV_SOP_NUMBER = "SOPNUMBE";
		/// <summary>
		/// INV_SOP_SUFFIX holds the same -INV text as SUFFIX_INV below, as an independent constant.
		/// </summary>
		private const string INV_SOP_TYPE = "SOPTYPE";
		private const string INV_SOP_INVOICE = "Invoice";
		private const string INV_SOP_SUFFIX = "-INV";
		private const string INV_SOP_ITEM_NUMBER = "ITEMNMBR";
		/// <summary>
		/// Site_Address begins with the Site_ text held by INV_SOP_SITE. A prefix test for Site_
		/// would therefore also match Site_Address.
		/// </summary>
		private const string INV_SOP_SITE_ADDRESS = "Site_Address";
		private const string INV_SOP_HEADER = "Header";
		private const string INV_SOP_LINE = "Line";
		private const string INV_SOP_LOT = "LOT";
		private const string INV_SOP_SITE = "Site_";
		/// <summary>
		/// These are PascalCase option names and are compared as written.
		/// </summary>
		private const string INV_SOP_USE_PARTNER_LEVEL_SETTING = "UsePartnerLevelSettings";
		private const string INV_SOP_CONSOLIDATED_BASED_ON = "ConsolidateBasedOn";
		private const string INV_SOP_NOT_CONSO_LIKE_LINE = "NotConsolidateLikeLineItems";
		/// <summary>
		/// This value is a full phrase with spaces, Text Field 2 and Text Field 4, and must be
		/// matched in full.
		/// </summary>
		private const string INV_SOP_TEXT2_TEXT4 = "Text Field 2 and Text Field 4";
		private const string INV_SOP_TAX_DTL_ID = "TAXDTLID";
		private const string INV_SOP_TAX = "Tax";
		private const string INV_SOP_LINE_TAX = "LineTax";
		private const string INV_SOP_HEADER_TAX = "HeaderTax";
		private const string INV_SOP_LINE_SEQ = "LNITMSEQ";
		private const string INV_SOP_LOT_NUMBER = "LOTNUMBR";
		private const string INV_SOP_LINE_QUANTITY = "QUANTITY";
		private const string INV_SOP_LINE_CSTPONBR = "CSTPONBR";
		private const string INV_SOP_LINE_LOCNCODE = "LOCNCODE";
		private const string INV_SOP_LINE_FLAG = "Flag";

		// Lot Fields
		private const string LOT_DOCID = "DOCID";
		/// <summary>
		/// The lot and serial field names are upper-case. USRDEFND1 through USRDEFND5 are five
		/// separate names, not one name with an index.
		/// </summary>
		private const string LOT_LOTNUMBR = "LOTNUMBR";
		private const string LOT_QUANTITY = "QUANTITY";
		private const string LOT_LOCNCODE = "LOCNCODE";
		private const string LOT_AUTOCREATELOT = "AUTOCREATELOT";
		private const string LOT_AUTOALLOCATELOT = "AUTOALLOCATELOT";
		private const string LOT_ALLOCATE = "ALLOCATE";
		private const string LOT_EXPNDATE = "EXPNDATE";
		private const string USRDEFND1 = "USRDEFND1";
		private const string USRDEFND2 = "USRDEFND2";
		private const string USRDEFND3 = "USRDEFND3";
		private const string USRDEFND4 = "USRDEFND4";
		private const string USRDEFND5 = "USRDEFND5";
		private const string SERIAL_SERIALNUMBER = "SERLNMBR";
		private const string SERIAL_AUTOALLOCATESERIAL = "AUTOALLOCATESERIAL";

		// Package Fields
		private const string XML_TRACKING_NUMBER = "TrackingNumber";
		/// <summary>
		/// UCC-128 contains a hyphen. XML_STORE_NUMBER repeats the StoreNumber text of STORE_NUMBER
		/// above.
		/// </summary>
		private const string XML_UCC128 = "UCC-128";
		private const string XML_PACK_SIZE = "PackSize";
		private const string XML_PACK_NUMBER = "PackNumber";
		private const string XML_PACK_WEIGHT = "PackWeight";
		private const string XML_STORE_NUMBER = "StoreNumber";
		private const string XML_PACKAGE_QUANTITY = "PackageQuantity";

		// Purchase Order Fields
		private const string PONUMBER = "PONUMBER";
		/// <summary>
		/// The purchase-order fields are upper-case names. ORD is a three-letter value with no
		/// other text.
		/// </summary>
		private const string VENDORID = "VENDORID";
		private const string SUBTOTAL = "SUBTOTAL";
		private const string REQDATE = "REQDATE";
		private const string PRMDATE = "PRMDATE";
		private const string PRMSHPDTE = "PRMSHPDTE";
		private const string RELEASEBYDATE = "RELEASEBYDATE";
		private const string ORD = "ORD";

		// XML Nodes
		private const string XML = "Xml";
		/// <summary>
		/// XML_HEADER holds HEADER, while INV_SOP_HEADER holds Header. Because XML names are
		/// case-sensitive, these are different elements. XML_LINE and XML_LOT, by contrast, repeat
		/// INV_SOP_LINE and INV_SOP_LOT exactly.
		/// </summary>
		private const string XML_ORDER = "Order";
		private const string XML_LINE = "Line";
		private const string XML_TARE = "Tare";
		private const string XML_PACK = "Pack";
		private const string XML_ITEM = "Item";
		/// <summary>
		/// XML_PALLET holds PalletID, a name that ends in ID rather than being just Pallet.
		/// </summary>
		private const string XML_PALLET = "PalletID";
		private const string XML_SHIPMENT = "Shipment";
		/// <summary>
		/// SiteAddress has no underscore, unlike INV_SOP_SITE_ADDRESS (Site_Address), so the two
		/// name different elements.
		/// </summary>
		private const string XML_SITE_ADDRESS = "SiteAddress";
		private const string XML_SITE_Bill = "BillAddress";
		/// <summary>
		/// HEADER is upper-case, unlike the PascalCase node names around it.
		/// </summary>
		private const string XML_HEADER = "HEADER";
		private const string XML_LOT = "LOT";

		// Transaction Key Suffixes
		private const string SUFFIX_DRAFT = "-Draft";
		/// <summary>
		/// Every suffix starts with a hyphen except SUFFIX_Quote, which is QU. Some suffixes
		/// contain others: -INV sits inside -INVP and -INV-ALT, -ASN inside -ASNP, and -PO inside
		/// -POA. For example, 1001-INVP contains -INV but does not end with it.
		/// </summary>
		private const string SUFFIX_Quote = "QU";
		private const string SUFFIX_SO = "-SO";
		private const string SUFFIX_INV = "-INV";
		private const string SUFFIX_INVP = "-INVP";
		private const string SUFFIX_Return = "-RT";
		private const string SUFFIX_PR = "-PR";
		private const string SUFFIX_FulfillmentOrder = "-FO";
		private const string SUFFIX_ASN = "-ASN";
		private const string SUFFIX_ASNP = "-ASNP";
		private const string SUFFIX_PO = "-PO";
		private const string SUFFIX_POA = "-POA";
		private const string SUFFIX_CM = "-CM";
		private const string SUFFIX_INV_ALT = "-INV-ALT";

		// Customer Fields
		private const string XML_ELEMENT_CUSTOMER_FIRSTNAME = "First Name";
		/// <summary>
		/// First Name and Last Name include a space and are used exactly as written.
		/// </summary>
		private const string XML_ELEMENT_CUSTOMER_LASTNAME = "Last Name";
		private const string XML_ELEMENT_CUSTOMER_EMAIL = "Email";
		private const string XML_ELEMENT_CUSTOMER_PHONE = "Phone";

		// eConnect Nodes
		private const string XML_ECONNECT = "eConnect";
		/// <summary>
		/// The attribute name and its URN value are a pair. The value is the datatypes namespace
		/// text, written as one literal.
		/// </summary>
		private const string XML_ECONNECT_ATTRIBUTE = "xmlnsdt";
		private const string XML_ECONNECT_ATTRIBUTE_VALUE = "urn:schemas-microsoft-com:datatypes";
		private const string XML_ECONNECT_SOP_TRANSACTION_TYPE = "SOPTransactionType";
		/// <summary>
		/// Several eConnect names come as an _Items form and a plain form, such as
		/// taSopLineIvcInsert_Items and taSopLineIvcInsert, or taPoLine_Items and taPoLine. Each
		/// form is a separate element name.
		/// </summary>
		private const string XML_ECONNECT_taSopLineIvcInsert_Items = "taSopLineIvcInsert_Items";
		private const string XML_ECONNECT_taSopLineIvcInsert = "taSopLineIvcInsert";
		private const string XML_ECONNECT_taSopHdrIvcInsert = "taSopHdrIvcInsert";
		private const string XML_ECONNECT_taSopLotAuto_Items = "taSopLotAuto_Items";
		private const string XML_ECONNECT_taSopLotAuto = "taSopLotAuto";
		private const string XML_ECONNECT_taPopRcptLineInsert = "taPopRcptLineInsert";
		private const string XML_ECONNECT_taPopRcptLineInsert_Items = "taPopRcptLineInsert_Items";
		private const string XML_ECONNECT_taPopRcptLotInsert_Items = "taPopRcptLotInsert_Items";
		/// <summary>
		/// This name has a capital P in the middle, taPoPEnterMatchInvLine. XML's case rules make
		/// that spelling significant.
		/// </summary>
		private const string XML_ECONNECT_taPoPEnterMatchInvLine = "taPoPEnterMatchInvLine";
		/// <summary>
		/// POPTransactionType and SOPTransactionType differ only in their first letters.
		/// </summary>
		private const string XML_ECONNECT_POPTRANSACTIONTYPE = "POPTransactionType";
		private const string XML_ECONNECT_taPoHdr = "taPoHdr";
		private const string XML_ECONNECT_taPoLine_Items = "taPoLine_Items";
		private const string XML_ECONNECT_taPoLine = "taPoLine";
		/// <summary>
		/// UpdatePOIfExist ends in Exist, not Exists, unlike UPDATE_IF_EXISTS above.
		/// </summary>
		private const string XML_ECONNECT_UpdatePOIfExist = "UpdatePOIfExist";
		private const string XML_ECONNECT_taSopSerial_Items = "taSopSerial_Items";
		private const string XML_ECONNECT_taSopSerial = "taSopSerial";
		private const string XML_ECONNECT_taSopTrackingNum_Items = "taSopTrackingNum_Items";
		private const string XML_ECONNECT_taSopTrackingNum = "taSopTrackingNum";

		/// <summary>
		/// Stays null until assigned. Calling a member through it before then throws
		/// NullReferenceException.
		/// </summary>
		private Obdalia.Int.Pub.Log.LogMgr _LogMgr = null;
		// Varibles for Connection
		private String _sConn = null;
		/// <summary>
		/// _sConn and _sConnectionString are separate fields, and assigning one does not set the
		/// other. Both start null.
		/// </summary>
		private String _sConnectionString = null;
		private DynamicsGPHelper.StoredProcedure _GPStoredProcedure = null;
		/// <summary>
		/// Server, SQL user and SQL password are held apart from the company code and the GP user
		/// name and password. _sDatabasePassword and _sPassword are therefore two distinct values.
		/// </summary>
		private String _sDatabaseServer = null;
		private String _sDatabaseUser = null;
		private String _sDatabasePassword = null;
		private String _sCompanyCode = null;
		private String _sUsername = null;
		private String _sPassword = null;
		// Variables for Document - Date Ranges
		private String _sSOFilterRangeNumber = null;
		/// <summary>
		/// The filter-range number is kept as text, not as an int. Arithmetic needs a parse first:
		/// int.Parse throws ArgumentNullException on null and FormatException on non-numeric text.
		/// </summary>
		private String _sSOFilterRangeInterval = null;
		private String _sFilterDueDateSelection = null;
		private String _sFilterReqDateSelection = null;
		// Variables for Send UCCULSDoc2Universal (Transaction)
		private String _sDocumentType = null;
		/// <summary>
		/// This flag starts false and stays false until something assigns it.
		/// </summary>
		private bool _bPOADoc = false;
		private String _sDocumentValue = null;
		private String _sDocumentCriteria = null;
		private String _sDocumentStartDate = null;
		private String _sDocumentEndDate = null;
		/// <summary>
		/// The two user-date filters each have their own start, end and selection fields. All six
		/// start null.
		/// </summary>
		private String _sUsrdat01Start = null;
		private String _sUsrdat01End = null;
		private String _sUsrdat02Start = null;
		private String _sUsrdat02End = null;
		private String _sUsrdat01Selection = null;
		private String _sUsrdat02Selection = null;
		/// <summary>
		/// The due-date and requested-date ranges are held as strings. Any date comparison
		/// therefore depends on how the text is parsed.
		/// </summary>
		private String _sDocumentDueDateStartDate = null;
		private String _sDocumentDueDateEndDate = null;
		private String _sDocumentReqDateStartDate = null;
		private String _sDocumentReqDateEndDate = null;
		private String _sDocumentStartNumber = null;
		private String _sDocumentEndNumber = null;
		private String _sDocumentContains = null;
		/// <summary>
		/// _sTransactionKeys is a single string, unlike the per-type transaction ID lists that
		/// follow.
		/// </summary>
		private String _sTransactionKeys = null;
		private String _sExportData = null;
		/// <summary>
		/// Each ID list starts null rather than empty. Add, Count or a foreach on one before it is
		/// assigned throws NullReferenceException.
		/// </summary>
		private List<String> _InvoiceTxnIds = null;
		private List<String> _Invoice2TxnIds = null;
		private List<String> _PostedInvoiceTxnIds = null;
		private List<String> _PurchaseOrderTxnIds = null;
		private List<String> _SalesOrderTxnIds = null;
		private List<String> _InventoryReportTxnIds = null;
		private List<String> _CatalogTxnIds = null;
		/// <summary>
		/// Starts null. Once assigned, its indexer throws KeyNotFoundException for a missing key,
		/// while TryGetValue returns false instead.
		/// </summary>
		private IDictionary<string, string> _TxnTypeLookupList = null;
		// Variables for UCCULPartner2Universal
		private String _PartnerType = null;
		/// <summary>
		/// The partner match string, range bounds and criterion are four separate fields, all
		/// starting null.
		/// </summary>
		private string _sMatchSearchString = null;
		private string _sMatchRangeFromName = null;
		private string _sMatchRangeToName = null;
		private string _MatchCriteria = null;

		// Variable for UCCULAddress2Universal
		private string _sShipAddrMatchSearchString = null;
		/// <summary>
		/// The ship-address match fields mirror the partner match fields, with their own criterion.
		/// _ShipType is held alongside them.
		/// </summary>
		private string _sShipAddrMatchRangeFromName = null;
		private string _sShipAddrMatchRangeToName = null;
		private string _ShipAddrMatchCriteria = null;
		private string _ShipType = null;

		// Variable for UCCULPartner2Universal - Buyer ID Range
		private string _sBuyerIDSearchString = null;
		/// <summary>
		/// The buyer-ID match fields form a third independent set with the same shape.
		/// </summary>
		private string _sBuyerIDRangeFromName = null;
		private string _sBuyerIDRangeToName = null;
		private string _BuyerIDMatchCriteria = null;

		/// <summary>
		/// These option fields hold raw text, not parsed flags. Their meaning depends on what
		/// string is assigned.
		/// </summary>
		private string _sPOFilter = null;
		private string _sSalesProcessHolds = null;
		private string _sPriceVerification = null;
		private string _sDuplicatePO = null;
		private string _sDuplicatePOSetting = null;
		private string _sAutoSelection = null;
		private string _sItemVerification = null;
		/// <summary>
		/// _sNotUseeConnect is a string, not a bool, even though its neighbours below are bools.
		/// </summary>
		private string _sNotUseeConnect = null;
		/// <summary>
		/// Each of these flags starts false, so any behaviour keyed on them is off until a true
		/// value is assigned.
		/// </summary>
		private bool _bReuseBaseTransaction = false;
		private bool _bEnableCustomerCreation = false;
		private string _sCustomerCriteria = null;
		private bool _bUseUniqueFrameworkKeys = false;
		private bool _bAllowDuplicateTrackingNoForShipment = false;
		private bool _bPullLotsForAsn = false; // Default False
		private bool _bErrorIfLineNumberMismatch = false;

		// Customer
		private System.Data.DataTable _dtCustomer = null;
		// Error List and Warning List
		private List<ResponseStatus> _ResponseStatusList = null;
		/// <summary>
		/// Both message lists start null. _ResponseStatusList, declared just above, is likewise
		/// null until assigned.
		/// </summary>
		private List<string> _ErrorMessageList = null;
		private List<string> _ItemVerificationWarningMsgs = null;

		// For keeping duplicate doc on PO export
		private bool _bKeepDuplicateDocOnPOExport = false;


		// Variables for ProcessResponseHelper (TranFrameworkResponse)
		private String _sStatusSeverity = null;
		/// <summary>
		/// The response-helper strings all start null and hold one transaction's values at a time.
		/// Assigning new values replaces the previous ones.
		/// </summary>
		private String _sStatusMessage = null;
		private String _sTransactionType = null;
		private String _sTransactionKey = null;
		private String _sTransactionID = null;
		private String _sSOPNumber = null;
		/// <summary>
		/// _SOPType has no initializer, so as an Int32 field it starts at 0, unlike the
		/// null-initialized strings around it.
		/// </summary>
		private Int32 _SOPType;
		private String _docid = null;

		// Variables for Business Rules
		private List<string> _PriceVerificationMsgs = null; // Check Unit Price against GP Unit Price
		/// <summary>
		/// _CustomerCreationMsgs is a single String, while _PriceVerificationMsgs is a List.
		/// </summary>
		private String _CustomerCreationMsgs = null; // Customer Creation Error Msg
		private String _sMatchInvoiceErrorMsg = null;
		private String _sCustName = null;
		private String _sCurCustId = null;
		/// <summary>
		/// _bCustNodeExist has no initializer and starts false.
		/// </summary>
		private bool _bCustNodeExist;

		//Inventory
		private string _sItemTypes = null;
		/// <summary>
		/// _bSumAcrossSite starts false. The inventory range and filter strings start null.
		/// </summary>
		private bool _bSumAcrossSite = false;
		private string _sItemInfoRangeFrom = null;
		private string _sItemInfoRangeTo = null;
		private string _sRanges = null;
		private String _sIncludeInactiveItems = null;
		private String _sItems = null;
		private String _sLocationCode = null;
		private String _sClassID = null;
		private string _partnerId = null;
		/// <summary>
		/// _oConfigSettings, _ImportInvoice2, _sInventoryType and _iInterval have no initializers.
		/// They start at their type defaults: _ImportInvoice2 false, _iInterval 0, and
		/// _sInventoryType null.
		/// </summary>
		private ConfigSettings _oConfigSettings;
		private bool _ImportInvoice2;
		private string _sInventoryType;
		private int _iInterval;

		#region Constants
		// Status Severity values
		private const string STATUS_SEVERITY_SUCCESSFUL = "Successful";
		/// <summary>
		/// The four severity words are PascalCase and compared as written.
		/// </summary>
		private const string STATUS_SEVERITY_ERROR = "Error";
		private const string STATUS_SEVERITY_WARNING = "Warning";
		private const string STATUS_SEVERITY_INFO = "Info";
		// Status Messages
		private const string STATUS_MESSAGE_CONNECTION_SUCCESSFUL = "Connection Successful";
		/// <summary>
		/// These status messages contain no placeholders and are used as fixed text.
		/// </summary>
		private const string STATUS_MESSAGE_ADDRESS_SUCCESSFUL = "Address Successful";
		private const string STATUS_MESSAGE_PARTNER_SUCCESSFUL = "Parnter Successful";
		private const string STATUS_MESSAGE_ITEM_SUCCESSFUL = "Item Successful";
		private const string STATUS_MESSAGE_TRANSACTION_SUCCESSFUL = "Transaction Successful";
		private const string STATUS_MESSAGE_UNSUCCESSFUL = "Transaction UnSuccessful";

		// Constant messages
		private const string STATUS_MESSAGE_OK = "Status OK";
		private const string MESSAGE_ORDER_NUMBER_EMPTY = "OrderNumber cannot be empty.";
		private const string MESSAGE_ITEM_NUMBER_EMPTY = "ItemNumber cannot be empty.";
		/// <summary>
		/// Both not-found messages end with a space after {0}, so that space appears at the end of
		/// the formatted text.
		/// </summary>
		private const string MESSAGE_ORDER_NUMBER_NOT_FOUND = "OrderNumber not found in business system for order: {0} ";
		private const string MESSAGE_ITEM_NUMBER_NOT_FOUND = "ItemNumber not found in business system for Item: {0} ";
		/// <summary>
		/// The overship warning and error are complete sentences with no slots.
		/// </summary>
		private const string MESSAGE_OVERSHIP_WARNING = "Due to overship the Qty to Invoice will not be greater than the Qty Ordered. However, package quantities will be maintained for shipping purposes.";
		private const string MESSAGE_OVERSHIP_ERROR = "Quantity shipped exceeds the remaining quantity and overship is not allowable.";

		private const string MESSAGE_SHIPTYPE_ERROR = "ShipType cannot be empty.";
		/// <summary>
		/// Formatting with 1Z999 gives "Tracking number 1Z999 already exists in business system."
		/// </summary>
		private const string MESSAGE_TRACKING_NUMBER_EXISTS = "Tracking number {0} already exists in business system.";
		private const string MESSAGE_LOT_SERIAL_MISMATCH = "Lot or serial quantities do not match the shipped quantity for item: {0}";
		private const string MESSAGE_SITEID_ERROR = "Site ID (LOCNCODE) is needed When PO Number is not passed.";
		private const string MESSAGE_ITEM_NUMBER_NOT_FOUND_LINE = "Error: ItemNumber not found in line {0}";
		/// <summary>
		/// {0} appears in parentheses, so PO123 gives "Error on Duplicate Customer PO number
		/// (PO123)."
		/// </summary>
		private const string MESSAGE_DUPLICATE_PO = "Error on Duplicate Customer PO number ({0}).";
		/// <summary>
		/// {0} is wrapped in single quotes, so SITE gives "Framework Setting or Field 'SITE' is
		/// blank or lost in BSP."
		/// </summary>
		private const string MESSAGE_ERROR_BSP_NODE_BLANK = "Framework Setting or Field '{0}' is blank or lost in BSP.";
		/// <summary>
		/// {0} takes the DOCUMENTTYPE setting.
		/// </summary>
		private const string MESSAGE_ERROR_DOCUMENTTYPE_NOT_SUPPORTED = "Document type '{0}' is not supported.";
		/// <summary>
		/// {0} names the missing customer detail, so Email gives "Please provide Email for customer
		/// creation."
		/// </summary>
		private const string MESSAGE_ERROR_CUSTOMER_INFO_BLANK = "Please provide {0} for customer creation.";
		/// <summary>
		/// The escaped \" pairs put literal double quotes into the text. There are no braces, so
		/// formatting leaves it unchanged.
		/// </summary>
		private const string MESSAGE_ALLOCATE_ERROR = "GP Sales Order Setup Issue: When \"Allocate by:\" is set to \"Document/Batch\" and quantity is overshipped, you must set Sales Allocation-Fulfillment Options to “Allocate.";
		private const string MESSAGE_UNIT_COST_MISSING = "Error: Please assign unit cost for item {0} in line {1}.";
		private const string MESSAGE_QUANTITY_MISSING = "Error: Please assign quantity for item {0} in line {1}.";
		private const string MESSAGE_UNIT_PRICE_MISSING = "Error: Please assign unit price for item {0} in line {1}.";

		/// <summary>
		/// Three slots in order are the line number, the item and the sales order. Formatting with
		/// 4, ABC and SO1001 gives "Error: LineNUmber 4 for ABC can't be found in Sales Order
		/// SO1001".
		/// </summary>
		private const string MESSAGE_LINENUMBER_MISMATCH_ERROR = "Error: LineNUmber {0} for {1} can't be found in Sales Order {2}";

		#endregion Constants
		#endregion Variable Declarations
	}

}
