using System;
using System.Linq;

namespace ivapiimpl_cpp
{
    public partial class CViewerListener : IDisposable
    {
        // Add this field to keep delegate in scope for garbage collector. When the class
        // constructor goes out of scope, the delegate object will be nothing, therefore it can be garbage collected.
        // This prevents the automatic garbage collector from collecting the delegate and causing exception.
        // For other rationales why AddressOf* operator, which returns a delegate object, cannot be used here, read
        // Gotcha: Don't let method pointers get Garbage Collected!
        // http://stackoverflow.com/questions/8719543/gotcha-dont-let-method-pointers-get-garbage-collected/9178333#9178333
        private CallbackDelegate m_cbdelegate;
        private unsafe CViewerListenerThread* m_ListenerThread;

        private void ReleaseResources()
        {
            CloseResources();
        }

        // Returns the thread Id of the thread processing the window messages.
        public unsafe UInt32 GetThreadId()
        {
            // Reads the field once into a local so the null check and the dereference use the same
            // pointer.
            CViewerListenerThread* ListenerThread = m_ListenerThread;
            if (ListenerThread != null)
            {
                return ListenerThread->m_nThreadID;
            }
            // Zero is returned when no listener thread is set.
            return 0;
        }

        /// <summary>
        /// The default ignores every message; override it to handle WParam and LParam from the
        /// viewer.
        /// </summary>
        public virtual void OnViewerMessage(IntPtr WParam, IntPtr LParam)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup already ran, so finalization is skipped.
            GC.SuppressFinalize(this);
        }
    }
}
