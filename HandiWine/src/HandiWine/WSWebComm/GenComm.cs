/*
 * SOAP client for the web service operation PerformComm, sent as document/literal wrapped
 * messages. The constructor sets a default endpoint URL that callers can replace through Url
 * before calling. PerformComm calls the operation and waits for the reply. BeginPerformComm and
 * EndPerformComm split the same call into a start and a finish, and EndPerformComm unpacks the
 * reply the same way.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml;

namespace HandiWine.WSWebComm {

    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="GenCommSoap", Namespace="http://webcomm.example/xmlwebservices/")]
    public class GenComm : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public GenComm() {
            this.Url = "http://localhost/wswebcomm/gencomm.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webcomm.example/xmlwebservices/PerformComm", RequestNamespace="http://webcomm.example/xmlwebservices/", ResponseNamespace="http://webcomm.example/xmlwebservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool PerformComm(string sCompanyId, string sCompanyPassword, string sUserId, System.Xml.XmlNode oData, out object oResult) {
            // The four arguments are sent in this order as the request's parameters.
            object[] results = this.Invoke("PerformComm", new object[] {
                        sCompanyId,
                        sCompanyPassword,
                        sUserId,
                        oData});
            // The reply array holds the boolean return value first and the out value second.
            oResult = results[1];
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginPerformComm(string sCompanyId, string sCompanyPassword, string sUserId, System.Xml.XmlNode oData, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PerformComm", new object[] {
                        sCompanyId,
                        sCompanyPassword,
                        sUserId,
                        oData}, callback, asyncState);
        }
        
        public bool EndPerformComm(System.IAsyncResult asyncResult, out object oResult) {
            // Waits for the call started by BeginPerformComm if it has not yet finished.
            object[] results = this.EndInvoke(asyncResult);
            oResult = results[1];
            return ((bool)(results[0]));
        }
    }
}
