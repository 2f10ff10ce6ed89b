/*
 * The suppliers (table Fornecedor) with the validity of their certificates, and their fixed
 * commitment numbers (table FornecedorCabimentoCompromisso).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class FornecedorService
    {
        /// <summary>O fornecedor com este NIF, ou null.</summary>
        public DTOFornecedor GetDadosFornecedorPeloNIF(int nif)
        {
            return DB.Lista("SELECT PK_Fornecedor, Nome_Fornecedor FROM Fornecedor WHERE NIF = @nif",
                r => new DTOFornecedor { PK_Fornecedor = r.GetInt32(0), Nome_Fornecedor = r.GetString(1) },
                ("@nif", nif.ToString("000000000"))).FirstOrDefault();
        }

        /// <summary>Os fornecedores; com todos, também os inativos.</summary>
        public List<DTOFornecedor> GetListaFornecedores(int idEscola, bool todos)
        {
            return DB.Lista("SELECT PK_Fornecedor, Nome_Fornecedor, Ativo, CodigoInterno FROM Fornecedor WHERE Ativo = 1 OR @todos = 1 ORDER BY Nome_Fornecedor",
                r => new DTOFornecedor { PK_Fornecedor = r.GetInt32(0), Nome_Fornecedor = r.GetString(1), Fornecedor_Activo = r.GetBoolean(2), Codigo_Interno = r.GetInt32(3) },
                ("@todos", todos));
        }

        /// <summary>O NIF do fornecedor, ou null.</summary>
        public string GetNifFornecedorDoCompromisso(int idFornecedor, int idAluno, int idPessoal)
        {
            return (string)DB.Valor("SELECT NIF FROM Fornecedor WHERE PK_Fornecedor = @fornecedor", ("@fornecedor", idFornecedor));
        }

        public bool CheckCertidaoFinancasValida(int idFornecedor) { return CertidaoValida(idFornecedor, "ValidadeCertidaoFinancas"); }

        public bool CheckCertidaoSSValida(int idFornecedor) { return CertidaoValida(idFornecedor, "ValidadeCertidaoSS"); }

        /// <summary>
        /// Os fornecedores (chave em texto, nome); o nome de quem não tem produtos com rubricas do ano
        /// acaba em " (*)".
        /// </summary>
        public List<DTOGenericoIDValue> GetListaFornecedoresComIndicacaoClassifInativasAtivas(int idEscola, int ano)
        {
            return DB.Lista("SELECT f.PK_Fornecedor, f.Nome_Fornecedor || CASE WHEN EXISTS (SELECT 1 FROM Produto p JOIN ProdutoClassificacao pc ON pc.FK_Produto = p.PK_Produto "
                    + "JOIN ClassificacaoEconomica c ON c.PK_ClassificacaoEconomica = pc.FK_ClassificacaoEconomica WHERE p.FK_Fornecedor = f.PK_Fornecedor AND c.Ano = @ano) "
                    + "THEN '' ELSE ' (*)' END FROM Fornecedor f ORDER BY f.Nome_Fornecedor",
                r => new DTOGenericoIDValue { PK_Tabela = r.GetInt32(0).ToString(), Valor_Tabela = r.GetString(1) },
                ("@ano", ano));
        }

        /// <summary>Os números de cabimento e de compromisso fixos do fornecedor, ou null.</summary>
        public DTOfornecedorCabimentoComp GetNumCabimentoCompromisso(int idFornecedor, bool compromisso)
        {
            return DB.Lista("SELECT PK_FornecedorCabComp, NumCab, NumComp FROM FornecedorCabimentoCompromisso WHERE FK_Fornecedor = @fornecedor",
                r => new DTOfornecedorCabimentoComp { PK_FornecedorCabComp = r.GetInt32(0), NumCab = r.GetInt32(1), NumComp = r.GetInt32(2) },
                ("@fornecedor", idFornecedor)).FirstOrDefault();
        }

        /// <summary>Se a certidão do fornecedor vale até hoje ou depois.</summary>
        private static bool CertidaoValida(int idFornecedor, string coluna)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Fornecedor WHERE PK_Fornecedor = @fornecedor AND " + coluna + " >= @hoje",
                ("@fornecedor", idFornecedor), ("@hoje", DateTime.Today.ToString("yyyy-MM-dd")))) > 0;
        }
    }
}
