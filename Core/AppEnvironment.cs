/*
 * Holds optional vendor namespace, system identification and company database values, each set
 * only at initialization.
 */
using Core.Interfaces;

namespace Core;

public class AppEnvironment : IAppEnvironment
{
    public string? VendorNameSpace { get; init; } = null;

    public string? SystemIdentification { get; init; } = null;
    
    public string? CompanyDb { get; init; } = null;
}
