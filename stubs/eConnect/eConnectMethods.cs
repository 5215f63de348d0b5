// Stand-in for eConnect (Microsoft.Dynamics.GP.eConnect), not the real library: it checks each
// document's required fields and records accepted documents in the GP database; GP's business logic
// is not rebuilt.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

#pragma warning disable CS0618 // System.Data.SqlClient is marked obsolete; the plug-in uses it.

namespace Microsoft.Dynamics.GP.eConnect
{
    public class eConnectMethods : IDisposable
    {
        // Node, error number of its first field (the next fields count up), required fields.
        private static readonly (string Node, int Number, string[] Fields)[] Required =
        {
            ("taSopHdrIvcInsert", 2100, new[] { "SOPTYPE", "SOPNUMBE", "DOCID", "BACHNUMB", "DOCDATE", "CUSTNMBR" }),
            ("taSopLineIvcInsert", 2200, new[] { "SOPTYPE", "SOPNUMBE", "CUSTNMBR", "DOCDATE", "ITEMNMBR" }),
            ("taSopLotAuto", 2300, new[] { "SOPTYPE", "SOPNUMBE", "ITEMNMBR", "LOTNUMBR", "QUANTITY" }),
            ("taSopSerial", 2400, new[] { "SOPTYPE", "SOPNUMBE", "ITEMNMBR", "SERLNMBR" }),
            ("taPopEnterMatchInvHdr", 3100, new[] { "POPRCTNM", "VNDDOCNM", "BACHNUMB", "VENDORID" }),
        };

        /// <summary>Checks and stores a transaction document; returns the document as stored.</summary>
        public string CreateTransactionEntity(string connectionString, string xml)
        {
            Check(xml);
            Store(connectionString, xml);
            return xml;
        }

        /// <summary>Checks and stores a master-record document; true when stored.</summary>
        public bool CreateEntity(string connectionString, string xml)
        {
            Check(xml);
            Store(connectionString, xml);
            return true;
        }

        public void Dispose()
        {
        }

        // eConnect's error text: the description ends just before the line "Node Identifier ...".
        private static string ErrorText(int number, string node, string description)
        {
            return "Error Number = " + number + "  Stored Procedure= " + node + "  Error Description = "
                + description + "\r\nNode Identifier Parameters: " + node;
        }

        private static void Check(string xml)
        {
            XDocument doc;
            try
            {
                doc = XDocument.Parse(xml);
            }
            catch (Exception ex) when (ex is XmlException || ex is ArgumentException)
            {
                throw new eConnectException(ErrorText(1, "eConnect", "The document is not well-formed XML.") + "\r\n" + ex.Message);
            }
            foreach (XElement element in doc.Descendants())
            {
                foreach (var rule in Required.Where(r => r.Node == element.Name.LocalName))
                {
                    for (int i = 0; i < rule.Fields.Length; i++)
                    {
                        XElement field = element.Elements().FirstOrDefault(c => c.Name.LocalName == rule.Fields[i]);
                        if (field == null || string.IsNullOrWhiteSpace(field.Value))
                            throw new eConnectException(ErrorText(rule.Number + i, rule.Node, rule.Fields[i] + " is required and cannot be blank."));
                    }
                }
            }
        }

        private static void Store(string connectionString, string xml)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand("eConnect_Store_Document", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@document", SqlDbType.NVarChar, -1).Value = xml;
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                throw new eConnectException(ex.Message, ex);
            }
        }
    }

    public class eConnectException : Exception
    {
        public eConnectException(string message) : base(message)
        {
        }

        public eConnectException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class DtcEventRegistrar
    {
        /// <summary>
        /// The body is empty in this stub, so calling it changes nothing; in eConnect it turns off
        /// eConnect's logging of distributed-transaction events.
        /// </summary>
        public static void DisableDistributedTransactionLogging()
        {
        }
    }

    public static class Configuration
    {
        /// <summary>
        /// Nothing in this stub reads this flag, so Store opens its own connection and command
        /// whatever it holds; in eConnect, setting it makes calls join the caller's ambient
        /// transaction.
        /// </summary>
        public static bool ReuseBaseTransaction { get; set; }
    }
}
