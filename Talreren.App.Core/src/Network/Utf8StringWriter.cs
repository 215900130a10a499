/*
 * Reports UTF-8 as its Encoding, so an XmlSerializer writing into it declares encoding="utf-8" in
 * the XML header instead of utf-16.
 */
using Talreren.App.Core.Caching;
using Talreren.App.Core.Logging;
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.WsModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Talreren.App.Core.Network
{
    internal class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
