/*
 * The VAT rates (table Iva); a rate is a fraction, 0.23 for 23%.
 */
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
    }
}
