using System;


#pragma warning disable CA1720 // Identifier contains type name

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
    /// <summary>
    /// A stored dial entry. Entry catalogs look it up by ProfileName, and it is passed to
    /// IDialer.StartDial.
    /// </summary>
    public interface IEntry
    {
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        Guid Id { get; }
        /// <summary>
        /// Gets the name of the connection.
        /// </summary>
        /// <value>The name of the connection.</value>
        string ProfileName { get; }
        /// <summary>
        /// Gets the phone book path.
        /// </summary>
        /// <value>The phone book path.</value>
        string PhoneBookPath { get; }
    }
}
