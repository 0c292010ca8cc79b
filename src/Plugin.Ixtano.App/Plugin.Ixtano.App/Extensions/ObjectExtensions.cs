/*
 * Conversion helpers that turn any object into JSON, XML or an integer. The integer converters
 * never throw: bad input is logged and yields 0.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Plugin.Ixtano.App.Extensions;

public static class ObjectExtensions
{
	/// <summary>
	/// Reference loops are skipped rather than throwing, and a null source gives an empty string
	/// instead of the JSON literal "null".
	/// </summary>
	public static string ToJson(this object source, Formatting formatting = Formatting.Indented)
	{
		var serializerSettings = new JsonSerializerSettings
		{
			Formatting = formatting,
			NullValueHandling = NullValueHandling.Include,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			PreserveReferencesHandling = PreserveReferencesHandling.None,
			ObjectCreationHandling = ObjectCreationHandling.Replace
		};

		return source != null
			? JsonConvert.SerializeObject(source, serializerSettings)
			: string.Empty;
	}

	public static string ToXml<T>(this T source) where T : class
	{
		var xmlSerializer = new XmlSerializer(typeof(T));

		using var stringWriter = new StringWriter();

		xmlSerializer.Serialize(stringWriter, source);

		return stringWriter.ToString();
	}

	/// <summary>
	/// Convert.ToUInt64 throws on negatives, non-numeric text or overflow; each such case is logged
	/// and returns 0, the same value as a null source.
	/// </summary>
	public static ulong TryToUlongParse(this object src)
	{
		try
		{
			return src != null ? Convert.ToUInt64(src) : 0;
		}
		catch
		{
			Log.Error("Не удалось преобразовать {Value} в {Type}", src, nameof(UInt64));
			return 0;
		}
	}

	public static int TryToInt32Parse(this object src)
	{
		try
		{
			if (src == null)
			{
				return 0;
			}

			var str = "";
			// Decimals are first formatted with no fraction digits so that 2.7m becomes "3" and
			// parses. Other fractional values such as the double 2.5 give "2.5", which
			// int.TryParse rejects, leaving 0.
			if (src is decimal value)
			{
				str = value.ToString("F0");
			}
			else
			{
				str = src.ToString();
			}

			// The parse result is ignored; on failure result stays 0.
			int.TryParse(str, out var result);
			return result;
		}
		catch
		{
			Log.Error("Не удалось преобразовать {Value} в {Type}", src, nameof(Int32));
			return 0;
		}
	}
}
