/*
 * Extends the login data contract with server, company database and credential settings for an SBO
 * connection. Every property carries a Security(false) attribute, and all but BoDataServerTypeEx
 * also carry a Description attribute giving a readable label.
 */
using System.ComponentModel;
using Core.DB.Interfaces;
using Core.Security.Attributes;

namespace Core.SBO.Interfaces
{
    public interface ILoginDetails : ILoginData
    {
        /// <summary>
        /// Numeric server type; the only property here without a Description label.
        /// </summary>
        [Core.Security.Attributes.Security(false)]
        int BoDataServerTypeEx { get; }
        [Core.Security.Attributes.Security(false)]
        [Description("SLD Server")]
        string SldServer {get;}
        [Core.Security.Attributes.Security(false)]
        [Description("Database Server")]
        string Server { get; }
        [Core.Security.Attributes.Security(false)]
        [Description("SBO user")]
        string UserName { get; }
        [Core.Security.Attributes.Security(false)]
        [Description("SBO password")]
        string Password { get; }
        [Core.Security.Attributes.Security(false)]
        [Description("Company Database")]
        string CompanyDb { get; }
        [Core.Security.Attributes.Security(false)]
        [Description("Database user")]
        string DbUser { get; }
        /// <summary>
        /// Flag kept beside DbUser and DbPassword for the database login.
        /// </summary>
        [Core.Security.Attributes.Security(false)]
        [Description("Use Trusted")]
        bool UseTrusted { get; }
        [Core.Security.Attributes.Security(false)]
        [Description("Database password")]
        string DbPassword { get; }
    }
}
