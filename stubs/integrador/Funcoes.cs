// Stand-in for the NFS-e integrator's library: Funcoes, its shared helpers.
// Only the members that plugin_abaco calls are here, each doing its real work.
using System.IO;
using System.Text;
using System.Xml;

namespace Funcoes
{
    public static class FunGenericas
    {
        /// <summary>
        /// The provider's setting nome from integrador_nfse.xml in the current folder: under the root, one
        /// element per provider, its first child the CNPJ and the following children its settings.
        /// "" when the file, the provider or the setting is missing.
        /// </summary>
        public static string BuscaComplementosConfigurador(string cnpj, string nome)
        {
            if (!File.Exists("integrador_nfse.xml"))
                return "";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load("integrador_nfse.xml");
            foreach (XmlNode prestador in xmlDoc.DocumentElement.ChildNodes)
            {
                if (prestador.FirstChild == null || prestador.FirstChild.InnerText != cnpj)
                    continue;
                for (XmlNode param = prestador.FirstChild.NextSibling; param != null; param = param.NextSibling)
                {
                    if (param.LocalName == nome)
                        return param.InnerText;
                }
            }
            return "";
        }

        /// <summary>
        /// The text of the field campo in the complement of the RPS (numero, serie, tipo); "" when there is none.
        /// </summary>
        public static string BuscaCampoComplementoRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string campo, string numero, string serie, sbyte tipo)
        {
            if (envio.ComplementoRps == null)
                return "";
            foreach (nfsetipos.ComplementoRps complemento in envio.ComplementoRps)
            {
                nfsetipos.tcIdentificacaoRps rps = complemento.IdentificacaoRps;
                if (rps.Numero != numero || rps.Serie != serie || rps.Tipo != tipo || complemento.Any == null)
                    continue;
                foreach (XmlElement campoRps in complemento.Any)
                {
                    if (campoRps.LocalName == campo)
                        return campoRps.InnerText;
                }
            }
            return "";
        }

        public static string SoNumero(string texto)
        {
            StringBuilder numeros = new StringBuilder();
            foreach (char c in texto)
            {
                if (char.IsDigit(c))
                    numeros.Append(c);
            }
            return numeros.ToString();
        }
    }
}
