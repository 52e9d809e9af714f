using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace ZipControl
{
	/// <summary>
	/// Compresses an element's content for the GenComm exchange: the inner XML is gzipped and
	/// written back as Base64 text. The element's attributes are left as they are.
	/// </summary>
	public class XmlZip
	{
		public static void CompressNode(XmlElement oNode)
		{
			MemoryStream oStream = new MemoryStream();
			GZipStream oZip = new GZipStream(oStream, CompressionMode.Compress);
			byte[] bData = Encoding.UTF8.GetBytes(oNode.InnerXml);
			oZip.Write(bData, 0, bData.Length);
			oZip.Close();
			oNode.InnerText = Convert.ToBase64String(oStream.ToArray());
		}

		public static void UncompressNode(XmlElement oNode)
		{
			GZipStream oZip = new GZipStream(new MemoryStream(Convert.FromBase64String(oNode.InnerText)), CompressionMode.Decompress);
			StreamReader oReader = new StreamReader(oZip, Encoding.UTF8);
			oNode.InnerXml = oReader.ReadToEnd();
			oReader.Close();
		}
	}
}
