using System;
using System.Collections.Generic;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

namespace PeldaRixDll
{
    /// <summary>The images of the Vault login button: 0 idle (gray), 1 red, 2 yellow, 3 green.</summary>
    public enum Status
    {
        NotConnected = 1,
        Connecting = 2,
        Connected = 3
    }

    /// <summary>
    /// Image indices: the folder values index the Vault folder tree's list, the file values the
    /// component list (even: with drawings, +1: the "_Trans" image for none).
    /// </summary>
    public enum VaultFolderTypes
    {
        FolderClosed = 0,
        FolderOpen = 1,
        FolderLib = 2,
        AssemblyIam = 0,
        AssemblyIpt = 2,
        AssemblyIpn = 4,
        AssemblyIdw = 6,
        AssemblyGeneric = 8
    }

    /// <summary>One saved or active Vault login.</summary>
    public class FX64VaultAccess
    {
        public FX64VaultAccess()
        {
        }

        /// <summary>Windows authentication: no user name or password are kept.</summary>
        public FX64VaultAccess(string server, string vault, bool autoLogin)
        {
            ServerAdress = server;
            Vault = vault;
            AutoLogin = autoLogin;
            WindowsAuthentication = true;
        }

        public FX64VaultAccess(string server, string user, string password, string vault, bool autoLogin)
        {
            ServerAdress = server;
            UserName = user;
            Password = password;
            Vault = vault;
            AutoLogin = autoLogin;
        }

        public string ServerAdress { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Vault { get; set; }
        public bool WindowsAuthentication { get; set; }
        public bool AutoLogin { get; set; }
        public string LastSelectedPath { get; set; }

        /// <summary>The same account: server, vault and kind of login, and for a user login the user.</summary>
        public bool equals(FX64VaultAccess other)
        {
            return other != null
                && string.Equals(ServerAdress, other.ServerAdress, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Vault, other.Vault, StringComparison.OrdinalIgnoreCase)
                && WindowsAuthentication == other.WindowsAuthentication
                && (WindowsAuthentication || string.Equals(UserName, other.UserName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The saved Vault logins (FX64VaultLogins.xml), one per server.</summary>
    public class FX64VaultLoginList
    {
        public List<FX64VaultAccess> LogInList { get; set; } = new List<FX64VaultAccess>();
        public string LastServer { get; set; } = "";
    }

    /// <summary>The client's connection to a Vault.</summary>
    public class FX64_Vault
    {
        /// <summary>Null before the login and after the logout.</summary>
        public Connection con;

        /// <summary>Logs in; the connection, or an exception that says why not.</summary>
        public Connection Login(string user, string password, string server, string vault, AuthenticationFlags flags)
        {
            con = Connection.LogIn(server, vault, user, password, flags);
            return con;
        }

        public void Logout()
        {
            con = null;
        }
    }
}
