/*
 * Drives the plug-in through IPluginSolucao the way the loading program would. Most tests read a
 * fresh copy of the sample lot, change one field, send it into a folder of their own, and then
 * check the reply or the lines of the single file written, using fixed column offsets. The file
 * has a header line starting with 1, lines starting with 2, 3 and 4 for each RPS, and a trailer
 * starting with 9, so the two-RPS sample gives eight lines. Every operation except sending and
 * RetornaURLs is expected to refuse.
 */
using nfsecomum;
using nfsetipos;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Xunit;

// Through IPluginSolucao on the real plug-in, on the sample lot of example/ (its configurador.txt
// asks for the formatted reply for the lot's company, 11222333000181).
public class PluginTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so no test shares this plug-in with
    /// another; within one test, calls share it.
    /// </summary>
    private readonly IPluginSolucao plugin = new plugins.plugin_santanadoparnaiba();

    /// <summary>
    /// Reads lote.xml from disk on every call, so a test can change the returned object without
    /// affecting other tests.
    /// </summary>
    private static BeltaroEnviarLoteRpsEnvio Lote()
    {
        using (Stream xml = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lote.xml")))
            return (BeltaroEnviarLoteRpsEnvio)new XmlSerializer(typeof(BeltaroEnviarLoteRpsEnvio)).Deserialize(xml);
    }

    /// <summary>Sends the lot into a new folder and returns the path of the one file written there.</summary>
    private string Enviar(BeltaroEnviarLoteRpsEnvio envio, out string resposta, string nomePasta = "lotes")
    {
        // The Guid parent folder is new on each call, so the folder holds only this send's file;
        // nomePasta lets a test give the folder a name with a dot.
        string pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), nomePasta)).FullName;
        resposta = "";
        plugin.BeltaroEnviarLoteRps(envio, pasta, null, ref resposta);
        // Single throws, failing the test, if the plug-in wrote no file or more than one.
        return Directory.GetFiles(pasta).Single();
    }

    private string[] Linhas(BeltaroEnviarLoteRpsEnvio envio)
    {
        return File.ReadAllLines(Enviar(envio, out _));
    }

    [Fact]
    public void EnviarLoteRps_GravaOArquivoERespondeComONome()
    {
        BeltaroEnviarLoteRpsEnvio envio = Lote();
        // With this company the configurador.txt line for 11222333000181 no longer matches, so the
        // plain reply with code 00 is given instead of the formatted one.
        envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item = "99888777000166";
        string arquivo = Enviar(envio, out string resposta);
        string[] linhas = File.ReadAllLines(arquivo);
        string hoje = DateTime.Now.ToString("yyyyMMdd");

        Assert.Equal("LOTE_7.txt", Path.GetFileName(arquivo));
        // The 28-character header ends with today's date twice, as yyyyMMdd.
        Assert.Equal("1001" + "00012345" + hoje + hoje, linhas[0]);
        // The first character of each line, in order: header 1, then 2, 3 and 4 for each of the
        // two RPS, then trailer 9.
        Assert.Equal("12342349", string.Concat(linhas.Select(l => l[0])));
        Assert.StartsWith("2101 ", linhas[1]);
        Assert.StartsWith("2102 ", linhas[4]);
        // The trailer count is 6: the eight lines minus the header and the trailer.
        Assert.Equal("90000006", linhas[7]);
        Assert.StartsWith("<EnviarLoteRpsResposta><ListaMensagemRetorno><MensagemRetorno><Codigo>00</Codigo>", resposta);
        Assert.Contains("LOTE_7.txt gerado com sucesso</Mensagem>", resposta);
    }

    [Fact]
    public void EnviarLoteRps_ComFormataResposta_RespondeComNumeroLoteEProtocolo()
    {
        Enviar(Lote(), out string resposta);

        // The formatted reply takes NumeroLote 7 from the lot, and its protocol names the file
        // without .txt.
        Assert.StartsWith("<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>7</NumeroLote><DataRecebimento>", resposta);
        Assert.EndsWith("<Protocolo>Arquivo LOTE_7 gerado com sucesso</Protocolo></EnviarLoteRpsResposta>", resposta);
    }

    [Fact]
    public void RetornaURLs_DevolveAPastaCompartilhada()
    {
        string producao = "", homologacao = "";
        plugin.RetornaURLs(ref producao, ref homologacao);

        Assert.Equal("PASTA_COMPARTILHADA_NO_SERVIDOR", producao);
        Assert.Equal("PASTA_COMPARTILHADA_NO_SERVIDOR", homologacao);
    }

    [Fact]
    public void OperacoesSemArquivo_RespondemNaoImplementada()
    {
        string[] operacoes = { "EnviarLoteRpsSincrono", "ConsultarLoteRps", "CancelarNfse", "ConsultarNfse", "ConsultarNfseRps" };
        string[] respostas = new string[5];
        // Even with one attempt, a one-unit interval and a real folder, the synchronous send must
        // refuse; each ref fills one array slot.
        plugin.BeltaroEnviarLoteRpsSincrono(Lote(), Path.GetTempPath(), null, 1, 1, ref respostas[0]);
        plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio(), "", null, ref respostas[1]);
        plugin.BeltaroCancelarNfse(new BeltaroCancelarNfseEnvio(), "", null, ref respostas[2]);
        plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio(), "", null, ref respostas[3]);
        plugin.BeltaroConsultarNfseRps(new BeltaroConsultarNfseRpsEnvio(), "", null, ref respostas[4]);

        for (int i = 0; i < operacoes.Length; i++)
        {
            Assert.StartsWith("<" + operacoes[i] + "Resposta>", respostas[i]);
            Assert.Contains("Operação " + operacoes[i] + " não implementada", respostas[i]);
            Assert.DoesNotContain("<Codigo>00</Codigo>", respostas[i]);
        }
    }

    [Fact]
    public void Linhas_TemLarguraFixa_EValoresSoDigitos_MesmoEmPtBR()
    {
        BeltaroEnviarLoteRpsEnvio envio = Lote();
        // The 80-character name checks the cut to 50 columns at offset 27 of record 4.
        envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.RazaoSocial = new string('X', 80);
        CultureInfo cultura = Thread.CurrentThread.CurrentCulture;
        // pt-BR writes a comma as the decimal mark; amounts must still come out as digits only.
        // The finally block puts the thread's culture back.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
        string[] linhas;
        try { linhas = Linhas(envio); }
        finally { Thread.CurrentThread.CurrentCulture = cultura; }

        // Widths per record type: header 28, record 2 443, record 3 303, record 4 327, trailer 8;
        // the long name does not widen record 4.
        Assert.Equal(new[] { 28, 443, 303, 327, 443, 303, 327, 8 }, linhas.Select(l => l.Length));
        // Two implied decimals: 1234.50 becomes 123450, left-padded with zeros to 15 digits.
        Assert.Equal("000000000123450", linhas[1].Substring(22, 15)); // valor: 1234.50
        // 5 with two implied decimals becomes 500, padded to 4 digits.
        Assert.Equal("0500", linhas[1].Substring(42, 4));             // aliquota: 5
        // This field has four implied decimals: 1234.50 becomes 12345000.
        Assert.Equal("000000012345000", linhas[2].Substring(288, 15)); // valor4: 1234.50
        Assert.Equal(new string('X', 50), linhas[3].Substring(27, 50));
    }

    [Fact]
    public void Registro2_RetencaoSoComIssRetido1_ELocalDaPrestacao1Ou2()
    {
        string[] linhas = Linhas(Lote());

        Assert.Equal("1", linhas[1].Substring(21, 1));
        // Six 15-digit amounts; the first RPS has them filled, and the second (per the test name,
        // without retained ISS) has all zeros.
        Assert.Equal("000000000006173000000000001852000000000000802000000000003704000000000001235000000000000000", linhas[1].Substring(46, 90));
        Assert.Equal("2", linhas[4].Substring(21, 1));
        Assert.Equal(new string('0', 90), linhas[4].Substring(46, 90));
    }

    [Fact]
    public void Registro2_CadaRpsComSuaDataDeEmissao()
    {
        string[] linhas = Linhas(Lote());

        // Each RPS keeps its own emission date, as yyyyMMdd at offset 13, rather than one date for
        // the lot.
        Assert.Equal("20231101", linhas[1].Substring(13, 8));
        Assert.Equal("20231105", linhas[4].Substring(13, 8));
    }

    [Fact]
    public void Registro9_ContaSoAsLinhasDoProprioLote()
    {
        Assert.Equal("90000006", Linhas(Lote()).Last());
        // A second send on the same plug-in still counts 6, so the count does not carry over
        // between calls.
        Assert.Equal("90000006", Linhas(Lote()).Last());
    }

    [Fact]
    public void TomadorEstrangeiro_EhEXT_ComEnderecoEmBrancoEUfEX()
    {
        string[] linhas = Linhas(Lote());

        Assert.Equal("44555666000199", linhas[1].Substring(136, 14));
        // The street and number are joined with no separator and padded to 50.
        Assert.Equal("Rua das Flores100".PadRight(50), linhas[3].Substring(117, 50));
        // State and postal code share ten columns at offset 217: 2 for the state, 8 for the code.
        Assert.Equal("SP06500000", linhas[3].Substring(217, 10));
        Assert.Equal("EXT".PadRight(14), linhas[4].Substring(136, 14));
        Assert.StartsWith("4EXT           102 ", linhas[6]);
        Assert.Equal(new string(' ', 50), linhas[6].Substring(117, 50));
        // A foreign customer gets state EX, a blank postal code and blank address and email.
        Assert.Equal("EX" + new string(' ', 8), linhas[6].Substring(217, 10));
        Assert.Equal(new string(' ', 50), linhas[6].Substring(277, 50));
    }

    [Fact]
    public void RpsSemTomadorOuTomadorSemContato_GravaORegistro4ComCamposEmBranco()
    {
        BeltaroEnviarLoteRpsEnvio envio = Lote();
        envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.Contato = null;
        // The whole customer is removed from the second RPS, and only the contact from the first.
        envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Tomador = null;
        string[] linhas = Linhas(envio);

        Assert.Equal(new string(' ', 50), linhas[3].Substring(227, 50));
        // With no customer, record 4 is still written, with blank fields, so the trailer stays at
        // 6.
        Assert.Equal("4" + new string(' ', 14) + "102".PadRight(12) + new string(' ', 50), linhas[6].Substring(0, 77));
        // A missing customer gives a blank state and a zero-filled postal code.
        Assert.Equal("  00000000", linhas[6].Substring(217, 10));
        Assert.Equal("90000006", linhas[7]);
    }

    [Fact]
    public void Registro3_JuntaAsDescricoesDosComplementosQueCasamComBarra()
    {
        string[] linhas = Linhas(Lote());

        // The description of each matching complement is followed by a bar, and the whole is
        // padded to 255.
        Assert.Equal("Suporte tecnico em informatica|".PadRight(255), linhas[2].Substring(33, 255));
        Assert.Equal("Hospedagem de sistemas|".PadRight(255), linhas[5].Substring(33, 255));
    }

    [Fact]
    public void ComplementoQueNaoCasa_NaoLevaMunicipioNemInscricaoDoRpsAnterior()
    {
        BeltaroEnviarLoteRpsEnvio envio = Lote();
        // A different series makes this complement no longer match the second RPS.
        envio.ComplementoRps[1].IdentificacaoRps.Serie = "B";
        string[] linhas = Linhas(envio);

        Assert.Equal(new string(' ', 255), linhas[5].Substring(33, 255));
        // Fields from the previous RPS's complement must not be carried over into the unmatched
        // one.
        Assert.Equal(new string(' ', 20), linhas[6].Substring(97, 20));
        Assert.Equal(new string(' ', 50), linhas[6].Substring(167, 50));
    }

    [Fact]
    public void NomeDoArquivo_GanhaTxtSoQuandoNaoTemPonto()
    {
        BeltaroEnviarLoteRpsEnvio envio = Lote();
        // A name with a dot is kept as given, with _7 added; without Arquivo the default
        // LOTE_7.txt is used, even in a folder whose name has a dot.
        envio.Arquivo = "lote.rem";

        Assert.Equal("lote.rem_7", Path.GetFileName(Enviar(envio, out _)));
        Assert.Equal("LOTE_7.txt", Path.GetFileName(Enviar(Lote(), out _, "lotes.2023")));
    }
}
