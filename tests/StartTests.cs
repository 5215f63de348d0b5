/*
 * Checks the responses ProcessRequest gives when it rejects a request before any document job
 * runs: a blank database name and an unsupported document type. It sends fixed connection settings
 * with no fixture database. It expects an Error response holding one status and no Transaction
 * elements.
 */
using System.Xml;
using Xunit;

namespace DynamicsGP.Tests
{
    /// <summary>
    /// The start: what ProcessRequest answers before any job runs.
    /// </summary>
    public class StartTests
    {
        private static XmlDocument Process(string settings)
        {
            var request = new XmlDocument();
            // The database name is left out here so that each case can supply its own, or a blank
            // one.
            request.LoadXml("<TcBspFrameworkRequest><SQLSERVER.SERVERNAME>127.0.0.1,14330</SQLSERVER.SERVERNAME><SQLSERVER.USERNAME>sa</SQLSERVER.USERNAME>" +
                "<SQLSERVER.PASSWORD>secret</SQLSERVER.PASSWORD>" + settings + "</TcBspFrameworkRequest>");
            return new Obdalia.Int.Platform.BSPDynamicsGP.DynamicsGP().ProcessRequest(request);
        }

        /// <summary>
        /// A database name of a single space counts as blank.
        /// </summary>
        [Theory]
        [InlineData("<DYNAMICSGPDATABASE> </DYNAMICSGPDATABASE><DOCUMENTTYPE>INVENTORYREPORT</DOCUMENTTYPE>", "Framework Setting or Field 'DYNAMICSGPDATABASE' is blank or lost in BSP.")]
        [InlineData("<DYNAMICSGPDATABASE>TWO</DYNAMICSGPDATABASE><DOCUMENTTYPE>SALESFORECAST</DOCUMENTTYPE>", "Document type 'SALESFORECAST' is not supported.")]
        public void RequestThatNoJobCanTakeGivesAnErrorResponse(string settings, string message)
        {
            XmlDocument response = Process(settings);

            Assert.Equal("TcBspFrameworkResponse", response.DocumentElement.Name);
            Assert.Equal("Error", response.DocumentElement.GetAttribute("Status"));
            XmlElement status = (XmlElement)response.SelectSingleNode("/TcBspFrameworkResponse/ResponseStatus/Status");
            Assert.Equal("Error", status.GetAttribute("StatusSeverity"));
            Assert.Equal(message, status.GetAttribute("StatusMessage"));
            Assert.Empty(response.SelectNodes("//Transaction"));
        }
    }
}
