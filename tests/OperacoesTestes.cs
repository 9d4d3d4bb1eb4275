/*
 * Drives each public operation of plugins.plugin_abaco through nfsecomum.IPluginSolucao, against
 * the local municipality server set up by Ambiente. Most tests first send the example lot with
 * EnviaLote so the server holds NFSe numbers 1 and 2, then query or cancel. They check both the
 * response string and the files the plug-in writes under lotes, xml_consulta and xml_cancelamento.
 * One test skips the plug-in operations: it calls the SOAP proxies directly through Chama to check
 * each Converte method in both directions. The last test checks the helpers that build the
 * cancellation response from raw XML.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace tests
{
    /// <summary>Each operation of the plug-in, through nfsecomum.IPluginSolucao as the host calls it.</summary>
    public class OperacoesTestes : Ambiente
    {
        [Fact]
        public void Identifica_o_plugin()
        {
            string versao = "";
            string producao = "";
            string homologacao = "";
            // Versao and RetornaURLs report through ref parameters, so the locals start empty and
            // are compared afterwards.
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("13", versao);
            Assert.Equal("http://www.e-nfs.com.br/MUNICIPIO/servlet", producao);
            Assert.Equal("http://www.e-nfs.com.br/MUNICIPIO_homologa/servlet", homologacao);
        }

        [Fact]
        public void Envia_lote_e_grava_o_arquivo_do_lote()
        {
            string resposta = EnviaLote();
            Assert.Contains("<EnviarLoteRpsResposta", resposta);
            Assert.Contains("<NumeroLote>1</NumeroLote>", resposta);
            Assert.Contains("<DataRecebimento>", resposta);
            Assert.Contains("<Protocolo>1</Protocolo>", resposta);
            // The lot file is named by CNPJ and lot number 1 and is written under lotes in the
            // working folder.
            Assert.Equal(new[] { "1", "A", "1" }, File.ReadAllLines(Path.Combine("lotes", CNPJ + ".1")));
        }

        [Fact]
        public void Envia_e_espera_devolve_as_nfse_do_lote()
        {
            string resposta = "";
            // The response is a ConsultarLoteRpsResposta rather than a send response, so the
            // synchronous call both sends the lot and queries it. The 3 and 0 are the numeric
            // arguments this call takes; Sem_tentativas_o_lote_ainda_nao_foi_processado shows the
            // result when the first of them is 0.
            plugin.BeltaroEnviarLoteRpsSincrono(Pedido<nfsetipos.BeltaroEnviarLoteRpsEnvio>("enviar.xml"), url, certificado, 3, 0, ref resposta);
            Assert.Contains("<ConsultarLoteRpsResposta", resposta);
            Assert.Contains("<Situacao>4</Situacao>", resposta);
            Assert.Contains("<CompNfse><Nfse><InfNfse><Numero>1</Numero>", resposta);
        }

        [Fact]
        public void Consulta_lote_devolve_a_nfse_e_grava_o_xml_da_prefeitura()
        {
            EnviaLote();
            string resposta = "";
            // resposta is reused by ref, so this RPS query's output is overwritten by the lot
            // query below and only the lot query's result is asserted.
            plugin.BeltaroConsultarNfseRps(Pedido<nfsetipos.BeltaroConsultarNfseRpsEnvio>("consultarnfserps.xml"), url, certificado, ref resposta);
            plugin.BeltaroConsultarLoteRps(Pedido<nfsetipos.BeltaroConsultarLoteRpsEnvio>("consultarlote.xml"), url, certificado, ref resposta);
            Assert.Contains("<Situacao>4</Situacao>", resposta);
            Assert.Contains("<InfNfse><Numero>1</Numero><CodigoVerificacao>", resposta);
            Assert.Contains("<IdentificacaoRps><Numero>1</Numero>", resposta);
            // The municipality's raw XML for NFSe 1 is saved as xml_consulta/<CNPJ>_1.xml
            // alongside the converted response.
            Assert.Contains("<ListaNfse>", File.ReadAllText(Path.Combine("xml_consulta", CNPJ + "_1.xml")));
        }

        [Fact]
        public void Consulta_nfse_por_rps()
        {
            EnviaLote();
            string resposta = "";
            // consultarnfserps.xml asks for RPS 2, which the lot sent by EnviaLote turned into
            // NFSe 2, so both the response and the saved file carry number 2.
            plugin.BeltaroConsultarNfseRps(Pedido<nfsetipos.BeltaroConsultarNfseRpsEnvio>("consultarnfserps.xml"), url, certificado, ref resposta);
            Assert.Contains("<ConsultarNfseRpsResposta", resposta);
            Assert.Contains("<InfNfse><Numero>2</Numero><CodigoVerificacao>", resposta);
            Assert.Contains("<IdentificacaoRps><Numero>2</Numero>", resposta);
            Assert.Contains("<Numero>2</Numero>", File.ReadAllText(Path.Combine("xml_consulta", CNPJ + "_2.xml")));
        }

        [Fact]
        public void Consulta_nfse_por_numero()
        {
            EnviaLote();
            string resposta = "";
            plugin.BeltaroConsultarNfse(Pedido<nfsetipos.BeltaroConsultarNfseEnvio>("consultarnfse.xml"), url, certificado, ref resposta);
            // BeltaroConsultarNfse answers with a ConsultarNfseFaixaResposta, the range-query
            // shape, even for one number.
            Assert.Contains("<ConsultarNfseFaixaResposta", resposta);
            Assert.Contains("<ListaNfse><CompNfse><Nfse><InfNfse><Numero>1</Numero><CodigoVerificacao>", resposta);
            Assert.True(File.Exists(Path.Combine("xml_consulta", CNPJ + "_1.xml")));
        }

        [Fact]
        public void Cancela_nfse_e_grava_o_xml_da_prefeitura()
        {
            EnviaLote();
            string resposta = Cancela();
            // The confirmation is checked down to the prefix of IdentificacaoNfse, including the
            // issuer's CNPJ, municipal registration and municipality code from the example
            // request.
            Assert.Contains("<RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>1</Numero><CpfCnpj><Cnpj>" + CNPJ + "</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>5103403</CodigoMunicipio>", resposta);
            Assert.Contains("<CodigoCancelamento>1</CodigoCancelamento>", resposta);
            Assert.Contains("<Sucesso>true</Sucesso>", File.ReadAllText(Path.Combine("xml_cancelamento", CNPJ + "_1.xml")));
            // Removing the folder makes the next step show whether a refused cancellation writes
            // anything.
            Directory.Delete("xml_cancelamento", true);
            // The server remembers NFSe 1 as cancelled, so the second attempt comes back with code
            // E79 and, as the next assertion shows, no xml_cancelamento folder is created.
            Assert.Contains("<Codigo>E79</Codigo>", Cancela());
            Assert.False(Directory.Exists("xml_cancelamento"));
        }

        [Fact]
        public void Converte_respostas_tipadas_da_prefeitura()
        {
            plugins.plugin_abaco abaco = (plugins.plugin_abaco)plugin;
            EnviaLote();

            // Each step converts the host request into the municipality's type, posts it through
            // the proxy, and converts the typed answer back.
            nfse_abaco.ConsultarLoteRpsResposta lote = Chama<nfse_abaco.ConsultarLoteRpsResposta>(new proxy_abaco.ConsultarLoteRps(), "/aconsultarloterps",
                abaco.ConverteConsultarLoteRpsEnvio(Pedido<nfsetipos.BeltaroConsultarLoteRpsEnvio>("consultarlote.xml").ConsultarLoteRpsEnvio));
            nfsetipos.ConsultarLoteRpsResposta loteConvertido = abaco.ConverteConsultarLoteRpsResposta(lote);
            Assert.Equal(4, loteConvertido.Situacao);
            // Item is a choice member; for a successful lot query it holds
            // ConsultarLoteRpsRespostaListaNfse, and the cast would fail on a message list.
            nfsetipos.tcInfNfse nfse = ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)loteConvertido.Item).CompNfse[0].Nfse.InfNfse;
            Assert.Equal("1", nfse.Numero);
            Assert.Equal(5103403, nfse.OrgaoGerador.CodigoMunicipio);
            nfsetipos.tcInfDeclaracaoPrestacaoServico declaracao = nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            Assert.Equal("1", declaracao.Rps.IdentificacaoRps.Numero);
            // Values are decimals here, where RegrasTestes reads the same amounts as two-decimal
            // text from the raw XML.
            Assert.Equal(105.00m, declaracao.Servico.Valores.ValorServicos);
            Assert.Equal(104.35m, nfse.ValoresNfse.ValorLiquidoNfse);
            Assert.Equal(1, declaracao.Servico.ExigibilidadeISS);
            // ItemElementName records which choice was filled, so this shows the tomador is
            // identified by CPF, not CNPJ.
            Assert.Equal(nfsetipos.ItemChoiceType.Cpf, declaracao.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName);
            Assert.Equal("78005000", declaracao.Tomador.Endereco.Cep);

            nfsetipos.ConsultarNfseRpsEnvio pedidoRps = Pedido<nfsetipos.BeltaroConsultarNfseRpsEnvio>("consultarnfserps.xml").ConsultarNfseRpsEnvio;
            nfse_abaco.ConsultarNfseRpsResposta rps = Chama<nfse_abaco.ConsultarNfseRpsResposta>(new proxy_abaco.ConsultarNfsePorRps(), "/aconsultarnfseporrps", abaco.ConverteConsultarNfseRpsEnvio(pedidoRps));
            Assert.Equal("2", ((nfsetipos.tcCompNfse)abaco.ConverteConsultarNfseRpsResposta(rps).Item).Nfse.InfNfse.Numero);
            // pedidoRps is the deserialized object, so changing its number to 99 changes only the
            // next request, which the server answers with code E92 in a ListaMensagemRetorno.
            pedidoRps.IdentificacaoRps.Numero = "99";
            rps = Chama<nfse_abaco.ConsultarNfseRpsResposta>(new proxy_abaco.ConsultarNfsePorRps(), "/aconsultarnfseporrps", abaco.ConverteConsultarNfseRpsEnvio(pedidoRps));
            Assert.Equal("E92", ((nfsetipos.ListaMensagemRetorno)abaco.ConverteConsultarNfseRpsResposta(rps).Item).MensagemRetorno[0].Codigo);

            nfse_abaco.ConsultarNfseResposta porNumero = Chama<nfse_abaco.ConsultarNfseResposta>(new proxy_abaco.ConsultarNfse(), "/aconsultarnfse",
                abaco.ConverteConsultarNfseEnvio(Pedido<nfsetipos.BeltaroConsultarNfseEnvio>("consultarnfse.xml").ConsultarNfseFaixaEnvio));
            Assert.Equal("1", ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)abaco.ConverteConsultarNfseResposta(porNumero).Item).CompNfse[0].Nfse.InfNfse.Numero);

            nfse_abaco.CancelarNfseResposta cancelamento = Chama<nfse_abaco.CancelarNfseResposta>(new proxy_abaco.CancelarNfse(), "/acancelarnfse",
                abaco.ConverteCancelarNfseEnvio(Pedido<nfsetipos.BeltaroCancelarNfseEnvio>("cancelar.xml").CancelarNfseEnvio));
            nfsetipos.tcConfirmacaoCancelamento confirmacao = ((nfsetipos.RetCancelamento)abaco.ConverteCancelarNfseResposta(cancelamento).Item).NfseCancelamento[0].Confirmacao;
            Assert.Equal("1", confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            Assert.Equal("cancelamento1", confirmacao.Pedido.InfPedidoCancelamento.Id);
            Assert.Equal(1, confirmacao.Pedido.InfPedidoCancelamento.CodigoCancelamento);
            // DataHora must be filled from the answer, so it can't stay at DateTime's default
            // value.
            Assert.NotEqual(default(DateTime), confirmacao.DataHora);
        }

        [Fact]
        public void Auxiliares_da_resposta_de_cancelamento()
        {
            plugins.plugin_abaco abaco = (plugins.plugin_abaco)plugin;
            nfsetipos.BeltaroCancelarNfseEnvio envio = Pedido<nfsetipos.BeltaroCancelarNfseEnvio>("cancelar.xml");
            EnviaLote();
            Cancela();
            // ConverteCancelarNfseRespostaOrig takes the municipality's raw XML as a string plus
            // the original request, which supplies the identification echoed back.
            string confirmada = abaco.ConverteCancelarNfseRespostaOrig(File.ReadAllText(Path.Combine("xml_cancelamento", CNPJ + "_1.xml")), envio);
            Assert.Contains("<IdentificacaoNfse><Numero>1</Numero><CpfCnpj><Cnpj>" + CNPJ + "</Cnpj></CpfCnpj>", confirmada);
            Assert.Contains("<CodigoCancelamento>1</CodigoCancelamento>", confirmada);

            // A second cancellation of NFSe 1 is posted straight through the proxy so the refusal
            // text can be fed to the same helper, which turns it into a message list with E79.
            string recusada = new proxy_abaco.CancelarNfse { Url = url + "/acancelarnfse" }.Execute("", Escreve(abaco.ConverteCancelarNfseEnvio(envio.CancelarNfseEnvio)));
            Assert.Contains("<ListaMensagemRetorno><MensagemRetorno><Codigo>E79</Codigo>", abaco.ConverteCancelarNfseRespostaOrig(recusada, envio));

            // With an empty first argument MontaRetCancelamento builds the confirmation from the
            // request alone, giving number 1.
            Assert.Contains("<IdentificacaoNfse><Numero>1</Numero>", abaco.MontaRetCancelamento("", envio));
            MudaConfiguracao("numeroNotaPrefeitura", "n");
            // MudaConfiguracao writes to disk between calls, so a changed numeroNotaPrefeitura
            // takes effect on the next call. Here the number becomes the 15-digit form instead of
            // 1.
            Assert.Contains("<IdentificacaoNfse><Numero>202600000000001</Numero>", abaco.MontaRetCancelamento("", envio));
        }

        /// <summary>
        /// The proxies are separate classes, so Execute is found by reflection. It gets an empty
        /// first argument and the serialized request, and its string result is deserialized into T.
        /// </summary>
        private T Chama<T>(System.Web.Services.Protocols.SoapHttpClientProtocol proxy, string servico, object envio)
        {
            proxy.Url = url + servico;
            string resposta = (string)proxy.GetType().GetMethod("Execute").Invoke(proxy, new object[] { "", Escreve(envio) });
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(resposta));
        }

        private static string Escreve(object documento)
        {
            // StringWriter reports UTF-16, so the serializer writes encoding="utf-16" in the XML
            // declaration of the returned text.
            StringWriter texto = new StringWriter();
            new XmlSerializer(documento.GetType()).Serialize(texto, documento);
            return texto.ToString();
        }
    }
}
