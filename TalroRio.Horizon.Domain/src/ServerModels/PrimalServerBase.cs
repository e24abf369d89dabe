/*
 * Supplies the domain suffix that PrimalServer appends to its config value to build a URL.
 */
namespace TalroRio.Horizon.Domain.ServerModels;

public class PrimalServerBase
{
    public const string DomainUrl = ".gameserver.example";
}
