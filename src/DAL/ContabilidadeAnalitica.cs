/*
 * The analytic accounting: the school year's analytic plan (table DadosAnalitica, one row per
 * level-5 account with its levels, reflected account and kind of teaching) and the entry
 * templates (LancamentoTipo, with the level-5 accounts and weights of LancamentoTipoLinha). A
 * template is converted for a date by taking, for each of its accounts, the plan's row in the
 * school year of that date, when that kind of teaching is taught at the installation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class ContabilidadeAnaliticaService
    {
        public enum TipoEnsino { Todos, Grupo, Regular, Profissional, Recorrente, Efa }
    }

    public static class DadosAnaliticaService
    {
        /// <summary>As contas de nível 5 do plano analítico do ano letivo.</summary>
        public static List<DTODadosAnalitica> GetListaDadosAnaliticaCodigoTodos(int anoLetivo)
        {
            return DB.Lista("SELECT CodNivel5 FROM DadosAnalitica WHERE AnoLetivo = @ano", r => new DTODadosAnalitica { CodNivel5 = r.GetString(0) }, ("@ano", anoLetivo));
        }
    }

    public static class LancamentosTipoService
    {
        /// <summary>Os lançamentos-tipo, sem as linhas; com ativos, só os ativos.</summary>
        public static List<DTOLancamentoTipo> GetLancamentosTipo(bool ativos)
        {
            return DB.Lista("SELECT PK_LancamentosTipo, Sigla, Nome FROM LancamentoTipo WHERE Ativo = 1 OR @ativos = 0 ORDER BY Sigla",
                r => new DTOLancamentoTipo { PK_LancamentosTipo = r.GetInt32(0), Sigla = r.GetString(1), Nome = r.GetString(2) }, ("@ativos", ativos));
        }

        /// <summary>O lançamento-tipo com as suas linhas, ou null.</summary>
        public static DTOLancamentoTipo GetLancamentoTipoComLinhas(int id)
        {
            var lt = DB.Lista("SELECT PK_LancamentosTipo, Sigla, Nome FROM LancamentoTipo WHERE PK_LancamentosTipo = @id",
                r => new DTOLancamentoTipo { PK_LancamentosTipo = r.GetInt32(0), Sigla = r.GetString(1), Nome = r.GetString(2) }, ("@id", id)).FirstOrDefault();
            if (lt != null)
                lt.LinhasLancamento = DB.Lista("SELECT CodNivel5, NumAlunos FROM LancamentoTipoLinha WHERE FK_LancamentoTipo = @id ORDER BY CodNivel5",
                    r => new DTOLancamentoTipo.Linha { CodNivel5 = r.GetString(0), NumAlunos = r.GetInt32(1) }, ("@id", id));
            return lt;
        }

        /// <summary>
        /// As linhas analíticas do lançamento-tipo no ano letivo da data: as contas que o plano desse ano
        /// tem, de um tipo de ensino que a instalação tem; as outras ficam de fora.
        /// </summary>
        public static DTOAnalitica ConverteLancamentoTipoParaAnalitica(DTOLancamentoTipo lt, int ano, DateTime data, bool regular, bool profissional, bool recorrente, bool efa)
        {
            int anoLetivo = data.Month < 9 ? data.Year - 1 : data.Year;
            var tipos = new HashSet<string> { "Todos", "Grupo" };
            if (regular) tipos.Add("Regular");
            if (profissional) tipos.Add("Profissional");
            if (recorrente) tipos.Add("Recorrente");
            if (efa) tipos.Add("Efa");
            var analitica = new DTOAnalitica();
            foreach (var l in lt.LinhasLancamento)
            {
                analitica.Linhas.AddRange(DB.Lista("SELECT CodNivel1, CodNivel2, CodNivel3, CodNivel4, CodNivel5, Nivel1, Nivel2, Nivel3, Nivel4, Nivel5, ContaRefletida, TipoEnsino "
                        + "FROM DadosAnalitica WHERE AnoLetivo = @ano AND CodNivel5 = @conta",
                    r => new DTOAnalitica.Linha
                    {
                        CodNivel1 = r.GetString(0), CodNivel2 = r.GetString(1), CodNivel3 = r.GetString(2), CodNivel4 = r.GetString(3), CodNivel5 = r.GetString(4),
                        Nivel1 = r.GetString(5), Nivel2 = r.GetString(6), Nivel3 = r.GetString(7), Nivel4 = r.GetString(8), Nivel5 = r.GetString(9),
                        ContaAnalitica = r.GetString(4), ContaRefletida = r.GetString(10), NumAlunos = l.NumAlunos,
                        TipoEnsino = (ContabilidadeAnaliticaService.TipoEnsino)Enum.Parse(typeof(ContabilidadeAnaliticaService.TipoEnsino), r.GetString(11))
                    },
                    ("@ano", anoLetivo), ("@conta", l.CodNivel5)).Where(x => tipos.Contains(x.TipoEnsino.ToString())));
            }
            return analitica;
        }
    }
}
