/*
 * Reverse of the object helpers: builds objects from JSON or XML text, and wraps text as a QR-code
 * markup element.
 */
using Newtonsoft.Json;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Plugin.Ixtano.App.Extensions;

public static class StringExtensions
{
	public static T FromJson<T>(this string source) where T : class
	{
		return JsonConvert.DeserializeObject<T>(source);
	}

	public static T FromXml<T>(this string value)
	{
		using var input = new StringReader(value);
		var xmlSerializer = new XmlSerializer(typeof(T));
		// With XmlResolver set to null, external resources such as DTDs or entities named in the
		// XML are not fetched.
		var reader = XmlReader.Create(input, new XmlReaderSettings()
		{
			XmlResolver = null
		});
		return (T)xmlSerializer.Deserialize(reader);
	}

	public static XElement GetQrCode(this string source)
	{
		// Produces a "qrcode" element with medium size and medium error correction, usable inside
		// printed document markup.
		return new XElement("qrcode", new XAttribute("size", "medium"), new XAttribute("correction", "medium"), source);
	}
}
