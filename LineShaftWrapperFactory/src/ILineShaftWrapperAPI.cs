using System;
using System.Diagnostics;

namespace LineShaftWrapper
{
    public abstract class ILineShaftWrapperAPI : IDisposable
    {
        private OnNotify m_NotifyAPI;

        public abstract void InvokeAPI(string xml);

        /// <summary>
        /// Explicit accessors keep the delegate private so derived classes raise it only through
        /// HandleOnInvokeAPI.
        /// </summary>
        public event OnNotify OnInvokeAPI
        {
            add { m_NotifyAPI += value; }
            remove { m_NotifyAPI -= value; }
        }

        /// <summary>
        /// Handle the OnInvokeAPI (invokeApi) event.  Classes that extend ILineShaftWrapperAPI class must
        /// send the xml the viewer when this method is called.  Any classes that extend this class have
        /// the opportunity to override this method such that it can perform client specific processing
        /// before notifying the viewer of the event.  Example:
        ///              protected override void HandleOnInvokeAPI(string xml)
        ///              {   
        ///                  // Client specific code goes here.  Example
        ///                  if (Debugger.IsAttached)
        ///                      Debugger.Log(0, "Test", xml);
        ///                  
        ///                 base.HandleOnInvokeAPI(xml);     // Notify the viewer of the invoke message.
        ///              }
        /// </summary>
        /// <param name="xml"></param>
        protected virtual void HandleOnInvokeAPI(string xml)
        {
            // Without subscribers the message is dropped silently.
            if (m_NotifyAPI != null)
            {
                m_NotifyAPI(xml);
            }
        }

        public abstract void Dispose();
    }
}
