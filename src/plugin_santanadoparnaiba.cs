/*
 * Writes an RPS lot as a fixed-width text file in a folder instead of sending it to a web service.
 * BeltaroEnviarLoteRps builds the file path and then calls Registro1 (header), Registro2 (three
 * records per receipt) and Registro9 (trailer) in that order on one StreamWriter, and finally
 * builds an XML reply. Registro2 and Registro9 share the totallinhas field, so the trailer total
 * is right only when Registro2 has just run for the same lot. Every field goes through alfa or
 * num, which pad or cut it to its fixed width. The other public operations set resposta to the
 * not-implemented reply from Rotinas.
 */
using nfsecomum;
using nfsetipos;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace plugins
{
    public class plugin_santanadoparnaiba : nfsecomum.IPluginSolucao
    {
        /// <summary>
        /// Written to the log at the start of each BeltaroEnviarLoteRps call.
        /// </summary>
        private const string VERSAO = "v1.0 29/11/2023";
        /// <summary>
        /// Record type codes are the first character of each line: 1 is the header, 2, 3 and 4 are
        /// written per receipt, and 9 is the trailer.
        /// </summary>
        private const string TipoRegistro1 = "1";
        private const string tipoRegistro2 = "2";
        private const string tipoRegistro3 = "3";
        private const string tipoRegistro4 = "4";
        private const string TipoRegistro9 = "9";
        /// <summary>
        /// Layout version, written in the header right after the record type.
        /// </summary>
        private const string versaoLayOut = "001";
        /// <summary>
        /// Both values are a fixed placeholder. The url argument given to BeltaroEnviarLoteRps is
        /// what the code uses as the output folder path.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "PASTA_COMPARTILHADA_NO_SERVIDOR";
            homologacao = "PASTA_COMPARTILHADA_NO_SERVIDOR";
        }
        /// <summary>
        /// Builds a left-aligned text field: it trims the value, then cuts it to tam or pads it on
        /// the right with spaces, and null becomes tam spaces. For example, alfa("123", 5) gives
        /// "123  ". Records 2 to 4 pass even numbers through it, so the RPS number is written
        /// left-aligned.
        /// </summary>
        private string alfa(string valor, int tam)
        {
            if (valor == null) valor = ""; else valor = valor.Trim();

            if (valor.Length > tam) return valor.Substring(0, tam);

            return valor.PadRight(tam, ' ');
        }

        private string num(int valor, int tam)
        {
            return num(valor.ToString(), tam);
        }

        /// <summary>
        /// Builds a right-aligned numeric field: it trims the value and pads it on the left with
        /// zeros, and null gives all zeros. A value longer than tam keeps its first tam characters,
        /// so num("12345", 3) gives "123". Digits are not checked, so any character passes through.
        /// </summary>
        private string num(string valor, int tam)
        {
            if (valor == null) valor = ""; else valor = valor.Trim();

            if (valor.Length > tam) return valor.Substring(0, tam);

            return valor.PadLeft(tam, '0');
        }

        /// <summary>
        /// Eight digits (year, month, day) with no separators.
        /// </summary>
        private string data(DateTime valor)
        {
            return valor.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Turns a decimal into digits with an implied decimal point. The pattern fixes the digit
        /// counts, and then both '.' and ',' are removed, so the result is the same whatever
        /// decimal separator the culture uses. For example, 1234.5 as "valor" gives
        /// "0000000001234.50", then "000000000123450", which is 15 digits with 2 implied decimals.
        /// An unknown tipo returns 15 zeros.
        /// </summary>
        private string valor(decimal valor, string tipo)
        {
            string aux = "000000000000000";

            if (tipo.Equals("valor"))
                aux = valor.ToString("0000000000000.00");
            else
            {
                // "valor4" gives 11 integer digits and 4 decimals, "aliquota" gives 2 and 2 (2.5
                // becomes "0250"), and "quantidade" gives 7 digits with no decimals.
                if (tipo.Equals("valor4"))
                    aux = valor.ToString("00000000000.0000");
                else
                {
                    if (tipo.Equals("aliquota"))
                        aux = valor.ToString("00.00");
                    else
                    {
                        if (tipo.Equals("quantidade"))
                            aux = valor.ToString("0000000");
                    }
                }
            }

            return aux.Replace(".", "").Replace(",", "");
        }
        /// <summary>
        /// Header line: the type, the layout version, the provider's municipal registration
        /// zero-padded to 8, and today's date twice, 28 characters in all. Each date comes from its
        /// own DateTime.Now call.
        /// </summary>
        private void Registro1(StreamWriter txt, BeltaroEnviarLoteRpsEnvio envio)
        {
            string inscrMunic = envio.ComplementoLote.DadosPrestador.IdentificacaoPrestador.InscricaoMunicipal;
            txt.WriteLine(TipoRegistro1 + versaoLayOut +
                 this.num(inscrMunic, 8) +
                DateTime.Now.ToString("yyyyMMdd") +
                DateTime.Now.ToString("yyyyMMdd")

                );
        }
        /// <summary>
        /// Loops over every RPS in the lot and writes record 2 (service and tax values), record 3
        /// (service detail) and record 4 (taker) for each, in that order, adding one to totallinhas
        /// per line. The locals live outside the loop, so a field is correct for each receipt only
        /// where it is reassigned on every pass.
        /// </summary>
        private void Registro2(StreamWriter txt, BeltaroEnviarLoteRpsEnvio envio)
        {
            string numeroNFSe = "";
            string dataEmissao = "";
            string localPrestacao = "";
            string valorServicoNFSe = "";
            string itemListaServicoNFSe = "";
            string aliquotaServicos = "";
            string valorIss = "";
            string valorIr = "";
            string valorPis = "";
            string valorCofins = "";
            string valorCsll = "";
            string valorInss = "";
            string CpfCnpj = "";
            string dataPagamento = "";
            string valordeducoes = "";
            string codigoNaturezaOperacao = "";
            string observacaoServico = "";
            string t2caracteristicaConstrucaoCivil = "";
            string t2control = "";
            string t2matricula = "";
            string t2Categoria = "";
            string t2NumeroNota = "";
            string t2discriminacao = "";
            string t2ValorServico = "";
            string cpfTomador = "";
            string razaosocial = "";
            string inscMunicipal = "";
            string inscEstadual = "";
            string logradouro = "";
            string municipio = "";
            string uf = "";
            string cep = "";
            string email = "";
            string enderecoOriginal = "";
            // Reset on each call so the trailer counts only this lot's lines, not those of a lot
            // written earlier by the same instance.
            totallinhas = 0;
            for (int nfse = 0; nfse < envio.EnviarLoteRpsEnvio.LoteRps.ListaRps.Length; nfse++)
            {
                tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[nfse].InfDeclaracaoPrestacaoServico;
                tcValoresDeclaracaoServico valoresNfse = InfDeclaracaoPrestacaoServico.Servico.Valores;
                tcDadosServico servico = InfDeclaracaoPrestacaoServico.Servico;
                // Registro 2
                numeroNFSe = InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero.ToString();
                dataEmissao = this.data(
                    InfDeclaracaoPrestacaoServico.Rps.DataEmissao);
                if (envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio !=
                    InfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio)
                {
                    // Se os Municipios Existentes no Arquivo XML (DadosPrestador.Endereco.CodigoMunicipio)
                    // For Diferente de (InfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio)
                    // LocalPrestacaoServico é '2' caso contrario '1'
                    localPrestacao = "2";
                }
                else
                {
                    localPrestacao = "1";
                }
                // Amounts in record 2 use the 15-digit, two-decimal form. The rate uses the
                // 4-digit form, so a rate of 5 becomes "0500".
                valorServicoNFSe = valor(valoresNfse.ValorServicos, "valor");
                itemListaServicoNFSe = servico.ItemListaServico;
                aliquotaServicos = valor(valoresNfse.Aliquota, "aliquota");
                // The six withheld tax amounts are written only when IssRetido equals 1. Any other
                // value writes zeros of the same 15-digit width as a formatted amount.
                if (servico.IssRetido.Equals(1))
                {
                    valorIss = valor(valoresNfse.ValorIss, "valor");
                    valorIr = valor(valoresNfse.ValorIr, "valor");
                    valorPis = valor(valoresNfse.ValorPis, "valor");
                    valorCofins = valor(valoresNfse.ValorCofins, "valor");
                    valorCsll = valor(valoresNfse.ValorCsll, "valor");
                    valorInss = valor(valoresNfse.ValorInss, "valor");
                }
                else
                {
                    // Caso contrário 15 Zeros
                    valorIss = "000000000000000";
                    valorIr = "000000000000000";
                    valorPis = "000000000000000";
                    valorCofins = "000000000000000";
                    valorCsll = "000000000000000";
                    valorInss = "000000000000000";
                }
                // Reset for each receipt, so a receipt with no taker writes 14 spaces. A taker
                // whose address state is "EX" gets "EXT" even when an identification is present,
                // because that check runs second.
                CpfCnpj = "";
                if (InfDeclaracaoPrestacaoServico.Tomador != null)
                {
                    if (InfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador != null)
                    {
                        CpfCnpj = InfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                    }
                    // When a taker is present, its Endereco and Uf must be non-null, since they
                    // are read without a null check.
                    if (InfDeclaracaoPrestacaoServico.Tomador.Endereco.Uf.Equals("EX"))
                    {
                        CpfCnpj = "EXT";
                    }
                }
                // The payment date is the day the file is written, not a date taken from the
                // receipt.
                dataPagamento = DateTime.Now.ToString("yyyyMMdd");
                // Campos não existentes no XML
                observacaoServico = "";
                valordeducoes = valor(valoresNfse.ValorDeducoes, "valor");
                // The nature-of-operation code is fixed. The observation and construction fields
                // are always blank, written as 255 and 12 spaces.
                codigoNaturezaOperacao = "255";
                t2caracteristicaConstrucaoCivil = "";

                totallinhas++;

                // The field widths add up to a 443-character line, including the type code.
                txt.WriteLine(tipoRegistro2 +
                    this.alfa(numeroNFSe, 12) + // 2.2.3
                    this.alfa(dataEmissao, 8) + // 2.2.5
                    this.alfa(localPrestacao, 1) + // 2.2.43
                    this.alfa(valorServicoNFSe, 15) + // 2.2.10
                    this.alfa(itemListaServicoNFSe, 5) + // 2.2.13
                    this.alfa(aliquotaServicos, 4) + // 2.2.12
                    this.alfa(valorIss, 15) +
                    this.alfa(valorIr, 15) +
                    this.alfa(valorPis, 15) +
                    this.alfa(valorCofins, 15) +
                    this.alfa(valorCsll, 15) +
                    this.alfa(valorInss, 15) +
                    this.alfa(CpfCnpj, 14) + // 2.2.66
                    this.alfa(dataPagamento, 8) +
                    this.alfa(observacaoServico, 255) +
                    this.alfa(valordeducoes, 15) + //2.2.35
                    this.alfa(codigoNaturezaOperacao, 3) + // 2.2.44
                     this.alfa(t2caracteristicaConstrucaoCivil, 12)
                  );


                // Registro 3
                t2control = InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero.ToString();
                // The registration and category values are the same for every receipt.
                t2matricula = "000000000010000";
                t2Categoria = "UM";
                t2discriminacao = "";
                // A complement counts as matching only when Numero, Serie and Tipo all equal the
                // receipt's own RPS identification. Every match adds the receipt's description
                // followed by "|", and alfa cuts the result to 255 characters.
                if (envio.ComplementoRps != null)
                {
                    for (int i = 0; i < envio.ComplementoRps.Length; i++)
                    {
                        if (envio.ComplementoRps[i].IdentificacaoRps.Numero.Equals(InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero) &&
                        envio.ComplementoRps[i].IdentificacaoRps.Serie.Equals(InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie) &&
                        envio.ComplementoRps[i].IdentificacaoRps.Tipo.Equals(InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo))
                        {
                            t2discriminacao = t2discriminacao+InfDeclaracaoPrestacaoServico.Servico.Discriminacao+"|";
                        }
                    }
                }

                // The same service amount as in record 2, but with four decimals: 150.5 becomes
                // "00000000150.5000" and then "000000001505000".
                t2ValorServico = valor(valoresNfse.ValorServicos, "valor4");

                totallinhas++;
                // The field widths add up to a 303-character line.
                txt.WriteLine(tipoRegistro3 +
              this.alfa(t2control, 12) +
              this.alfa(t2matricula, 15) +
             this.alfa(t2Categoria, 5) +
             this.alfa(t2discriminacao, 255) +
             this.alfa(t2ValorServico, 15)
              );

                // registro 4
                cpfTomador = "";
                // Same taker rule as record 2's CpfCnpj, including "EXT" for state "EX".
                if (InfDeclaracaoPrestacaoServico.Tomador != null)
                {
                    if (InfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador != null)
                    {
                        cpfTomador = InfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                    }
                    if (InfDeclaracaoPrestacaoServico.Tomador.Endereco.Uf.Equals("EX"))
                    {
                        cpfTomador = "EXT";
                    }
                }

                // Campo '2.3.6' do pdf
                t2NumeroNota = InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero.ToString();
                razaosocial = InfDeclaracaoPrestacaoServico.Tomador?.RazaoSocial;
                // Taken from the declaration's Prestador, not from the Tomador.
                inscMunicipal = InfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;
                // Only the first matching complement supplies the taker's city and state
                // registration. Reset on every receipt so that, when none matches, both are blank
                // rather than the previous receipt's.
                municipio = "";
                inscEstadual = "";
                if (envio.ComplementoRps != null)
                {
                    for (int i = 0; i < envio.ComplementoRps.Length; i++)
                    {
                        if (envio.ComplementoRps[i].IdentificacaoRps.Numero.Equals(InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero) &&
                        envio.ComplementoRps[i].IdentificacaoRps.Serie.Equals(InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie) &&
                        envio.ComplementoRps[i].IdentificacaoRps.Tipo.Equals(InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo))
                        {
                            municipio = envio.ComplementoRps[i].NomeMunicipioTomador;
                            inscEstadual = envio.ComplementoRps[i].InscricaoEstadualTomador;
                            break;
                        }
                    }
                }
                // Street and number are joined with no separator between them. A receipt with no
                // taker leaves these fields blank (the zip code zeros); a taker with no contact, the e-mail.
                logradouro = InfDeclaracaoPrestacaoServico.Tomador?.Endereco.Endereco.TrimEnd() + InfDeclaracaoPrestacaoServico.Tomador?.Endereco.Numero;
                uf = InfDeclaracaoPrestacaoServico.Tomador?.Endereco.Uf;
                // num turns a missing zip code into "00000000".
                cep = this.num(InfDeclaracaoPrestacaoServico.Tomador?.Endereco.Cep, 8);
                email = InfDeclaracaoPrestacaoServico.Tomador?.Contato?.Email;
                // Copied before the foreign-taker check, so for a domestic taker both address
                // fields hold the same text.
                enderecoOriginal = logradouro;

                // For a foreign taker, the street, zip code and copy become a single space, which
                // alfa trims and pads to all spaces, and the state is forced to "EX".
                if (cpfTomador.Equals("EXT"))
                {
                    logradouro = " ";
                    uf = "EX";
                    cep = " ";
                    enderecoOriginal = " ";
                }
                totallinhas++;
                // The field widths add up to a 327-character line.
                txt.WriteLine(tipoRegistro4 +
                    this.alfa(cpfTomador, 14) +
                    this.alfa(t2NumeroNota, 12) +
                    this.alfa(razaosocial, 50) +
                    this.alfa(inscMunicipal, 20) +
                    this.alfa(inscEstadual, 20) +
                    this.alfa(logradouro, 50) +
                    this.alfa(municipio, 50) +
                    this.alfa(uf, 2) +
                    this.alfa(cep, 8) +
                    this.alfa(email, 50) +
                    this.alfa(enderecoOriginal, 50)
                    );
            }
        }
        /// <summary>
        /// Trailer line: type 9 followed by totallinhas padded to seven digits. The total counts
        /// only records 2 to 4, not the header or the trailer itself.
        /// </summary>
        private void Registro9(StreamWriter txt, BeltaroEnviarLoteRpsEnvio envio)
        {

            txt.WriteLine(TipoRegistro9 +
            this.num(totallinhas, 7)
            );
        }
        /// <summary>
        /// Counts the lines written by Registro2 for the current lot, three per receipt (records 2, 3
        /// and 4), starting at 0 for each lot. Registro9
        /// writes it as the trailer total, so 5 receipts give "0000015".
        /// </summary>
        private int totallinhas = 0;


        /***
         * 
         * INICIO DAS FUNCOES PUBLICAS
         * 
         * ***/

        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {

            // Writes the lot file and then sets resposta. Any exception from the records leaves
            // the method before resposta is set.
            Log.WriteLine("plugin_santanadoparnaiba BeltaroEnviarLoteRps " + plugin_santanadoparnaiba.VERSAO);


            // The file name is the folder, the trimmed Arquivo and the lot number. The dot check
            // looks at the file's own name only, and ".txt" is added when it has no dot, whatever
            // the folder is.
            string nomeArquivo = url + @"\" + envio.Arquivo.Trim() + "_" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            // The Substring skips the folder and the backslash. For example, url "C:\pasta",
            // Arquivo " lote " and lot 7 give "C:\pasta\lote_7.txt", while Arquivo "lote.csv"
            // gives "C:\pasta\lote.csv_7" with no extension added.
            if (!nomeArquivo.Substring(url.Length + 1).Contains("."))
            {
                nomeArquivo = nomeArquivo + ".txt";
            }
            Log.WriteLine("ARQUIVO " + nomeArquivo);
            // StreamWriter(path) creates the file, or overwrites a file with the same name,
            // writing UTF-8. Sending the same Arquivo and lot number again replaces the earlier
            // file.
            using (StreamWriter txt = new StreamWriter(nomeArquivo))
            {
                // The order is fixed: header, then receipts, then the trailer, which reads the
                // count that Registro2 leaves.
                this.Registro1(txt, envio);
                this.Registro2(txt, envio);
                this.Registro9(txt, envio);

                // Closing flushes the buffered text to the shared folder before the reply reports the
                // file as generated; the using block closes it too when a record fails.
                txt.Close();
            }

            /* Testando se o configurador pediu para formatar retorno */
            if (Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "formataResposta").Trim().ToLower().Equals("sim"))
            {
                /* Formatando Retorno */
                // The reply uses the ISO-like local time without a time zone.
                string DataRecebimento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                // The protocol text names the file without its folder, and without the ".txt" that
                // may have been added. The other reply names the full path.
                string protocolo = "Arquivo " + envio.Arquivo.Trim() + "_" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote + " gerado com sucesso";
                // The reply uses the ABRASF namespace and carries the lot number, the time it was
                // received and the protocol text.
                resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote + "</NumeroLote><DataRecebimento>" + DataRecebimento + "</DataRecebimento><Protocolo>" + protocolo + "</Protocolo></EnviarLoteRpsResposta>";
            }
            else
            {
                // Returned when the configurator does not answer "sim" (ignoring case and
                // surrounding spaces). It is a single message with code 00.
                resposta = "<EnviarLoteRpsResposta><ListaMensagemRetorno><MensagemRetorno><Codigo>00</Codigo><Mensagem>Arquivo " + nomeArquivo + " gerado com sucesso</Mensagem></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
            }

        }

        /// <summary>
        /// Not supported by this plugin. resposta is set to whatever
        /// Rotinas.OperacaoNaoImplementada returns for the operation name.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            resposta = Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarLoteRps");
        }

        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            resposta = Rotinas.OperacaoNaoImplementada("CancelarNfse");
        }

        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarNfse");
        }

        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarNfseRps");
        }
        /// <summary>
        /// Reports the same operation name as BeltaroConsultarLoteRps.
        /// </summary>
        private void ConsultarSituacao(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarLoteRps");
        }
    }

}
