/*
 * Dictionary that XmlSerializer can read and write. Each entry becomes an item element holding a
 * key element and a value element. The key and value inside them are written and read by
 * XmlSerializer instances for TKey and TValue.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System;

namespace Rendario.Generics
{
	[Serializable]
	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue>
	: Dictionary<TKey, TValue>, IXmlSerializable
	{
		public SerializableDictionary()
		{
		}
		public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
		{
		}
		public SerializableDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
		{
		}
		public SerializableDictionary(int capacity) : base(capacity)
		{
		}
		public SerializableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer)
		{
		}
		public SerializableDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer)
		{
		}
		/// <summary>
		/// Lets the base dictionary restore its entries under binary serialization.
		/// </summary>
		protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		public XmlSchema GetSchema()
		{
			return (null);
		}
		/// <summary>
		/// Expects the reader to be on the wrapper element and consumes that element. It adds
		/// entries to whatever the dictionary already holds, and it throws on a duplicate key
		/// because Add is used.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
			bool wasEmpty = reader.IsEmptyElement;
			reader.Read();
			// An empty wrapper element has no end tag, and Read has already moved past it.
			if (wasEmpty)
				return;
			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				reader.ReadStartElement("item");
				reader.ReadStartElement("key");
				TKey key = (TKey) keySerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadStartElement("value");
				TValue value = (TValue) valueSerializer.Deserialize(reader);
				reader.ReadEndElement();
				this.Add(key, value);
				reader.ReadEndElement();
				// Skips whitespace so the loop test sees either the next item or the closing
				// wrapper tag.
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}
		/// <summary>
		/// Writes only the items; the enclosing element is written by the caller, such as
		/// XmlSerializer.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
			foreach (TKey key in this.Keys)
			{
				writer.WriteStartElement("item");
				writer.WriteStartElement("key");
				keySerializer.Serialize(writer, key);
				writer.WriteEndElement();
				writer.WriteStartElement("value");
				valueSerializer.Serialize(writer, this[key]);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}
	}
}
