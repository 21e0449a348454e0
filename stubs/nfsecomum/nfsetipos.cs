// Stands in for the program that loads the plug-in: its request types, shaped as the ABRASF 2.x
// schema's generated classes, with only the fields that the plug-in reads.
using System;
using System.Xml.Serialization;

namespace nfsetipos
{
    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        public ComplementoLote ComplementoLote;
        [XmlElement("ComplementoRps")] public ComplementoRps[] ComplementoRps;
        public string Arquivo;
    }

    public class EnviarLoteRpsEnvio { public tcLoteRps LoteRps; }

    public class tcLoteRps
    {
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        [XmlArrayItem("Rps")] public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcCpfCnpj { [XmlElement("Cnpj")] public string Item; }

    public class tcDeclaracaoPrestacaoServico { public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico; }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        [XmlElement(DataType = "date")] public DateTime DataEmissao;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public string ItemListaServico;
        public string Discriminacao;
        public int CodigoMunicipio;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos, ValorDeducoes, ValorPis, ValorCofins, ValorInss, ValorIr, ValorCsll, ValorIss, Aliquota;
    }

    public class tcIdentificacaoPrestador { public string InscricaoMunicipal; }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcIdentificacaoTomador { public tcCpfCnpj CpfCnpj; }

    public class tcContato { public string Email; }

    public class tcEndereco
    {
        public string Endereco, Numero, Uf, Cep;
        public int CodigoMunicipio;
    }

    public class ComplementoLote { public tcDadosPrestador DadosPrestador; }

    public class tcDadosPrestador
    {
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        public tcEndereco Endereco;
    }

    public class ComplementoRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string NomeMunicipioTomador;
        public string InscricaoEstadualTomador;
    }

    public class BeltaroConsultarLoteRpsEnvio { }
    public class BeltaroCancelarNfseEnvio { }
    public class BeltaroConsultarNfseEnvio { }
    public class BeltaroConsultarNfseRpsEnvio { }
}
