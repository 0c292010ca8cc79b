/*
 * Reads the Ixtano organisation list from the configured address with its token and picks the
 * entry for the configured terminal.
 */
using System.Collections.Generic;
using System.Linq;
using Clients.Ixtano.Interfaces;
using Clients.Ixtano.Models;
using LazyCache;
using Serilog;

namespace Clients.Ixtano.Clients
{
    public class OrganizationClient : IOrganizationClient
    {
        private readonly IIxtanoConfig _config;
        private readonly ILogger _logger;

        public OrganizationClient(IIxtanoConfig config, ILogger logger, IAppCache appCache)
        {
            _config = config;
            _logger = logger;
        }

        public List<OrganizationDto> GetOrganizations()
        {
            return IxtanoList.Get<OrganizationDto>(_logger, _config.OrganizationUrl, _config.OrganizationToken);
        }

        /// <summary>The organisation of the configured terminal, or null.</summary>
        public OrganizationDto GetOrganization()
        {
            // Each call fetches the full list again. The match is exact, case-sensitive string
            // equality, and if several entries match, the first one wins.
            return GetOrganizations().FirstOrDefault(organization => organization.TerminalId == _config.TerminalId);
        }
    }
}
