/*
 * P/Invoke declarations for the Windows kernel32 functions that read and write ini files, using
 * their Unicode versions. SetLastError is set, so after a failed call the error code can be read
 * with Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace CCWUVIntDecl
{
    /// <summary>
    /// Declares native methods used in the CCWUVIntDecl
    /// </summary>
    class NativeMethods
    {
        /// <summary>
        /// Returns false on failure. A null key name deletes the whole section, and a null string
        /// deletes the key.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool WritePrivateProfileString(
                                            string lpAppName,          // section name
                                            string lpKeyName,           // key name
                                            string lpString,            // string to add
                                            string lpFileName           // initialization file
                                            );


        /// <summary>
        /// Returns the number of characters copied, not counting the terminating null. The
        /// StringBuilder's capacity must be at least nSize, and a value that does not fit is cut to
        /// nSize minus one.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern  UInt32 GetPrivateProfileString(
                                            string lpAppName,              // section name
                                            string lpKeyName,              // key name
                                            string lpDefault,              // default string
                                            System.Text.StringBuilder lpReturnedString,   // destination buffer
                                            UInt32  nSize,                 // size of destination buffer
                                            string lpFileName              // initialization file name
                                            );
    }


}
