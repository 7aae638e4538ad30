/*
 * Common shape that lets classic programs and applications share one list, each building its own
 * display name.
 */
namespace BraviDor.SccmConnector.Models
{
    public interface ISccmProgram
    {
        string Name { get; set; }
        string PackageName { get; set; }
        string PackageId { get; set; }
        string UniqueId { get; set; }

        string GetDisplayName();
    }
}
