/*
 * Exposes read-only vendor namespace, system identification and company database settings.
 */
namespace Core.Interfaces
{
    public interface IAppEnvironment
    {
        string VendorNameSpace { get; }
        string SystemIdentification { get; }
        string CompanyDb { get; }
    }
}
