namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Um par chave (em texto) e valor de uma tabela.</summary>
    public class DTOGenericoIDValue
    {
        public string PK_Tabela { get; set; }
        public string Valor_Tabela { get; set; }
    }
}
