// Stand-in for the maker's settings classes: named string settings kept in a plain XML file of
// name/value pairs.
using System.Collections.Generic;
using System.Xml.Linq;

namespace LORRIVEX.Framework.Settings
{
    public class ApplicationSettings
    {
        public class Setting
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        public class XmlApplicationSettings
        {
            private readonly string _settingsFile;
            private readonly Dictionary<string, Setting> _settings = new Dictionary<string, Setting>();

            public XmlApplicationSettings(string settingsFile)
            {
                _settingsFile = settingsFile;
            }

            /// <summary>
            /// Returns the named setting, created with the default value when missing.
            /// </summary>
            public Setting GetSetting(string name, string defaultValue)
            {
                Setting setting;
                if (!_settings.TryGetValue(name, out setting))
                {
                    setting = new Setting { Name = name, Value = defaultValue };
                    _settings.Add(name, setting);
                }

                return setting;
            }

            public string GetStringSetting(string name, string defaultValue)
            {
                return GetSetting(name, defaultValue).Value;
            }

            /// <summary>
            /// Gives the default when the stored text is no number.
            /// </summary>
            public int GetIntSetting(string name, int defaultValue)
            {
                int value;
                return int.TryParse(GetSetting(name, defaultValue.ToString()).Value, out value) ? value : defaultValue;
            }

            /// <summary>
            /// A missing file keeps the defaults.
            /// </summary>
            public void Load()
            {
                if (!System.IO.File.Exists(_settingsFile))
                {
                    return;
                }

                foreach (var element in XDocument.Load(_settingsFile).Root.Elements("setting"))
                {
                    GetSetting((string)element.Attribute("name"), null).Value = (string)element.Attribute("value");
                }
            }

            public bool Save()
            {
                var root = new XElement("settings");
                foreach (var setting in _settings.Values)
                {
                    root.Add(new XElement("setting", new XAttribute("name", setting.Name), new XAttribute("value", setting.Value ?? "")));
                }

                try
                {
                    root.Save(_settingsFile);
                    return true;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }
    }
}
