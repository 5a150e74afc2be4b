// Stand-in for the Autodesk Vault client library: the login and its connection. The server is this
// machine alone (localhost, 127.0.0.1, ::1 or its host name); the vault is a folder under the root
// set by the environment variable PELDARIX_VAULT_ROOT (default: Vaults beside this library).
using System;
using System.IO;
using System.Linq;
using System.Net;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;

namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections
{
    [Flags]
    public enum AuthenticationFlags
    {
        None = 0,
        WindowsAuthentication = 2,
        UserAuthentication = 8
    }

    public class Connection
    {
        private Connection(string server, string vault, string userName, WebServiceManager manager)
        {
            Server = server;
            Vault = vault;
            UserName = userName;
            WebServiceManager = manager;
        }

        public string Server { get; }
        public string Vault { get; }
        public string UserName { get; }
        public WebServiceManager WebServiceManager { get; }

        public static string VaultRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PELDARIX_VAULT_ROOT");
                return Path.GetFullPath(string.IsNullOrEmpty(root)
                    ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Vaults") : root);
            }
        }

        /// <summary>Logs in to a vault of this machine; throws with the reason when that is not possible.</summary>
        public static Connection LogIn(string server, string vault, string userName, string password, AuthenticationFlags flags)
        {
            string host = (server ?? "").Trim();
            string[] thisMachine = { "localhost", "127.0.0.1", "::1", Dns.GetHostName(), Environment.MachineName };
            if (!thisMachine.Any(name => string.Equals(name, host, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("The Vault server '" + server + "' can't be reached: only this machine (" + Dns.GetHostName() + ") serves vaults.");
            if (string.IsNullOrWhiteSpace(vault) || vault.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !Directory.Exists(Path.Combine(VaultRoot, vault)))
                throw new InvalidOperationException("The vault '" + vault + "' does not exist on server '" + server + "'.");
            return new Connection(host, vault, (flags & AuthenticationFlags.WindowsAuthentication) != 0 ? Environment.UserName : userName,
                new WebServiceManager(new VaultStore(Path.Combine(VaultRoot, vault))));
        }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Library
{
    public static class ExceptionParser
    {
        /// <summary>The message a user reads for a failed Vault call.</summary>
        public static string GetMessage(Exception ex)
        {
            return ex.InnerException != null ? ex.Message + " (" + ex.InnerException.Message + ")" : ex.Message;
        }
    }
}
