/*
 * Balances of the budget accounts for a budget line: the saved entries of the line in the
 * LancamentoConta table plus the entries the line still holds unsaved.
 */
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class SNCOrcamentoService
    {
        /// <summary>O saldo da conta 024 (débitos − créditos), com os lançamentos por gravar da linha.</summary>
        public double GetSaldoConta024_ParaGravarOrcDesp(DTOOrcamentoLinha linha)
        {
            double gravado = System.Convert.ToDouble(DB.Valor("SELECT COALESCE(SUM(ValorDebito - ValorCredito), 0) FROM LancamentoConta WHERE FK_OrcamentoLinha = @linha AND ContaPOC LIKE '024%'",
                ("@linha", linha.PK_OrcamentoLinha)));
            var porGravar = new[] { linha._RegistosPOCInicial, linha._RegistoPOCReforco, linha._RegistoPOCAnulacao,
                    linha._RegistoPOCCreditosEspeciais, linha._RegistoPOCDotacoesRetCativos, linha._RegistoPOCDotacoesRetDescativos }
                .Where(l => l != null).SelectMany(l => l)
                .Where(l => l._PKLancamentoConta <= 0 && (l._ContaPOC ?? "").StartsWith("024"));
            return gravado + porGravar.Sum(l => l._ValorDebito - l._ValorCredito);
        }
    }
}
