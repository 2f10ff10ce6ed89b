using System.Collections.Generic;
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>A repartição analítica de um lançamento-tipo: as suas linhas, conta a conta.</summary>
    public class DTOAnalitica
    {
        public List<Linha> Linhas { get; set; } = new List<Linha>();

        public List<Linha> GetLinhasInfoAnalitica()
        {
            return Linhas;
        }

        /// <summary>Uma conta analítica (os cinco níveis), a conta refletida e o peso (número de alunos).</summary>
        public class Linha
        {
            public string CodNivel1 { get; set; }
            public string CodNivel2 { get; set; }
            public string CodNivel3 { get; set; }
            public string CodNivel4 { get; set; }
            public string CodNivel5 { get; set; }
            public string Nivel1 { get; set; }
            public string Nivel2 { get; set; }
            public string Nivel3 { get; set; }
            public string Nivel4 { get; set; }
            public string Nivel5 { get; set; }
            public string ContaAnalitica { get; set; }
            public string ContaRefletida { get; set; }
            public int NumAlunos { get; set; }
            public double Valor { get; set; }
            public ContabilidadeAnaliticaService.TipoEnsino TipoEnsino { get; set; }
        }
    }

    /// <summary>Uma conta do plano analítico de um ano letivo.</summary>
    public class DTODadosAnalitica
    {
        public string CodNivel5 { get; set; }
    }

    /// <summary>Um lançamento-tipo: a sigla, o nome e as contas analíticas que abre.</summary>
    public class DTOLancamentoTipo
    {
        public int PK_LancamentosTipo { get; set; }
        public string Sigla { get; set; }
        public string Nome { get; set; }
        public List<Linha> LinhasLancamento { get; set; } = new List<Linha>();

        /// <summary>Uma conta analítica do lançamento-tipo e o seu peso.</summary>
        public class Linha
        {
            public string CodNivel5 { get; set; }
            public int NumAlunos { get; set; }
        }
    }

    /// <summary>Os dados da escola.</summary>
    public class DTODadosEscola
    {
        public string CodigoEscola { get; set; }
        public string NomeEscola { get; set; }
    }

    /// <summary>Uma conta do plano de contas.</summary>
    public class DTOContas
    {
        public string _CodigoConta { get; set; }
        public string _DescricaoConta { get; set; }
    }
}
