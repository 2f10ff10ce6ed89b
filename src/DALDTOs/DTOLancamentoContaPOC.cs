using System;

namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Um lançamento numa conta; por gravar enquanto _PKLancamentoConta não é positivo.</summary>
    public class DTOLancamentoContaPOC
    {
        public int _PKLancamentoConta { get; set; }
        public string _ContaPOC { get; set; }
        public string _DescricaoLancamento { get; set; }
        public double _ValorDebito { get; set; }
        public double _ValorCredito { get; set; }
        public string _CodigoTipoLancamento { get; set; }
        public DateTime _DataLancamento { get; set; }
        public int _FKOrcamentoLinha { get; set; }
        public int _FKEncargo { get; set; }
        public int _FKFolhaCofre { get; set; }
        /// <summary>O movimento a que o lançamento pertence, dentro de um documento.</summary>
        public int _NumeroLancamento { get; set; }
    }

    /// <summary>Um lançamento que acompanha os de um documento (o orçamental de um pagamento).</summary>
    public class DTOLancamentoContaPOCExtra : DTOLancamentoContaPOC
    {
    }
}
