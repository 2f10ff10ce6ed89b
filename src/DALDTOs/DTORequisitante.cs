namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Um requisitante da escola; _CodigoInterno não vazio marca um requisitante interno.</summary>
    public class DTORequisitante
    {
        public int PK_Requisitante { get; set; }
        public string Nome_Requisitante { get; set; }
        public string _CodigoInterno { get; set; }
        public bool Requisitante_Ativo { get; set; }
    }
}
