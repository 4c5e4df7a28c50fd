using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace URLTossLauncherW
{
    class RunClass
    {
        /// <summary>
        /// Some members share a value: DrawFrame with FrameChanged, and DoNotChangeOwnerZOrder with
        /// DoNotReposition.
        /// </summary>
        [Flags]
        private enum SetWindowPosFlags : uint
        {
            // ReSharper disable InconsistentNaming         
            /// <summary>If the calling thread and the thread that owns the window are attached to different input queues,
            /// the system posts the request to the thread that owns the window. This prevents the calling thread from
            /// blocking its execution while other threads process the request.</summary>
            /// <remarks>SWP_ASYNCWINDOWPOS</remarks>
            AsynchronousWindowPosition = 0x4000,
            /// <summary>Prevents generation of the WM_SYNCPAINT message.</summary>
            /// <remarks>SWP_DEFERERASE</remarks>
            DeferErase = 0x2000,
            /// <summary>Draws a frame (defined in the window's class description) around the window.</summary>
            /// <remarks>SWP_DRAWFRAME</remarks>
            DrawFrame = 0x0020,
            /// <summary>Applies new frame styles set using the SetWindowLong function. Sends a WM_NCCALCSIZE message to
            /// the window, even if the window's size is not being changed. If this flag is not specified, WM_NCCALCSIZE
            /// is sent only when the window's size is being changed.</summary>
            /// <remarks>SWP_FRAMECHANGED</remarks>
            FrameChanged = 0x0020,                              // The frame changed: send WM_NCCALCSIZE
            /// <summary>Hides the window.</summary>
            /// <remarks>SWP_HIDEWINDOW</remarks>
            HideWindow = 0x0080,
            /// <summary>Does not activate the window. If this flag is not set, the window is activated and moved to the
            /// top of either the topmost or non-topmost group (depending on the setting of the hWndInsertAfter
            /// parameter).</summary>
            /// <remarks>SWP_NOACTIVATE</remarks>
            DoNotActivate = 0x0010,
            /// <summary>Discards the entire contents of the client area. If this flag is not specified, the valid
            /// contents of the client area are saved and copied back into the client area after the window is sized or
            /// positioned.</summary>
            /// <remarks>SWP_NOCOPYBITS</remarks>
            DoNotCopyBits = 0x0100,
            /// <summary>Retains the current position (ignores X and Y parameters).</summary>
            /// <remarks>SWP_NOMOVE</remarks>
            IgnoreMove = 0x0002,
            /// <summary>Does not change the owner window's position in the Z order.</summary>
            /// <remarks>SWP_NOOWNERZORDER</remarks>
            DoNotChangeOwnerZOrder = 0x0200,                    // Don't do owner Z ordering
            /// <summary>Does not redraw changes. If this flag is set, no repainting of any kind occurs. This applies to
            /// the client area, the nonclient area (including the title bar and scroll bars), and any part of the parent
            /// window uncovered as a result of the window being moved. When this flag is set, the application must
            /// explicitly invalidate or redraw any parts of the window and parent window that need redrawing.</summary>
            /// <remarks>SWP_NOREDRAW</remarks>
            DoNotRedraw = 0x0008,
            /// <summary>Same as the SWP_NOOWNERZORDER flag.</summary>
            /// <remarks>SWP_NOREPOSITION</remarks>
            DoNotReposition = 0x0200,
            /// <summary>Prevents the window from receiving the WM_WINDOWPOSCHANGING message.</summary>
            /// <remarks>SWP_NOSENDCHANGING</remarks>
            DoNotSendChangingEvent = 0x0400,
            /// <summary>Retains the current size (ignores the cx and cy parameters).</summary>
            /// <remarks>SWP_NOSIZE</remarks>
            IgnoreResize = 0x0001,
            /// <summary>Retains the current Z order (ignores the hWndInsertAfter parameter).</summary>
            /// <remarks>SWP_NOZORDER</remarks>
            IgnoreZOrder = 0x0004,
            /// <summary>Displays the window.</summary>
            /// <remarks>SWP_SHOWWINDOW</remarks>
            ShowWindow = 0x0040,
            // ReSharper restore InconsistentNaming
        }

        private string m_strBType = "";
        private string m_strUrl = "";

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        public RunClass()
        {
        }

        /// <summary>
        /// Edge is tried first and Chrome only if Edge throws. Then the CDViewer windows are
        /// stacked under the new browser window.
        /// </summary>
        internal void run(string strBType, string strUrl)
        {
            string strBrowser = "";

            try
            {
                strBrowser = execChromiumEdge(strUrl);
            }
            catch
            {
                try
                {
                    // strBrowser is still empty at this point because the Edge call never
                    // returned.
                    EventLog.WriteEntry("URLTOSS", strBrowser + " execChromiumEdge Failed", EventLogEntryType.Error, 8883);
                    strBrowser = execChrome(strUrl);
                }
                catch
                {
                    EventLog.WriteEntry("URLTOSS", strBrowser + " execChrome Failed", EventLogEntryType.Error, 8883);
                }
            }

            try
            {
                strBrowser = strBrowser.Trim();
                if (!string.IsNullOrEmpty(strBrowser))
                {
                    // The CDViewer list is taken once, before the wait, so a viewer started during
                    // the wait is not restacked.
                    Process[] processes = Process.GetProcessesByName("CDViewer");
                    uint pid = 0;
                    IntPtr foregroundWindow = IntPtr.Zero;
                    // The loop polls at most 100 times with a 300 ms wait, about 30 s. If the
                    // browser never comes to the front, the loop still ends with whatever window
                    // was last in front.
                    for (var i = 0; i < 100; i++)
                    {
                        foregroundWindow = GetForegroundWindow();
                        GetWindowThreadProcessId(foregroundWindow, out pid);
                        using (Process p = Process.GetProcessById((int)pid))
                        {
                            // ProcessName carries no extension, which matches the name returned by
                            // the exec methods, for example "msedge".
                            if (p.ProcessName == strBrowser)
                            {
                                p.Dispose();
                                break;
                            }
                            p.Dispose();
                        }
                        Thread.CurrentThread.Join(300);
                    }
                    // IntPtr.Zero as hWndInsertAfter puts the browser window at the top of the Z
                    // order. Only the move and resize flags are set, so position and size are kept
                    // and the window is also activated.
                    SetWindowPos(
                        foregroundWindow,
                        IntPtr.Zero,
                        0, 0,
                        0, 0,
                        SetWindowPosFlags.IgnoreMove | SetWindowPosFlags.IgnoreResize
                    );
                    foreach (Process instance in processes)
                    {
                        // Each CDViewer main window is placed directly below the browser window,
                        // so the viewers stay just behind it rather than being covered by other
                        // windows.
                        SetWindowPos(
                            instance.MainWindowHandle,
                            foregroundWindow,
                            0, 0,
                            0, 0,
                            SetWindowPosFlags.IgnoreMove | SetWindowPosFlags.IgnoreResize
                        );
                        instance.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("URLTOSS", ex.Message, EventLogEntryType.Error, 8883);
            }
        }

        private static string QuoteArgument(string value)
        {
            // Embedded quotes become %22 so the value cannot close the quoted argument early, for
            // example a"b becomes "a%22b". Null becomes an empty quoted argument.
            return "\"" + (value ?? "").Replace("\"", "%22") + "\"";
        }

        /// <summary>
        /// 실행
        /// </summary>
        /// <param name="strUrl">주소</param>
        private void execDefault(string strUrl)
        {
            try
            {
                // Strings containing a double backslash and file URIs are never started. Any
                // exception, including an invalid URI, is swallowed.
                if (strUrl.IndexOf(@"\\") < 0)
                {
                    Uri uri = new Uri(strUrl);

                    if (!uri.IsFile)
                        Process.Start("\"" + strUrl + "\"");
                }
            }
            catch (Exception) { }
        }

        private string execIE(string strUrl)
        {
            //주소들 우선 변수처리
            string IPATH = @"C:\Program Files\Internet Explorer\iexplore.exe";
            // On a 64-bit OS the Program Files (x86) copy is used instead.
            if (Environment.Is64BitOperatingSystem) IPATH = @"C:\Program Files (x86)\Internet Explorer\iexplore.exe";

            Process proc = new Process();

            proc.StartInfo.FileName = IPATH;
            proc.StartInfo.Arguments = "-noframemerging " + QuoteArgument(strUrl);

            proc.Start();

            FileInfo finfo = new FileInfo(IPATH);
            return finfo.Name.Replace(finfo.Extension, "");
        }

        private string execChrome(string strUrl)
        {
            string strPath = "";

            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"ChromeHTML\\shell\\open\\command"))
            {
                if (key != null)
                {
                    strPath = key.GetValue(null).ToString();
                    key.Close();

                }
            }

            if (!string.IsNullOrEmpty(strPath))
            {
                if (strPath.IndexOf(" --") > 0)
                {
                    // The same trimming as for Edge: the switches after " --" are dropped and then
                    // the quotes are removed.
                    strPath = strPath.Substring(0, strPath.IndexOf(" --") + 1);
                }

                strPath = strPath.Replace("\"", "");

                Process proc = new Process();

                proc.StartInfo.FileName = strPath;
                proc.StartInfo.Arguments = "--new-window " + QuoteArgument(strUrl);

                proc.Start();
            }

            // An empty strPath throws here too, so run logs that Chrome failed.
            FileInfo finfo = new FileInfo(strPath);
            return finfo.Name.Replace(finfo.Extension, "");
        }

        private string execChromiumEdge(string strUrl)
        {
            string strPath = "";

            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"MSEdgeHTM\\shell\\open\\command"))
            {
                if (key != null)
                {
                    strPath = key.GetValue(null).ToString();
                    key.Close();

                }
            }

            if (!string.IsNullOrEmpty(strPath))
            {
                if (strPath.IndexOf(" --") > 0)
                {
                    // This keeps the text up to and including the space before the first " --".
                    // For example, "\"C:\\x\\msedge.exe\" --single-argument %1" becomes
                    // "\"C:\\x\\msedge.exe\" " before the quotes are stripped.
                    strPath = strPath.Substring(0, strPath.IndexOf(" --") + 1);
                }

                strPath = strPath.Replace("\"", "");
                
                Process proc = new Process();

                proc.StartInfo.FileName = strPath;
                // A new window is requested so that the window which takes the foreground belongs
                // to this launch.
                proc.StartInfo.Arguments = "--new-window " + QuoteArgument(strUrl);

                proc.Start();
            }

            // If no Edge registration is found, strPath is empty and building a FileInfo from it
            // throws. That exception is what makes run fall back to Chrome. The name is returned
            // without its extension, for example "msedge.exe" becomes "msedge".
            FileInfo finfo = new FileInfo(strPath);
            return finfo.Name.Replace(finfo.Extension, "");
        }
    }
}
