/*
 * Tests the rules underneath the operations: the raw values the plug-in stores from the
 * municipality, the XML signatures in the logged send, and the error paths. Those paths cover a
 * missing certificate, a duplicate or unknown lot, zero attempts, schema failure, an unknown NFSe,
 * and 15-digit NFSe numbers. Each test sends and queries through Ambiente's helpers. Then it reads
 * files that the plug-in leaves in the working folder, such as xml_consulta/<CNPJ>_<n>.xml and
 * integrador.log. Valores pulls the first Valores element out of a saved municipality XML so
 * amounts can be compared as text.
 */
using System;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

namespace tests
{
    /// <summary>The rules, branches and error paths that the operations rest on.</summary>
    public class RegrasTestes : Ambiente
    {
        [Fact]
        public void Valores_enviados_a_prefeitura()
        {
            EnviaLote();
            string resposta = "";
            nfsetipos.BeltaroConsultarNfseEnvio consulta = Pedido<nfsetipos.BeltaroConsultarNfseEnvio>("consultarnfse.xml");
            plugin.BeltaroConsultarNfse(consulta, url, certificado, ref resposta);
            XmlElement valores = Valores(Path.Combine("xml_consulta", CNPJ + "_1.xml"));
            // Amounts are read as the municipality's text, with two decimals and a point
            // separator, not as parsed numbers.
            Assert.Equal("105.00", valores["ValorServicos"].InnerText);
            Assert.Equal("85.00", valores["BaseCalculo"].InnerText);
            Assert.Equal("0.05", valores["Aliquota"].InnerText);
            Assert.Equal("5.00", valores["ValorIssRetido"].InnerText);
            Assert.Equal("94.35", valores["ValorLiquidoNfse"].InnerText);
            // Valores sits under Servico, whose parent holds NaturezaOperacao, hence the two
            // ParentNode steps.
            Assert.Equal("1", valores.ParentNode.ParentNode["NaturezaOperacao"].InnerText);
            // Under the default setting the point is removed from the service item code, so the
            // text reads "105"; with removePonto set to "nao" below it becomes "1.05".
            Assert.Equal("105", valores.ParentNode["ItemListaServico"].InnerText);

            // Reusing the same request object with a new starting number queries NFSe 2, which has
            // no retained ISS: ValorIssRetido is absent and BaseCalculo equals ValorLiquidoNfse at
            // 50.00.
            consulta.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = "2";
            plugin.BeltaroConsultarNfse(consulta, url, certificado, ref resposta);
            valores = Valores(Path.Combine("xml_consulta", CNPJ + "_2.xml"));
            Assert.Null(valores["ValorIssRetido"]);
            Assert.Equal("50.00", valores["BaseCalculo"].InnerText);
            Assert.Equal("50.00", valores["ValorLiquidoNfse"].InnerText);
            Assert.Equal("3", valores.ParentNode.ParentNode["NaturezaOperacao"].InnerText);

            MudaConfiguracao("removePonto", "nao");
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Pedido<nfsetipos.BeltaroEnviarLoteRpsEnvio>("enviar.xml");
            // New RPS numbers 3 and 4 avoid the server's duplicate-RPS refusal, code E10, so the
            // lot is accepted and issues NFSe 3 and 4.
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = "3";
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = "4";
            Envia(envio);
            consulta.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = "3";
            plugin.BeltaroConsultarNfse(consulta, url, certificado, ref resposta);
            Assert.Equal("1.05", Valores(Path.Combine("xml_consulta", CNPJ + "_3.xml")).ParentNode["ItemListaServico"].InnerText);
        }

        [Fact]
        public void Assinaturas_do_lote_conferem()
        {
            EnviaLote();
            string log = File.ReadAllText("integrador.log");
            // The signed request is taken from the log: from the first '<' after the "ENVIO
            // assinado" marker to the end of that line.
            int inicio = log.IndexOf('<', log.IndexOf("ENVIO assinado"));
            XmlDocument assinado = new XmlDocument();
            // Whitespace must be kept exactly as signed, or the canonicalized digests would no
            // longer match.
            assinado.PreserveWhitespace = true;
            assinado.LoadXml(log.Substring(inicio, log.IndexOf('\n', inicio) - inicio).Trim());
            XmlNodeList assinaturas = assinado.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            // The logged lot carries three ds:Signature elements, and each is verified on its own.
            Assert.Equal(3, assinaturas.Count);
            foreach (XmlElement assinatura in assinaturas)
            {
                SignedXml signedXml = new SignedXml(assinado);
                signedXml.LoadXml(assinatura);
                // CheckSignature with no argument verifies against the key carried in the
                // signature's KeyInfo.
                Assert.True(signedXml.CheckSignature());
            }
        }

