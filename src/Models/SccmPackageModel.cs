/*
 * Package name and ID pair, used to fill in program package names by matching PackageId.
 */
namespace BraviDor.SccmConnector.Models
{
    public class SccmPackageModel
    {
        public string PackageName { get; set; }
        public string PackageId { get; set; }
    }
}
