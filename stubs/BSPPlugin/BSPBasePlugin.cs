// Stand-in for the host framework's plug-in base class (Obdalia.Int.Platform.BSPPlugin). The
// integration platform that loads the plug-in can't be had here; this gives the plug-in the
// members it calls, written from its callers, and is not part of the plug-in.
using System;
using System.Collections.Generic;
using System.Xml;
using Obdalia.Int.Pub.Log;

namespace Obdalia.Int.Platform.BSPPlugin
{
    public abstract class BSPBasePlugin
    {
        private readonly Dictionary<string, string> _transactionConfigurations = new Dictionary<string, string>();
        private readonly LogMgr _logMgr = new LogMgr("BSPPlugin");

        /// <summary>
        /// The one entry the host calls: it hands in the request and takes the response.
        /// </summary>
        public abstract XmlDocument ProcessRequest(XmlDocument request);

        /// <summary>
        /// The host hands in the partner-level settings of one account and document.
        /// </summary>
        public void SetTransactionConfiguration(string acctId, string document, string settingsXml)
        {
            _transactionConfigurations[acctId + "|" + document] = settingsXml;
        }

        /// <summary>
        /// Partner-level settings of one account and document; empty settings when none were handed in.
        /// </summary>
        public string RequestTransactionConfiguration(string acctId, string document)
        {
            return _transactionConfigurations.TryGetValue(acctId + "|" + document, out string settingsXml) ? settingsXml : "<Settings/>";
        }

        public void LogMethodStarted(string className, string methodName)
        {
            _logMgr.LogMessage(className + "." + methodName + " started");
        }

        public void LogMethodEnded(string className, string methodName)
        {
            _logMgr.LogMessage(className + "." + methodName + " ended");
        }

        public void LogTrace(string message)
        {
            _logMgr.LogMessage(message);
        }

        public void LogException(Exception exception)
        {
            _logMgr.LogMessage(exception.ToString());
        }

        /// <summary>
        /// Text of the first element of that name below the element, or null when there is none.
        /// </summary>
        public string GetElementValue(XmlElement element, string name)
        {
            XmlNodeList nodes = element.GetElementsByTagName(name);
            return nodes.Count == 0 ? null : nodes[0].InnerText;
        }

        public string GetElementValueWithDefault(XmlElement element, string name)
        {
            return GetElementValue(element, name) ?? string.Empty;
        }

        public void WriteXmlElement(XmlWriter writer, string name, string value)
        {
            writer.WriteElementString(name, value ?? string.Empty);
        }

        public void WriteXmlElementCheckEmpty(XmlWriter writer, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteElementString(name, value);
            }
        }
    }
}