        [Fact]
        public void Lote_sem_complementos_nem_assinatura_grava_o_primeiro_rps()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Pedido<nfsetipos.BeltaroEnviarLoteRpsEnvio>("enviar.xml");
            envio.ComplementoRps = null;
            string resposta = "";
            // With a null certificate and no ComplementoRps the lot is still accepted and writes
            // the same three-line lot file as a signed send.
            plugin.BeltaroEnviarLoteRps(envio, url, null, ref resposta);
            Assert.Contains("<Protocolo>1</Protocolo>", resposta);
            Assert.Equal(new[] { "1", "A", "1" }, File.ReadAllLines(Path.Combine("lotes", CNPJ + ".1")));
        }

        [Fact]
        public void Lote_recusado_pela_prefeitura_chega_como_mensagens()
        {
            EnviaLote();
            string resposta = "";
            // The lot was already sent above, so the server refuses it. The synchronous call then
            // returns the refusal as messages (E10, RPS 1 series A) without any CompNfse.
            plugin.BeltaroEnviarLoteRpsSincrono(Pedido<nfsetipos.BeltaroEnviarLoteRpsEnvio>("enviar.xml"), url, certificado, 3, 0, ref resposta);
            Assert.Contains("<ListaMensagemRetorno><MensagemRetorno><Codigo>E10</Codigo><Mensagem>RPS já informado (número 1, série A)</Mensagem>", resposta);
            Assert.DoesNotContain("<CompNfse>", resposta);
        }

        [Fact]
        public void Protocolo_desconhecido_recorre_a_situacao_do_lote()
        {
            nfsetipos.BeltaroConsultarLoteRpsEnvio consulta = Pedido<nfsetipos.BeltaroConsultarLoteRpsEnvio>("consultarlote.xml");
            // Protocol 99 is unknown to the server. The response then reports Situacao 1 and
            // contains no E403.
            consulta.ConsultarLoteRpsEnvio.Protocolo = "99";
            string resposta = "";
            plugin.BeltaroConsultarLoteRps(consulta, url, certificado, ref resposta);
            Assert.Contains("<Situacao>1</Situacao>", resposta);
            Assert.DoesNotContain("E403", resposta);
        }

        [Fact]
        public void Sem_tentativas_o_lote_ainda_nao_foi_processado()
        {
            string resposta = "";
            // With 0 as the first numeric argument the lot is never queried, so the answer is the
            // E99 "not yet processed" message.
            plugin.BeltaroEnviarLoteRpsSincrono(Pedido<nfsetipos.BeltaroEnviarLoteRpsEnvio>("enviar.xml"), url, certificado, 0, 0, ref resposta);
            Assert.Contains("<Codigo>E99</Codigo><Mensagem>O lote ainda não foi processado</Mensagem>", resposta);
        }

        [Fact]
        public void Pedido_invalido_para_na_validacao()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Pedido<nfsetipos.BeltaroEnviarLoteRpsEnvio>("enviar.xml");
            // Clearing the CNPJ choice makes the request invalid against nfse_abaco.xsd. The
            // thrown exception names the schema, and no lotes folder exists afterwards, so nothing
            // was written before validation.
            envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item = null;
            Exception erro = Assert.ThrowsAny<Exception>(() => Envia(envio));
            Assert.Contains("nfse_abaco.xsd", erro.Message);
            Assert.False(Directory.Exists("lotes"));
        }

        [Fact]
        public void Cancelamento_de_nota_desconhecida_devolve_a_mensagem_da_prefeitura()
        {
            // Cancelling without sending a lot first targets an NFSe the server doesn't know,
            // giving E78 and no xml_cancelamento folder.
            string resposta = Cancela();
            Assert.Contains("<ListaMensagemRetorno><MensagemRetorno><Codigo>E78</Codigo>", resposta);
            Assert.False(Directory.Exists("xml_cancelamento"));
        }

        [Fact]
        public void Numero_da_nfse_com_15_digitos()
        {
            // retornaNumeroNfse reduces both the 15-digit form and a zero-padded number to "123".
            Assert.Equal("123", plugins.plugin_abaco.retornaNumeroNfse("202600000000123"));
            Assert.Equal("123", plugins.plugin_abaco.retornaNumeroNfse("0123"));
            nfsetipos.ConsultarNfseFaixaEnvio consulta = Pedido<nfsetipos.BeltaroConsultarNfseEnvio>("consultarnfse.xml").ConsultarNfseFaixaEnvio;
            consulta.Faixa.NumeroNfseInicial = "202600000000007";
            // ConverteConsultarNfseEnvio applies the same reduction, turning the 15-digit starting
            // number into NumeroNfse "7".
            Assert.Equal("7", ((plugins.plugin_abaco)plugin).ConverteConsultarNfseEnvio(consulta).NumeroNfse);
        }

        private static XmlElement Valores(string arquivo)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(arquivo);
            // Takes the first Valores element in document order; the files checked here hold one
            // NFSe each.
            return (XmlElement)xml.GetElementsByTagName("Valores")[0];
        }
    }
}
