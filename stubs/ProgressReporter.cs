/*
 * Replacement for InovarMais.Core.Shared.ProgressReporter, the progress callback of the outside
 * library. The layer only hands it on as null, so it has no members.
 */
namespace InovarMais.Core.Shared
{
    public class ProgressReporter
    {
    }
}
