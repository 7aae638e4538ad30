/*
 * Classic program entry whose PackageName is set only after its PackageId matches a package.
 */
namespace BraviDor.SccmConnector.Models
{
    public class SccmProgramModel : ISccmProgram
    {
        public string Name { get; set; }
        public string PackageId { get; set; }
        public string PackageName { get; set; }
        public string UniqueId { get; set; }

        public string GetDisplayName()
        {
            // Package "Tools" and program "Setup" give "Tools-Setup"; an unmatched program with a
            // null PackageName gives "-Setup".
            return $"{PackageName}-{Name}";
        }
    }
}
