// The host's part, as the NFS-e integrator does it: creates the plug-in, reads the request file into the
// matching nfsetipos type, loads the provider's certificate when one is given, calls the operation and
// prints the answer. Run it from a folder that holds integrador_nfse.xml.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace exemplo
{
    /// <summary>
    /// Command-line host for a single plug-in: picks the operation from args[0], reads the request
    /// XML, and returns 0 on success, 1 when any step throws and 2 on a usage error.
    /// </summary>
    public static class Programa
    {
        /// <summary>
        /// Printed to standard error, with exit code 2, when the argument count is wrong or args[0]
        /// names no known operation.
        /// </summary>
        private const string USO = "uso: exemplo versao\n" +
            "      exemplo enviar|consultarlote|consultarnfserps|consultarnfse|cancelar <url> <pedido.xml> [<certificado.pfx> <senha>]\n" +
            "      exemplo enviarsincrono <url> <pedido.xml> <tentativas> <intervalo> [<certificado.pfx> <senha>]";

        public static int Main(string[] args)
        {
            nfsecomum.IPluginSolucao plugin = new plugins.plugin_abaco();
            string resposta = "";
            // Only the exact one-argument form answers the version query; "versao" with more
            // arguments falls through to the count check and, if that passes, to the default case.
            if (args.Length == 1 && args[0] == "versao")
            {
                string producao = "";
                string homologacao = "";
                plugin.Versao(ref resposta);
                plugin.RetornaURLs(ref producao, ref homologacao);
                Console.WriteLine(resposta + "\n" + producao + "\n" + homologacao);
                return 0;
            }
            // Index of the optional certificate path, since enviarsincrono carries tentativas and
            // intervalo first. Example: "enviar u p.xml c.pfx s" has 5 arguments, 3 + 2, so
            // args[3] and args[4] are the certificate file and its password.
            int posicaoCertificado = args.Length > 0 && args[0] == "enviarsincrono" ? 5 : 3;
            if (args.Length != posicaoCertificado && args.Length != posicaoCertificado + 2)
            {
                Console.Error.WriteLine(USO);
                return 2;
            }
            string url = args[1];
            try
            {
                // Loaded inside the try so a missing file or a wrong password ends as a printed
                // message and exit 1; without the two trailing arguments the plug-in receives
                // null.
                X509Certificate2 certificado = args.Length > posicaoCertificado ? new X509Certificate2(args[posicaoCertificado], args[posicaoCertificado + 1]) : null;
                switch (args[0])
                {
                    case "enviar":
                        plugin.BeltaroEnviarLoteRps(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[2]), url, certificado, ref resposta);
                        break;
                    case "enviarsincrono":
                        // A non-numeric tentativas or intervalo makes int.Parse throw, which the
                        // catch below turns into exit 1.
                        plugin.BeltaroEnviarLoteRpsSincrono(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[2]), url, certificado, int.Parse(args[3]), int.Parse(args[4]), ref resposta);
                        break;
                    case "consultarlote":
                        plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>(args[2]), url, certificado, ref resposta);
                        break;
                    case "consultarnfserps":
                        plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>(args[2]), url, certificado, ref resposta);
                        break;
                    case "consultarnfse":
                        plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>(args[2]), url, certificado, ref resposta);
                        break;
                    case "cancelar":
                        plugin.BeltaroCancelarNfse(Le<nfsetipos.BeltaroCancelarNfseEnvio>(args[2]), url, certificado, ref resposta);
                        break;
                    default:
                        Console.Error.WriteLine(USO);
                        return 2;
                }
            }
            catch (Exception e)
            {
                // Errors go to standard output, unlike the usage text, and resposta is not printed
                // in that case.
                Console.WriteLine(e.Message);
                return 1;
            }
            Console.WriteLine(resposta);
            return 0;
        }

        /// <summary>
        /// Deserializes the whole file as T; a root element that doesn't match T's XmlRoot makes
        /// Deserialize throw, which Main reports as exit 1, and the using still closes the file.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (FileStream leitor = File.OpenRead(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }
    }
}
