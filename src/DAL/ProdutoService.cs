/*
 * The suppliers' products (table Produto), the rubricas each may have (table
 * ProdutoClassificacao) and the last price each was asked at in a needs request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class ProdutoService
    {
        /// <summary>O preço unitário da linha de RN mais recente de cada produto que a tenha.</summary>
        public Dictionary<int, double> GetUltimoPrecoUnitarioProdutos(List<int> produtos)
        {
            if (produtos.Count == 0) return new Dictionary<int, double>();
            var parametros = produtos.Select((id, i) => ("@p" + i, (object)id)).ToArray();
            return DB.Lista("SELECT v.FK_Produto, v.Valor_Unitario FROM RelacaoNecessidadesValores v WHERE v.FK_Produto IN (" + string.Join(", ", parametros.Select(p => p.Item1)) + ") "
                    + "AND v.PK_RelacaoNecessidadesValor = (SELECT MAX(u.PK_RelacaoNecessidadesValor) FROM RelacaoNecessidadesValores u WHERE u.FK_Produto = v.FK_Produto)",
                r => (Id: r.GetInt32(0), Preco: r.GetDouble(1)), parametros).ToDictionary(p => p.Id, p => p.Preco);
        }

        /// <summary>Os produtos do fornecedor com pelo menos uma rubrica do ano.</summary>
        public List<DTOProduto> GetListaProdutosDoFornecedor_ComClassifEconAtivas(int idEscola, int idFornecedor, int ano)
        {
            return DB.Lista("SELECT p.PK_Produto, p.Nome_Produto, p.FK_IVA, p.CodigoInternoEscola FROM Produto p WHERE p.FK_Fornecedor = @fornecedor AND EXISTS "
                    + "(SELECT 1 FROM ProdutoClassificacao pc JOIN ClassificacaoEconomica c ON c.PK_ClassificacaoEconomica = pc.FK_ClassificacaoEconomica WHERE pc.FK_Produto = p.PK_Produto AND c.Ano = @ano) "
                    + "ORDER BY p.Nome_Produto",
                r => new DTOProduto { PK_Produto = r.GetInt32(0), Nome_Produto = r.GetString(1), FK_IVA = r.GetInt32(2), _CodigoInternoEscola = r.GetString(3) },
                ("@fornecedor", idFornecedor), ("@ano", ano));
        }

        /// <summary>As rubricas do ano que o produto pode ter.</summary>
        public List<DTORelacaoProdutoClassEc> GetClEcProduto(int idProduto, int ano)
        {
            return DB.Lista("SELECT c.PK_ClassificacaoEconomica, c.Classificacao_Economica, c.Classif_Alinea, c.Classif_SubAlinea, c.Classif_Descricao, c.ClassifAA "
                    + "FROM ProdutoClassificacao pc JOIN ClassificacaoEconomica c ON c.PK_ClassificacaoEconomica = pc.FK_ClassificacaoEconomica "
                    + "WHERE pc.FK_Produto = @produto AND c.Ano = @ano ORDER BY c.Classificacao_Economica",
                r => new DTORelacaoProdutoClassEc
                {
                    FK_Classificacao_Economica = r.GetInt32(0), Classificacao_Economica = r.GetString(1), _ClassifAlinea = r.GetString(2),
                    _ClassifSubAlinea = r.GetString(3), _DescricaoClassificacao = r.GetString(4), ClassifAA = r.GetBoolean(5)
                },
                ("@produto", idProduto), ("@ano", ano));
        }

        /// <summary>Se o produto é manual da escola (tem código interno).</summary>
        public bool CheckProdutoTemCodigoInternoEscola(int idProduto)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Produto WHERE PK_Produto = @produto AND CodigoInternoEscola <> ''", ("@produto", idProduto))) > 0;
        }

        /// <summary>Os produtos com código interno da escola, pelo nome.</summary>
        public Dictionary<int, string> GetListaProdutos_CodigoEscola(int idEscola)
        {
            return DB.Lista("SELECT PK_Produto, Nome_Produto FROM Produto WHERE CodigoInternoEscola <> ''", r => (Id: r.GetInt32(0), Nome: r.GetString(1)))
                .ToDictionary(p => p.Id, p => p.Nome);
        }
    }
}
