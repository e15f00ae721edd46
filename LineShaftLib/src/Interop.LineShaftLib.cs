/*
 * Declares the COM interop types for a component that takes each request as one XML string and
 * raises two outgoing events: Notify, which carries an XML string, and Ping. Clients call
 * InvokeAPI through the imported interface. To attach a handler, the event provider asks the
 * component's connection point container for a connection point and registers one sink helper per
 * handler through Advise. The component calls back into each sink, and the sink forwards the call
 * to the delegate stored in it. Both events share one connection point and one sink list, which
 * the provider creates on the first add and releases when the last sink is removed.
 */
namespace LineShaftLib {
    using System;
    
    
    /// <summary>
    /// Incoming interface of the component: every request reaches the hub as one XML string.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [global::System.Runtime.InteropServices.GuidAttribute("5C1E3B8A-7F2D-4C61-9A4E-2B8D0F6A1C37")]
    public interface ILineShaftInterface {
        /// <summary>
        /// The call is dispatched through COM to the component, so the managed method has no body;
        /// the XML text is marshalled as a BSTR.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        void InvokeAPI([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrXML);
    }
    
    /// <summary>
    /// Coclass interface of the component, created as LineShaftInterfaceClass.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("5C1E3B8A-7F2D-4C61-9A4E-2B8D0F6A1C37")]
    public interface LineShaftInterface : ILineShaftInterface {
    }
    
    /// <summary>
    /// Outgoing interface that the component calls on each registered sink; dispatch ID 1 is Notify
    /// and dispatch ID 2 is Ping.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4288)))]
    [global::System.Runtime.InteropServices.GuidAttribute("39DDD6ED-ADC5-4D9D-898C-EF9C37165627")]
    public interface _ILineShaftInterfaceEvents {
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        void Notify([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrXML);
        
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        void Ping();
    }
    
    /// <summary>
    /// Add and remove pairs for both events, implemented by the event provider, so a handler can be
    /// attached and detached without touching connection points.
    /// </summary>
    public interface _ILineShaftInterfaceEvents_Event {
        void add_Notify(_ILineShaftInterfaceEvents_NotifyEventHandler pDisp);
        
        void remove_Notify(_ILineShaftInterfaceEvents_NotifyEventHandler pDisp);
        
        void add_Ping(_ILineShaftInterfaceEvents_PingEventHandler pDisp);
        
        void remove_Ping(_ILineShaftInterfaceEvents_PingEventHandler pDisp);
    }
    
    /// <summary>
    /// Handler type for Notify; it receives the XML text the component sends. It is not exposed to
    /// COM.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _ILineShaftInterfaceEvents_NotifyEventHandler(string bstrXML);
    
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _ILineShaftInterfaceEvents_PingEventHandler();
    
