/*
 * Holds a serialized request body and its optional media type.
 */
using System;

namespace Talreren.App.Core.Network
{
	public class SerializableHttpContent
	{
		public String Content { get; set; }

		public String MediaType { get; set; }
	}
}
