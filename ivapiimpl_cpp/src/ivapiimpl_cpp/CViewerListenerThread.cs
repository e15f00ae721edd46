using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace ivapiimpl_cpp
{
    /// <summary>
    /// Native state of the listener thread: the id the viewer posts its thread messages to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CViewerListenerThread
    {
        public UInt32 m_nThreadID;
    }

    public partial class CViewerListener
    {
        private const uint WM_QUIT = 0x0012;
        private const uint PM_NOREMOVE = 0x0000;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        [DllImport("kernel32.dll")]
        private static extern UInt32 GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern bool PeekMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        [DllImport("user32.dll")]
        private static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll")]
        private static extern bool PostThreadMessage(UInt32 idThread, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Starts the listener thread and returns once its id is known, so that it can be handed to
        /// the viewer on its command line.
        /// </summary>
        public unsafe CViewerListener()
        {
            m_cbdelegate = new CallbackDelegate(OnViewerMessage);
            m_ListenerThread = (CViewerListenerThread*)Marshal.AllocHGlobal(sizeof(CViewerListenerThread));
            m_ListenerThread->m_nThreadID = 0;

            ManualResetEvent started = new ManualResetEvent(false);
            CViewerListenerThread* listenerThread = m_ListenerThread;
            Thread thread = new Thread(() => Listen(listenerThread, started));
            thread.IsBackground = true;
            thread.Start();
            started.WaitOne();
        }

        /// <summary>
        /// The listener thread's message loop: each thread message goes to the callback, until
        /// WM_QUIT.
        /// </summary>
        private unsafe void Listen(CViewerListenerThread* listenerThread, ManualResetEvent started)
        {
            try
            {
                MSG msg;
                // The first call gives the thread its message queue, before anyone posts to it.
                PeekMessage(out msg, IntPtr.Zero, 0, 0, PM_NOREMOVE);
                listenerThread->m_nThreadID = GetCurrentThreadId();
                started.Set();
                while (GetMessage(out msg, IntPtr.Zero, 0, 0) > 0)
                {
                    m_cbdelegate(msg.wParam, msg.lParam);
                }
            }
            catch (Exception ex)
            {
                // Without user32 there is no message queue: the thread ends and the id stays 0.
                Trace.WriteLine("CViewerListener: " + ex.Message);
                started.Set();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            ReleaseResources();
        }

        /// <summary>
        /// Ends the listener thread's loop and frees its native state.
        /// </summary>
        private unsafe void CloseResources()
        {
            CViewerListenerThread* listenerThread = m_ListenerThread;
            if (listenerThread == null)
            {
                return;
            }
            m_ListenerThread = null;
            if (listenerThread->m_nThreadID != 0)
            {
                PostThreadMessage(listenerThread->m_nThreadID, WM_QUIT, IntPtr.Zero, IntPtr.Zero);
            }
            Marshal.FreeHGlobal((IntPtr)listenerThread);
        }
    }
}
