namespace ContabilidadeDAL.Acessibilidade
{
}
