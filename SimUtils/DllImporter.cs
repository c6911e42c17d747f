using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace SimUtils
{
    /// <summary>
    /// Win32 COPYDATASTRUCT, sent with WM_COPYDATA; lpData travels as an ANSI string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyDataStruct
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }

    public static class DllImporter
    {
        public const int ERROR_ALREADY_EXISTS = 183;
        public const int INTERNET_OPEN_TYPE_PRECONFIG = 0;
        public const uint INTERNET_FLAG_RELOAD = 0x80000000;
        public const int HTTP_QUERY_STATUS_CODE = 19;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateMutexW(int lpMutexAttributes, int bInitialOwner, string lpName);

        [DllImport("kernel32.dll")]
        public static extern bool ReleaseMutex(IntPtr hMutex);

        /// <summary>
        /// The error code of the last P/Invoke call marked SetLastError (CreateMutexW).
        /// </summary>
        public static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        public static extern bool FreeConsole();

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr InternetOpenW(string agent, int accessType, string proxy, string proxyBypass, int flags);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr InternetOpenUrlW(IntPtr hInternet, string url, string headers, int headersLength, uint flags, int context);

        [DllImport("wininet.dll")]
        public static extern bool InternetCloseHandle(IntPtr hInternet);

        [DllImport("wininet.dll", EntryPoint = "HttpQueryInfoW", CharSet = CharSet.Unicode)]
        private static extern bool HttpQueryInfoNative(IntPtr hRequest, int infoLevel, StringBuilder buffer, ref int bufferLength, ref int index);

        /// <summary>
        /// A zero length (as CheckUrl passes) is replaced by the buffer's capacity in bytes.
        /// </summary>
        public static bool HttpQueryInfoW(IntPtr hRequest, int infoLevel, StringBuilder buffer, ref int bufferLength, ref int index)
        {
            if (bufferLength <= 0)
            {
                bufferLength = buffer.Capacity * 2;
            }
            return HttpQueryInfoNative(hRequest, infoLevel, buffer, ref bufferLength, ref index);
        }

        /// <summary>
        /// Encodes the .wav as an Ogg Speex .spx with speexenc, which must be on the PATH.
        /// Throws when it cannot be started or exits non-zero; the caller logs and skips the file.
        /// </summary>
        public static void Wave2speex(string wavPath, string spxPath)
        {
            ProcessStartInfo info = new ProcessStartInfo("speexenc", "\"" + wavPath + "\" \"" + spxPath + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("speexenc exited with " + process.ExitCode + " for " + wavPath + ": " + error);
                }
            }
        }
    }
}
