/*
 * Gives each test a fresh, isolated setting for the plug-in: a unique temporary folder that
 * becomes the process's current directory, a copy of integrador_nfse.xml inside it, and a
 * prefeitura.ServidorPrefeitura listening on a free loopback port. xUnit creates a new instance
 * per test, so the constructor prepares this before each test and Dispose removes it afterwards.
 * Environment.CurrentDirectory is process-wide, which is why the assembly attribute turns off
 * parallel tests. Without it, concurrent tests would read and write each other's folders. The
 * helpers read request files from the test output folder, call the plug-in with the local url and
 * certificate, and return the response string it fills by ref.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// Each test: a temporary working folder with the example's integrador_nfse.xml, the city's replacement
    /// on a free loopback port, and the plug-in as the host holds it.
    /// </summary>
    public abstract class Ambiente : IDisposable
    {
        protected const string CNPJ = "11222333000181";
        protected static readonly string pastaTestes = AppDomain.CurrentDomain.BaseDirectory;

        protected nfsecomum.IPluginSolucao plugin = new plugins.plugin_abaco();
        /// <summary>
        /// The certificate file is read from the test output folder, not from the temporary working
        /// folder.
        /// </summary>
        protected readonly X509Certificate2 certificado = new X509Certificate2(Path.Combine(pastaTestes, "teste.pfx"), "teste");
        protected readonly string url;
        private readonly prefeitura.ServidorPrefeitura servidor = new prefeitura.ServidorPrefeitura();
        private readonly string pastaOriginal = Environment.CurrentDirectory;
        /// <summary>
        /// The Guid in "N" format gives each test its own folder name, so leftovers from one test
        /// can't be seen by another.
        /// </summary>
        private readonly string pasta = Path.Combine(Path.GetTempPath(), "plugin_abaco_" + Guid.NewGuid().ToString("N"));

        protected Ambiente()
        {
            Directory.CreateDirectory(pasta);
            File.Copy(Path.Combine(pastaTestes, "integrador_nfse.xml"), Path.Combine(pasta, "integrador_nfse.xml"));
            // Every relative path used by the plug-in and the tests (integrador_nfse.xml, lotes,
            // xml_consulta and so on) now resolves inside this folder.
            Environment.CurrentDirectory = pasta;
            // Binding to port 0 lets the OS pick an unused port, which is read back and released
            // before the server starts on it.
            TcpListener sonda = new TcpListener(IPAddress.Loopback, 0);
            sonda.Start();
            int porta = ((IPEndPoint)sonda.LocalEndpoint).Port;
            sonda.Stop();
            // The server prefix ends in a slash, while url does not, because callers append
            // service paths such as "/acancelarnfse" to url.
            servidor.Inicia("http://127.0.0.1:" + porta + "/servlet/");
            url = "http://127.0.0.1:" + porta + "/servlet";
        }

        public void Dispose()
        {
            servidor.Para();
            // The original directory is restored before the recursive delete, so the process is no
            // longer working inside the folder being removed.
            Environment.CurrentDirectory = pastaOriginal;
            Directory.Delete(pasta, true);
        }

        /// <summary>One of the example's request files, read as the host reads it.</summary>
        protected static T Pedido<T>(string arquivo)
        {
            // Requests come from the output folder, so a test's changes to a deserialized object
            // never alter the file other tests read.
            using (FileStream leitor = File.OpenRead(Path.Combine(pastaTestes, arquivo)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }

        protected string Envia(nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
            return resposta;
        }

        protected string EnviaLote()
        {
            return Envia(Pedido<nfsetipos.BeltaroEnviarLoteRpsEnvio>("enviar.xml"));
        }

        protected string Cancela()
        {
            string resposta = "";
            plugin.BeltaroCancelarNfse(Pedido<nfsetipos.BeltaroCancelarNfseEnvio>("cancelar.xml"), url, certificado, ref resposta);
            return resposta;
        }

        /// <summary>
        /// Replaces the text between the first opening and closing tags named nome in the working
        /// copy of integrador_nfse.xml. For example, nome "removePonto" and valor "nao" turn
        /// &lt;removePonto&gt;x&lt;/removePonto&gt; into
        /// &lt;removePonto&gt;nao&lt;/removePonto&gt;. Only this test's copy changes.
        /// </summary>
        protected static void MudaConfiguracao(string nome, string valor)
        {
            string texto = File.ReadAllText("integrador_nfse.xml");
            // Adding nome.Length + 2 skips past the "<" and ">" around the tag name, so inicio
            // points at the first character of the current value.
            int inicio = texto.IndexOf("<" + nome + ">") + nome.Length + 2;
            File.WriteAllText("integrador_nfse.xml", texto.Substring(0, inicio) + valor + texto.Substring(texto.IndexOf("</" + nome + ">")));
        }
    }
}
