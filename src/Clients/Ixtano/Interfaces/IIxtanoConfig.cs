namespace Clients.Ixtano.Interfaces
{
    /// <summary>
    /// Each list has its own address and Bearer token. TerminalId picks the organisation.
    /// </summary>
    public interface IIxtanoConfig
    {
        string MenuToken { get; set; }
        /// <summary>Full address of the menu items list (GET, JSON array).</summary>
        string MenuUrl { get; set; }
        string OrganizationToken { get; set; }
        /// <summary>Full address of the organisations list (GET, JSON array).</summary>
        string OrganizationUrl { get; set; }
        string TerminalId { get; set; }
    }
}
