/*
 * Declares the read-write members a user token exposes: user identity, data source, previous code,
 * a string detail map, language number, master and token IDs, server type and service.
 */
using System.Collections.Generic;

namespace VALRELIO.Services.Identification
{
    public interface IContextUserToken
    {        
        string UserID { get; set; }
        string UserCode { get; set; }
        string UserName { get; set; }

        string DataSourceType { get; set; }
        string OldUserCode { get; set; }
        /// <summary>
        /// The setter lets callers swap in a whole new map, not just edit entries.
        /// </summary>
        Dictionary<string, string> UserDetails { get; set; }

        int LangID { get; set; }
        string MasterTokenID { get; set; }
        string TokenID { get; set; }

        string ServerType { get; set; }
        string Service { get; set; }
    }
}
