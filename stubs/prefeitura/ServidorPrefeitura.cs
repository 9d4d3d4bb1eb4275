// Replacement of the city's (Abaco) NFS-e web service, which can't be had here: a SOAP 1.1 server on
// HttpListener that keeps its lots and NFS-e in memory and answers the six services that proxy_abaco
// calls, in the city's documents (namespace http://www.e-nfs.com.br, the nfse_abaco classes).
// Start: mono prefeitura.exe http://127.0.0.1:8080/servlet/  (the plug-in then gets http://127.0.0.1:8080/servlet)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using nfse_abaco;

namespace prefeitura
{
    public class ServidorPrefeitura
    {
        private const string NS = "http://www.e-nfs.com.br";
        private static readonly XNamespace ns = NS;

        private static readonly Dictionary<string, string> servicos = new Dictionary<string, string>
        {
            { "arecepcionarloterps", "RecepcionarLoteRPS" },
            { "aconsultarsituacaoloterps", "ConsultarSituacaoLoteRps" },
            { "aconsultarloterps", "ConsultarLoteRps" },
            { "aconsultarnfseporrps", "ConsultarNfsePorRps" },
            { "aconsultarnfse", "ConsultarNfse" },
            { "acancelarnfse", "CancelarNfse" },
        };

        private class Lote
        {
            public string Cnpj;
            public string NumeroLote;
            public sbyte Situacao;
            public tcCompNfse[] Notas;
            public ListaMensagemRetorno Mensagens;
        }

        private class Nota
        {
            public tcCompNfse CompNfse;
            public bool Cancelada;
        }

        private readonly HttpListener ouvinte = new HttpListener();
        private readonly Dictionary<string, Lote> lotes = new Dictionary<string, Lote>();
        private readonly List<Nota> notas = new List<Nota>();

