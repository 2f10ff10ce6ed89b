namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Uma retenção de IRS de um compromisso.</summary>
    public class DTOEncargoIRS
    {
        public int PK_EncargoIRS { get; set; }
    }
}
