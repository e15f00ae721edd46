/*
 * Factory contract that builds an IClientAPI for a given server and executable.
 */
using System.Security.Permissions;
using CCWUVIntDecl;

namespace AlveVia
{
    public interface IFactory
    {
        IClientAPI CreateClientAPI( string server, string executable);
    }
}