        public static void Main(string[] args)
        {
            new ServidorPrefeitura().Inicia(args[0]);
            Console.WriteLine("Prefeitura (substituto) atendendo em " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on the prefix (for example http://127.0.0.1:8080/servlet/) on a background thread.</summary>
        public void Inicia(string prefixo)
        {
            ouvinte.Prefixes.Add(prefixo);
            ouvinte.Start();
            Thread linha = new Thread(Escuta);
            linha.IsBackground = true;
            linha.Start();
        }

        public void Para()
        {
            ouvinte.Close();
        }

        private void Escuta()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = ouvinte.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Atende(contexto);
            }
        }

        private void Atende(HttpListenerContext contexto)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            string caminho = contexto.Request.Url.AbsolutePath;
            string servico;
            if (!servicos.TryGetValue(caminho.Substring(caminho.LastIndexOf('/') + 1).ToLowerInvariant(), out servico))
            {
                contexto.Response.StatusCode = 404;
                contexto.Response.Close();
                return;
            }
            XElement corpo;
            try
            {
                XmlDocument envelope = new XmlDocument();
                envelope.Load(contexto.Request.InputStream);
                XmlDocument pedido = new XmlDocument();
                pedido.PreserveWhitespace = true;
                pedido.LoadXml(envelope.GetElementsByTagName("Nfsedadosmsg", NS)[0].InnerText);
                corpo = new XElement(ns + (servico + ".ExecuteResponse"), new XElement(ns + "Outputxml", Responde(servico, pedido)));
            }
            catch (Exception e)
            {
                contexto.Response.StatusCode = 500;
                corpo = new XElement(soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", e.Message));
            }
            XElement resposta = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", corpo));
            byte[] bytes = Encoding.UTF8.GetBytes(resposta.ToString(SaveOptions.DisableFormatting));
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
            contexto.Response.Close();
        }

        private string Responde(string servico, XmlDocument pedido)
        {
            switch (servico)
            {
                case "RecepcionarLoteRPS":
                    return RecebeLote(pedido);
                case "ConsultarSituacaoLoteRps":
                    ConsultarSituacaoLoteRpsEnvio situacao = Le<ConsultarSituacaoLoteRpsEnvio>(pedido);
                    Lote loteSituacao = AchaLote(situacao.Prestador.Cnpj, situacao.Protocolo);
                    return new XElement(ns + "ConsultarSituacaoLoteRpsResposta",
                        new XElement(ns + "NumeroLote", loteSituacao == null ? "" : loteSituacao.NumeroLote),
                        new XElement(ns + "Situacao", loteSituacao == null ? 1 : loteSituacao.Situacao)).ToString(SaveOptions.DisableFormatting);
                case "ConsultarLoteRps":
                    ConsultarLoteRpsEnvio consultaLote = Le<ConsultarLoteRpsEnvio>(pedido);
                    Lote lote = AchaLote(consultaLote.Prestador.Cnpj, consultaLote.Protocolo);
                    ConsultarLoteRpsResposta respostaLote = new ConsultarLoteRpsResposta();
                    if (lote == null)
                        respostaLote.Item = Mensagens(Mensagem("E403", "Lote não encontrado para o protocolo " + consultaLote.Protocolo, "Confira o protocolo e o CNPJ do prestador"));
                    else if (lote.Situacao == 3)
                        respostaLote.Item = lote.Mensagens;
                    else
                        respostaLote.Item = new ConsultarLoteRpsRespostaListaNfse { CompNfse = lote.Notas };
                    return Escreve(respostaLote);
                case "ConsultarNfsePorRps":
                    ConsultarNfseRpsEnvio consultaRps = Le<ConsultarNfseRpsEnvio>(pedido);
                    Nota notaRps = AchaNotaDoRps(consultaRps.Prestador.Cnpj, consultaRps.IdentificacaoRps);
                    ConsultarNfseRpsResposta respostaRps = new ConsultarNfseRpsResposta();
                    respostaRps.Item = notaRps != null ? (object)notaRps.CompNfse : Mensagens(Mensagem("E92", "RPS não convertido em NFS-e", "Confira a identificação do RPS e o prestador"));
                    return Escreve(respostaRps);
                case "ConsultarNfse":
                    ConsultarNfseEnvio consultaNfse = Le<ConsultarNfseEnvio>(pedido);
                    Nota nota = AchaNota(consultaNfse.Prestador.Cnpj, consultaNfse.NumeroNfse);
                    ConsultarNfseResposta respostaNfse = new ConsultarNfseResposta();
                    respostaNfse.Item = nota != null ? (object)new ConsultarNfseRespostaListaNfse { CompNfse = new tcCompNfse[] { nota.CompNfse } } : Mensagens(Mensagem("E78", "NFS-e não encontrada", "Confira o número da NFS-e e o prestador"));
                    return Escreve(respostaNfse);
                default:
                    return Cancela(pedido);
            }
        }

        /// <summary>
        /// A lot with a wrong count of RPS, a signature that does not verify or an RPS already turned into
        /// an NFS-e stays at situation 3 with its messages; otherwise each RPS becomes an NFS-e (situation 4).
        /// </summary>
        private string RecebeLote(XmlDocument pedido)
        {
            EnviarLoteRpsResposta resposta = new EnviarLoteRpsResposta();
            if (pedido.DocumentElement.LocalName != "EnviarLoteRpsEnvio" || pedido.DocumentElement.NamespaceURI != NS)
            {
                resposta.Items = new object[] { Mensagens(Mensagem("E160", "O documento não é um EnviarLoteRpsEnvio", "Envie o lote de RPS no esquema da prefeitura")) };
                resposta.ItemsElementName = new ItemsChoiceType3[] { ItemsChoiceType3.ListaMensagemRetorno };
                return Escreve(resposta);
            }
            tcLoteRps loteRps = Le<EnviarLoteRpsEnvio>(pedido).LoteRps;
            List<tcMensagemRetorno> erros = new List<tcMensagemRetorno>();
            if (loteRps.QuantidadeRps != loteRps.ListaRps.Length)
                erros.Add(Mensagem("E69", "QuantidadeRps (" + loteRps.QuantidadeRps + ") difere do número de RPS do lote (" + loteRps.ListaRps.Length + ")", "Informe em QuantidadeRps o número de RPS do lote"));
            foreach (XmlElement assinatura in pedido.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl))
            {
                SignedXml signedXml = new SignedXml(pedido);
                signedXml.LoadXml(assinatura);
                if (!signedXml.CheckSignature())
                    erros.Add(Mensagem("E47", "Assinatura inválida em " + ((XmlElement)assinatura.PreviousSibling).LocalName, "Assine o documento com o certificado do prestador"));
            }
            foreach (tcRps rps in loteRps.ListaRps)
            {
                if (AchaNotaDoRps(rps.InfRps.Prestador.Cnpj, rps.InfRps.IdentificacaoRps) != null)
                    erros.Add(Mensagem("E10", "RPS já informado (número " + rps.InfRps.IdentificacaoRps.Numero + ", série " + rps.InfRps.IdentificacaoRps.Serie + ")", "Envie um RPS com outro número"));
            }

            Lote lote = new Lote { Cnpj = loteRps.Cnpj, NumeroLote = loteRps.NumeroLote };
            if (erros.Count > 0)
            {
                lote.Situacao = 3;
                lote.Mensagens = new ListaMensagemRetorno { MensagemRetorno = erros.ToArray() };
            }
            else
            {
                lote.Situacao = 4;
                lote.Notas = new tcCompNfse[loteRps.ListaRps.Length];
                for (int ind = 0; ind < lote.Notas.Length; ind++)
                    lote.Notas[ind] = GeraNota(loteRps.ListaRps[ind].InfRps);
            }
            string protocolo = (lotes.Count + 1).ToString();
            lotes[protocolo] = lote;

            resposta.Items = new object[] { lote.NumeroLote, DateTime.Now, protocolo };
            resposta.ItemsElementName = new ItemsChoiceType3[] { ItemsChoiceType3.NumeroLote, ItemsChoiceType3.DataRecebimento, ItemsChoiceType3.Protocolo };
            return Escreve(resposta);
        }

