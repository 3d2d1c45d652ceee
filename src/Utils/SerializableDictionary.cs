/*
 * A Dictionary that XmlSerializer can write and read through IXmlSerializable. Each entry becomes
 * an item element holding a key element and a value element, each filled by an XmlSerializer for
 * the generic type. StringCollection values get their own serializer on write and are recognised
 * on read by their ArrayOfString element, which lets a dictionary of Object values carry string
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using DVBLink_for_Outlook;

namespace AddinImpl.Utils
{
    [XmlRoot("SerializableDictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        public SerializableDictionary(Int32 capacity)
            : base(capacity)
        {
        }

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            // No schema is supplied, which is the usual return for IXmlSerializable.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            XmlSerializer valueSerializerString = new XmlSerializer(typeof(StringCollection));

            // An empty root such as <SerializableDictionary/> has no end tag; Read consumes it and
            // the method returns before looking for items.
            Boolean wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value;
                // The reader now sits on the value's own element; its name chooses the serializer,
                // and the result must be castable to TValue.
                if (reader.Name == "ArrayOfString")
                {
                    value = (TValue)valueSerializerString.Deserialize(reader);
                }
                else
                {
                    value = (TValue)valueSerializer.Deserialize(reader);
                }
                reader.ReadEndElement();
                // Add throws on a repeated key, so a file with duplicate keys fails to load.
                this.Add(key, value);
                reader.ReadEndElement();
                // Skips whitespace so the loop test sees the next item or the closing tag.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag so the enclosing reader can go on.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            XmlSerializer valueSerializerString = new XmlSerializer(typeof(StringCollection));

            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                // Null keys and empty string keys are left out, so they are lost in a round trip.
                if (kvp.Key != null && !(kvp.Key is String && String.IsNullOrEmpty(kvp.Key as String)))
                {
                    writer.WriteStartElement("item");
                    writer.WriteStartElement("key");
                    keySerializer.Serialize(writer, kvp.Key);
                    writer.WriteEndElement();
                    writer.WriteStartElement("value");

                    // Exact type match: a subclass of StringCollection goes through the general
                    // value serializer.
                    if (kvp.Value != null && kvp.Value.GetType() == typeof(StringCollection))
                    {
                        valueSerializerString.Serialize(writer, kvp.Value);
                    }
                    else
                    {
                        valueSerializer.Serialize(writer, kvp.Value);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
        }
        #endregion
    }
}
