/*
 * What the program knows of its installation and its own operations: the kinds of teaching the
 * installation has (table Instalacao), and the log of operations begun and not yet ended (table
 * ProcessamentoIncompleto), where Start_Operacao writes a row that End_Operacao removes, so a row
 * left behind marks an operation that stopped half-way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ContabilidadeDAL.DALContab;
using InovarMais.Core.Extensions;

namespace ContabilidadeDAL.Services
{
    public static class ApplicationHelper
    {
        public enum TipoRegistoOperacoesPrograma
        {
            [Description("PROGRAMA")] Programa,
            [Description("COMPROMISSO")] Compromisso,
            [Description("PAGAMENTO")] Certa_Pagamento
        }

        public static bool TemRegular() { return Instalacao("TemRegular"); }
        public static bool TemProfissional() { return Instalacao("TemProfissional"); }
        public static bool TemRecorrente() { return Instalacao("TemRecorrente"); }
        public static bool TemEfa() { return Instalacao("TemEfa"); }

        /// <summary>Regista o início de uma operação do programa sobre o registo idOrigem (sem registo quando não é positivo).</summary>
        public static void Start_Operacao(int idEscola, int ano, TipoRegistoOperacoesPrograma tipo, int idOrigem, string descricao, string logIP)
        {
            DB.Valor("INSERT INTO ProcessamentoIncompleto (FK_Escola, AnoEconomico, TipoRegisto, TipoOperacao, FK_OrigemRegisto, Descricao, LogIP) "
                    + "VALUES (@escola, @ano, @registo, @operacao, @origem, @descricao, @ip)",
                ("@escola", idEscola), ("@ano", ano), ("@registo", TipoRegistoOperacoesPrograma.Programa.GetDescription()), ("@operacao", tipo.GetDescription()),
                ("@origem", idOrigem > 0 ? (object)idOrigem : DBNull.Value), ("@descricao", descricao ?? ""), ("@ip", logIP ?? ""));
        }

        /// <summary>Dá por acabadas as operações deste tipo sobre os registos indicados.</summary>
        public static void End_Operacao(int idEscola, int ano, TipoRegistoOperacoesPrograma tipo, List<int> idsOrigem)
        {
            foreach (var id in idsOrigem)
                DB.Valor("DELETE FROM ProcessamentoIncompleto WHERE FK_Escola = @escola AND AnoEconomico = @ano AND TipoOperacao = @operacao AND FK_OrigemRegisto = @origem",
                    ("@escola", idEscola), ("@ano", ano), ("@operacao", tipo.GetDescription()), ("@origem", id));
        }

        private static bool Instalacao(string coluna)
        {
            return Convert.ToInt64(DB.Valor("SELECT COALESCE(MAX(" + coluna + "), 0) FROM Instalacao") ?? 0L) != 0;
        }
    }
}
