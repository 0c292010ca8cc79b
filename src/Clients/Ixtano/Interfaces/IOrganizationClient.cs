/*
 * Contract for reading Ixtano organisations and finding the one for this terminal.
 */
using System.Collections.Generic;
using Clients.Ixtano.Models;

namespace Clients.Ixtano.Interfaces
{
    public interface IOrganizationClient
    {
        List<OrganizationDto> GetOrganizations();
        OrganizationDto GetOrganization();
    }
}
