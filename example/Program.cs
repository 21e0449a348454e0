// Does the loading program's part: creates the plug-in, calls the operation named by the first
// argument (without the Beltaro prefix) and prints the reply.
using nfsecomum;
using nfsetipos;
using System;
using System.IO;
using System.Xml.Serialization;

class Program
{
    static int Main(string[] args)
    {
        IPluginSolucao plugin = new plugins.plugin_santanadoparnaiba();
        string resposta = "";
        // With no arguments the switch gets "", which falls to the usage text and exit code 1.
        switch (args.Length > 0 ? args[0] : "")
        {
            case "RetornaURLs":
                string producao = "", homologacao = "";
                plugin.RetornaURLs(ref producao, ref homologacao);
                resposta = "producao: " + producao + Environment.NewLine + "homologacao: " + homologacao;
                break;
            case "EnviarLoteRps":
                // The second argument goes in as the url; the plug-in writes the lot file into
                // that folder, and no certificate is passed.
                plugin.BeltaroEnviarLoteRps(LerLote(args[1]), args[2], null, ref resposta);
                break;
            case "EnviarLoteRpsSincrono":
                // Zero attempts and zero interval; the tests expect the plug-in to answer this
                // operation with its not-implemented reply.
                plugin.BeltaroEnviarLoteRpsSincrono(LerLote(args[1]), args[2], null, 0, 0, ref resposta);
                break;
            case "ConsultarLoteRps":
                // Empty requests and url are enough here, since this operation is checked only for
                // its not-implemented reply.
                plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio(), "", null, ref resposta);
                break;
            case "CancelarNfse":
                plugin.BeltaroCancelarNfse(new BeltaroCancelarNfseEnvio(), "", null, ref resposta);
                break;
            case "ConsultarNfse":
                plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio(), "", null, ref resposta);
                break;
            case "ConsultarNfseRps":
                plugin.BeltaroConsultarNfseRps(new BeltaroConsultarNfseRpsEnvio(), "", null, ref resposta);
                break;
            default:
                Console.Error.WriteLine("uso: RetornaURLs | EnviarLoteRps <lote.xml> <pasta> | EnviarLoteRpsSincrono <lote.xml> <pasta>" +
                    " | ConsultarLoteRps | CancelarNfse | ConsultarNfse | ConsultarNfseRps");
                return 1;
        }
        // Prints whatever the plug-in left in resposta, even an empty string.
        Console.WriteLine(resposta);
        return 0;
    }

    /// <summary>
    /// The file must hold one BeltaroEnviarLoteRpsEnvio root; XmlSerializer throws
    /// InvalidOperationException on bad XML, and the using still closes the stream.
    /// </summary>
    static BeltaroEnviarLoteRpsEnvio LerLote(string arquivo)
    {
        using (Stream xml = File.OpenRead(arquivo))
            return (BeltaroEnviarLoteRpsEnvio)new XmlSerializer(typeof(BeltaroEnviarLoteRpsEnvio)).Deserialize(xml);
    }
}
