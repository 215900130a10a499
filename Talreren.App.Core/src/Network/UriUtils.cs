/*
 * Builds request URLs whose query strings come from an object's properties, and turns request data
 * into string bodies. BuildUrl reflects over the parameter object, formats each value and
 * form-encodes the pairs. GetSerializableContent chooses XML, JSON or pass-through by the accept
 * header, and ToHttpContent wraps that result for sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Net.Http;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Text.Json;

namespace Talreren.App.Core.Network
{
	public static class UriUtils
	{
		public static Uri BuildUrl(string wsServiceUriBase,string relativeUrl,object parameters)
		{
			// A base that is not a well-formed absolute URI gives null rather than an exception.
			if (!Uri.IsWellFormedUriString(wsServiceUriBase, UriKind.Absolute))
			{
				return null;
			}

			var properties = GetPropertiesAsDictionary(parameters);

			if (!properties.Any())
			{
				return new Uri(wsServiceUriBase + relativeUrl);
			}

			FormUrlEncodedContent encodedContent = new FormUrlEncodedContent(properties);
			// The call blocks until the encoded text is read; parameters new { Page = 2, Active =
			// true } give Page=2&Active=true.
			var queryString = encodedContent.ReadAsStringAsync().Result;

			return new Uri(wsServiceUriBase + relativeUrl + "?" + queryString);
		}

		/// <summary>
		/// Reads only properties declared on the runtime type and skips null values; the sequence
		/// is lazy, so the getters run once for BuildUrl's Any check and again during encoding.
		/// </summary>
		private static IEnumerable<KeyValuePair<string,string>> GetPropertiesAsDictionary(object parameters)
		{
			if (parameters == null)
			{
				return Enumerable.Empty<KeyValuePair<string,string>>();
			}

			// Property names are sent as they are, underscores included.
			return parameters.GetType().GetTypeInfo().DeclaredProperties
			          .Select(p => new {p, propName=p.Name })
			          .Select(c => new {c, value=c.p.GetValue(parameters)})
			          .Where(c => c.value != null)
			          .Select(c => new KeyValuePair<string,string>(c.c.propName, ValueToString(c.value)));
		}

		private static string ValueToString(object v)
		{
			string s;
			// Bools become lowercase true or false, and doubles use the invariant culture, so 1.5
			// stays 1.5 rather than 1,5.
			if (v is bool)
			{
				s = v.ToString().ToLower();
			}
			else
			if (v is double)
			{
				s = ((double) v).ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				s = v.ToString();
			}

			return s;
		}

		public static SerializableHttpContent GetSerializableContent(
			this object data,
			string accept_header)
		{
			SerializableHttpContent content;

			// Strings pass through unchanged with no media type, so ToHttpContent falls back to
			// StringContent's default.
			if (data is String str)
			{
				content = new SerializableHttpContent
				{
					Content = str,
				};
			}else if (accept_header == "text/xml")
			{
				using (var stringWriter = new Utf8StringWriter())
				{
					var xmlSettings = new XmlWriterSettings { Indent = false };
					using (var writer = XmlWriter.Create(stringWriter, xmlSettings))
					{
						writer.WriteStartDocument(true);
						var namespaces = new XmlSerializerNamespaces();
						// Mapping the empty prefix to the empty namespace stops the serializer
						// from adding xsi and xsd declarations.
						namespaces.Add(string.Empty, string.Empty);
						var serializer = new XmlSerializer(data.GetType());
						serializer.Serialize(writer, data, namespaces);
					}

					content = new SerializableHttpContent
					{
						Content = stringWriter.ToString(),
						MediaType = accept_header,
					};
				}

			} else if(accept_header == "application/json")
			{
                // Property names are camel-cased, so OrderId is sent as orderId.
                content = new SerializableHttpContent
                {
                    Content = JsonSerializer.Serialize(data, new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    }),
                    MediaType = accept_header,
                };
            }
			else
			{
				throw new Exception();
			}

			return content;
		}

		public static HttpContent ToHttpContent(
			this SerializableHttpContent @this)
		{
			if( @this.MediaType != null)
			{
				return new StringContent(@this.Content, Encoding.UTF8, @this.MediaType);
			}

			return new StringContent(@this.Content);
		}
	}
}
