// Stands in for the program that loads the plug-in: the interface it calls the plug-in through,
// and the log, replies and configurator settings that the plug-in takes from it.
using nfsetipos;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        public static void WriteLine(string linha)
        {
            Console.WriteLine(linha);
        }
    }

    public static class Rotinas
    {
        /// <summary>The reply to an operation that the municipality has no equivalent for.</summary>
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta><ListaMensagemRetorno><MensagemRetorno><Codigo>E999</Codigo><Mensagem>Operação " +
                operacao + " não implementada para este município</Mensagem></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }
}

namespace Funcoes
{
    public static class FunGenericas
    {
        /// <summary>
        /// The configurator's setting complemento for the company cnpj, from configurador.txt beside
        /// the running program, one "cnpj;complemento;valor" a line; "" where the file or line is missing.
        /// </summary>
        public static string BuscaComplementosConfigurador(string cnpj, string complemento)
        {
            string arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configurador.txt");
            if (!File.Exists(arquivo)) return "";
            foreach (string linha in File.ReadAllLines(arquivo))
            {
                string[] campos = linha.Split(new[] { ';' }, 3);
                if (campos.Length == 3 && campos[0].Trim() == cnpj && campos[1].Trim() == complemento) return campos[2];
            }
            return "";
        }
    }
}
