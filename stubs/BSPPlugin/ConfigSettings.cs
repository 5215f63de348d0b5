// Stand-in for the host framework's settings (Obdalia.Int.Platform.BSPPlugin.ConfigSettings): the
// global settings of a request and the partner-level settings the host hands in. Not part of the
// plug-in.
using System.Collections.Generic;
using System.Xml;

namespace Obdalia.Int.Platform.BSPPlugin
{
    public class ConfigSettings
    {
        private readonly Dictionary<string, string> _globalSettings = new Dictionary<string, string>();
        private Dictionary<string, string> _currentPartnerSettings = new Dictionary<string, string>();

        /// <summary>
        /// Global settings: the child elements of the request's root, by name.
        /// </summary>
        public ConfigSettings(XmlDocument request)
        {
            ReadSettings(request.DocumentElement, _globalSettings);
        }

        /// <summary>
        /// Reads a partner's settings (&lt;Settings&gt;&lt;Key&gt;value&lt;/Key&gt;…&lt;/Settings&gt;) and makes them current.
        /// </summary>
        public void Add(string settingsXml, string acctId, string document)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(settingsXml))
            {
                XmlDocument settingsDocument = new XmlDocument();
                settingsDocument.LoadXml(settingsXml);
                ReadSettings(settingsDocument.DocumentElement, settings);
            }
            _currentPartnerSettings = settings;
        }

        /// <summary>
        /// The current partner's setting when partnerLevel is true, else the global one; the
        /// default when it is absent or blank.
        /// </summary>
        public string GetValue(string key, string defaultValue, bool partnerLevel)
        {
            Dictionary<string, string> settings = partnerLevel ? _currentPartnerSettings : _globalSettings;
            return settings.TryGetValue(key, out string value) && !string.IsNullOrWhiteSpace(value) ? value.Trim() : defaultValue;
        }

        public bool GetBoolValue(string key, bool defaultValue)
        {
            return GetBoolValue(key, defaultValue, true);
        }

        public bool GetBoolValue(string key, bool defaultValue, bool partnerLevel)
        {
            string value = GetValue(key, null, partnerLevel);
            if (value == null)
            {
                return defaultValue;
            }
            return value == "1" || value.Equals("true", System.StringComparison.OrdinalIgnoreCase) || value.Equals("yes", System.StringComparison.OrdinalIgnoreCase);
        }

        private static void ReadSettings(XmlElement root, Dictionary<string, string> settings)
        {
            if (root == null)
            {
                return;
            }
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node is XmlElement element && element.SelectSingleNode("*") == null)
                {
                    settings[element.Name] = element.InnerText;
                }
            }
        }
    }
}
