/*
 * Declares a raw-key event delegate and managed mirrors of Windows token security types, meant for
 * reading a process token's elevation and integrity level through interop.
 */
using System;
using System.Security;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;

namespace ObriTo.Common
{
    public delegate void RawKeyEventHandler(object sender, RawKeyEventArgs args);

    internal enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    internal enum TOKEN_ELEVATION_TYPE
    {
        /// <summary>
        /// Numbering starts at 1, so Default, Full and Limited take the values 1, 2 and 3.
        /// </summary>
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited
    }

    internal struct SID_AND_ATTRIBUTES
    {
        public IntPtr Sid;
        public int Attributes;
    }

    internal struct TOKEN_ELEVATION
    {
        public int TokenIsElevated;
    }

    internal struct TOKEN_MANDATORY_LABEL
    {
        public SID_AND_ATTRIBUTES Label;
    }
}
