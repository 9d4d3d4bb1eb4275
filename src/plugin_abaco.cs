/*
 * Converts the integrator's common NFS-e requests into this service's own request types, sends
 * them through SOAP proxy classes and turns each reply back into an XML string in the common reply
 * layout. Each public Beltaro operation follows the same path. It reads the TLS option, converts
 * the request, serializes it with XmlSerializer, signs it when sending a lot or a cancellation,
 * validates it against nfse_abaco.xsd and calls the proxy at the base URL plus a fixed path. It
 * then reads the reply by element name. The fields gsXmlPrefeitura and gsNumeroNota carry the raw
 * reply and a note number to a final step that saves the reply XML. The synchronous send chains a
 * lot send, repeated situation queries and a full lot query.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using nfse_abaco;
using proxy_abaco;
using nfsetipos;

using Funcoes;

using EnviarLoteRpsEnvio = nfse_abaco.EnviarLoteRpsEnvio;
using tcLoteRps = nfse_abaco.tcLoteRps;
using tcRps = nfse_abaco.tcRps;
using tcInfRps = nfse_abaco.tcInfRps;
using tcIdentificacaoRps = nfse_abaco.tcIdentificacaoRps;
using tcDadosServico = nfse_abaco.tcDadosServico;
using tcValores = nfse_abaco.tcValores;
using tcIdentificacaoPrestador = nfse_abaco.tcIdentificacaoPrestador;
using tcDadosTomador = nfse_abaco.tcDadosTomador;
using tcIdentificacaoTomador = nfse_abaco.tcIdentificacaoTomador;
using tcCpfCnpj = nfse_abaco.tcCpfCnpj;
using tcEndereco = nfse_abaco.tcEndereco;
using tcContato = nfse_abaco.tcContato;

namespace plugins
{
    /// <summary>
    /// Each operation writes its result into the caller's ref string instead of returning it.
    /// Errors from parsing the reply are mostly turned into E99 messages inside that string rather
    /// than thrown. The two string fields are instance state shared by every operation on the same
    /// object.
    /// </summary>
    public class plugin_abaco : nfsecomum.IPluginSolucao
    {

        /// <summary>
        /// Versao hands this value back, so callers see "13" rather than the longer text in VERSAO.
        /// </summary>
        private const string VERSAONOVA = "13";
        /// <summary>
        /// Only written to the log when each operation starts; it is never sent to the service.
        /// </summary>
        private const string VERSAO = "v13 28/02/2025";

        /// <summary>
        /// Passed as the first argument of every proxy Execute call, with the serialized request
        /// body as the second, so all operations send the same header.
        /// </summary>
        private const string CABECALHO = "<cabecalho versao=\"201001\"><versaoDados>V2010</versaoDados></cabecalho>";

        /// <summary>
        /// Raw reply text kept when a query or cancellation succeeds. A nonempty value makes the
        /// end of that operation look up the first Numero in it and save the XML. Each query and
        /// cancel operation clears it first, so a value never leaks from one call into the next.
        /// </summary>
        private string gsXmlPrefeitura = "";
        /// <summary>
        /// Note number used as the file key when the reply XML is saved. It is set from the first
        /// Numero of the saved reply, by the cancel operation from the request's number, or as a
        /// side effect of ConverteNfse, ConverteCancelarNfseResposta and MontaRetCancelamento.
        /// </summary>
        private string gsNumeroNota = "";

        /// <summary>
        /// Returns the plugin's version through the ref parameter; the incoming value is ignored.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Gives fixed production and test base URLs. Every operation appends its own path to
        /// whichever base the caller passes in, for example "/arecepcionarloterps" for sending a
        /// lot.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "http://www.e-nfs.com.br/MUNICIPIO/servlet";
            homologacao = "http://www.e-nfs.com.br/MUNICIPIO_homologa/servlet";
        }

        /// <summary>
        /// Sends one lot of RPS and writes into resposta either a success reply with NumeroLote,
        /// DataRecebimento and Protocolo, or a list of return messages. The request is converted,
        /// serialized, signed when a certificate is given, validated and sent. Only the reply
        /// handling is inside a try, so a failure in conversion, validation or the web call throws
        /// to the caller.
        /// </summary>
        public void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("BeltaroEnviarLoteRps " + VERSAO);
            // The TLS option is looked up in the configurator under the lot's CpfCnpj value; only
            // the text "sim", in any case, switches TLS 1.2 on further down.
            String strUsaProtocoloSegurancaTls = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "UsaProtocoloTLS");

            nfse_abaco.EnviarLoteRpsEnvio nfseEnvio = ConverteEnviarLoteRpsEnvio(envio.EnviarLoteRpsEnvio, envio);
            // The 512000 is only the starting capacity; MemoryStream grows if the serialized lot
            // is larger, and the byte array below is sized from the real Length.
            Stream streamEnvio = new MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(nfse_abaco.EnviarLoteRpsEnvio));
            serializer.Serialize(streamEnvio, nfseEnvio);
            // Serialize leaves the position at the end of the stream, so it must be rewound before
            // the bytes are read back, or Read would copy nothing.
            streamEnvio.Seek(0, SeekOrigin.Begin);
            byte[] bEnvio = new byte[streamEnvio.Length];
            streamEnvio.Read(bEnvio, 0, (Int32)streamEnvio.Length);
            string sEnvio = Encoding.UTF8.GetString(bEnvio);
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + sEnvio);

            XmlDocument xmlEnvio = new XmlDocument();

            // The request is loaded into a DOM because the signer works on an XmlDocument passed
            // by ref and adds its signature elements to it.
            xmlEnvio.LoadXml(sEnvio);
            // Without a certificate the lot is sent unsigned. With one, each InfRps is signed
            // first and LoteRps second, so the RPS signatures are already in the document when the
            // lot element is signed.
            if (certificado != null)
            {

                nfsecomum.AssinadorXml.AssinaXML(certificado, "InfRps", "id", null, ref xmlEnvio);
                nfsecomum.AssinadorXml.AssinaXML(certificado, "LoteRps", "id", null, ref xmlEnvio);

                nfsecomum.Log.WriteLine("ENVIO assinado\r\n" + xmlEnvio.OuterXml);
            }
            // The text to send is taken again from the DOM so it carries any signatures just
            // added; sending the earlier string would drop them.
            sEnvio = xmlEnvio.OuterXml;

            // Validation runs on the final document, after signing, so the schema check sees
            // exactly what is sent.
            nfsecomum.ValidadorXml.ValidaXML("", "nfse_abaco.xsd", xmlEnvio);

            // ServicePointManager settings are static and apply to every HTTP call in the process.
            // A TLS 1.2 setting made here for one provider stays in force for later calls made for
            // other providers.
            System.Net.ServicePointManager.Expect100Continue = false;

            if (strUsaProtocoloSegurancaTls.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // TLS 1.2 (versao mais segura)
            }

            proxy_abaco.RecepcionarLoteRPS oProxy = new proxy_abaco.RecepcionarLoteRPS();
            // The proxy's address is the base URL plus the fixed receive path; the caller's URL
            // must not end with a slash, or the path gets a double slash.
            oProxy.Url = url + "/arecepcionarloterps";

            // A client certificate is attached only for addresses starting with "https"; for plain
            // http the certificate is used only for signing.
            if (url.StartsWith("https"))
                oProxy.ClientCertificates.Add(certificado);

            string respPref = oProxy.Execute(CABECALHO, sEnvio);

            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + respPref); 

            XmlDocument xmlDoc = new XmlDocument();

            XmlNodeList itemProtocolo = null;
            XmlNodeList listNumeroLote = null;
            XmlNodeList listDataRecebimento = null;

            XmlNodeList listMsgRetorno = null;
            XmlNodeList listCorrecao = null;

            try
            {
                // A reply that is not well-formed XML throws here and ends in the catch below,
                // which reports E99 with the parser's message.
                xmlDoc.LoadXml(respPref);
                // The "*" namespace argument matches the local name in any namespace, so these
                // lookups work whether or not the reply uses a prefix or default namespace.
                itemProtocolo = xmlDoc.GetElementsByTagName("Protocolo", "*");
                listNumeroLote = xmlDoc.GetElementsByTagName("NumeroLote", "*");
                listDataRecebimento = xmlDoc.GetElementsByTagName("DataRecebimento", "*");
                listMsgRetorno = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");

                listCorrecao = xmlDoc.GetElementsByTagName("Correcao", "*");

                // The presence of at least one Protocolo alone marks success. The first
                // NumeroLote, DataRecebimento and Protocolo are copied into the reply unescaped. A
                // missing NumeroLote or DataRecebimento makes the list indexer return null, which
                // throws and ends as E99. When the reply has neither Protocolo nor
                // MensagemRetorno, no branch runs and resposta keeps the value the caller passed
                // in.
                if (itemProtocolo != null && itemProtocolo.Count > 0) // Resposta com sucesso
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + listNumeroLote[0].InnerText + "</NumeroLote><DataRecebimento>" + listDataRecebimento[0].InnerText + "</DataRecebimento><Protocolo>" + itemProtocolo[0].InnerText + "</Protocolo></EnviarLoteRpsResposta>";
                    // The folder is resolved against the process's working directory, the same
                    // base CaminhoArquivoLote uses.
                    if (!Directory.Exists("lotes"))
                        Directory.CreateDirectory("lotes");

                    // The file is named CNPJ plus "." plus the protocol, so sending again and
                    // getting the same protocol overwrites the earlier file.
                    string protocolo = itemProtocolo[0].InnerText; //sobrescreve
                    // Only the first RPS of the lot is recorded, as three lines holding its
                    // number, series and type, even when the lot holds several RPS.
                    StreamWriter streamWriter = new StreamWriter(CaminhoArquivoLote(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + protocolo));
                    streamWriter.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero);
                    streamWriter.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
                    streamWriter.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo);
                    streamWriter.Close();
                    nfsecomum.Log.WriteLine("Arquivo Identificação gravado no diretorio: lotes:\\" + envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + protocolo );
                }
                else if (listMsgRetorno != null && listMsgRetorno.Count > 0 ) 
                {
                    // Error path: respPref is reused as the buffer for the rebuilt messages. Each
                    // MensagemRetorno is read by child position, first as Codigo and second as
                    // Mensagem, with the third as Correcao below.
                    respPref = "";
                    foreach (XmlNode chield in listMsgRetorno)
                    { 

                        // A MensagemRetorno with fewer than two children makes Item return null
                        // here, which throws and ends in the outer catch as E99.
                        // SecurityElement.Escape replaces the five XML special characters, so
                        // reply text cannot break the built XML.
                        respPref += "<MensagemRetorno><Codigo>" + System.Security.SecurityElement.Escape(chield.ChildNodes.Item(0).InnerText) + "</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(chield.ChildNodes.Item(1).InnerText) + "</Mensagem>";

                        // This tests the first Correcao in the whole document, not the one inside
                        // this message. If that first one is present, every message reads its own
                        // third child, or gets the default text when it has none.
                        if(listCorrecao == null || listCorrecao.Count == 0 || listCorrecao[0].InnerText == "" || chield.ChildNodes.Item(2) == null)
                        {
                            // Default text used when no correction is available for this message,
                            // per the condition described above.
                            respPref = respPref + "<Correcao>Verificar log no integrador para identificar o erro.</Correcao>" + "</MensagemRetorno>";
                        }
                        else{
                            respPref = respPref + "<Correcao>" + System.Security.SecurityElement.Escape(chield.ChildNodes.Item(2).InnerText) + "</Correcao>" + "</MensagemRetorno>";
                        }

                        
                    }
                    try{
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + respPref + "</ListaMensagemRetorno></EnviarLoteRpsResposta>";
              
                    } catch {
                        // The fallback parses the accumulated message text with the service's
                        // EnviarLoteRpsResposta type, converts it with
                        // ConverteEnviarLoteRpsResposta and serializes the common type into
                        // resposta. A new stream is made because the earlier one still holds the
                        // request.
                        streamEnvio = new MemoryStream(512000);
                        bEnvio = Encoding.UTF8.GetBytes(respPref);
                        streamEnvio.Write(bEnvio, 0, bEnvio.Length);
                        streamEnvio.Seek(0, SeekOrigin.Begin);

                        System.Xml.Serialization.XmlSerializer serializeRet = new System.Xml.Serialization.XmlSerializer(typeof(nfse_abaco.EnviarLoteRpsResposta));
                        nfse_abaco.EnviarLoteRpsResposta respostaPrefeitura = (nfse_abaco.EnviarLoteRpsResposta)serializeRet.Deserialize(streamEnvio);

                        nfsetipos.EnviarLoteRpsResposta retornoConv = ConverteEnviarLoteRpsResposta(respostaPrefeitura);

                        streamEnvio = new MemoryStream(512000);
                        serializer = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.EnviarLoteRpsResposta));
                        serializer.Serialize(streamEnvio, retornoConv);
                        streamEnvio.Seek(0, SeekOrigin.Begin);
                        bEnvio = new byte[streamEnvio.Length];
                        streamEnvio.Read(bEnvio, 0, (Int32)streamEnvio.Length);
                        resposta = Encoding.UTF8.GetString(bEnvio);
                    }
                }
            }
            catch(Exception e)
            {
                // Reached on reply parse errors, on missing reply elements in the success branch,
                // and on failures writing the lot file, including a rejected file name from
                // CaminhoArquivoLote.
                nfsecomum.Log.WriteLine("Nota com erro 2: catch: " + e.Message);
                
                // The exception message goes into Correcao, escaped, while Mensagem points to the
                // log; this reply has no XML declaration, unlike the success and message replies.
                resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Verficiar Log do integrador para identificar erro</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(e.Message) + "</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Builds the full path of a lot file inside the "lotes" folder and throws
        /// InvalidOperationException when the name would resolve anywhere else. For example,
        /// "123.456" becomes the working directory's lotes folder plus "123.456", while "..\\x"
        /// resolves outside and is rejected.
        /// </summary>
        private static string CaminhoArquivoLote(string nomeArquivo)
        {
            // The base always ends with exactly one separator, so the prefix test below cannot be
            // passed by a sibling folder such as "lotes2".
            string pastaBase = Path.GetFullPath("lotes").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string caminho = Path.GetFullPath(Path.Combine(pastaBase, nomeArquivo));
            // The comparison ignores case, matching how Windows paths compare; both sides are
            // already full paths, so "." and ".." segments are resolved before the test.
            if (!caminho.StartsWith(pastaBase, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Nome de arquivo de lote inválido: " + nomeArquivo);
            return caminho;
        }

        /// <summary>
        /// Sends the lot, then, if a protocol came back, polls the lot situation up to tentativas
        /// times, intervalo seconds apart, and finally fetches the full lot result. The whole call
        /// blocks the thread for as long as the polling lasts.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            nfsecomum.Log.WriteLine("BeltaroEnviarLoteRpsSincrono " + VERSAO);
            BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
            // Without a protocol the send reply is returned as the query reply; Replace renames
            // both the opening and closing root tags, since it replaces every occurrence.
            if (!resposta.Contains("<Protocolo>"))
                resposta = resposta.Replace("EnviarLoteRpsResposta", "ConsultarLoteRpsResposta");
            else
            {
                // 11 is the length of "<Protocolo>". The protocol is the text between the first
                // opening tag and the first closing tag, so "<Protocolo>ABC</Protocolo>" gives
                // "ABC".
                int h1 = (resposta.IndexOf("<Protocolo>") + 11);
                int h2 = resposta.IndexOf("</Protocolo>");
                String prot = resposta.Substring(h1, h2 - h1);
                // The lot query is built from the same provider CNPJ, CPF/CNPJ kind and municipal
                // registration used for sending, plus the protocol just received.
                nfsetipos.BeltaroConsultarLoteRpsEnvio envioConsulta = new nfsetipos.BeltaroConsultarLoteRpsEnvio();
                envioConsulta.ConsultarLoteRpsEnvio = new nfsetipos.ConsultarLoteRpsEnvio();
                envioConsulta.ConsultarLoteRpsEnvio.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                envioConsulta.ConsultarLoteRpsEnvio.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                envioConsulta.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
                envioConsulta.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName;
                envioConsulta.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal = envio.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
                envioConsulta.ConsultarLoteRpsEnvio.Protocolo = prot;
                // Starts at "1" so that with tentativas 0 the loop never runs and the method
                // returns the not-yet-processed message without querying.
                String sit = "1";
                // Each attempt overwrites resposta with the raw situation reply. The loop stops
                // early on situation 3 or 4. With tentativas 3 and intervalo 5 and no final
                // situation, three queries run and the thread sleeps 5 seconds after each, 15
                // seconds in all, including after the last one.
                for (int i = 0; i < tentativas; i++)
                {
                    ConsultarSituacaoLoteRps(envioConsulta, url, certificado, ref resposta);
                    // 10 is the length of "<Situacao>". If the reply has no Situacao, IndexOf
                    // gives -1, h1 becomes 9, h2 falls before it and the situation is read as "".
                    h1 = (resposta.IndexOf("<Situacao>") + 10);
                    h2 = resposta.IndexOf("</Situacao>");
                    sit = h2 < h1 ? "" : resposta.Substring(h1, h2 - h1);
                    nfsecomum.Log.WriteLine("Situacao: " + sit);
                    if (sit.Equals("3") || sit.Equals("4"))
                        break;
                    System.Threading.Thread.Sleep(intervalo * 1000);
                }
                // Only situations "1" and "2" produce the not-processed message. "3", "4", an
                // empty value from a reply without Situacao, or any other text all go on to the
                // full lot query.
                if ((sit.Equals("1") || sit.Equals("2")))
                    resposta = "<ConsultarLoteRpsResposta><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>O lote ainda não foi processado</Mensagem><Correcao>Consulte o lote novamente mais tarde</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                else
                BeltaroConsultarLoteRps(envioConsulta, url, certificado, ref resposta);
            }
        }

        /// <summary>
        /// Queries a lot by protocol and writes into resposta a Situacao 4 reply with the first
        /// note, a Situacao 3 reply with messages, or, when neither is found, leaves resposta as it
        /// stood. There is no try here, so a reply that does not parse, or a note without a second
        /// Numero, throws to the caller.
        /// </summary>
        public void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("BeltaroConsultarLoteRps " + VERSAO);
            // Both fields are cleared so the save step at the end sees only what this call found.
            gsXmlPrefeitura = "";
            gsNumeroNota = "";
            String strUsaProtocoloSegurancaTls = FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "UsaProtocoloTLS");

            // The request is not signed, only serialized and validated before sending.
            nfse_abaco.ConsultarLoteRpsEnvio nfseEnvio = ConverteConsultarLoteRpsEnvio(envio.ConsultarLoteRpsEnvio);
            Stream streamEnvio = new MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(nfse_abaco.ConsultarLoteRpsEnvio));
            serializer.Serialize(streamEnvio, nfseEnvio);
            streamEnvio.Seek(0, SeekOrigin.Begin);
            byte[] bEnvio = new byte[streamEnvio.Length];
            streamEnvio.Read(bEnvio, 0, (Int32)streamEnvio.Length);
            string sEnvio = Encoding.UTF8.GetString(bEnvio);
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + sEnvio);

            XmlDocument xmlEnvio = new XmlDocument();
            xmlEnvio.LoadXml(sEnvio);
            nfsecomum.ValidadorXml.ValidaXML("", "nfse_abaco.xsd", xmlEnvio);

            System.Net.ServicePointManager.Expect100Continue = false;

            if (strUsaProtocoloSegurancaTls.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // TLS 1.2 (versao mais segura)
            }
            proxy_abaco.ConsultarLoteRps oProxy = new proxy_abaco.ConsultarLoteRps();
            oProxy.Url = url + "/aconsultarloterps";
            if (url.StartsWith("https"))
                oProxy.ClientCertificates.Add(certificado);
            string respPref = oProxy.Execute(CABECALHO, sEnvio);
            // Empty self-closing Complemento, Cpf and Cnpj elements are stripped from the reply
            // text before parsing and before it may be saved.
            respPref = respPref.Replace("<Complemento/>", "").Replace("<Cpf/>", "").Replace("<Cnpj/>", "");
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + respPref);

            // An E403 code makes the method ask for the lot situation instead. resposta then holds
            // the raw situation reply, and a renamed copy of it, with ConsultarSituacaoLoteRps
            // turned into ConsultarLoteRps, replaces the text parsed below.
            if (respPref.Contains("<Codigo>E403</Codigo>"))
            {
                nfsetipos.BeltaroConsultarLoteRpsEnvio envioConsulta = new nfsetipos.BeltaroConsultarLoteRpsEnvio();
                envioConsulta.ConsultarLoteRpsEnvio = new nfsetipos.ConsultarLoteRpsEnvio();
                envioConsulta.ConsultarLoteRpsEnvio.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                envioConsulta.ConsultarLoteRpsEnvio.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                envioConsulta.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
                envioConsulta.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName;
                envioConsulta.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal = envio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
                envioConsulta.ConsultarLoteRpsEnvio.Protocolo = envio.ConsultarLoteRpsEnvio.Protocolo;
                ConsultarSituacaoLoteRps(envioConsulta, url, certificado, ref resposta);
                respPref = resposta.Replace("ConsultarSituacaoLoteRps", "ConsultarLoteRps");
            }
            // The request DOM is reused; LoadXml discards its old content and loads the reply.
            xmlEnvio.LoadXml(respPref);
            // These lookups match the element's full name, unlike the "*" lookups in the other
            // methods, so they miss an element written with a namespace prefix.
            XmlNodeList listIdentificacaoRps = xmlEnvio.GetElementsByTagName("IdentificacaoRps");
            XmlNodeList listNumeroNfse = xmlEnvio.GetElementsByTagName("Numero");
            XmlNodeList listDataEmissao = xmlEnvio.GetElementsByTagName("DataEmissao");
            XmlNodeList listCodigoVerificacao = xmlEnvio.GetElementsByTagName("CodigoVerificacao");
            XmlNodeList listMsgRetorno = xmlEnvio.GetElementsByTagName("MensagemRetorno");
            // Success needs at least one Numero and one IdentificacaoRps. The first Numero in
            // document order becomes the note number and the second the RPS number; Serie and Tipo
            // are fixed at 1, Status at 0, and DataEmissao is reused as Competencia. Values are
            // inserted unescaped.
            if (listNumeroNfse != null && listNumeroNfse.Count > 0 && listIdentificacaoRps.Count > 0) // Resposta com sucesso
            {
                //Gravar a nota na prefeitura em um diretorio para depois gravar o arquivo assinado: lista nota
                gsXmlPrefeitura = respPref;
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"nfse.xsd\"><Situacao>4</Situacao><ListaNfse>\n<CompNfse><Nfse><InfNfse><Numero>" + listNumeroNfse[0].InnerText + "</Numero><CodigoVerificacao>" + listCodigoVerificacao[0].InnerText + "</CodigoVerificacao><DataEmissao>" + listDataEmissao[0].InnerText + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + listNumeroNfse[1].InnerText + "</Numero><Serie>1</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + listDataEmissao[0].InnerText + "</DataEmissao> <Status>0</Status></Rps><Competencia>" + listDataEmissao[0].InnerText + "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
            }
            else
            {
                nfsecomum.Log.WriteLine("RESP: " + respPref);
                // If the reply has neither a note nor messages, resposta is not rebuilt. After the
                // E403 path it then still holds the raw situation reply.
                if (listMsgRetorno != null && listMsgRetorno.Count > 0) // Resposta com erro
                {
                    respPref = "";
                    ConverteListaMensagemRetorno(listMsgRetorno, out respPref);
                    // The error answer reports Situacao 3, processed with error.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno>" + respPref + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
            }


            // gsXmlPrefeitura and gsNumeroNota are cleared at the start of each call, so only this
            // call's reply and number are saved.
            if (!string.IsNullOrEmpty(gsXmlPrefeitura))
            {
                XmlDocument xmlDocPref = new XmlDocument();
                xmlDocPref.LoadXml(gsXmlPrefeitura);
                // In this method gsNumeroNota is still empty here, so the number always comes from
                // the first Numero in the saved reply, found in any namespace.
                XmlNodeList nodeNumeroNota = xmlDocPref.GetElementsByTagName("Numero", "*");

                if (string.IsNullOrEmpty(gsNumeroNota))
                    gsNumeroNota = nodeNumeroNota[0].InnerText;
            }

            // The save is keyed by the provider CNPJ from the request and the note number, and
            // receives the reply text after the empty-element stripping above.
            if (!string.IsNullOrEmpty(gsNumeroNota))
            {
                nfsecomum.Log.WriteLine("gravaXmlPrefeitura consultaLote: true");
                nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
                nfsecomum.Log.WriteLine("XML gravado no diretorio: DirXmlPrefeituraConsulta");
            }

        }

        /// <summary>
        /// Looks up the note issued for one RPS, identified by number, series and type. It writes a
        /// reply with the note or with messages, and saves the reply XML on success. Reply parsing
        /// and building are inside a try whose catch returns at once, so a failed parse never
        /// reaches the save step.
        /// </summary>
        public void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("BeltaroConsultarNfseRps " + VERSAO);
            gsXmlPrefeitura = "";
            gsNumeroNota = "";
            String strUsaProtocoloSegurancaTls = FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "UsaProtocoloTLS");
            nfse_abaco.ConsultarNfseRpsEnvio nfseEnvio = ConverteConsultarNfseRpsEnvio(envio.ConsultarNfseRpsEnvio);
            Stream streamEnvio = new MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(nfse_abaco.ConsultarNfseRpsEnvio));
            serializer.Serialize(streamEnvio, nfseEnvio);
            streamEnvio.Seek(0, SeekOrigin.Begin);
            byte[] bEnvio = new byte[streamEnvio.Length];
            streamEnvio.Read(bEnvio, 0, (Int32)streamEnvio.Length);
            string sEnvio = Encoding.UTF8.GetString(bEnvio);
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + sEnvio);

            XmlDocument xmlEnvio = new XmlDocument();
            xmlEnvio.LoadXml(sEnvio);
            nfsecomum.ValidadorXml.ValidaXML("", "nfse_abaco.xsd", xmlEnvio);

            System.Net.ServicePointManager.Expect100Continue = false;

            if (strUsaProtocoloSegurancaTls.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // TLS 1.2 (versao mais segura)
            }

            proxy_abaco.ConsultarNfsePorRps oProxy = new proxy_abaco.ConsultarNfsePorRps();
            oProxy.Url = url + "/aconsultarnfseporrps";
            if (url.StartsWith("https"))
                oProxy.ClientCertificates.Add(certificado);
            string respPref = oProxy.Execute(CABECALHO, sEnvio);
            // The reply's default namespace declaration is stripped as text, so its elements end
            // up in no namespace before parsing and saving.
            respPref = respPref.Replace(" xmlns=\"http://www.e-nfs.com.br\"", "");
            respPref = respPref.Replace("<Complemento/>", "").Replace("<Cpf/>", "").Replace("<Cnpj/>", "");
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + respPref);

            try
            {
                xmlEnvio.LoadXml(respPref);
                XmlNodeList listDataEmissao = xmlEnvio.GetElementsByTagName("DataEmissao", "*");
                XmlNodeList listNumeroNfse = xmlEnvio.GetElementsByTagName("Numero", "*");
                XmlNodeList listCodigoVerificacao = xmlEnvio.GetElementsByTagName("CodigoVerificacao", "*");
                XmlNodeList listMsgRetorno = xmlEnvio.GetElementsByTagName("MensagemRetorno", "*");

                // Any Numero counts as success. As the existing note says, the first Numero is the
                // note and the second the RPS. A reply with only one Numero makes the second index
                // return null, which throws and ends in the catch as E99. Status is 1 here, unlike
                // the 0 used by the lot query.
                if (listNumeroNfse != null && listNumeroNfse.Count > 0) // Resposta com sucesso
                {
                    //Numero da Nota está sendo retornado por dois atributos. Atuamente estamos trabalhando com o Numero = 1 e NumeroRps =2
                    gsXmlPrefeitura = respPref;
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse><Numero>" + listNumeroNfse[0].InnerText + "</Numero><CodigoVerificacao>" + listCodigoVerificacao[0].InnerText + "</CodigoVerificacao><DataEmissao>" + listDataEmissao[0].InnerText +
                        "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + listNumeroNfse[1].InnerText + "</Numero><Serie>1</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + listDataEmissao[0].InnerText + "</DataEmissao><Status>1</Status></Rps><Competencia>" + listDataEmissao[0].InnerText +
                        "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";
                }
                else
                {
                    nfsecomum.Log.WriteLine("RESP: " + respPref);
                    // With neither Numero nor messages, resposta is left as the caller passed it.
                    if (listMsgRetorno != null && listMsgRetorno.Count > 0) // Resposta com erro
                    {
                        respPref = "";
                        ConverteListaMensagemRetorno(listMsgRetorno, out respPref);
                        resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + respPref + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                    }
                }
                
            }
            catch (Exception e) {

                nfsecomum.Log.WriteLine("Nota com erro 2: catch " + e.Message);
                // Unlike the other error replies, the message carries the full exception text,
                // stack trace included, escaped. The return skips saving the XML.
                resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_abaco: " + System.Security.SecurityElement.Escape(e.ToString()) + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                return;
            }

            // The number for the saved file is the first Numero of the stored reply, the same
            // element used as the note number above.
            if (!string.IsNullOrEmpty(gsXmlPrefeitura))
            {
                XmlDocument xmlDocPref = new XmlDocument();
                xmlDocPref.LoadXml(gsXmlPrefeitura);
                XmlNodeList nodeNumeroNota = xmlDocPref.GetElementsByTagName("Numero", "*");

                if (string.IsNullOrEmpty(gsNumeroNota))
                    gsNumeroNota = nodeNumeroNota[0].InnerText;
            }

            if (!string.IsNullOrEmpty(gsNumeroNota)) {

                nfsecomum.Log.WriteLine("gravaXmlPrefeitura consultaRPS: true");
                nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
                nfsecomum.Log.WriteLine("XML gravado no diretorio: DirXmlPrefeituraConsulta");
            }

        }

        /// <summary>
        /// Queries a note by number, using only the range's starting number, and answers in the
        /// ConsultarNfseFaixaResposta layout. The success and save steps mirror the RPS query. The
        /// error branch here reads message children by name instead of by position.
        /// </summary>
        public void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("BeltaroConsultarNfse " + VERSAO);
            gsXmlPrefeitura = "";
            gsNumeroNota = "";
            String strUsaProtocoloSegurancaTls = FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "UsaProtocoloTLS");
            // The conversion sends only NumeroNfseInicial; any end of the range in the request is
            // not passed on.
            nfse_abaco.ConsultarNfseEnvio nfseEnvio = ConverteConsultarNfseEnvio(envio.ConsultarNfseFaixaEnvio);
            Stream streamEnvio = new MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(nfse_abaco.ConsultarNfseEnvio));
            serializer.Serialize(streamEnvio, nfseEnvio);
            streamEnvio.Seek(0, SeekOrigin.Begin);
            byte[] bEnvio = new byte[streamEnvio.Length];
            streamEnvio.Read(bEnvio, 0, (Int32)streamEnvio.Length);
            string sEnvio = Encoding.UTF8.GetString(bEnvio);
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + sEnvio);

            XmlDocument xmlEnvio = new XmlDocument();
            xmlEnvio.LoadXml(sEnvio);
            nfsecomum.ValidadorXml.ValidaXML("", "nfse_abaco.xsd", xmlEnvio);

            System.Net.ServicePointManager.Expect100Continue = false;

            if (strUsaProtocoloSegurancaTls.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // TLS 1.2 (versao mais segura)
            }

            proxy_abaco.ConsultarNfse oProxy = new proxy_abaco.ConsultarNfse();
            oProxy.Url = url + "/aconsultarnfse";
            if (url.StartsWith("https"))
                oProxy.ClientCertificates.Add(certificado);
            string respPref = oProxy.Execute(CABECALHO, sEnvio);
            respPref = respPref.Replace(" xmlns=\"http://www.e-nfs.com.br\"", "");
            respPref = respPref.Replace("<Complemento/>", "").Replace("<Cpf/>", "").Replace("<Cnpj/>", "");
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + respPref);

            try {

                xmlEnvio.LoadXml(respPref);
                XmlNodeList listDataEmissao = xmlEnvio.GetElementsByTagName("DataEmissao", "*");
                XmlNodeList listNumeroNfse = xmlEnvio.GetElementsByTagName("Numero", "*");
                XmlNodeList listCodigoVerificacao = xmlEnvio.GetElementsByTagName("CodigoVerificacao", "*");

                // Same success rule as the RPS query: the first Numero is the note and the second
                // the RPS, with Serie and Tipo fixed at 1 and Status 1. A reply with a single
                // Numero throws and ends in the catch.
                if (listNumeroNfse != null && listNumeroNfse.Count > 0) // Resposta com sucesso
                {
                    //Gravar a nota na prefeitura em um diretorio para depois gravar o arquivo assinado: lista nota
                    gsXmlPrefeitura = respPref;
                    resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaNfse><CompNfse><Nfse><InfNfse><Numero>" + listNumeroNfse[0].InnerText + "</Numero><CodigoVerificacao>" + listCodigoVerificacao[0].InnerText + "</CodigoVerificacao><DataEmissao>" + listDataEmissao[0].InnerText +
                        "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + listNumeroNfse[1].InnerText + "</Numero><Serie>1</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + listDataEmissao[0].InnerText + "</DataEmissao><Status>1</Status></Rps><Competencia>" + listDataEmissao[0].InnerText +
                        "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarNfseFaixaResposta>";
                }
                else
                {
                    // The reply is parsed again into a separate document only to collect the
                    // messages. With no MensagemRetorno, resposta keeps the caller's value.
                    string msgRetorno = "";
                    
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(respPref);
                    XmlNodeList xmlNodeListErrors = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
                    if (xmlNodeListErrors != null && xmlNodeListErrors.Count > 0) // Resposta com erro
                    {
                        for (int ind = 0; ind < xmlNodeListErrors.Count; ind++)
                        {
                            XmlNode item = xmlNodeListErrors[ind];
                            nfsecomum.Log.WriteLine("erro: " + item.InnerText);
                            string codigo = "";
                            string mensagem = "";
                            string correcao = "";
                            foreach (XmlNode erro in item.ChildNodes)
                            {
                                // Children are matched by local name, so their order does not
                                // matter. A missing Codigo, Mensagem or Correcao stays empty with
                                // no default text, unlike ConverteListaMensagemRetorno.
                                if (erro.LocalName.Equals("Codigo"))
                                    codigo = erro.InnerText;
                                if (erro.LocalName.Equals("Mensagem"))
                                    mensagem = erro.InnerText;
                                if (erro.LocalName.Equals("Correcao"))
                                    correcao = erro.InnerText;
                            }

                            msgRetorno += "<MensagemRetorno><Codigo>" + System.Security.SecurityElement.Escape(codigo) + "</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(mensagem) + "</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(correcao) + "</Correcao></MensagemRetorno>";
                        }
                        resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + msgRetorno + "</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
                    }
                }
            }
            catch (Exception e) {
                
                nfsecomum.Log.WriteLine("Nota com erro 2: catch " + e.Message);
                // This generic E99 carries no exception text; the return skips the save step.
                resposta = "<ConsultarNfseFaixaResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_abaco</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
                return;
            }

            if (!string.IsNullOrEmpty(gsXmlPrefeitura))
            {
                XmlDocument xmlDocPref = new XmlDocument();
                xmlDocPref.LoadXml(gsXmlPrefeitura);
                XmlNodeList nodeNumeroNota = xmlDocPref.GetElementsByTagName("Numero", "*");

                if (string.IsNullOrEmpty(gsNumeroNota))
                    gsNumeroNota = nodeNumeroNota[0].InnerText;

            }

            if(!string.IsNullOrEmpty(gsNumeroNota)){

                nfsecomum.Log.WriteLine("gravaXmlPrefeitura consultaNFSe: true");
                nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
                nfsecomum.Log.WriteLine("XML gravado no diretorio: DirXmlPrefeituraConsulta");
            }
        }

        /// <summary>
        /// Cancels a note. The signed request is sent, and the reply becomes a confirmation, a
        /// confirmation built partly from the request, or a list of messages. The reply XML is then
        /// saved when a note number is known. Conversion, signing, validation and the web call
        /// happen before any try, so their failures throw to the caller.
        /// </summary>
        public void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("BeltaroCancelarNfse " + VERSAO);
            gsXmlPrefeitura = "";
            gsNumeroNota = "";
            // Here the TLS option is keyed by the CpfCnpj of the note being cancelled, not by a
            // provider element.
            String strUsaProtocoloSegurancaTls = FunGenericas.BuscaComplementosConfigurador(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "UsaProtocoloTLS");
            nfse_abaco.CancelarNfseEnvio nfseEnvio = ConverteCancelarNfseEnvio(envio.CancelarNfseEnvio);
            Stream streamEnvio = new MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(nfse_abaco.CancelarNfseEnvio));
            serializer.Serialize(streamEnvio, nfseEnvio);
            streamEnvio.Seek(0, SeekOrigin.Begin);
            byte[] bEnvio = new byte[streamEnvio.Length];
            streamEnvio.Read(bEnvio, 0, (Int32)streamEnvio.Length);
            string sEnvio = Encoding.UTF8.GetString(bEnvio);
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + sEnvio);
            
            XmlDocument xmlEnvio = new XmlDocument();
            xmlEnvio.LoadXml(sEnvio);
            // Only InfPedidoCancelamento is signed, and only when a certificate is given.
            if (certificado != null)
            {
                nfsecomum.AssinadorXml.AssinaXML(certificado, "InfPedidoCancelamento", "id", null, ref xmlEnvio);
                nfsecomum.Log.WriteLine("ENVIO assinado\r\n" + xmlEnvio.OuterXml);
            }
            sEnvio = xmlEnvio.OuterXml;

            nfsecomum.ValidadorXml.ValidaXML("", "nfse_abaco.xsd", xmlEnvio);

            System.Net.ServicePointManager.Expect100Continue = false;

            if (strUsaProtocoloSegurancaTls.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // TLS 1.2 (versao mais segura)
            }

            proxy_abaco.CancelarNfse oProxy = new proxy_abaco.CancelarNfse();
            oProxy.Url = url + "/acancelarnfse";
            if (url.StartsWith("https"))
                oProxy.ClientCertificates.Add(certificado);
            string respPref = oProxy.Execute(CABECALHO, sEnvio);
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + respPref);

            // The text "Confirmacaoid=" is rewritten in the raw reply before it is parsed; the
            // stored gsXmlPrefeitura holds this rewritten text.
            respPref = respPref.Replace("Confirmacaoid=", "Confirmacaoid: ");
            resposta = "";

            try
            {

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(respPref);

                XmlNodeList listSucesso = null;
                XmlNodeList listCodMunicipio = null;
                // Sucesso and CodigoMunicipio are read in any namespace through the "*" argument.
                listSucesso = xmlDoc.GetElementsByTagName("Sucesso", "*");
                listCodMunicipio = xmlDoc.GetElementsByTagName("CodigoMunicipio", "*");
                // CodigoMunicipio is read before any branch is chosen. A reply without it throws
                // here and ends as the E99 reply even if it reports Sucesso true.
                nfsecomum.Log.WriteLine("codMun: " + listCodMunicipio[0].InnerText);

                // Success is a first Sucesso whose text is "true" in any case. The confirmation
                // takes the first Numero, Cnpj, InscricaoMunicipal, CodigoMunicipio,
                // CodigoCancelamento and DataHora of the reply, unescaped. Any of them missing
                // throws into the catch.
                if (listSucesso != null && listSucesso.Count > 0 && listSucesso[0].InnerText.ToUpper().Equals("TRUE")) // Resposta com sucesso
                {

                    //ajuste no retorno da prefeitura para quando tiver retorna "Sucesso" preenche o RetornoCancelamento
                    gsXmlPrefeitura = respPref;

                    nfsecomum.Log.WriteLine("Sucesso:: " + listSucesso[0].InnerText);
                    XmlNodeList listNumeroNota = null;
                    XmlNodeList listCnpj = null;
                    XmlNodeList listInscMunNota = null;
                    XmlNodeList listCodCancelamento = null;
                    XmlNodeList listDataHora = null;
                    listNumeroNota = xmlDoc.GetElementsByTagName("Numero", "*");
                    listCnpj = xmlDoc.GetElementsByTagName("Cnpj", "*");
                    listInscMunNota = xmlDoc.GetElementsByTagName("InscricaoMunicipal", "*");
                    listCodCancelamento = xmlDoc.GetElementsByTagName("CodigoCancelamento", "*");
                    listDataHora = xmlDoc.GetElementsByTagName("DataHora", "*");

                    nfsecomum.Log.WriteLine("dataHora: " + listDataHora);

                    resposta = "<?xml version=\"1.0\" ?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                    "<RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + listNumeroNota[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + listCnpj[0].InnerText + "</Cnpj></CpfCnpj><InscricaoMunicipal>" +
                    listInscMunNota[0].InnerText + "</InscricaoMunicipal><CodigoMunicipio>" + listCodMunicipio[0].InnerText + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + listCodCancelamento[0].InnerText +
                    "</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + listDataHora[0].InnerText + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";

                    // The saved file is keyed by the request's number, shortened by
                    // retornaNumeroNfse. For "999900000000456" that gives "456".
                    gsNumeroNota = retornaNumeroNfse(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
                }
                else if (!string.IsNullOrEmpty(listCodMunicipio[0].InnerText))
                {

                    //ajuste no retorno da prefeitura para quando podendo montar um xml de resposta
                    XmlNodeList listNumeroNota = null;
                    // Reached when Sucesso is not true but CodigoMunicipio has text. A
                    // confirmation is still built from the reply's Numero and CodigoCancelamento
                    // plus the request's CNPJ and municipal registration. gsXmlPrefeitura stays
                    // empty here, so the final save gets the number with empty XML text.
                    XmlNodeList listCodCancelamento = null;
                    string dataHora;

                    listNumeroNota = xmlDoc.GetElementsByTagName("Numero", "*");
                    listCodCancelamento = xmlDoc.GetElementsByTagName("CodigoCancelamento", "*");

                    // Local time without a time zone offset, in the
                    // year-month-dayThour:minute:second form the confirmation uses.
                    dataHora = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

                    resposta = "<?xml version=\"1.0\" ?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        "<RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + listNumeroNota[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item +
                        "</Cnpj></CpfCnpj><InscricaoMunicipal>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal + "</InscricaoMunicipal><CodigoMunicipio>" +
                        listCodMunicipio[0].InnerText + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + listCodCancelamento[0].InnerText + "</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + dataHora + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";

                    gsNumeroNota = retornaNumeroNfse(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
                }
                else
                {
                    // Error path: messages are read by child position, and missing children become
                    // empty strings with no default text. A reply with no MensagemRetorno gives an
                    // empty ListaMensagemRetorno.
                    xmlDoc.LoadXml(respPref);
                    XmlNodeList listErros = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
                    respPref = "";
                    foreach (XmlNode item in listErros)
                    {
                        string strErro1 = item.ChildNodes.Item(0) != null ? item.ChildNodes.Item(0).InnerText : "";
                        string strErro2 = item.ChildNodes.Item(1) != null ? item.ChildNodes.Item(1).InnerText : "";
                        string strErro3 = item.ChildNodes.Item(2) != null ? item.ChildNodes.Item(2).InnerText : "";
                        respPref += "<MensagemRetorno><Codigo>" + System.Security.SecurityElement.Escape(strErro1) + "</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(strErro2) + "</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(strErro3) + "</Correcao></MensagemRetorno>";
                    }
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + respPref + "</ListaMensagemRetorno></CancelarNfseResposta>";
                }
            }catch(Exception e)
            {
                nfsecomum.Log.WriteLine("Nota com erro 2: catch " + e.Message);
                // gsNumeroNota stays empty after this catch unless the success branch had stored
                // the reply before throwing; see the lookup below.
                resposta = "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_abaco</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
            //
            //Melhoria para gravar o XML de cancelamento independente dos resultado da prefeitura
            //
            try
            {
                // The city XML is saved whatever the outcome, but only when gsXmlPrefeitura was
                // set. In this method that happens only on the Sucesso branch.
                if (!string.IsNullOrEmpty(gsXmlPrefeitura))
                {
                    XmlDocument xmlDocPref = new XmlDocument();
                    xmlDocPref.LoadXml(gsXmlPrefeitura);
                    XmlNodeList nodeNumeroNota = xmlDocPref.GetElementsByTagName("Numero", "*");

                    if (string.IsNullOrEmpty(gsNumeroNota))
                        gsNumeroNota = nodeNumeroNota[0].InnerText;
                }
            }
            catch(Exception)
            {
                nfsecomum.Log.WriteLine("Não foi possível verificar a existencia do numeroNota");
            }

            // The save runs after the success or fallback branch. It also runs when the success
            // branch stored the reply and then threw, because the lookup above then takes the
            // number from the reply's first Numero. The error branch saves nothing.
            if (!string.IsNullOrEmpty(gsNumeroNota)) { 
                nfsecomum.Log.WriteLine("gravaXmlPrefeitura Cancelamento: true");

                nfsecomum.GravaXmlPrefeitura.GravaXmlPrefeituraCancelamento(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
                nfsecomum.Log.WriteLine("XML gravado no diretorio: DirXmlPrefeituraCancelamento");
            }
        }

        /// <summary>
        /// Asks for the situation of a lot by protocol and returns the raw reply in resposta
        /// without parsing it. Callers search that text themselves for "&lt;Situacao&gt;" or reuse
        /// it. Nothing here is validated or signed, and the TLS option is not read, so the global
        /// settings left by earlier calls apply.
        /// </summary>
        private void ConsultarSituacaoLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("ConsultarSituacaoLoteRps " + VERSAO);
            // The request is built directly in the service's types; the provider's CpfCnpj value
            // goes into Cnpj whether it holds a CPF or a CNPJ.
            nfse_abaco.ConsultarSituacaoLoteRpsEnvio nfseEnvio = new nfse_abaco.ConsultarSituacaoLoteRpsEnvio();
            nfseEnvio.Prestador = new tcIdentificacaoPrestador();
            nfseEnvio.Prestador.Cnpj = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            nfseEnvio.Prestador.InscricaoMunicipal = envio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            nfseEnvio.Protocolo = envio.ConsultarLoteRpsEnvio.Protocolo;
            Stream streamEnvio = new MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(nfse_abaco.ConsultarSituacaoLoteRpsEnvio));
            serializer.Serialize(streamEnvio, nfseEnvio);
            streamEnvio.Seek(0, SeekOrigin.Begin);
            byte[] bEnvio = new byte[streamEnvio.Length];
            streamEnvio.Read(bEnvio, 0, (Int32)streamEnvio.Length);
            string sEnvio = Encoding.UTF8.GetString(bEnvio);
            nfsecomum.Log.WriteLine("ENVIO CONSULTA SITUACAO\r\n" + sEnvio);

            proxy_abaco.ConsultarSituacaoLoteRps oProxy = new proxy_abaco.ConsultarSituacaoLoteRps();
            oProxy.Url = url + "/aconsultarsituacaoloterps";
            if (url.StartsWith("https"))
                oProxy.ClientCertificates.Add(certificado);
            resposta = oProxy.Execute(CABECALHO, sEnvio);
            nfsecomum.Log.WriteLine("RESPOSTA CONSULTA SITUACAO\r\n" + resposta);
        }

        /// <summary>
        /// Turns a raw cancel reply into a CancelarNfseResposta string, with the same three
        /// outcomes as BeltaroCancelarNfse but different rules. The first Sucesso is logged before
        /// any null or count test, so a reply without Sucesso or CodigoMunicipio throws there and
        /// returns the E99 reply. It neither sets the shared fields nor saves anything.
        /// </summary>
        public string ConverteCancelarNfseRespostaOrig(string respPref, nfsetipos.BeltaroCancelarNfseEnvio envio)
        {
           string resposta = "";
            try
            {


                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(respPref);

                XmlNodeList listSucesso = null;
                XmlNodeList listCodMunicipio = xmlDoc.GetElementsByTagName("CodigoMunicipio", "*");
                listSucesso = xmlDoc.GetElementsByTagName("Sucesso", "*");
                nfsecomum.Log.WriteLine("LL00: " + listSucesso[0].InnerText);
                nfsecomum.Log.WriteLine("LL01: " + listCodMunicipio[0].InnerText);

                if (listSucesso != null && listSucesso.Count > 0 && listSucesso[0].InnerText.ToUpper().Equals("TRUE")) // Resposta com sucesso
                {
                    XmlNodeList listNumeroNota = null;
                    XmlNodeList listCnpj = null;
                    XmlNodeList listInscMunNota = null;
                    listNumeroNota = xmlDoc.GetElementsByTagName("Numero", "*");
                    listCnpj = xmlDoc.GetElementsByTagName("Cnpj", "*");
                    listInscMunNota = xmlDoc.GetElementsByTagName("InscricaoMunicipal", "*");
                    XmlNodeList listCodCancelamento = xmlDoc.GetElementsByTagName("CodigoCancelamento", "*");
                    XmlNodeList listDataHora = xmlDoc.GetElementsByTagName("DataHora", "*");
                    resposta = "<?xml version=\"1.0\" ?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        "<RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + listNumeroNota[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + listCnpj[0].InnerText + "</Cnpj></CpfCnpj><InscricaoMunicipal>" +
                        listInscMunNota[0].InnerText + "</InscricaoMunicipal><CodigoMunicipio>" + listCodMunicipio[0].InnerText + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + listCodCancelamento[0].InnerText +
                        "</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + listDataHora[0].InnerText + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
                }
                else if (listCodMunicipio != null && listSucesso.Count > 0 && listCodMunicipio[0].InnerText.ToLower().Equals("0"))
                { // Gambiarra (não devia ter aqui): prefeitura deveria retorna msg de erro e não um codigo, mas mesmo assim sucesso.
                    // This fallback needs a Sucesso element and a CodigoMunicipio of exactly "0".
                    // Its confirmation omits CNPJ and municipal registration and stamps DataHora
                    // as local date only, yyyyMMdd.
                    XmlNodeList listNumeroNota = null;
                    XmlNodeList listCodCancelamento = null;
                    listNumeroNota = xmlDoc.GetElementsByTagName("Numero", "*");
                    listCodCancelamento = xmlDoc.GetElementsByTagName("CodigoCancelamento", "*");
                    resposta = "<?xml version=\"1.0\" ?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        "<RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + listNumeroNota[0].InnerText + "</Numero><CodigoMunicipio>" +
                        listCodMunicipio[0].InnerText + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + listCodCancelamento[0].InnerText + "</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + DateTime.Now.ToString("yyyyMMdd") + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
                }
                else
                {
                    // Messages are read by child position, and missing children become empty
                    // strings.
                    XmlNodeList listErros = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
                    respPref = "";
                    foreach (XmlNode item in listErros)
                    {
                        string strErro1 = item.ChildNodes.Item(0) != null ? item.ChildNodes.Item(0).InnerText : "";
                        string strErro2 = item.ChildNodes.Item(1) != null ? item.ChildNodes.Item(1).InnerText : "";
                        string strErro3 = item.ChildNodes.Item(2) != null ? item.ChildNodes.Item(2).InnerText : "";
                        respPref += "<MensagemRetorno><Codigo>" + System.Security.SecurityElement.Escape(strErro1) + "</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(strErro2) + "</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(strErro3) + "</Correcao></MensagemRetorno>";
                    }
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + respPref + "</ListaMensagemRetorno></CancelarNfseResposta>";
                }
            }catch
            {
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                // The catch takes every exception without its message, so the log records only
                // that one occurred.
                resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_abaco</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";

            }
            return resposta;
        }

        /// <summary>
        /// Builds a RetCancelamento fragment wholly from the request, with no reply data. Versao is
        /// "2.01", CodigoCancelamento is fixed at 2 and DataHora is local now. The returned Numero
        /// is shortened only when the provider's numeroNotaPrefeitura setting is "s", while
        /// gsNumeroNota always gets the number as sent.
        /// </summary>
        public string MontaRetCancelamento(string respPrefeitura, nfsetipos.BeltaroCancelarNfseEnvio envio)
        {
            string numnfse = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            string cnpj = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            string datahora = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            string strNumNF = "";

            // With the setting on, "999900000000456" is returned as "456"; with it off, the number
            // is copied unchanged.
            if (CarregaParamNumeroNotaPrefeitura(cnpj))
            {
                strNumNF = retornaNumeroNfse(numnfse);
            }
            else
                strNumNF = numnfse;

            gsNumeroNota = numnfse;
            string strRetorno;
            strRetorno = "<RetCancelamento><NfseCancelamento versao=\"2.01\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + strNumNF + "</Numero><CpfCnpj><Cnpj>" + cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>" +
            envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal + "</InscricaoMunicipal><CodigoMunicipio>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString() + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + datahora +
            "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento>";
            return strRetorno;
        }
        /// <summary>
        /// Reads integrador_nfse.xml from the working directory and reports whether
        /// numeroNotaPrefeitura is "s" for the given CNPJ. Load throws to the caller when the file
        /// is missing or malformed.
        /// </summary>
        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load("integrador_nfse.xml");
            // The second top-level node is taken as the root, so the file must have a node such as
            // the XML declaration before the root element; otherwise NextSibling is null and the
            // loop throws.
            System.Xml.XmlNode root = xmlDoc.FirstChild.NextSibling;
            String formataNumeroNF = "";
            foreach (System.Xml.XmlNode prestador in root)
            {
                System.Xml.XmlNode param = prestador.FirstChild;
                // A provider entry matches when its first child's text equals the CNPJ exactly.
                // Only the siblings after that first child are scanned.
                if (param.InnerText.Equals(cnpj))
                {
                    param = param.NextSibling;
                    while (param != null)
                    {

                        // Later matches overwrite earlier ones, across settings and across
                        // matching entries, so the last numeroNotaPrefeitura read wins.
                        if (param.LocalName.Equals("numeroNotaPrefeitura"))
                            formataNumeroNF = param.InnerText;

                        param = param.NextSibling;
                    }
                }
            }
            // The test is exact and case-sensitive: only "s" gives true, so "S", "sim" or a
            // missing setting give false.
            return formataNumeroNF.Equals("s");
        }
        /// <summary>
        /// Quando o numero da Nfse tiver mais de 11 digitos, descarta os 4 primeiros digitos
        /// e retorna o numero inteiro restante (sem zero a esquerda)
        /// </summary>
        /// <param name="numeroNfse"></param>
        /// <returns>Numero da Nfse sem zeros a esquerda</returns>
        public static string retornaNumeroNfse(string numeroNfse)
        {
            int nNumeroNota = 0;
            // The length test trims, but the Substring below works on the untrimmed text. A null
            // argument throws at Trim before the null check further down. Non-digits in the
            // remaining part make Int64.Parse throw to the caller.
            if (numeroNfse.Trim().Length > 11)
            {

                numeroNfse = Int64.Parse(numeroNfse.Substring(4)).ToString();

            }
            // Empty text skips parsing and the method returns "0".
            if (numeroNfse != null && !numeroNfse.Equals(""))
            {
                try
                {
                    nNumeroNota = Int32.Parse(numeroNfse);
                }
                catch
                {
                    // When the value does not parse as Int32, one more try drops the first
                    // character, so "A123" gives "123". If that fails too, the exception reaches
                    // the caller. For example, "00042" gives "42" on the first try.
                    nNumeroNota = Int32.Parse(numeroNfse.Substring(1));
                }
            }
            return nNumeroNota.ToString();
        }

        /// <summary>
        /// Maps a common send request to the service's EnviarLoteRpsEnvio: lot header first, then
        /// each RPS with its values, service, provider and taker. The envio argument is used only
        /// for the RPS complement fields and the removePonto setting. The fields are copied as they
        /// are; the only derived values are the service value, the calculation base, the rate, the
        /// retained ISS and the net value.
        /// </summary>
        private nfse_abaco.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(nfsetipos.EnviarLoteRpsEnvio orig, nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {


            nfse_abaco.EnviarLoteRpsEnvio dest = new nfse_abaco.EnviarLoteRpsEnvio();

            dest.LoteRps = new nfse_abaco.tcLoteRps();
            dest.LoteRps.id = orig.LoteRps.Id;
            dest.LoteRps.NumeroLote = orig.LoteRps.NumeroLote;
            dest.LoteRps.Cnpj = orig.LoteRps.CpfCnpj.Item;
            dest.LoteRps.InscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.LoteRps.QuantidadeRps;

            // The array is sized from QuantidadeRps, not from the length of the incoming list. A
            // count larger than the list throws IndexOutOfRangeException; a smaller one drops the
            // extra RPS.
            dest.LoteRps.ListaRps = new nfse_abaco.tcRps[dest.LoteRps.QuantidadeRps];
            for (int ind = 0; ind < dest.LoteRps.QuantidadeRps; ind++)
            {
                dest.LoteRps.ListaRps[ind] = new nfse_abaco.tcRps();

                dest.LoteRps.ListaRps[ind].InfRps = new nfse_abaco.tcInfRps();
                nfse_abaco.tcInfRps destRps = dest.LoteRps.ListaRps[ind].InfRps;
                // Each RPS's identification comes from its Rps element, while service, provider
                // and taker come from the declaration that contains it.
                nfsetipos.tcInfRps origRps = orig.LoteRps.ListaRps[ind].InfDeclaracaoPrestacaoServico.Rps;
                nfsetipos.tcInfDeclaracaoPrestacaoServico origInfDeclPrest = orig.LoteRps.ListaRps[ind].InfDeclaracaoPrestacaoServico;

                destRps.Servico = new nfse_abaco.tcDadosServico();
                nfse_abaco.tcDadosServico destServico = destRps.Servico;
                nfsetipos.tcDadosServico origServico = origInfDeclPrest.Servico;

                destRps.id = origRps.Id;
                destRps.IdentificacaoRps = new nfse_abaco.tcIdentificacaoRps();
                destRps.IdentificacaoRps.Numero = origRps.IdentificacaoRps.Numero;
                destRps.IdentificacaoRps.Serie = origRps.IdentificacaoRps.Serie;
                destRps.IdentificacaoRps.Tipo = origRps.IdentificacaoRps.Tipo;

                destRps.DataEmissao = origRps.DataEmissao;

                // ExigibilidadeISS 1 and 4 become NaturezaOperacao 1, 2 and 3 become 3, 5 becomes
                // 4, 6 becomes 5 and 7 becomes 6. Any other value leaves NaturezaOperacao
                // unassigned.
                switch (origServico.ExigibilidadeISS)
                {

                    case 1: destRps.NaturezaOperacao = 1; break;
                    case 4: destRps.NaturezaOperacao = 1; break;
                    case 2: destRps.NaturezaOperacao = 3; break;
                    case 3: destRps.NaturezaOperacao = 3; break;
                    case 5: destRps.NaturezaOperacao = 4; break;
                    case 6: destRps.NaturezaOperacao = 5; break;
                    case 7: destRps.NaturezaOperacao = 6; break;
                }

                destRps.RegimeEspecialTributacaoSpecified = origInfDeclPrest.RegimeEspecialTributacaoSpecified;
                destRps.RegimeEspecialTributacao = origInfDeclPrest.RegimeEspecialTributacao;
                destRps.OptanteSimplesNacional = origInfDeclPrest.OptanteSimplesNacional;
                // The common IncentivoFiscal value is copied into this schema's
                // IncentivadorCultural.
                destRps.IncentivadorCultural = origInfDeclPrest.IncentivoFiscal;

                destRps.Status = origRps.Status;

                // A substituted RPS is copied only when the source has one; otherwise the element
                // is left out.
                if (origRps.RpsSubstituido != null)
                {
                    destRps.RpsSubstituido = new tcIdentificacaoRps();
                    destRps.RpsSubstituido.Numero = origRps.RpsSubstituido.Numero;
                    destRps.RpsSubstituido.Serie = origRps.RpsSubstituido.Serie;
                    destRps.RpsSubstituido.Tipo = origRps.RpsSubstituido.Tipo;
                }

               destServico.Valores = new nfse_abaco.tcValores();
                nfse_abaco.tcValores destValores = destServico.Valores;
                nfsetipos.tcValoresDeclaracaoServico origValores = origServico.Valores;

                destValores.ValorDeducoes = origValores.ValorDeducoes;
                destValores.ValorDeducoesSpecified = origValores.ValorDeducoesSpecified;
                destValores.ValorPis = origValores.ValorPis;
                destValores.ValorPisSpecified = origValores.ValorPisSpecified;
                destValores.ValorCofins = origValores.ValorCofins;
                destValores.ValorCofinsSpecified = origValores.ValorCofinsSpecified;
                destValores.ValorInss = origValores.ValorInss;
                destValores.ValorInssSpecified = origValores.ValorInssSpecified;
                destValores.ValorIr = origValores.ValorIr;
                destValores.ValorIrSpecified = origValores.ValorIrSpecified;
                destValores.ValorCsll = origValores.ValorCsll;
                destValores.ValorCsllSpecified = origValores.ValorCsllSpecified;
                
                // This schema keeps IssRetido under Valores, while the common type has it on the
                // service, so it is moved here.
                destServico.Valores.IssRetido = origServico.IssRetido;

                destValores.ValorIss = origValores.ValorIss;
                destValores.ValorIssSpecified = origValores.ValorIssSpecified;
                destValores.OutrasRetencoes = origValores.OutrasRetencoes;
                destValores.OutrasRetencoesSpecified = origValores.OutrasRetencoesSpecified;


                // Both values are looked up in the complement data by the RPS number, series and
                // type just copied, so the identification must be filled in first.
                string sOutrasDespesas = "";
                sOutrasDespesas = Funcoes.FunGenericas.BuscaCampoComplementoRps(envio, "OutrasDespesas", destRps.IdentificacaoRps.Numero, destRps.IdentificacaoRps.Serie, destRps.IdentificacaoRps.Tipo);
                string sBaseCalculo = "";
                sBaseCalculo = Funcoes.FunGenericas.BuscaCampoComplementoRps(envio, "BaseCalculo", destRps.IdentificacaoRps.Numero, destRps.IdentificacaoRps.Serie, destRps.IdentificacaoRps.Tipo);

                Decimal decOutrDespesas = 0;
                // A blank value leaves the extra expenses at 0. Convert.ToDecimal uses the
                // process's current culture, so the decimal separator in the text must match it; a
                // text that does not parse is logged and also leaves 0.
                if (!(sOutrasDespesas.Trim().Equals("")))
                {
                    try
                    {
                        decOutrDespesas = Convert.ToDecimal(sOutrasDespesas);
                    }
                    catch
                    {
                        nfsecomum.Log.WriteLine("ERRO: Conversão da variável sBaseCalculo.");
                    }

                }

                // ValorServicos includes the extra expenses, for example 100.00 + 5.00 = 105.00,
                // and the net value below starts from it.
                destValores.ValorServicos = origValores.ValorServicos + decOutrDespesas;
                // The base is always sent, even when the source had no base of its own.
                destValores.BaseCalculoSpecified = true;
                if (!(sBaseCalculo.Trim().Equals("")))
                {
                    try
                    {
                        // If the BaseCalculo text does not parse, the base falls back to the
                        // service value, as when no BaseCalculo is given.
                        destValores.BaseCalculo = Convert.ToDecimal(sBaseCalculo);
                    }
                    catch
                    {
                        nfsecomum.Log.WriteLine("ERRO: Conversão da variável sBaseCalculo.");
                        destValores.BaseCalculo = origValores.ValorServicos;
                    }
                }
                else
                {
                    // With no BaseCalculo text, the base is the source service value without the
                    // extra expenses.
                    destValores.BaseCalculo = origValores.ValorServicos;
                }
                // Deductions and the unconditional discount come off the base whichever way it was
                // chosen. With ValorServicos 100.00, extras 5.00, no BaseCalculo, deductions 10.00
                // and discount 2.00, the base is 88.00 while ValorServicos is 105.00.
                if (origValores.ValorDeducoesSpecified)
                {
                    destValores.BaseCalculo -= origValores.ValorDeducoes;
                }
                if (origValores.DescontoIncondicionadoSpecified)
                {
                    destValores.BaseCalculo -= origValores.DescontoIncondicionado;
                }
                // The rate is sent as a fraction, so a source rate of 5 becomes 0.05.
                destValores.Aliquota = (origValores.Aliquota / 100);
                destValores.AliquotaSpecified = origValores.AliquotaSpecified;


                // IssRetido 1 means the ISS is retained, and the retained amount equals ValorIss.
                // Any other value sends zero and marks the field as not present.
                if (origServico.IssRetido == 1)
                {
                    destValores.ValorIssRetidoSpecified = true;
                    destValores.ValorIssRetido = destValores.ValorIss;
                }
                else
                {
                    destValores.ValorIssRetidoSpecified = false;
                    destValores.ValorIssRetido = 0;
                }
                // The net value starts from ValorServicos, extras included, and subtracts the
                // retained ISS and each retention or discount marked present. Deductions are not
                // subtracted. With 105.00, retained ISS 5.00, PIS 0.65 and conditional discount
                // 1.00, the result is 98.35.
                destValores.ValorLiquidoNfseSpecified = true;
                destValores.ValorLiquidoNfse = destValores.ValorServicos - destValores.ValorIssRetido;
                if (origValores.ValorPisSpecified)
                {
                    destValores.ValorLiquidoNfse -= origValores.ValorPis;
                }
                if (origValores.ValorCofinsSpecified)
                {
                    destValores.ValorLiquidoNfse -= origValores.ValorCofins;
                }
                if (origValores.ValorInssSpecified)
                {
                    destValores.ValorLiquidoNfse -= origValores.ValorInss;
                }
                if (origValores.ValorIrSpecified)
                {
                    destValores.ValorLiquidoNfse -= origValores.ValorIr;
                }
                if (origValores.ValorCsllSpecified)
                {
                    destValores.ValorLiquidoNfse -= origValores.ValorCsll;
                }
                if (origValores.OutrasRetencoesSpecified)
                {
                    destValores.ValorLiquidoNfse -= origValores.OutrasRetencoes;
                }
                if (origValores.DescontoIncondicionadoSpecified)
                {
                    destValores.ValorLiquidoNfse -= origValores.DescontoIncondicionado;
                }
                if (origValores.DescontoCondicionadoSpecified)
                {
                    destValores.ValorLiquidoNfse -= origValores.DescontoCondicionado;
                }

                // The discounts themselves are copied after the net value has used them.
                destValores.DescontoCondicionado = origValores.DescontoCondicionado;
                destValores.DescontoCondicionadoSpecified = origValores.DescontoCondicionadoSpecified;

                destValores.DescontoIncondicionado = origValores.DescontoIncondicionado;
                destValores.DescontoIncondicionadoSpecified = origValores.DescontoIncondicionadoSpecified;

                // When the provider's removePonto setting is "sim", after trimming and ignoring
                // case, the item code goes through FunGenericas.SoNumero; otherwise it is copied
                // as is.
                destServico.ItemListaServico = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "removePonto").Trim().ToLower().Equals("sim") ? Funcoes.FunGenericas.SoNumero(origServico.ItemListaServico) : origServico.ItemListaServico;

                destServico.CodigoCnaeSpecified = origServico.CodigoCnaeSpecified;
                destServico.CodigoCnae = origServico.CodigoCnae;
                destServico.CodigoTributacaoMunicipio = origServico.CodigoTributacaoMunicipio;
                destServico.Discriminacao = origServico.Discriminacao;
                destServico.CodigoMunicipio = origServico.CodigoMunicipio;

                destRps.Prestador = new nfse_abaco.tcIdentificacaoPrestador();
                destRps.Prestador.Cnpj = origInfDeclPrest.Prestador.CpfCnpj.Item;
                destRps.Prestador.InscricaoMunicipal = origInfDeclPrest.Prestador.InscricaoMunicipal;

                /**** SE existir este elemento (Tomador) conta que o tomador de servico será preenchido */
                if (origInfDeclPrest.Tomador != null)
                {
                    destRps.Tomador = new nfse_abaco.tcDadosTomador();

                    nfse_abaco.tcDadosTomador destTomador = destRps.Tomador;
                    nfsetipos.tcDadosTomador origTomador = origInfDeclPrest.Tomador;

                    if (origTomador.IdentificacaoTomador != null)
                    {
                        destTomador.IdentificacaoTomador = new nfse_abaco.tcIdentificacaoTomador();
                        // The CPF/CNPJ kind is mapped explicitly because the two enum types
                        // differ: Cpf stays Cpf and any other kind becomes Cnpj.
                        if (origTomador.IdentificacaoTomador.CpfCnpj != null)
                        {
                            destTomador.IdentificacaoTomador.CpfCnpj = new nfse_abaco.tcCpfCnpj();
                            destTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = origTomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_abaco.ItemChoiceType.Cpf : nfse_abaco.ItemChoiceType.Cnpj;
                            destTomador.IdentificacaoTomador.CpfCnpj.Item = origTomador.IdentificacaoTomador.CpfCnpj.Item;
                        }
                        // The taker's municipal registration is sent only when there is no address
                        // or the address's municipality equals the service municipality.
                        if(origTomador.Endereco != null && origTomador.Endereco.CodigoMunicipio != origServico.CodigoMunicipio)
                            destTomador.IdentificacaoTomador.InscricaoMunicipal = null;
                        else
                            destTomador.IdentificacaoTomador.InscricaoMunicipal = origTomador.IdentificacaoTomador.InscricaoMunicipal;
                    }
                    destTomador.RazaoSocial = origTomador.RazaoSocial;
                    if (origTomador.Endereco != null)
                    {
                        destTomador.Endereco = new nfse_abaco.tcEndereco();
                        destTomador.Endereco.Endereco = origTomador.Endereco.Endereco;
                        destTomador.Endereco.Numero = origTomador.Endereco.Numero;
                        destTomador.Endereco.Complemento = origTomador.Endereco.Complemento;
                        destTomador.Endereco.Bairro = origTomador.Endereco.Bairro;

                        destTomador.Endereco.CodigoMunicipioSpecified = origTomador.Endereco.CodigoMunicipioSpecified;
                        destTomador.Endereco.CodigoMunicipio = origTomador.Endereco.CodigoMunicipio;
                        destTomador.Endereco.Uf = origTomador.Endereco.Uf;
                        // Cep is always marked as present and only its digits are read. A CEP with
                        // no digits leaves the default value and only logs.
                        destTomador.Endereco.CepSpecified = true;
                        try
                        {
                            destTomador.Endereco.Cep = int.Parse(Funcoes.FunGenericas.SoNumero(origTomador.Endereco.Cep));
                        }
                        catch
                        {
                            nfsecomum.Log.WriteLine("ERRO: Conversão do CEP do Tomador.");
                        }
                    }
                    if (origTomador.Contato != null)
                    {
                        destTomador.Contato = new nfse_abaco.tcContato();
                        destTomador.Contato.Telefone = origTomador.Contato.Telefone;
                        destTomador.Contato.Email = origTomador.Contato.Email;
                    }
                }

                // No intermediary is ever sent, whatever the source holds.
                destRps.IntermediarioServico = null;
            }
            return dest;
        }

        /// <summary>
        /// Copies the parallel Items and ItemsElementName arrays of the service's send reply,
        /// translating each choice name. NumeroLote, DataRecebimento and Protocolo values are
        /// copied as is, and message lists are converted. Any other choice name leaves its slot
        /// null with the default name.
        /// </summary>
        private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_abaco.EnviarLoteRpsResposta orig)
        {
            nfsetipos.EnviarLoteRpsResposta dest = new nfsetipos.EnviarLoteRpsResposta();
            dest.Items = new object[orig.Items.Length];
            dest.ItemsElementName = new nfsetipos.ItemsChoiceType3[orig.Items.Length];

            for (int ind = 0; ind < orig.Items.Length; ind++)
            {
                if (orig.ItemsElementName[ind] == nfse_abaco.ItemsChoiceType3.NumeroLote)
                {
                    dest.ItemsElementName[ind] = nfsetipos.ItemsChoiceType3.NumeroLote;
                    dest.Items[ind] = orig.Items[ind];
                }
                else if (orig.ItemsElementName[ind] == nfse_abaco.ItemsChoiceType3.DataRecebimento)
                {
                    dest.ItemsElementName[ind] = nfsetipos.ItemsChoiceType3.DataRecebimento;
                    dest.Items[ind] = orig.Items[ind];
                }
                else if (orig.ItemsElementName[ind] == nfse_abaco.ItemsChoiceType3.Protocolo)
                {
                    dest.ItemsElementName[ind] = nfsetipos.ItemsChoiceType3.Protocolo;
                    dest.Items[ind] = orig.Items[ind];
                }
                else if (orig.ItemsElementName[ind] == nfse_abaco.ItemsChoiceType3.ListaMensagemRetorno)
                {
                    dest.ItemsElementName[ind] = nfsetipos.ItemsChoiceType3.ListaMensagemRetorno;
                    dest.Items[ind] = new nfsetipos.ListaMensagemRetorno();
                    ConverteListaMensagemRetorno((nfse_abaco.ListaMensagemRetorno)orig.Items[ind], (nfsetipos.ListaMensagemRetorno)dest.Items[ind]);
                }
            }
            return dest;
        }

        /// <summary>
        /// Copies code, message and correction of each return message into new common objects. The
        /// lists keep the same length and order.
        /// </summary>
        private void ConverteListaMensagemRetorno(nfse_abaco.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int ind = 0; ind < orig.MensagemRetorno.Length; ind++)
            {
                dest.MensagemRetorno[ind] = new nfsetipos.tcMensagemRetorno();

                dest.MensagemRetorno[ind].Codigo = orig.MensagemRetorno[ind].Codigo;
                dest.MensagemRetorno[ind].Mensagem = orig.MensagemRetorno[ind].Mensagem;
                dest.MensagemRetorno[ind].Correcao = orig.MensagemRetorno[ind].Correcao;
            }
        }

        /// <summary>
        /// Rebuilds messages from reply nodes by child position, first as code, second as message
        /// and third as correction. Empty or whitespace-only parts get default texts, such as "E99"
        /// for the code, and all text is escaped.
        /// </summary>
        private void ConverteListaMensagemRetorno(XmlNodeList listadeerros, out string msgRetorno)
        {
            msgRetorno = "";
            string strcodErro = "";
            string strmesErro = "";
            string strcorrErro = "";

            foreach (XmlNode item in listadeerros)
            {
                strcodErro = item.ChildNodes.Item(0) != null ? item.ChildNodes.Item(0).InnerText : "";
                strmesErro = item.ChildNodes.Item(1) != null ? item.ChildNodes.Item(1).InnerText : "";
                strcorrErro = item.ChildNodes.Item(2) != null ? item.ChildNodes.Item(2).InnerText : "";

                if (strcodErro.Trim().Equals(""))
                    strcodErro = "E99";

                if (strmesErro.Trim().Equals(""))
                    strmesErro = "Não foi retornada mensagem de retorno!";

                if (strcorrErro.Trim().Equals(""))
                    strcorrErro = "Verficar erro encontrado!";

                msgRetorno += "<MensagemRetorno><Codigo>" + System.Security.SecurityElement.Escape(strcodErro) + "</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(strmesErro) + "</Mensagem><Correcao>" + System.Security.SecurityElement.Escape(strcorrErro) + "</Correcao></MensagemRetorno>";


            }
        }


        /// <summary>
        /// Only the provider's CpfCnpj value, as Cnpj, its municipal registration and the protocol
        /// are carried over.
        /// </summary>
        public nfse_abaco.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(nfsetipos.ConsultarLoteRpsEnvio orig)
        {
            nfse_abaco.ConsultarLoteRpsEnvio dest = new nfse_abaco.ConsultarLoteRpsEnvio();
            dest.Prestador = new nfse_abaco.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = orig.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.Protocolo;
            return dest;
        }

        /// <summary>
        /// A message list gives Situacao 3, and a note list gives Situacao 4 with only its first
        /// note converted. An Item of any other type leaves Situacao and Item unset, and a null
        /// Item throws.
        /// </summary>
        public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_abaco.ConsultarLoteRpsResposta orig)
        {
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();
            if (orig.Item.GetType() == typeof(nfse_abaco.ListaMensagemRetorno))
            {
                dest.Situacao = 3;
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_abaco.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_abaco.ConsultarLoteRpsRespostaListaNfse))
            {
                dest.Situacao = 4;
                dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
                // The common list always holds exactly one entry, even when the service returned
                // several notes.
                nfsetipos.tcCompNfse[] lista = new nfsetipos.tcCompNfse[1];
                lista[0] = new nfsetipos.tcCompNfse();
                nfse_abaco.ConsultarLoteRpsRespostaListaNfse origCons = (nfse_abaco.ConsultarLoteRpsRespostaListaNfse)orig.Item;
                lista[0].Nfse = new nfsetipos.tcNfse();
                lista[0].Nfse.versao = "2.00";
                lista[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_abaco.tcInfNfse origNfse = origCons.CompNfse[0].Nfse.InfNfse;
                nfsetipos.tcInfNfse destNfse = lista[0].Nfse.InfNfse;
                ConverteNfse(origNfse, destNfse);
                ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = lista;

            }
            return dest;
        }

        /// <summary>
        /// Fills a common InfNfse from the service's note and, as a side effect, stores its number
        /// in gsNumeroNota for the save step. Most value fields are marked not specified, so
        /// XmlSerializer leaves them out and only ValorServicos and the net value carry amounts.
        /// </summary>
        private void ConverteNfse(nfse_abaco.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.id;
            nfseDest.Numero = nfseOrig.Numero;
            if (String.IsNullOrEmpty(nfseDest.Numero))
                nfsecomum.Log.WriteLine("gsNumeroNota: " + nfseDest.Numero);
            // Assigned even when empty; the log line above fires only in that empty case.
            gsNumeroNota = nfseDest.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;

            nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
            nfseDest.ValoresNfse.BaseCalculoSpecified = false;
            nfseDest.ValoresNfse.AliquotaSpecified = false;
            nfseDest.ValoresNfse.ValorIssSpecified = false;
            // The net value is ValorServicos minus each of PIS, COFINS, INSS, IR and CSLL marked
            // present, with no ISS or discounts. For 100.00 with PIS 0.65 and COFINS 3.00, it is
            // 96.35.
            nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.Servico.Valores.ValorServicos - (nfseOrig.Servico.Valores.ValorPisSpecified ? nfseOrig.Servico.Valores.ValorPis : 0) - (nfseOrig.Servico.Valores.ValorCofinsSpecified ? nfseOrig.Servico.Valores.ValorCofins : 0) - (nfseOrig.Servico.Valores.ValorInssSpecified ? nfseOrig.Servico.Valores.ValorInss : 0) - (nfseOrig.Servico.Valores.ValorIrSpecified ? nfseOrig.Servico.Valores.ValorIr : 0) - (nfseOrig.Servico.Valores.ValorCsllSpecified ? nfseOrig.Servico.Valores.ValorCsll : 0);
            nfseDest.ValorCreditoSpecified = false;
            if (nfseOrig.PrestadorServico != null && nfseOrig.PrestadorServico.Endereco != null)
            {
                nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
                nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = false;
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep.ToString();
            }
            nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
            nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
            nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
            nfsetipos.tcInfDeclaracaoPrestacaoServico declaracao = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            declaracao.Rps = new nfsetipos.tcInfRps();
            declaracao.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
            declaracao.Rps.IdentificacaoRps.Numero = nfseOrig.IdentificacaoRps.Numero;
            declaracao.Rps.IdentificacaoRps.Serie = nfseOrig.IdentificacaoRps.Serie;
            declaracao.Rps.IdentificacaoRps.Tipo = nfseOrig.IdentificacaoRps.Tipo;
            declaracao.Rps.DataEmissao = nfseOrig.DataEmissaoRps;
            // Status is always 1 and RpsSubstituido always empty, whatever the service returned.
            declaracao.Rps.Status = 1;
            declaracao.Rps.RpsSubstituido = null;

            declaracao.Competencia = nfseOrig.Competencia;
            declaracao.Servico = new nfsetipos.tcDadosServico();
            declaracao.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();
            nfse_abaco.tcDadosServico origServico = nfseOrig.Servico;
            nfsetipos.tcDadosServico destServico = declaracao.Servico;

            nfse_abaco.tcValores origValor = origServico.Valores;
            nfsetipos.tcValoresDeclaracaoServico destValor = destServico.Valores;
            destValor.ValorServicos = origValor.ValorServicos;
            destValor.ValorDeducoesSpecified = false;
            destValor.ValorPisSpecified = false;
            destValor.ValorCofinsSpecified = false;
            destValor.ValorInssSpecified = false;
            destValor.ValorIrSpecified = false;
            destValor.ValorCsllSpecified = false;
            destValor.OutrasRetencoesSpecified = false;
            destValor.ValorIssSpecified = false;
            destValor.AliquotaSpecified = false;
            destValor.DescontoIncondicionadoSpecified = false;
            destValor.DescontoCondicionadoSpecified = false;
            destServico.IssRetido = origServico.Valores.IssRetido;
            destServico.ResponsavelRetencaoSpecified = false;

            destServico.ItemListaServico = Funcoes.FunGenericas.BuscaComplementosConfigurador(nfseOrig.PrestadorServico.IdentificacaoPrestador.Cnpj, "removePonto").Trim().ToLower().Equals("sim") ? Funcoes.FunGenericas.SoNumero(origServico.ItemListaServico) : origServico.ItemListaServico;

            destServico.CodigoCnaeSpecified = origServico.CodigoCnaeSpecified;
            destServico.CodigoCnae = origServico.CodigoCnae;
            destServico.CodigoTributacaoMunicipio = origServico.CodigoTributacaoMunicipio;
            destServico.Discriminacao = origServico.Discriminacao;
            destServico.CodigoMunicipio = origServico.CodigoMunicipio;

            destServico.CodigoPais = "1058";
            
            // NaturezaOperacao 1 and 2 become ExigibilidadeISS 1, 3 becomes 3, 4 becomes 5, 5
            // becomes 6 and 6 becomes 7. This is not the exact reverse of the send mapping: a sent
            // 2 comes back as 3 and a sent 4 as 1.
            switch (nfseOrig.NaturezaOperacao)
            {
                case 1: destServico.ExigibilidadeISS = 1; break; 
                case 2: destServico.ExigibilidadeISS = 1; break;
                case 3: destServico.ExigibilidadeISS = 3; break;
                case 4: destServico.ExigibilidadeISS = 5; break;
                case 5: destServico.ExigibilidadeISS = 6; break;
                case 6: destServico.ExigibilidadeISS = 7; break;
            }
            destServico.MunicipioIncidenciaSpecified = false;
            destServico.NumeroProcesso = null;
            if (nfseOrig.PrestadorServico != null)
            {
                declaracao.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                declaracao.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                declaracao.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                declaracao.Prestador.CpfCnpj.Item = nfseOrig.PrestadorServico.IdentificacaoPrestador.Cnpj;
                declaracao.Prestador.InscricaoMunicipal = nfseOrig.PrestadorServico.IdentificacaoPrestador.InscricaoMunicipal;
            }
            if (nfseOrig.TomadorServico != null)
            {
                declaracao.Tomador = new nfsetipos.tcDadosTomador();
                if (nfseOrig.TomadorServico.IdentificacaoTomador != null)
                {
                    declaracao.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
                    declaracao.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                    declaracao.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = nfseOrig.TomadorServico.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_abaco.ItemChoiceType.Cpf ? nfsetipos.ItemChoiceType.Cpf : nfsetipos.ItemChoiceType.Cnpj;
                    declaracao.Tomador.IdentificacaoTomador.CpfCnpj.Item = nfseOrig.TomadorServico.IdentificacaoTomador.CpfCnpj.Item;
                    declaracao.Tomador.IdentificacaoTomador.InscricaoMunicipal = nfseOrig.TomadorServico.IdentificacaoTomador.InscricaoMunicipal;
                }
                declaracao.Tomador.RazaoSocial = nfseOrig.TomadorServico.RazaoSocial;
                if (nfseOrig.TomadorServico.Endereco != null)
                {
                    declaracao.Tomador.Endereco = new nfsetipos.tcEndereco();
                    declaracao.Tomador.Endereco.Endereco = nfseOrig.TomadorServico.Endereco.Endereco;
                    declaracao.Tomador.Endereco.Numero = nfseOrig.TomadorServico.Endereco.Numero;
                    declaracao.Tomador.Endereco.Complemento = nfseOrig.TomadorServico.Endereco.Complemento;
                    declaracao.Tomador.Endereco.Bairro = nfseOrig.TomadorServico.Endereco.Bairro;
                    declaracao.Tomador.Endereco.CodigoMunicipioSpecified = nfseOrig.TomadorServico.Endereco.CodigoMunicipioSpecified;
                    declaracao.Tomador.Endereco.CodigoMunicipio = nfseOrig.TomadorServico.Endereco.CodigoMunicipio;
                    declaracao.Tomador.Endereco.Uf = nfseOrig.TomadorServico.Endereco.Uf;
                    declaracao.Tomador.Endereco.CodigoPaisSpecified = false;
                    declaracao.Tomador.Endereco.Cep = nfseOrig.TomadorServico.Endereco.Cep.ToString();
                }
                if (nfseOrig.TomadorServico.Contato != null)
                {
                    declaracao.Tomador.Contato = new nfsetipos.tcContato();
                    declaracao.Tomador.Contato.Email = nfseOrig.TomadorServico.Contato.Email;
                    declaracao.Tomador.Contato.Telefone = nfseOrig.TomadorServico.Contato.Telefone;
                }
            }
            if (nfseOrig.IntermediarioServico != null)
            {
                declaracao.Intermediario = new nfsetipos.tcDadosIntermediario();
                declaracao.Intermediario.IdentificacaoIntermediario = new nfsetipos.tcIdentificacaoIntermediario();
                declaracao.Intermediario.IdentificacaoIntermediario.CpfCnpj = new nfsetipos.tcCpfCnpj();
                declaracao.Intermediario.IdentificacaoIntermediario.CpfCnpj.ItemElementName = nfseOrig.IntermediarioServico.CpfCnpj.ItemElementName == nfse_abaco.ItemChoiceType.Cpf ? nfsetipos.ItemChoiceType.Cpf : nfsetipos.ItemChoiceType.Cnpj;
                declaracao.Intermediario.IdentificacaoIntermediario.CpfCnpj.Item = nfseOrig.IntermediarioServico.CpfCnpj.Item;
                declaracao.Intermediario.IdentificacaoIntermediario.InscricaoMunicipal = nfseOrig.IntermediarioServico.InscricaoMunicipal;
                declaracao.Intermediario.RazaoSocial = nfseOrig.IntermediarioServico.RazaoSocial;
            }
            declaracao.ConstrucaoCivil = null;
            declaracao.RegimeEspecialTributacaoSpecified = false;
            declaracao.OptanteSimplesNacional = nfseOrig.OptanteSimplesNacional;
            declaracao.IncentivoFiscal = nfseOrig.IncentivadorCultural;
        }


        /// <summary>
        /// Maps a cancel request to the service's types. The CpfCnpj value goes into Cnpj, and the
        /// number is shortened when it is exactly 15 characters after trimming.
        /// </summary>
        public nfse_abaco.CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.CancelarNfseEnvio orig)
        {

            nfse_abaco.CancelarNfseEnvio dest = new nfse_abaco.CancelarNfseEnvio();
            dest.Pedido = new nfse_abaco.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_abaco.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.id = orig.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_abaco.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Cnpj = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            string numNFs = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Trim();
            // The first four characters are dropped and the rest parsed as Int32, so
            // "999900000000456" becomes "456". A remainder above the Int32 range throws
            // OverflowException. Other lengths pass unchanged, unlike retornaNumeroNfse, which
            // shortens anything longer than 11.
            if (numNFs.Length == 15)
            {
                numNFs = Int32.Parse(numNFs.Substring(4)).ToString();
            }
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numNFs;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            // The numeric cancel code is sent as text.
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.Pedido.InfPedidoCancelamento.CodigoCancelamento.ToString();
            return dest;
        }

        /// <summary>
        /// A message list is copied. A confirmation becomes a RetCancelamento with one
        /// NfseCancelamento, versao "2.00", and it sets gsNumeroNota to the confirmed number. An
        /// Item of any other type leaves dest.Item unset.
        /// </summary>
        public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfse_abaco.CancelarNfseResposta orig)
        {
            nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();
            if (orig.Item.GetType() == typeof(nfse_abaco.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_abaco.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_abaco.tcCancelamentoNfse))
            {
                nfsetipos.RetCancelamento retCanc = new nfsetipos.RetCancelamento();
                retCanc.NfseCancelamento = new nfsetipos.tcCancelamentoNfse[1];
                retCanc.NfseCancelamento[0] = new nfsetipos.tcCancelamentoNfse();
                retCanc.NfseCancelamento[0].versao = "2.00";
                nfsetipos.tcConfirmacaoCancelamento retConfirmacaoCanc = new nfsetipos.tcConfirmacaoCancelamento();
                nfse_abaco.tcConfirmacaoCancelamento confirmacaoCanc = ((nfse_abaco.tcCancelamentoNfse)orig.Item).Confirmacao;
                retConfirmacaoCanc.Pedido = new nfsetipos.tcPedidoCancelamento();
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento = new nfsetipos.tcInfPedidoCancelamento();
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento.Id = confirmacaoCanc.Pedido.InfPedidoCancelamento.id;
                // The code text is trimmed, parsed as Int32 and cast to sbyte, so a non-numeric
                // code throws FormatException.
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento.CodigoCancelamento = (sbyte)Int32.Parse(confirmacaoCanc.Pedido.InfPedidoCancelamento.CodigoCancelamento.Trim());
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfsetipos.tcIdentificacaoNfse();
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfsetipos.tcCpfCnpj();
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = confirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Cnpj;
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = confirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = confirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
                retConfirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = confirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;

                // This number is what the save step later uses as the file key.
                gsNumeroNota = retConfirmacaoCanc.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;

                retConfirmacaoCanc.DataHora = confirmacaoCanc.DataHoraCancelamento;
                retCanc.NfseCancelamento[0].Confirmacao = retConfirmacaoCanc;
                dest.Item = retCanc;
            }

            return dest;
        }

        /// <summary>
        /// Only the range's starting number is sent. It is shortened like in
        /// ConverteCancelarNfseEnvio when exactly 15 characters long, but here it is not trimmed
        /// first.
        /// </summary>
        public nfse_abaco.ConsultarNfseEnvio ConverteConsultarNfseEnvio(nfsetipos.ConsultarNfseFaixaEnvio orig)
        {
            nfse_abaco.ConsultarNfseEnvio dest = new nfse_abaco.ConsultarNfseEnvio();
            dest.Prestador = new nfse_abaco.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = orig.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            

            string numNFs = orig.Faixa.NumeroNfseInicial;
            if (numNFs.Length == 15)
            {
                numNFs = Int32.Parse(numNFs.Substring(4)).ToString();
            }
            dest.NumeroNfse = numNFs;
            return dest;
        }

        /// <summary>
        /// Same shape as ConverteConsultarLoteRpsResposta without a Situacao: a message list is
        /// copied, and for a note list only the first note is converted.
        /// </summary>
        public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(nfse_abaco.ConsultarNfseResposta orig)
        {
            nfsetipos.ConsultarNfseFaixaResposta dest = new nfsetipos.ConsultarNfseFaixaResposta();
            if (orig.Item.GetType() == typeof(nfse_abaco.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_abaco.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_abaco.ConsultarNfseRespostaListaNfse))
            {
                dest.Item = new nfsetipos.ConsultarNfseFaixaRespostaListaNfse();
                nfsetipos.tcCompNfse[] lista = new nfsetipos.tcCompNfse[1];
                lista[0] = new nfsetipos.tcCompNfse();
                nfse_abaco.ConsultarNfseRespostaListaNfse origCons = (nfse_abaco.ConsultarNfseRespostaListaNfse)orig.Item;

                lista[0].Nfse = new nfsetipos.tcNfse();
                lista[0].Nfse.versao = "2.00";
                lista[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_abaco.tcInfNfse origNfse = origCons.CompNfse[0].Nfse.InfNfse;
                nfsetipos.tcInfNfse destNfse = lista[0].Nfse.InfNfse;
                ConverteNfse(origNfse, destNfse);
                ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)dest.Item).CompNfse = lista;

            }
            return dest;
        }

        /// <summary>
        /// The RPS identification and provider are copied as is; the provider's CpfCnpj value goes
        /// into Cnpj.
        /// </summary>
        public nfse_abaco.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.ConsultarNfseRpsEnvio orig)
        {
            nfse_abaco.ConsultarNfseRpsEnvio dest = new nfse_abaco.ConsultarNfseRpsEnvio();
            dest.Prestador = new nfse_abaco.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = orig.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new nfse_abaco.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.IdentificacaoRps.Tipo;
            return dest;
        }

        /// <summary>
        /// The reply holds either a message list or a single CompNfse. The note is converted
        /// through ConverteNfse, which also sets gsNumeroNota.
        /// </summary>
        public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_abaco.ConsultarNfseRpsResposta orig)
        {
            nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();
            if (orig.Item.GetType() == typeof(nfse_abaco.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_abaco.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_abaco.tcCompNfse))
            {
                nfsetipos.tcCompNfse retCompNfse = new nfsetipos.tcCompNfse();
                retCompNfse.Nfse = new nfsetipos.tcNfse();
                retCompNfse.Nfse.InfNfse = new nfsetipos.tcInfNfse();

                nfse_abaco.tcInfNfse origNfse = ((nfse_abaco.tcCompNfse)orig.Item).Nfse.InfNfse;
                nfsetipos.tcInfNfse destNfse = retCompNfse.Nfse.InfNfse;

                ConverteNfse(origNfse, destNfse);

                dest.Item = retCompNfse;
            }
            return dest;
        }
    }
}
