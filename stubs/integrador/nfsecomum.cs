// Stand-in for the NFS-e integrator's library: nfsecomum, the part that the host hands to every plug-in.
// Only the members that plugin_abaco and the example call are here, each doing its real work.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Schema;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        /// <summary>
        /// Appends a time-stamped line to integrador.log in the current folder.
        /// </summary>
        public static void WriteLine(string texto)
        {
            File.AppendAllText("integrador.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + texto + Environment.NewLine);
        }
    }

    public static class AssinadorXml
    {
        /// <summary>
        /// Signs every element named tag (XML-DSig, RSA-SHA1, SHA1 digest, enveloped-signature and C14N)
        /// by a reference to its atributoId, and puts the Signature right after the element in its parent.
        /// tagPai is not used: the plug-in always passes null.
        /// </summary>
        public static void AssinaXML(X509Certificate2 certificado, string tag, string atributoId, string tagPai, ref XmlDocument xml)
        {
            XmlNodeList lista = xml.GetElementsByTagName(tag, "*");
            XmlElement[] elementos = new XmlElement[lista.Count];
            for (int ind = 0; ind < lista.Count; ind++)
                elementos[ind] = (XmlElement)lista[ind];

            foreach (XmlElement elemento in elementos)
            {
                SignedXml signedXml = new SignedXml(xml);
                signedXml.SigningKey = certificado.PrivateKey;
                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

                Reference referencia = new Reference("#" + elemento.GetAttribute(atributoId));
                referencia.DigestMethod = SignedXml.XmlDsigSHA1Url;
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                signedXml.AddReference(referencia);

                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                signedXml.KeyInfo = keyInfo;

                signedXml.ComputeSignature();
                elemento.ParentNode.InsertAfter(xml.ImportNode(signedXml.GetXml(), true), elemento);
            }
        }
    }

    public static class ValidadorXml
    {
        /// <summary>
        /// Validates the document against the schema file arquivoXsd in pasta (empty: the folder of the
        /// running program) and throws with the schema's message when it is invalid.
        /// </summary>
        public static void ValidaXML(string pasta, string arquivoXsd, XmlDocument xml)
        {
            if (pasta == "")
                pasta = AppDomain.CurrentDomain.BaseDirectory;
            XmlReaderSettings configuracao = new XmlReaderSettings();
            configuracao.ValidationType = ValidationType.Schema;
            configuracao.Schemas.Add(null, Path.Combine(pasta, arquivoXsd));
            configuracao.ValidationEventHandler += delegate (object sender, ValidationEventArgs e)
            {
                throw new Exception("XML inválido (" + arquivoXsd + "): " + e.Message);
            };
            using (XmlReader leitor = XmlReader.Create(new XmlNodeReader(xml), configuracao))
            {
                while (leitor.Read()) { }
            }
        }
    }

    public static class GravaXmlPrefeitura
    {
        public static void GravaXmlPrefeituraConsulta(string cnpj, string numeroNota, string xml)
        {
            Grava("DirXmlPrefeituraConsulta", cnpj, numeroNota, xml);
        }

        public static void GravaXmlPrefeituraCancelamento(string cnpj, string numeroNota, string xml)
        {
            Grava("DirXmlPrefeituraCancelamento", cnpj, numeroNota, xml);
        }

        /// <summary>
        /// Writes the city's reply as cnpj_numeroNota.xml in the folder that the provider's setting names,
        /// or in a folder named after the setting when it isn't set.
        /// </summary>
        private static void Grava(string configuracao, string cnpj, string numeroNota, string xml)
        {
            string pasta = Funcoes.FunGenericas.BuscaComplementosConfigurador(cnpj, configuracao);
            if (pasta == "")
                pasta = configuracao;
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, cnpj + "_" + numeroNota + ".xml"), xml);
        }
    }
}
