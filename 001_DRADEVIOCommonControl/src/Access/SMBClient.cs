/*
 * Connects to and disconnects from remote network shares through the Windows networking functions
 * in mpr.dll, declared here by P/Invoke together with the NETRESOURCE structure and the constants
 * they use. ConnectDisk and DisConnectDisk first rewrite the share path into the \\server\share
 * form, then call WNetAddConnection2A or WNetCancelConnection2A. ConnectDisk reports failures by
 * throwing SMBClientException with the Win32 status and the system message text, whereas
 * DisConnectDisk returns the status instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace DRADEVIO.CommonControl.Access
{
    public class SMBClient
    {
        public SMBClient()
        {
        }

        [Flags]
        public enum ResourceScope : uint
        {
            RESOURCE_CONNECTED = 0x00000001,
            RESOURCE_GLOBALNET,
            RESOURCE_REMEMBERED,
        }
        [Flags]
        public enum ResourceType : uint
        {
            /// <summary>
            /// Members without an initializer continue by one from the member before, so
            /// RESOURCETYPE_DISK, the only member used, is 1.
            /// </summary>
            RESOURCETYPE_ANY = 0x00000000,
            RESOURCETYPE_DISK,
            RESOURCETYPE_PRINT,
            RESOURCETYPE_UNKNOWN = 0xFFFFFFFF
        }
        [Flags]
        public enum ResourceUsage : uint
        {
            RESOURCEUSAGE_CONNECTABLE = 0x00000001,
            RESOURCEUSAGE_CONTAINER
        }
        [Flags]
        public enum ResourceDisplayType : uint
        {
            RESOURCEDISPLAYTYPE_GENERIC = 0x00000000,
            RESOURCEDISPLAYTYPE_DOMAIN,
            RESOURCEDISPLAYTYPE_SERVER,
            RESOURCEDISPLAYTYPE_SHARE
        }

        /// <summary>
        /// Field order and types must stay as they are: the struct is marshaled with the default
        /// sequential layout and ANSI strings into the native structure that the A entry points
        /// read.
        /// </summary>
        public struct NETRESOURCE
        {
            public UInt32 dwScope;
            public UInt32 dwType;
            public UInt32 dwDisplayType;
            public UInt32 dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }


        private const UInt32 FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

        /// <summary>
        /// No CharSet is given, so strings are marshaled as ANSI and the runtime binds to the ANSI
        /// variant of FormatMessage.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FormatMessage")]
        private static extern UInt32 FormatMessage(
            UInt32 dwFlags,
            IntPtr lpSource,
            UInt32 dwMessageId,
            UInt32 dwLanguageId,
            StringBuilder lpBuffer,
            int nSize,
            IntPtr Arguments
        );

        /// <summary>
        /// リモートコンピュータに接続する
        /// </summary>
        /// <param name="remoteName"></param>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        public void ConnectDisk(string remoteName, string user, string pass)
        {
            // status changes only when WNetAddConnection2A returns, so an exception thrown while
            // the path is rewritten is rethrown with ErrCode 0.
            int status = 0;

            try
            {
                // パスの引数エラー対応
                remoteName = remoteName.Replace('/', '\\');

                // Forward slashes become backslashes, a missing \\ prefix is added and one
                // trailing backslash is dropped, e.g. "server/share/" becomes "\\server\share"; a
                // null, empty or one-character name throws in Substring and is wrapped below.
                if (remoteName.Substring(0, 2) != @"\\")
                {
                    remoteName = @"\\" + remoteName;
                }

                // パスの引数エラー対応
                if (remoteName.Substring(remoteName.Length - 1) == @"\")
                {
                    remoteName = remoteName.Remove(remoteName.Length - 1);
                }

                NETRESOURCE resource = new NETRESOURCE();
                resource.dwType = (UInt32)ResourceType.RESOURCETYPE_DISK;
                resource.lpRemoteName = remoteName;
                // An empty local name asks for a connection without a drive letter, and a null
                // provider lets Windows choose the network provider.
                resource.lpLocalName = "";
                resource.lpProvider = null;

                // Arguments follow the Win32 order, password before user name; flags 0 makes a
                // connection that is not remembered for later logons.
                status = (int)SMBClient.WNetAddConnection2A(ref resource, pass, user, 0);
            }
            catch (Exception exp)
            {
                // Only the message of the original exception is carried over; its type and stack
                // trace are lost.
                SMBClientException e = new SMBClientException(exp.Message);
                e.ErrCode = status;
                throw e;
            }

            // Only 0, 1219 and 1312 return normally; 71 throws with a fixed message, and every
            // other status is turned into text by the system.
            switch (status)
            {
                case 0:
                    // 正常終了
                    break;

                case 1219:
                    // 既に別のユーザ名を使ったセッションが存在している
                    break;

                case 1312:
                    break;

                case 71:
                    {
                        // リモート コンピュータへの接続数が
                        // 最大値に達しているため、これ以上接続できません
                        SMBClientException e = new SMBClientException("コンピュータへの接続数が最大値に達しているため、これ以上このリモート コンピュータに接続できません。");
                        e.ErrCode = status;
                        throw e;
                    }

                default:
                 //漢字文字化け対応
                    StringBuilder sb = new StringBuilder(255);
 
                 // Language 0 lets FormatMessage pick its default language; the text is limited to
                 // the 255-character buffer, and if no text is found the exception message holds
                 // only the status number.
                 FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero,
                                    (UInt32)status, 0, sb, sb.Capacity, IntPtr.Zero);
 
                 SMBClientException ex = new SMBClientException(
                     string.Format("(status={0}) \r\n{1}", status, sb.ToString()));
                 ex.ErrCode = status;
                 throw ex;
            }
        }

        /// <summary>
        /// リモートコンピュータと切断する。
        /// </summary>
        /// <param name="remoteName"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        public int DisConnectDisk(string remoteName, bool force)
        {
            int status = 0;
            try
            {
                // パスの引数エラー対応
                remoteName = remoteName.Replace('/', '\\');

                // The path is rewritten the same way as in ConnectDisk, so both methods accept the
                // same spellings of a share name.
                if (remoteName.Substring(0, 2) != @"\\")
                {
                    remoteName = @"\\" + remoteName;
                }

                // パスの引数エラー対応
                if (remoteName.Substring(remoteName.Length - 1) == @"\")
                {
                    remoteName = remoteName.Remove(remoteName.Length - 1);
                }

                // Flags 0 leaves the user profile unchanged; with force true the connection is
                // dropped even while files on it are open.
                status = (int)SMBClient.WNetCancelConnection2A(remoteName, 0, force);
            }
            catch
            {
                // Failures are returned, not thrown: -1 for an exception while rewriting the path
                // or calling, otherwise the Win32 status, with 0 meaning success.
                status = -1;
            }

            return (status);
        }

        /// <summary>
        /// リモートコンピュータに接続する
        /// </summary>
        /// <param name="lpNetResource"></param>
        /// <param name="lpPassword"></param>
        /// <param name="lpUsername"></param>
        /// <param name="dwFlags"></param>
        /// <returns></returns>
        [DllImport("mpr.dll")]
        public static extern UInt32 WNetAddConnection2A([In] ref SMBClient.NETRESOURCE lpNetResource, [In] string lpPassword,[In] string lpUsername, [In] int dwFlags);

        /// <summary>
        /// リモートコンピュータとの接続を解除する
        /// </summary>
        /// <param name="lpName">\\\\Servername\\</param>
        /// <param name="dwFlags">CONNECT_UPDATE_PROFILE</param>
        /// <param name="fForce">true</param>
        /// <returns></returns>
        [DllImport("mpr.dll")]
        public static extern UInt32 WNetCancelConnection2A([In] string lpName, [In] int dwFlags, [In] bool fForce);
    }
}
