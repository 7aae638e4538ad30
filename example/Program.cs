/*
 * Console example that builds server variables from its three arguments and checks the connection.
 * It prints the result and, on success, prints each catalogue entry's display name and package ID.
 */
using System;

using BraviDor.SccmConnector.Utilities;

namespace BraviDor.SccmConnector.Example
{
    /// <summary>
    /// Usage: Example SERVER USER PASSWORD. Checks the server, then lists its catalogue.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Fewer than three arguments throw IndexOutOfRangeException here.
            var serverVariables = new InboundServerVariables { ServerUrl = args[0], UserName = args[1], Password = args[2] };
            var facade = new SccmConnectorFacade();

            var connected = facade.ConnectToSccmServer(serverVariables);

            Console.WriteLine(connected);

            if (connected)
            {
                foreach (var program in facade.GetAllSccmPrograms(serverVariables))
                {
                    Console.WriteLine(program.GetDisplayName() + " " + program.PackageId);
                }
            }
        }
    }
}
