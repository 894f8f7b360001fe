/*
 * Keeps settings as strings in one dictionary, and every access to it takes the dictionary's lock.
 * Set stores a value as invariant text and Get converts it back, so Set("x", 1.5) stores "1.5" and
 * Get<double>("x", 0) returns 1.5 under any culture. ReadProperties and WriteProperties load and
 * save the pairs as Property elements with key and value attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace SelriVan.Infrastructure
{
    /// <summary>
    /// Key/value settings store behind PropertyService. Values are kept as invariant-culture
    /// strings and converted on read, so a change of the thread culture never changes them.
    /// </summary>
    public class Properties
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string key]
        {
            get
            {
                lock (values)
                {
                    string value;
                    // An absent key reads as an empty string, not null.
                    return values.TryGetValue(key, out value) ? value : "";
                }
            }
        }

        /// <summary>
        /// Returns defaultValue when the key is absent or its text does not convert to T.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            string value;
            lock (values)
            {
                // The lock covers only the lookup; the conversion works on the local copy.
                if (!values.TryGetValue(key, out value))
                    return defaultValue;
            }
            try
            {
                // Only FormatException falls back: stored "abc" read as int returns defaultValue.
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        public void Set<T>(string key, T value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            lock (values)
            {
                string old;
                // Setting 6 when "6" is already stored changes nothing and raises no event.
                if (values.TryGetValue(key, out old) && old == text)
                    return;
                values[key] = text;
            }
            // Raised outside the lock, with the key as the property name.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(key));
        }

        /// <summary>
        /// Reads Property elements until the end tag named endElement.
        /// </summary>
        public void ReadProperties(XmlReader reader, string endElement)
        {
            // An empty element has no end tag, so reading on would run past it into the following
            // content.
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == endElement)
                    return;
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Property")
                {
                    lock (values)
                    {
                        // A later duplicate key overwrites the earlier one, and loading raises no
                        // PropertyChanged.
                        values[reader.GetAttribute("key")] = reader.GetAttribute("value");
                    }
                }
            }
        }

        public void WriteProperties(XmlWriter writer)
        {
            // Writes only the Property elements; the caller writes the enclosing element whose end
            // tag ReadProperties stops at.
            lock (values)
            {
                foreach (KeyValuePair<string, string> pair in values)
                {
                    writer.WriteStartElement("Property");
                    writer.WriteAttributeString("key", pair.Key);
                    writer.WriteAttributeString("value", pair.Value);
                    writer.WriteEndElement();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
