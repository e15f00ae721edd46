using System;
using System.Runtime.InteropServices.ComTypes;
using LineShaftLib;

namespace LineShaftWrapper
{

  /// <summary>
  /// Receives callbacks from the server's COM connection point and passes each XML message on to
  /// the owning wrapper.
  /// </summary>
  internal class EventSink : _ILineShaftInterfaceEvents
  {
    int m_nCookie;
    IConnectionPoint m_pConPnt;
    protected LineShaftWrapper m_api;

    public EventSink(LineShaftInterface lineshaft, LineShaftWrapper api)
    {
      
      m_pConPnt = null;

      IConnectionPointContainer pCPC = (IConnectionPointContainer)lineshaft;
      if (pCPC != null)
      {
        Guid iid = typeof(_ILineShaftInterfaceEvents).GUID;
        pCPC.FindConnectionPoint(ref iid, out m_pConPnt);
        if (m_pConPnt != null)
        {
          // The cookie from Advise is what Unadvise needs later; m_api is only set when the
          // subscription succeeded, so Notify stays silent otherwise.
          m_pConPnt.Advise(this, out m_nCookie);
          m_api = api;
        }
      }
    }

    // Finalizer
    ~EventSink()
    {
    }

    public void Dispose()
    {
      if (this.m_pConPnt != null)
      {
        // A zero cookie means Advise never completed, so there is nothing to unsubscribe.
        if (m_nCookie != 0)
        {
          m_pConPnt.Unadvise(m_nCookie);
        }
        m_api.DisposeComObject(m_pConPnt);
      }
      m_api = null;
    }


    // Notify the API of events from the LineShaftInterface
    public void Notify(String bstrXML)
    {
      // After Dispose clears m_api, late callbacks are dropped instead of reaching a disposed
      // wrapper.
      if (m_api != null) m_api.NotifyAPI(bstrXML);
    }

    public void Ping()
    {
      // Receipt of this method's invocation tells us that the server at
      // the other end of the connection is alive.  Do nothing here.
    }

  }
}