        /// <summary>Turns an RPS into the provider's next NFS-e (1, 2, 3...).</summary>
        private tcCompNfse GeraNota(tcInfRps rps)
        {
            string cnpj = rps.Prestador.Cnpj;
            int numero = notas.FindAll(n => n.CompNfse.Nfse.InfNfse.PrestadorServico.IdentificacaoPrestador.Cnpj == cnpj).Count + 1;
            string codigoVerificacao;
            using (SHA1 sha1 = SHA1.Create())
                codigoVerificacao = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(cnpj + "/" + numero)), 0, 4).Replace("-", "");

            tcInfNfse inf = new tcInfNfse();
            inf.id = "Nfse" + numero;
            inf.Numero = numero.ToString();
            inf.CodigoVerificacao = codigoVerificacao;
            inf.DataEmissao = DateTime.Now;
            inf.IdentificacaoRps = rps.IdentificacaoRps;
            inf.DataEmissaoRps = rps.DataEmissao;
            inf.NaturezaOperacao = rps.NaturezaOperacao;
            inf.OptanteSimplesNacional = rps.OptanteSimplesNacional;
            inf.IncentivadorCultural = rps.IncentivadorCultural;
            inf.Competencia = rps.DataEmissao;
            inf.Servico = rps.Servico;
            inf.PrestadorServico = new tcDadosPrestador { IdentificacaoPrestador = rps.Prestador };
            inf.TomadorServico = rps.Tomador;
            inf.IntermediarioServico = rps.IntermediarioServico;
            inf.OrgaoGerador = new tcIdentificacaoOrgaoGerador { CodigoMunicipio = rps.Servico.CodigoMunicipio };

