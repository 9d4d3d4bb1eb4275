// SOAP clients of the city's (Abaco) six NFS-e services, as wsdl.exe writes them: SOAP 1.1,
// document/literal, wrapped; the plug-in sets Url before each call.
namespace proxy_abaco
{

    [System.Web.Services.WebServiceBindingAttribute(Name="RecepcionarLoteRPSSoapBinding", Namespace="http://www.e-nfs.com.br")]
    public partial class RecepcionarLoteRPS : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// The action string is sent verbatim as the SOAPAction header. A call travels as a
        /// RecepcionarLoteRPS.Execute element holding Nfsecabecmsg and Nfsedadosmsg, both plain
        /// strings, so any XML passed in goes as escaped text rather than nested elements; the text
        /// of the reply's Outputxml child is what comes back.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.e-nfs.com.braction/ARECEPCIONARLOTERPS.Execute", RequestElementName="RecepcionarLoteRPS.Execute", RequestNamespace="http://www.e-nfs.com.br", ResponseElementName="RecepcionarLoteRPS.ExecuteResponse", ResponseNamespace="http://www.e-nfs.com.br", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Outputxml")]
        public string Execute(string Nfsecabecmsg, string Nfsedadosmsg) {
            // Invoke finds this method's SOAP settings by the name Execute, posts to Url and waits
            // for the reply; a SOAP fault surfaces as SoapException and a transport failure as
            // WebException, neither caught here.
            object[] results = this.Invoke("Execute", new object[] {
                        Nfsecabecmsg,
                        Nfsedadosmsg});
            // results[0] is the return value, the text of Outputxml; the city's reply is still a
            // string that the caller must parse.
            return ((string)(results[0]));
        }
    }

    [System.Web.Services.WebServiceBindingAttribute(Name="ConsultarSituacaoLoteRpsSoapBinding", Namespace="http://www.e-nfs.com.br")]
    public partial class ConsultarSituacaoLoteRps : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Same two-string envelope as the other services; only the action and the element names
        /// differ, and they must keep the service's exact spelling, case included.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.e-nfs.com.braction/ACONSULTARSITUACAOLOTERPS.Execute", RequestElementName="ConsultarSituacaoLoteRps.Execute", RequestNamespace="http://www.e-nfs.com.br", ResponseElementName="ConsultarSituacaoLoteRps.ExecuteResponse", ResponseNamespace="http://www.e-nfs.com.br", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Outputxml")]
        public string Execute(string Nfsecabecmsg, string Nfsedadosmsg) {
            object[] results = this.Invoke("Execute", new object[] {
                        Nfsecabecmsg,
                        Nfsedadosmsg});
            return ((string)(results[0]));
        }
    }

    [System.Web.Services.WebServiceBindingAttribute(Name="ConsultarLoteRpsSoapBinding", Namespace="http://www.e-nfs.com.br")]
    public partial class ConsultarLoteRps : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Each class's action and element names are fixed by its attribute, so calling the wrong
        /// class sends the wrong operation whatever Url holds.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.e-nfs.com.braction/ACONSULTARLOTERPS.Execute", RequestElementName="ConsultarLoteRps.Execute", RequestNamespace="http://www.e-nfs.com.br", ResponseElementName="ConsultarLoteRps.ExecuteResponse", ResponseNamespace="http://www.e-nfs.com.br", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Outputxml")]
        public string Execute(string Nfsecabecmsg, string Nfsedadosmsg) {
            object[] results = this.Invoke("Execute", new object[] {
                        Nfsecabecmsg,
                        Nfsedadosmsg});
            return ((string)(results[0]));
        }
    }

    [System.Web.Services.WebServiceBindingAttribute(Name="ConsultarNfsePorRpsSoapBinding", Namespace="http://www.e-nfs.com.br")]
    public partial class ConsultarNfsePorRps : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Each client is its own SoapHttpClientProtocol instance with its own Url, timeout and
        /// credentials; setting them on one leaves the others unchanged.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.e-nfs.com.braction/ACONSULTARNFSEPORRPS.Execute", RequestElementName="ConsultarNfsePorRps.Execute", RequestNamespace="http://www.e-nfs.com.br", ResponseElementName="ConsultarNfsePorRps.ExecuteResponse", ResponseNamespace="http://www.e-nfs.com.br", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Outputxml")]
        public string Execute(string Nfsecabecmsg, string Nfsedadosmsg) {
            object[] results = this.Invoke("Execute", new object[] {
                        Nfsecabecmsg,
                        Nfsedadosmsg});
            return ((string)(results[0]));
        }
    }

    [System.Web.Services.WebServiceBindingAttribute(Name="ConsultarNfseSoapBinding", Namespace="http://www.e-nfs.com.br")]
    public partial class ConsultarNfse : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Like the others, it returns the reply text unchanged; nothing here checks that Outputxml
        /// holds a ConsultarNfseResposta.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.e-nfs.com.braction/ACONSULTARNFSE.Execute", RequestElementName="ConsultarNfse.Execute", RequestNamespace="http://www.e-nfs.com.br", ResponseElementName="ConsultarNfse.ExecuteResponse", ResponseNamespace="http://www.e-nfs.com.br", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Outputxml")]
        public string Execute(string Nfsecabecmsg, string Nfsedadosmsg) {
            object[] results = this.Invoke("Execute", new object[] {
                        Nfsecabecmsg,
                        Nfsedadosmsg});
            return ((string)(results[0]));
        }
    }

    [System.Web.Services.WebServiceBindingAttribute(Name="CancelarNfseSoapBinding", Namespace="http://www.e-nfs.com.br")]
    public partial class CancelarNfse : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Cancellation uses the same shape: header and data strings in, the Outputxml string out,
        /// under its own action.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.e-nfs.com.braction/ACANCELARNFSE.Execute", RequestElementName="CancelarNfse.Execute", RequestNamespace="http://www.e-nfs.com.br", ResponseElementName="CancelarNfse.ExecuteResponse", ResponseNamespace="http://www.e-nfs.com.br", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Outputxml")]
        public string Execute(string Nfsecabecmsg, string Nfsedadosmsg) {
            // No retry happens here; an exception from Invoke reaches the caller directly.
            object[] results = this.Invoke("Execute", new object[] {
                        Nfsecabecmsg,
                        Nfsedadosmsg});
            return ((string)(results[0]));
        }
    }
}
