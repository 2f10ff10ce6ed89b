/*
 * Shared helpers of the data layer: rounding, the dates as the database keeps them, and the
 * Portuguese tax number (NIF) check.
 */
using System;
using System.Collections.Generic;
using ContabilidadeDAL.DALContab;
using System.Globalization;
using System.Linq;

namespace ContabilidadeDAL.DAL
{
    public class UtilService
    {
        private static readonly string[] FormatosData = { "dd-MM-yyyy", "dd/MM/yyyy", "yyyy-MM-dd", "dd-MM-yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss" };

        public static double Arredonda(double valor, int casas)
        {
            return Math.Round(valor, casas, MidpointRounding.AwayFromZero);
        }

        /// <summary>O ano civil do ano económico: nesta base são o mesmo.</summary>
        public static int GetAnoCivilCorreto(int ano)
        {
            return ano;
        }

        /// <summary>Os meses (1 a 12) fechados à escrita na escola e ano (tabela MesBloqueado).</summary>
        public List<int> GetListaMesesBloqueado(int idEscola, int ano)
        {
            return DB.Lista("SELECT Mes FROM MesBloqueado WHERE FK_Escola = @escola AND Ano = @ano", r => r.GetInt32(0), ("@escola", idEscola), ("@ano", ano));
        }

        /// <summary>A data como a base de dados a guarda (dd-MM-yyyy); falha com FormatException.</summary>
        public static DateTime CDateMinha(string data)
        {
            return DateTime.ParseExact((data ?? "").Trim(), FormatosData, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>
        /// Nove algarismos com o dígito de controlo (módulo 11); com verificarPrimeiroDigito, o
        /// primeiro algarismo tem de ser um dos atribuídos (1, 2, 3, 5, 6, 8 ou 9).
        /// </summary>
        public static bool ValidaNIF(string nif, bool verificarPrimeiroDigito)
        {
            nif = (nif ?? "").Trim();
            if (nif.Length != 9 || !nif.All(c => c >= '0' && c <= '9')) return false;
            if (verificarPrimeiroDigito && "1235689".IndexOf(nif[0]) < 0) return false;
            int soma = 0;
            for (int i = 0; i < 8; i++) soma += (nif[i] - '0') * (9 - i);
            int controlo = 11 - soma % 11;
            return (controlo >= 10 ? 0 : controlo) == nif[8] - '0';
        }
    }
}
