/*
 * Application entry whose UniqueId holds the application's CI_ID, as filled by the service.
 */
namespace BraviDor.SccmConnector.Models
{
    public class SccmApplicationModel : ISccmProgram
    {
        public string Name { get; set; }
        public string PackageName { get; set; }
        public string PackageId { get; set; }
        public string UniqueId { get; set; }

        public string GetDisplayName()
        {
            // For example, Name "Editor" and UniqueId "16777" give "Editor-16777".
            return $"{Name}-{UniqueId}";
        }
    }
}
