/*
 * Shared helpers of the data layer: rounding, the dates as the database keeps them, the national
 * holidays, the program's log (table RegistoLOG), and the Portuguese tax number (NIF) check.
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

        /// <summary>Os feriados nacionais: os de data fixa, a Sexta-feira Santa e o Corpo de Deus.</summary>
        public bool DiaFeriado(DateTime dia)
        {
            int[] fixos = { 101, 425, 501, 610, 815, 1005, 1101, 1201, 1208, 1225 };
            var pascoa = Pascoa(dia.Year);
            return fixos.Contains(dia.Month * 100 + dia.Day) || dia.Date == pascoa.AddDays(-2) || dia.Date == pascoa.AddDays(60);
        }

        /// <summary>O domingo de Páscoa do ano (calendário gregoriano).</summary>
        private static DateTime Pascoa(int ano)
        {
            int a = ano % 19, b = ano / 100, c = ano % 100, d = b / 4, e = b % 4, f = (b + 8) / 25, g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30, i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            return new DateTime(ano, (h + l - 7 * m + 114) / 31, (h + l - 7 * m + 114) % 31 + 1);
        }

        /// <summary>Uma entrada do registo do programa: o tipo e o texto, com a data e o IP.</summary>
        public void SaveRegistoLOG(int ano, string tipo, string texto, string detalhe, string logIP)
        {
            DB.Valor("INSERT INTO RegistoLOG (Ano, Data, Tipo, Texto, Detalhe, LogIP) VALUES (@ano, @data, @tipo, @texto, @detalhe, @ip)",
                ("@ano", ano), ("@data", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), ("@tipo", tipo ?? ""), ("@texto", texto ?? ""), ("@detalhe", detalhe ?? ""), ("@ip", logIP ?? ""));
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
