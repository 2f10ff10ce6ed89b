/*
 * The VAT rates (table Iva); a rate is a fraction, 0.23 for 23%.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;

namespace ContabilidadeDAL.DAL
{
    public class IvaService
    {
        public Dictionary<int, double> GetDicionarioIvaValores()
        {
            return DB.Lista("SELECT PK_Iva, Taxa FROM Iva", r => (Id: r.GetInt32(0), Taxa: r.GetDouble(1))).ToDictionary(i => i.Id, i => i.Taxa);
        }

        /// <summary>O IVA do produto, ou 0.</summary>
        public int GetPKIva_PeloPKProduto(int idProduto)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(FK_IVA), 0) FROM Produto WHERE PK_Produto = @produto", ("@produto", idProduto)));
        }

        /// <summary>O IVA de taxa zero, ou 0 quando não há.</summary>
        public int GetPKIva_ValorZero()
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MIN(PK_Iva), 0) FROM Iva WHERE Taxa = 0"));
        }
    }
}
