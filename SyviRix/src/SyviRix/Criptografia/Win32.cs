/*
 * P/Invoke declarations for crypt32.dll functions that decode encoded objects and that open,
 * search, free and close certificate stores. lpszStructType is declared uint so a predefined
 * numeric structure type such as RSA_CSP_PUBLICKEYBLOB can be passed directly.
 */
using System;
using System.Runtime.InteropServices;

namespace SyviRix.Criptografia
{
    public class Win32
    {
        /// <summary>
        /// Passing null for pvStructInfo makes the call only report the needed size in
        /// cbStructInfo; this is CertUtil's first step.
        /// </summary>
        [DllImport("crypt32.dll")]
        public static extern bool CryptDecodeObject(uint CertEncodingType,
        uint lpszStructType,
        byte[] pbEncoded,
        uint cbEncoded,
        uint flags,
        [In, Out]byte[] pvStructInfo,
        ref uint cbStructInfo);

        /// <summary>
        /// SetLastError lets callers read the failure code with Marshal.GetLastWin32Error after a
        /// zero or false result.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern IntPtr
        CertFindCertificateInStore(IntPtr hCertStore, uint dwCertEncodingType,
        uint dwFindFlags, uint dwFindType,
        [In, MarshalAs(UnmanagedType.LPWStr)] string pszFindString,
        IntPtr pPrevCertCntxt);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertFreeCertificateContext(IntPtr hCertStore);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr
        CertOpenStore([MarshalAs(UnmanagedType.LPStr)]string storeProvider,
                        uint dwMsgAndCertEncodingType,
                        IntPtr hCryptProv, uint dwFlags, String cchNameString);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);
    }
}
