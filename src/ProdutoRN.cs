/*
 * One product of a supplier as the voice offers it for a needs request: its last price, VAT rate,
 * the rubricas it may have, and the fólio and rubrica it used last time when these still serve.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    public class ProdutoRN
    {
        public int IdProduto { get; set; }
        public string Nome { get; set; }
        public double PrecoUnitario { get; set; }
        public double TaxaIva { get; set; }
        public List<string> Rubricas { get; set; } = new List<string>();
        public int FolioSugerido { get; set; }
        public string RubricaSugerida { get; set; }
    }
}
