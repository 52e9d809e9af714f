// Stand-in for the GenComm web service: a console program that serves PerformComm (SOAP 1.1,
// document/literal wrapped) over HttpListener for the HandiWine Communications panel.
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace GenCommStub
{
	public class Program
	{
		private const string sServiceNamespace = "http://webcomm.example/xmlwebservices/";
		private const string sSoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		public static int Main(string[] args)
		{
			if (args.Length < 1 || args.Length > 2)
			{
				Console.WriteLine("usage: mono GenComm.exe http://127.0.0.1:8080/gencomm/ [catalogue.xml]");
				return 1;
			}

			// the listener prefix must end with a slash
			string sPrefix = args[0];
			if (!sPrefix.EndsWith("/"))
				sPrefix += "/";

			// the data file defaults to catalogue.xml beside the exe
			string sDataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml");
			if (args.Length > 1)
				sDataFile = Path.GetFullPath(args[1]);

			Catalogue oCatalogue = new Catalogue(sDataFile);

			HttpListener oListener = new HttpListener();
			oListener.Prefixes.Add(sPrefix);
			oListener.Start();
			Console.WriteLine("GenComm stand-in serving PerformComm at " + sPrefix + " with " + sDataFile);

			// one call at a time, so the store needs no locking
			while (true)
			{
				HttpListenerContext oContext = oListener.GetContext();
				try
				{
					HandleRequest(oContext, oCatalogue);
				}
				catch (Exception err)
				{
					Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " error: " + err.Message);
					try
					{
						oContext.Response.Abort();
					}
					catch (Exception)
					{
					}
				}
			}
		} //Main

		private static void HandleRequest(HttpListenerContext oContext, Catalogue oCatalogue)
		{
			HttpListenerResponse oResponse = oContext.Response;

			// only SOAP posts are served
			if (oContext.Request.HttpMethod != "POST")
			{
				WriteText(oResponse, 405, "text/plain", "GenComm stand-in: POST a SOAP 1.1 PerformComm request here.");
				Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + oContext.Request.HttpMethod + " refused");
				return;
			}

			// read the envelope
			XmlDocument oRequest = new XmlDocument();
			XmlElement oCall = null;
			try
			{
				oRequest.Load(oContext.Request.InputStream);
				XmlNamespaceManager oNames = new XmlNamespaceManager(oRequest.NameTable);
				oNames.AddNamespace("soap", sSoapNamespace);
				oNames.AddNamespace("ws", sServiceNamespace);
				oCall = (XmlElement) oRequest.SelectSingleNode("/soap:Envelope/soap:Body/ws:PerformComm", oNames);
			}
			catch (XmlException)
			{
			}
			if (oCall == null)
			{
				WriteText(oResponse, 500, "text/xml; charset=utf-8", Fault("soap:Client", "Expected a SOAP 1.1 PerformComm request."));
				Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " bad request refused");
				return;
			}

			string sUserId = ChildText(oCall, "sUserId");

			// the client's <HandiWine> root is the element inside oData
			XmlElement oData = FirstElement(ChildElement(oCall, "oData"));
			if (oData == null)
				oData = oRequest.CreateElement("HandiWine");

			// do the work; a failure goes back as false with the message in oResult
			bool bResult = true;
			string sResult, sLog;
			try
			{
				sResult = oCatalogue.PerformComm(sUserId, oData, out sLog);
			}
			catch (Exception err)
			{
				bResult = false;
				sResult = "GenComm: " + err.Message;
				sLog = "failed: " + err.Message;
			}
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " PerformComm user=" + sUserId + " " + sLog);

			// answer; oResult carries xsi:type so that it arrives as a string
			string sEnvelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
				+ "<soap:Envelope xmlns:soap=\"" + sSoapNamespace + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
				+ "<soap:Body><PerformCommResponse xmlns=\"" + sServiceNamespace + "\">"
				+ "<PerformCommResult>" + (bResult ? "true" : "false") + "</PerformCommResult>"
				+ "<oResult xsi:type=\"xsd:string\">" + SecurityElement.Escape(sResult) + "</oResult>"
				+ "</PerformCommResponse></soap:Body></soap:Envelope>";
			WriteText(oResponse, 200, "text/xml; charset=utf-8", sEnvelope);
		} //HandleRequest

		private static string Fault(string sCode, string sMessage)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
				+ "<soap:Envelope xmlns:soap=\"" + sSoapNamespace + "\"><soap:Body><soap:Fault>"
				+ "<faultcode>" + sCode + "</faultcode><faultstring>" + SecurityElement.Escape(sMessage) + "</faultstring>"
				+ "</soap:Fault></soap:Body></soap:Envelope>";
		} //Fault

		private static void WriteText(HttpListenerResponse oResponse, int iStatus, string sContentType, string sText)
		{
			byte[] bData = new UTF8Encoding(false).GetBytes(sText);
			oResponse.StatusCode = iStatus;
			// one request per connection, so a client leaves no idle connection behind
			oResponse.KeepAlive = false;
			oResponse.ContentType = sContentType;
			oResponse.ContentLength64 = bData.Length;
			oResponse.OutputStream.Write(bData, 0, bData.Length);
			oResponse.OutputStream.Close();
		} //WriteText

		private static XmlElement ChildElement(XmlElement oParent, string sName)
		{
			if (oParent == null)
				return null;
			foreach (XmlNode oNode in oParent.ChildNodes)
			{
				if (oNode is XmlElement && oNode.LocalName == sName)
					return (XmlElement) oNode;
			}
			return null;
		} //ChildElement

		private static XmlElement FirstElement(XmlElement oParent)
		{
			if (oParent == null)
				return null;
			foreach (XmlNode oNode in oParent.ChildNodes)
			{
				if (oNode is XmlElement)
					return (XmlElement) oNode;
			}
			return null;
		} //FirstElement

		private static string ChildText(XmlElement oParent, string sName)
		{
			XmlElement oChild = ChildElement(oParent, sName);
			if (oChild == null)
				return "";
			return oChild.InnerText;
		} //ChildText
	} //Program
} //namespace GenCommStub