    /// <summary>
    /// Hidden sink object that is handed to Advise; it exposes only the events interface to COM
    /// because no class interface is generated.
    /// </summary>
    [global::System.Runtime.InteropServices.ClassInterfaceAttribute(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(global::System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class _ILineShaftInterfaceEvents_SinkHelper : _ILineShaftInterfaceEvents {
        
        /// <summary>
        /// Cookie returned by Advise; it is 0 until registration succeeds and is later passed to
        /// Unadvise to detach exactly this sink.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Only one of the two delegates is set on any sink, so a sink created for Notify ignores
        /// Ping callbacks and the reverse.
        /// </summary>
        public _ILineShaftInterfaceEvents_NotifyEventHandler m_NotifyDelegate;
        
        public _ILineShaftInterfaceEvents_PingEventHandler m_PingDelegate;
        
        /// <summary>
        /// A sink whose delegate is null, for example during the moment between Advise and the
        /// delegate assignment, drops the callback silently.
        /// </summary>
        public void Notify(string bstrXML) {
            if ((this.m_NotifyDelegate != null)) {
                this.m_NotifyDelegate(bstrXML);
            }
        }
        
        public void Ping() {
            if ((this.m_PingDelegate != null)) {
                this.m_PingDelegate();
            }
        }
        
        internal _ILineShaftInterfaceEvents_SinkHelper() {
            this.m_dwCookie = 0;
            this.m_NotifyDelegate = null;
            this.m_PingDelegate = null;
        }
    }
    
    internal sealed partial class _ILineShaftInterfaceEvents_EventProvider : global::LineShaftLib._ILineShaftInterfaceEvents_Event, global::System.IDisposable {
        
        /// <summary>
        /// Set once by the constructor and kept for the provider's lifetime, so Init can run again
        /// after the connection point has been released.
        /// </summary>
        private global::System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Null before the first add and after the last remove; add methods test it to decide
        /// whether Init must run.
        /// </summary>
        private global::System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Holds the sinks for both events together, so its count decides when the shared
        /// connection point can be released.
        /// </summary>
        private global::System.Collections.ArrayList m_aEventSinkHelpers;
        
        private void Init() {
            global::System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
            // The GUID built from these bytes selects which connection point the container
            // returns.
            System.Guid tempGuid = new System.Guid(new byte[] {
                        237,
                        214,
                        221,
                        57,
                        197,
                        173,
                        157,
                        77,
                        137,
                        140,
                        239,
                        156,
                        55,
                        22,
                        86,
                        39});
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tempGuid, out tempConnectionPoint);
            this.m_ConnectionPoint = ((global::System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tempConnectionPoint));
            // A fresh list is created together with the connection point, because remove nulls
            // both when the last sink leaves.
            this.m_aEventSinkHelpers = new global::System.Collections.ArrayList();
        }
        
        public void add_Notify(_ILineShaftInterfaceEvents_NotifyEventHandler handler) {
            // Locking on the provider serialises all adds and removes, so Init runs at most once
            // per connection and the list is never changed concurrently.
            lock(this) {
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                global::LineShaftLib._ILineShaftInterfaceEvents_SinkHelper tempSinkHelper = new global::LineShaftLib._ILineShaftInterfaceEvents_SinkHelper();
                int tempCookie = 0;
                // Advise runs before the delegate is stored; if Advise throws, the sink is never
                // added to the list, so no stale entry remains.
                this.m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_NotifyDelegate = handler;
                this.m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }
        
        public void remove_Notify(_ILineShaftInterfaceEvents_NotifyEventHandler handler) {
            lock(this) {
                if ((this.m_aEventSinkHelpers == null)) {
                    return;
                }
                // The count is taken before RemoveAt, so a value of 1 means the list has just been
                // emptied.
                int count = this.m_aEventSinkHelpers.Count;
                int index = 0;
                for (
                ; (index < count); 
                ) {
                    global::LineShaftLib._ILineShaftInterfaceEvents_SinkHelper sinkHelper = ((global::LineShaftLib._ILineShaftInterfaceEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                    // Delegate equality compares target and method. Only the first matching sink
                    // is removed, so a handler added twice needs two removes.
                    if (((sinkHelper.m_NotifyDelegate != null) 
                                && sinkHelper.m_NotifyDelegate.Equals(handler))) {
                        this.m_aEventSinkHelpers.RemoveAt(index);
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        // Example: with one Notify sink and one Ping sink, count is 2 and the
                        // connection point stays open; removing the remaining sink later sees
                        // count 1 and releases it.
                        if ((count == 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            // Nulling the list makes later removes return early, and the next add
                            // re-runs Init.
                            this.m_aEventSinkHelpers = null;
                        }
                        // Breaking right after RemoveAt avoids reading the shifted list with the
                        // stale count.
                        break;
                    }
                    index = (index + 1);
                }
            }
        }
        
        /// <summary>
        /// Works the same way as add_Notify, but stores the handler in the Ping slot of a new sink.
        /// </summary>
        public void add_Ping(_ILineShaftInterfaceEvents_PingEventHandler handler) {
            lock(this) {
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                global::LineShaftLib._ILineShaftInterfaceEvents_SinkHelper tempSinkHelper = new global::LineShaftLib._ILineShaftInterfaceEvents_SinkHelper();
                int tempCookie = 0;
                this.m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_PingDelegate = handler;
                this.m_aEventSinkHelpers.Add(tempSinkHelper);
            }
        }
        
        /// <summary>
        /// Works the same way as remove_Notify, matching on the Ping delegate; it shares the list
        /// and the last-sink release with Notify.
        /// </summary>
        public void remove_Ping(_ILineShaftInterfaceEvents_PingEventHandler handler) {
            lock(this) {
                if ((this.m_aEventSinkHelpers == null)) {
                    return;
                }
                int count = this.m_aEventSinkHelpers.Count;
                int index = 0;
                for (
                ; (index < count); 
                ) {
                    global::LineShaftLib._ILineShaftInterfaceEvents_SinkHelper sinkHelper = ((global::LineShaftLib._ILineShaftInterfaceEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                    if (((sinkHelper.m_PingDelegate != null) 
                                && sinkHelper.m_PingDelegate.Equals(handler))) {
                        this.m_aEventSinkHelpers.RemoveAt(index);
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((count == 1)) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    index = (index + 1);
                }
            }
        }
        
        /// <summary>
        /// The cast throws if the object does not implement IConnectionPointContainer, so the
        /// provider can only be built on a component that exposes connection points.
        /// </summary>
        public _ILineShaftInterfaceEvents_EventProvider(object container) {
            this.m_ConnectionPointContainer = ((global::System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        public void Dispose() {
            // Runs object's finalizer method on this instance by reflection, then removes the
            // instance from the finalization queue so the runtime does not run it a second time.
            global::System.Reflection.MethodInfo finalizeMethod = typeof(object).GetMethod("Finalize", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic);
            finalizeMethod.Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
}
