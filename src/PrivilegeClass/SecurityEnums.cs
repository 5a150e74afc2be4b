/*
 * Defines a state-passing callback delegate and three enums whose values match the native Windows
 * token and impersonation constants, so they can be cast directly for interop calls.
 */
using System;
using VDF = Autodesk.DataManagement.Client.Framework;

namespace PrivilegeClass
{
    /// <summary>
    /// Takes one untyped state object, so each caller passes its own data through without a
    /// dedicated signature.
    /// </summary>
    public delegate void PrivilegedCallback(object state);

    /// <summary>
    /// Windows security impersonation level enumeration
    /// </summary>
    enum SecurityImpersonationLevel
    {
        Anonymous = 0,
        Identification = 1,
        Impersonation = 2,
        Delegation = 3
    }

    /// <summary>
    /// Windows Logon user token access levels enumeration
    /// </summary>
    [Flags]
    enum TokenAccessLevels
    {
        AssignPrimary = 0x00000001,
        Duplicate = 0x00000002,
        Impersonate = 0x00000004,
        Query = 0x00000008,
        QuerySource = 0x00000010,
        AdjustPrivileges = 0x00000020,
        AdjustGroups = 0x00000040,
        AdjustDefault = 0x00000080,
        AdjustSessionId = 0x00000100,
        /// <summary>
        /// Read adds the standard read-control bit to Query, giving 0x00020008.
        /// </summary>
        Read = 0x00020000 | Query,
        Write = 0x00020000 | AdjustPrivileges | AdjustGroups | AdjustDefault,
        /// <summary>
        /// AllAccess sets the standard-required bits plus all nine specific rights above, giving
        /// 0x000F01FF.
        /// </summary>
        AllAccess = 0x000F0000 | AssignPrimary | Duplicate | Impersonate | Query | QuerySource |
            AdjustPrivileges | AdjustGroups | AdjustDefault | AdjustSessionId,
        /// <summary>
        /// MaximumAllowed is a separate bit and is not included in AllAccess.
        /// </summary>
        MaximumAllowed = 0x02000000
    }

    /// <summary>
    /// Windows Logon user token types enumeration
    /// </summary>
    enum TokenType
    {
        /// <summary>
        /// Values start at 1, so default(TokenType), which is 0, matches no named member.
        /// </summary>
        Primary = 1,
        Impersonation = 2
    }
}
