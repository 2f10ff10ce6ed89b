namespace ContabilidadeDAL.DALDTOs.DTOContratacaoPublica
{
    /// <summary>Uma linha de uma relação de necessidades com o valor de contrato a que está associada (0 se nenhum).</summary>
    public class LinhasContratoValoresRN
    {
        public LinhasContratoValoresRN(int fkContratoValor, bool contratoAlterado, DTORelacaoNecessidadesValor rnValor)
        {
            Fk_ContratoValor = fkContratoValor;
            RNValor = rnValor;
        }

        public int Fk_ContratoValor { get; set; }
        public DTORelacaoNecessidadesValor RNValor { get; set; }
    }
}
