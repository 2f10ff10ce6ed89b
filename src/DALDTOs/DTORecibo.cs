/*
 * Holds one receipt from a supplier: who issued it, its number, date, description and amount, and
 * how it was paid.
 */
namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Um recibo; Data_Recibo em dd-MM-yyyy.</summary>
    public class DTORecibo
    {
        /// <summary>
        /// Copies each of the eleven parameters, in order, into the property of the same meaning.
        /// Because this constructor is declared, the class has no parameterless one, so every
        /// receipt is built with all eleven values.
        /// </summary>
        public DTORecibo(int pkRecibo, int fkFornecedor, string numeroRecibo, string dataRecibo, string nifEntidade, string nomeEntidade,
            string descricaoRecibo, double valorRecibo, string formaPagamento, string numeroCheque, string nomeBanco)
        {
            PK_Recibo = pkRecibo; FK_Fornecedor = fkFornecedor; Numero_Recibo = numeroRecibo; Data_Recibo = dataRecibo;
            NIF_Entidade = nifEntidade; Nome_Entidade = nomeEntidade; Descricao_Recibo = descricaoRecibo; Valor_Recibo = valorRecibo;
            Forma_Pagamento = formaPagamento; Numero_Cheque = numeroCheque; Nome_Banco = nomeBanco;
        }

        public int PK_Recibo { get; set; }
        public int FK_Fornecedor { get; set; }
        public string Numero_Recibo { get; set; }
        /// <summary>
        /// The date is kept as text, not as a DateTime, so comparing or sorting by it needs parsing
        /// first.
        /// </summary>
        public string Data_Recibo { get; set; }
        public string NIF_Entidade { get; set; }
        public string Nome_Entidade { get; set; }
        public string Descricao_Recibo { get; set; }
        public double Valor_Recibo { get; set; }
        public string Forma_Pagamento { get; set; }
        public string Numero_Cheque { get; set; }
        public string Nome_Banco { get; set; }
    }
}
