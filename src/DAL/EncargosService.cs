/*
 * The commitments (table Encargo): the last commitment and requisition numbers and dates of the
 * year, and the checks on numbers and requisition dates. Dates are kept as yyyy-MM-dd.
 */
using System;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class EncargosService
    {
        /// <summary>O maior número de compromisso da escola no ano e a sua data ("" e 0 quando não há).</summary>
        public DTOEncargo GetUltimoNumeroData_Compromisso(int idEscola, int ano, bool temAse)
        {
            return DB.Lista("SELECT NumeroCompromisso, COALESCE(DataCompromisso, '') FROM Encargo WHERE FK_Escola = @escola AND AnoEconomico = @ano ORDER BY NumeroCompromisso DESC, PK_Encargo DESC LIMIT 1",
                r => new DTOEncargo { Numero_Compromisso = r.GetInt32(0), Data_Compromisso = r.GetString(1) },
                ("@escola", idEscola), ("@ano", ano)).FirstOrDefault() ?? new DTOEncargo { Data_Compromisso = "" };
        }

        /// <summary>A data do último compromisso num mês por bloquear, ou hoje quando não há.</summary>
        public DateTime GetUltimDataCompromissoMesNaoBloqueado(int idEscola, int ano, DateTime data, bool temAse)
        {
            var ultima = (string)DB.Valor("SELECT MAX(e.DataCompromisso) FROM Encargo e WHERE e.FK_Escola = @escola AND e.AnoEconomico = @ano AND e.DataCompromisso <= @data "
                    + "AND NOT EXISTS (SELECT 1 FROM MesBloqueado m WHERE m.FK_Escola = e.FK_Escola AND m.Ano = e.AnoEconomico AND m.Mes = CAST(substr(e.DataCompromisso, 6, 2) AS INTEGER))",
                ("@escola", idEscola), ("@ano", ano), ("@data", data.ToString("yyyy-MM-dd")));
            return ultima == null ? DateTime.Today : UtilService.CDateMinha(ultima);
        }

        /// <summary>A data da última requisição do ano, ou 01/01/1900 quando não há.</summary>
        public DateTime GetUltimaDataRequisicao(int ano, bool temAse)
        {
            var ultima = (string)DB.Valor("SELECT MAX(DataRequisicao) FROM Encargo WHERE AnoEconomico = @ano AND NumeroRequisicao > 0", ("@ano", ano));
            return ultima == null ? new DateTime(1900, 1, 1) : UtilService.CDateMinha(ultima);
        }

        public int GetUltimoNumeroRequisicao(int ano)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(NumeroRequisicao), 0) FROM Encargo WHERE AnoEconomico = @ano", ("@ano", ano)));
        }

        public bool CheckNumeroRequisicaoJaExiste(int ano, int numero)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Encargo WHERE AnoEconomico = @ano AND NumeroRequisicao = @numero", ("@ano", ano), ("@numero", numero))) > 0;
        }

        /// <summary>Se há um compromisso com este número de outro fornecedor.</summary>
        public bool CheckMesmoCompromissoFornecDiferente(int idEscola, int ano, int numero, int idFornecedor)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Encargo WHERE FK_Escola = @escola AND AnoEconomico = @ano AND NumeroCompromisso = @numero AND FK_Fornecedor <> @fornecedor",
                ("@escola", idEscola), ("@ano", ano), ("@numero", numero), ("@fornecedor", idFornecedor))) > 0;
        }

        /// <summary>
        /// Uma requisição nova (data dd-MM-yyyy) cuja data não é anterior à de nenhuma requisição de número
        /// menor no ano.
        /// </summary>
        public bool CheckDataRequisicaoValida(int idEscola, int ano, int numeroRequisicao, string data)
        {
            return !CheckNumeroRequisicaoJaExiste(ano, numeroRequisicao)
                && Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Encargo WHERE AnoEconomico = @ano AND NumeroRequisicao BETWEEN 1 AND @numero - 1 AND DataRequisicao > @data",
                    ("@ano", ano), ("@numero", numeroRequisicao), ("@data", UtilService.CDateMinha(data).ToString("yyyy-MM-dd")))) == 0;
        }
    }

    public class EncargosServiceNew
    {
        /// <summary>
        /// Uma requisição que já existe tem de manter a sua data: diz se a data (dd-MM-yyyy) é essa, e qual é;
        /// para uma requisição que não existe, (false, "").
        /// </summary>
        public Tuple<bool, string> checkDataRequisicaoValida_MesBloq(int idEscola, int ano, int pkEncargo, int numeroRequisicao, string data)
        {
            var original = (string)DB.Valor("SELECT MIN(DataRequisicao) FROM Encargo WHERE AnoEconomico = @ano AND NumeroRequisicao = @numero AND PK_Encargo <> @pk",
                ("@ano", ano), ("@numero", numeroRequisicao), ("@pk", pkEncargo));
            if (original == null) return Tuple.Create(false, "");
            var dataOriginal = UtilService.CDateMinha(original);
            return Tuple.Create(dataOriginal == UtilService.CDateMinha(data), dataOriginal.ToString("dd-MM-yyyy"));
        }
    }
}
