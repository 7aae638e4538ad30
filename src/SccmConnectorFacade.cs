/*
 * Entry points that build a new service from the caller's server variables on every call, so
 * nothing is shared or reused between calls.
 */
using System.Collections.Generic;

using BraviDor.SccmConnector.Exceptions;
using BraviDor.SccmConnector.Models;
using BraviDor.SccmConnector.Utilities;

namespace BraviDor.SccmConnector
{
    public class SccmConnectorFacade
    {
        public bool ConnectToSccmServer(InboundServerVariables serverVariables)
        {
            try
            {
                var sccmConnectorService = new SccmConnectorService(serverVariables);

                // Only SccmServerConnectionException is turned into false; any other exception
                // still reaches the caller.
                sccmConnectorService.ConnectToSccm();

                return true;
            }
            catch (SccmServerConnectionException)
            {
                return false;
            }
        }

        public List<ISccmProgram> GetAllSccmPrograms(InboundServerVariables serverVariables)
        {
            var sccmConnectorService = new SccmConnectorService(serverVariables);

            // No exception from the service is caught here.
            return sccmConnectorService.GetCombinedSccmPrograms();
        }
    }
}