            tcCompNfse compNfse = new tcCompNfse { Nfse = new tcNfse { InfNfse = inf } };
            notas.Add(new Nota { CompNfse = compNfse });
            return compNfse;
        }

        /// <summary>
        /// Cancels the note and echoes the request with Sucesso true and DataHora. An unknown or cancelled
        /// note gets Sucesso false and its messages, with the rest of the structure sent empty, as the city does.
        /// </summary>
        private string Cancela(XmlDocument pedido)
        {
            tcInfPedidoCancelamento infPedido = Le<CancelarNfseEnvio>(pedido).Pedido.InfPedidoCancelamento;
            tcIdentificacaoNfse identificacao = infPedido.IdentificacaoNfse;
            Nota nota = AchaNota(identificacao.Cnpj, identificacao.Numero);
            ListaMensagemRetorno erro = null;
            if (nota == null)
                erro = Mensagens(Mensagem("E78", "NFS-e " + identificacao.Numero + " não encontrada", "Confira o número da NFS-e e o prestador"));
            else if (nota.Cancelada)
                erro = Mensagens(Mensagem("E79", "NFS-e " + identificacao.Numero + " já está cancelada", "Nenhuma"));
            else
                nota.Cancelada = true;

            bool sucesso = erro == null;
            string dataHora = sucesso ? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") : "";
            XElement confirmacao = new XElement(ns + "Confirmacao",
                new XElement(ns + "Pedido",
                    new XElement(ns + "InfPedidoCancelamento", sucesso ? new XAttribute("id", infPedido.id ?? "") : null,
                        new XElement(ns + "IdentificacaoNfse",
                            new XElement(ns + "Numero", sucesso ? identificacao.Numero : ""),
                            new XElement(ns + "Cnpj", sucesso ? identificacao.Cnpj : ""),
                            new XElement(ns + "InscricaoMunicipal", sucesso ? identificacao.InscricaoMunicipal : ""),
                            new XElement(ns + "CodigoMunicipio", sucesso ? identificacao.CodigoMunicipio.ToString() : "")),
                        new XElement(ns + "CodigoCancelamento", sucesso ? infPedido.CodigoCancelamento : ""))),
                sucesso ? new XElement(ns + "DataHoraCancelamento", dataHora) : null,
                new XElement(ns + "InfConfirmacaoCancelamento",
                    new XElement(ns + "Sucesso", sucesso ? "true" : "false"),
                    new XElement(ns + "DataHora", dataHora)));
            return new XElement(ns + "CancelarNfseResposta", new XElement(ns + "Cancelamento", confirmacao),
                sucesso ? null : XElement.Parse(Escreve(erro))).ToString(SaveOptions.DisableFormatting);
        }

        private Lote AchaLote(string cnpj, string protocolo)
        {
            Lote lote;
            return lotes.TryGetValue(protocolo, out lote) && lote.Cnpj == cnpj ? lote : null;
        }

        private Nota AchaNota(string cnpj, string numero)
        {
            return notas.Find(n => n.CompNfse.Nfse.InfNfse.PrestadorServico.IdentificacaoPrestador.Cnpj == cnpj && n.CompNfse.Nfse.InfNfse.Numero == numero);
        }

        private Nota AchaNotaDoRps(string cnpj, tcIdentificacaoRps rps)
        {
            return notas.Find(n => n.CompNfse.Nfse.InfNfse.PrestadorServico.IdentificacaoPrestador.Cnpj == cnpj && n.CompNfse.Nfse.InfNfse.IdentificacaoRps.Numero == rps.Numero
                && n.CompNfse.Nfse.InfNfse.IdentificacaoRps.Serie == rps.Serie && n.CompNfse.Nfse.InfNfse.IdentificacaoRps.Tipo == rps.Tipo);
        }

        private static tcMensagemRetorno Mensagem(string codigo, string mensagem, string correcao)
        {
            return new tcMensagemRetorno { Codigo = codigo, Mensagem = mensagem, Correcao = correcao };
        }

        private static ListaMensagemRetorno Mensagens(tcMensagemRetorno mensagem)
        {
            return new ListaMensagemRetorno { MensagemRetorno = new tcMensagemRetorno[] { mensagem } };
        }

        private static T Le<T>(XmlDocument documento)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new XmlNodeReader(documento));
        }

        private static string Escreve(object documento)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", NS);
            XmlWriterSettings configuracao = new XmlWriterSettings();
            configuracao.OmitXmlDeclaration = true;
            StringWriter texto = new StringWriter();
            using (XmlWriter escritor = XmlWriter.Create(texto, configuracao))
                new XmlSerializer(documento.GetType()).Serialize(escritor, documento, namespaces);
            return texto.ToString();
        }
    }
}
