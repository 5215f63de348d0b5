/*
 * Turns inventory DataTables into XElement trees for import: a catalog of items with their
 * details, sites and list prices, a report with one item per row, and a report with one item per
 * item number and summed quantities. Each method reads the public property names of a passed-in
 * object by reflection and uses them as a whitelist, so only columns whose names match a property
 * are written, with values trimmed. Rows are grouped by item number with LINQ, and the catalog
 * also splits each item's rows by record type.
 */
using Microsoft.Dynamics.GP.eConnect;
using Microsoft.Dynamics.GP.eConnect.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Transactions;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    public partial class DynamicsGP : BSPBasePlugin
    {
        private XElement WriteImportXmlCatalog(DataTable dtCatalog, CatalogItem itemInfo, CatalogSiteDetail siteInfo, CatalogListPrice listPriceInfo)
        {
            string ThisSubName = "WriteImportXmlCatalog()";
            LogMethodStarted(_sCLASS_NAME, ThisSubName);

            var Catalog = IV_CATALOG;
            var Item = XML_ITEM;
            var Name = "Name";
            var Site = "Site";
            var Sites = "Sites";
            var Price = "ListPrice";
            var Prices = "ListPrices";
            // Rows whose record-type column reads exactly "1" supply the item details and the list
            // prices. Every other value, including empty, marks a site row.
            string RecordType = "1";

            XElement xml = null;
            // Only the property names are used later. Output elements follow the table's column
            // order, not the property order.
            var iInfo = itemInfo.GetType().GetProperties().ToList();
            var sInfo = siteInfo.GetType().GetProperties().ToList();
            var lPInfo = listPriceInfo.GetType().GetProperties().ToList();

            // Rows are grouped by the untrimmed ITEMNMBR text. For each item, dDetail holds the
            // first type-1 row as a column-to-text dictionary, and a DBNull cell gives an empty
            // string. iSiteNum is non-null only when the item has at least one site row.
            // dSiteAndPrice lists the site rows tagged Site, then every type-1 row tagged
            // ListPrice. The same type-1 row can therefore feed both the details and a price.
            var result = from n in dtCatalog.AsEnumerable()
                         group new { dtC = n } by n["ITEMNMBR"].ToString() into g
                         select new
                         {
                             // Items whose code is empty after trimming are dropped by both
                             // queries below.
                             ItemCode = g.Key.Trim(),
                             dDetail = g.Select(a => a.dtC).Distinct().Where(c => (c[IV_RCRDTYPE].ToString() == RecordType)).Select(c =>
                                       new KeyValuePair<string, Dictionary<string, string>>(Catalog, c.Table.Columns.Cast<DataColumn>().ToDictionary(col => col.ColumnName, col => string.IsNullOrEmpty(c[col.ColumnName].ToString()) ? "" : c[col.ColumnName].ToString()))).FirstOrDefault(),
                             iSiteNum = g.Select(a => a.dtC).Distinct().Where(c => (c[IV_RCRDTYPE].ToString() != RecordType)).Select(c => new { iNew = true }).FirstOrDefault(),
                             dSiteAndPrice = g.Select(a => a.dtC).Distinct().Where(c => (c[IV_RCRDTYPE].ToString() != RecordType)).Select(c =>
                                         new KeyValuePair<string, Dictionary<string, string>>(Site, c.Table.Columns.Cast<DataColumn>().ToDictionary(col => col.ColumnName, col => string.IsNullOrEmpty(c[col.ColumnName].ToString()) ? "" : c[col.ColumnName].ToString()))).Concat(

                                         g.Select(a => a.dtC).Distinct().Where(c => (c[IV_RCRDTYPE].ToString() == RecordType)).Select(c =>
                                         new KeyValuePair<string, Dictionary<string, string>>(Price, c.Table.Columns.Cast<DataColumn>().ToDictionary(col => col.ColumnName, col => string.IsNullOrEmpty(c[col.ColumnName].ToString()) ? "" : c[col.ColumnName].ToString()))))
                         };

            // With "All", every item with a code is written. Otherwise, only items that have a
            // site row are written.
            if (_sItems == "All")
            {
                // The item details are read through dDetail.Value, which is filled only from the
                // first detail-type row in the group. Any further detail rows are written only as
                // list prices. Sites and ListPrices are always emitted, even when they are empty.
                // An item with no detail-type row gets no detail elements.
                xml = new XElement(Catalog,
                    new XElement(IV_ITEMS_ACCOUNT_ID, "ALL"),
                  (from i in result
                   where !string.IsNullOrEmpty(i.ItemCode)
                   select new XElement(Item,
                            new XAttribute(Name, i.ItemCode),
                                from a in i.dDetail.Value ?? new Dictionary<string, string>()
                                where iInfo.Select(e => e.Name).ToList().Contains(a.Key)
                                select new XElement(a.Key, a.Value.Trim()),
                            new XElement(Sites,
                                            from a in i.dSiteAndPrice
                                            where (a.Key == Site)
                                            select new XElement(Site,
                                                    from b in a.Value
                                                    where sInfo.Select(e => e.Name).ToList().Contains(b.Key)
                                                    select new XElement(b.Key, b.Value.Trim()))),
                             new XElement(Prices,
                                          from a in i.dSiteAndPrice
                                          where (a.Key == Price)
                                          select new XElement(Price,
                                                     from b in a.Value
                                                     where lPInfo.Select(e => e.Name).ToList().Contains(b.Key)
                                                     select new XElement(b.Key, b.Value.Trim()))))));
            }
            else
            {
                // This branch builds the same shape, but it adds the iSiteNum filter. For example,
                // an item with one type-1 row and no site row is written with "All" and omitted
                // here.
                xml = new XElement(Catalog,
                    new XElement(IV_ITEMS_ACCOUNT_ID, "ALL"),
                  (from i in result
                   where (!string.IsNullOrEmpty(i.ItemCode) && i.iSiteNum != null)
                   select new XElement(Item,
                            new XAttribute(Name, i.ItemCode),
                                from a in i.dDetail.Value ?? new Dictionary<string, string>()
                                where iInfo.Select(e => e.Name).ToList().Contains(a.Key)
                                select new XElement(a.Key, a.Value.Trim()),
                            new XElement(Sites,
                                            from a in i.dSiteAndPrice
                                            where (a.Key == Site)
                                            select new XElement(Site,
                                                    from b in a.Value
                                                    where sInfo.Select(e => e.Name).ToList().Contains(b.Key)
                                                    select new XElement(b.Key, b.Value.Trim()))),
                             new XElement(Prices,
                                          from a in i.dSiteAndPrice
                                          where (a.Key == Price)
                                          select new XElement(Price,
                                                     from b in a.Value
                                                     where lPInfo.Select(e => e.Name).ToList().Contains(b.Key)
                                                     select new XElement(b.Key, b.Value.Trim()))))));
            }

            // The XElement constructors enumerate the queries as they run, so the tree is fully
            // built by this point.
            return xml;
        }

        /// <summary>
        /// Builds one element with an item element per inventory row (an item at a site). Only
        /// columns whose names match a public property of itemInfo are written, each trimmed.
        /// </summary>
        private XElement WriteImportXmlInventoryReport(DataTable dtInventory, InventoryItem itemInfo)
        {
            string ThisSubName = "WriteImportXmlInventoryReport()";
            LogMethodStarted(_sCLASS_NAME, ThisSubName);

            var Items = "Items";
            var Name = "Name";
            // A column is written only if its name equals one of these property names exactly. The
            // comparison is case-sensitive.
            var iInfo = itemInfo.GetType().GetProperties().Select(e => e.Name).ToList();

            // Rows are not grouped here. An item stocked at three sites yields three item elements
            // that share the same Name attribute. The name comes from the item-number column, and
            // a DBNull cell gives an empty name.
            XElement xml = new XElement(Items,
                new XElement(IV_ITEMS_ACCOUNT_ID, IV_ITEMS_ACCOUNT_ID_ALL),
                from row in dtInventory.AsEnumerable()
                select new XElement(XML_ITEM,
                        new XAttribute(Name, row[IV_ITEM_NUMBER].ToString().Trim()),
                        from col in dtInventory.Columns.Cast<DataColumn>()
                        where iInfo.Contains(col.ColumnName)
                        select new XElement(col.ColumnName, row[col].ToString().Trim())));

            // Any conversion error would already have been thrown while the tree was built above,
            // so this log line runs only on success.
            LogMethodEnded(_sCLASS_NAME, ThisSubName);
            return xml;
        }

        /// <summary>
        /// Builds one element with an item element per item: the item's columns from its first row
        /// and the quantities of siteInfo added up over all its sites. Columns are whitelisted by
        /// the property names of itemInfo and siteInfo; the site code itself is left out.
        /// </summary>
        private XElement WriteImportXmlSumInventoryReport(DataTable dtInventory, InventoryItem itemInfo, InventorySiteDetail siteInfo)
        {
            string ThisSubName = "WriteImportXmlSumInventoryReport()";
            LogMethodStarted(_sCLASS_NAME, ThisSubName);

            var Items = "Items";
            var Name = "Name";
            // Only decimal-typed site properties are summed. A column named here is still written
            // only if it also appears in the item whitelist below. If the column holds a DBNull
            // cell, Convert.ToDecimal throws, and no tree is returned.
            var sInfo = siteInfo.GetType().GetProperties().Where(e => e.PropertyType == typeof(decimal)).Select(e => e.Name).ToList();
            // The location code is removed because one summed element stands for all of an item's
            // sites. A single site code would be misleading.
            var iInfo = itemInfo.GetType().GetProperties().Select(e => e.Name).Where(e => e != IV_ITEM_LOCATION_CODE).ToList();

            // Here rows are grouped by the trimmed item number, so codes that differ only by
            // padding merge. For example, item A at site 1 with quantity 5 and at site 2 with
            // quantity 3 becomes one element with quantity 8. Its other columns come from
            // whichever row is first in table order. Sums are formatted with decimal.ToString
            // under the current culture.
            XElement xml = new XElement(Items,
                new XElement(IV_ITEMS_ACCOUNT_ID, IV_ITEMS_ACCOUNT_ID_ALL),
                from row in dtInventory.AsEnumerable()
                group row by row[IV_ITEM_NUMBER].ToString().Trim() into g
                select new XElement(XML_ITEM,
                        new XAttribute(Name, g.Key),
                        from col in dtInventory.Columns.Cast<DataColumn>()
                        where iInfo.Contains(col.ColumnName)
                        select new XElement(col.ColumnName, sInfo.Contains(col.ColumnName)
                            ? g.Sum(r => Convert.ToDecimal(r[col])).ToString()
                            : g.First()[col].ToString().Trim())));

            // The end is logged only after every group has been summed and converted.
            LogMethodEnded(_sCLASS_NAME, ThisSubName);
            return xml;
        }
    }
}
