/*
 * The financing part of the accounting system. The commitment voice service names this namespace
 * and uses none of its types; it holds no members here.
 */
namespace ContabilidadeDAL.Financiamentos
{
    internal static class Financiamentos
    {
    }
}
