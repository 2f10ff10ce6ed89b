namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Um compromisso (encargo); as datas como a base de dados as guarda.</summary>
    public class DTOEncargo
    {
        public int Numero_Compromisso { get; set; }
        public string Data_Compromisso { get; set; }
    }
}
