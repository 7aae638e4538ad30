/*
 * Value type carrying the server address and credentials; ServerUrl is placed after the leading \\
 * of every WMI namespace path.
 */
namespace BraviDor.SccmConnector.Utilities
{
    public struct InboundServerVariables
    {
        public string ServerUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
