/*
 * Declares the COM interop surface for a smart-card control: the dispatch interface _DUserCpuCard,
 * the creatable class UserCpuCardClass whose extern methods hand each call to the COM object, and
 * the helper types for its events. The event provider is built around an object that must expose
 * IConnectionPointContainer. Init then looks up the event connection point on it and creates the
 * list that holds sink helpers. Each sink helper carries a cookie field starting at 0. Every
 * control method returns void and takes at most one int, so no result comes back through these
 * signatures.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace USERCPUCARDLib
{
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DUserCpuCardEvents_SinkHelper : _DUserCpuCardEvents
    {
        /// <summary>
        /// Starts at 0. In the connection-point pattern, this is the value that
        /// IConnectionPoint.Advise returns and that Unadvise needs later to detach this sink.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Internal, so only code in this assembly can create sink helpers.
        /// </summary>
        internal _DUserCpuCardEvents_SinkHelper()
        {
            m_dwCookie = 0;
        }
    }

    internal sealed partial class _DUserCpuCardEvents_EventProvider : _DUserCpuCardEvents_Event, IDisposable
    {
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        private System.Collections.ArrayList m_aEventSinkHelpers;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Must run before m_ConnectionPoint or m_aEventSinkHelpers is used, because the
        /// constructor sets only the container.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pConnectionPoint = null;
            // These 16 bytes form the ID of the outgoing interface to find. Guid(byte[]) throws
            // unless it receives exactly 16 bytes.
            Guid GUID_Dispatch = new Guid(new Byte[] { 14, 11, 90, 186, 110, 27, 250, 76, 163, 253, 221, 136, 88, 142, 141, 14 });

            // The ComTypes signature maps a failing HRESULT to an exception. If the container has
            // no point for this ID, Init stops here, and m_ConnectionPoint and the sink list stay
            // null.
            m_ConnectionPointContainer.FindConnectionPoint(ref GUID_Dispatch, out pConnectionPoint);
            m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pConnectionPoint;
            // This is the only place the sink list is created, so it stays null until Init has
            // run.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        public _DUserCpuCardEvents_EventProvider(object pConnectionPointContainerInObject)
        {
            // Casting throws InvalidCastException when the object is not a connection point
            // container. No COM lookup happens until Init.
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)pConnectionPointContainerInObject;
        }

        /// <summary>
        /// Runs the provider's Finalize teardown directly. SuppressFinalize then keeps the garbage
        /// collector from running it a second time on the finalizer thread.
        /// </summary>
        public void Dispose()
        {
            Finalize();
            GC.SuppressFinalize(this);
        }
    }

    // Dispatch interface for UserCpuCard Control
    [ComImport, TypeLibType((short)(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable))]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("306C7802-DF90-4C02-AD54-C57662D154A3")]
    public interface _DUserCpuCard
    {
        /// <summary>
        /// Calls arrive through IDispatch, so each member is matched by its DispId, not by its name
        /// or position. Changing a DispId sends the call to a different member of the control.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(32)]
        void InitCpuCard();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(33)]
        void CloseCpuCard();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(34)]
        void changePasswd();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(35)]
        void getUserCertID();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(36)]
        void getItemUserInfo();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(37)]
        void getServerCert();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(38)]
        void GetOcxVersion();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(39)]
        void verifyPassWD();
        /// <summary>
        /// identifyFirstStep and identifyThirdStep are separate dispatch calls. This interface
        /// states no order between them, so any sequence the control needs must be kept by the
        /// caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(40)]
        void identifyFirstStep();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(41)]
        void identifyThirdStep();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(42)]
        void DeclareData();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(43)]
        void DeclareDataNoHash();
        /// <summary>
        /// DataVerifyFirststep and DataVerifySecondstep, DispIds 44 and 45, are also two separate
        /// calls with no arguments. Any data they exchange is not passed through these signatures.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(44)]
        void DataVerifyFirststep();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(45)]
        void DataVerifySecondstep();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(46)]
        void DataVerifyNoHash();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(47)]
        void DataVerifyNoHash1();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(48)]
        void PortEncrypt();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(49)]
        void PortDecrypt();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(50)]
        void RSAEncrypt();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(51)]
        void RSADecrypt();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(52)]
        void GetCardAttachInfo();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(53)]
        void GetRAType();
        /// <summary>
        /// GetICCInfo, SymDecrypt and SymEncrypt are the only members that take an argument. Each
        /// int is marshalled to the dispatch call as a 32-bit integer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(54)]
        void GetICCInfo(int lReader);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(55)]
        void SymDecrypt(int lFlag);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(56)]
        void SymEncrypt(int lFlag);
        /// <summary>
        /// -552 is the standard dispatch ID that ActiveX hosts use to show a control's about box,
        /// which is why it falls outside the 32 to 56 range.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(-552)]
        void AboutBox();
    }

    /// <summary>
    /// ComImport with a Guid makes this the COM class ID. Creating an instance with new asks COM to
    /// create the control. Calls then go through the implemented interfaces, and the event
    /// interface is named in ComSourceInterfaces.
    /// </summary>
    [ComImport, TypeLibType((short)(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)), ClassInterface(ClassInterfaceType.None), Guid("16F2448E-8C16-11D1-9A11-0080C8E1561F"), ComSourceInterfaces(typeof(_DUserCpuCardEvents))]
    public class UserCpuCardClass : _DUserCpuCard, UserCpuCard, _DUserCpuCardEvents_Event
    {
        // Methods
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(32)]
        public virtual extern void InitCpuCard();
        /// <summary>
        /// The extern members have no managed bodies. The runtime forwards each call to the COM
        /// object, and its DispId must match the one on _DUserCpuCard.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(33)]
        public virtual extern void CloseCpuCard();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(34)]
        public virtual extern void changePasswd();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(35)]
        public virtual extern void getUserCertID();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(36)]
        public virtual extern void getItemUserInfo();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(37)]
        public virtual extern void getServerCert();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(38)]
        public virtual extern void GetOcxVersion();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(39)]
        public virtual extern void verifyPassWD();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(40)]
        public virtual extern void identifyFirstStep();
        /// <summary>
        /// Same as the interface: identifyThirdStep is a separate call from identifyFirstStep, and
        /// nothing here links or orders the two.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(41)]
        public virtual extern void identifyThirdStep();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(42)]
        public virtual extern void DeclareData();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(43)]
        public virtual extern void DeclareDataNoHash();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(44)]
        public virtual extern void DataVerifyFirststep();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(45)]
        public virtual extern void DataVerifySecondstep();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(46)]
        public virtual extern void DataVerifyNoHash();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(47)]
        public virtual extern void DataVerifyNoHash1();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(48)]
        public virtual extern void PortEncrypt();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(49)]
        public virtual extern void PortDecrypt();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(50)]
        public virtual extern void RSAEncrypt();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(51)]
        public virtual extern void RSADecrypt();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(52)]
        public virtual extern void GetCardAttachInfo();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(53)]
        public virtual extern void GetRAType();
        /// <summary>
        /// lReader is passed through unchanged. Its allowed range is decided by the control, not
        /// checked here.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(54)]
        public virtual extern void GetICCInfo(int lReader);
        /// <summary>
        /// lFlag goes to the control as given. SymDecrypt and SymEncrypt share the same single-int
        /// shape, at DispIds 55 and 56.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(55)]
        public virtual extern void SymDecrypt(int lFlag);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(56)]
        public virtual extern void SymEncrypt(int lFlag);
        /// <summary>
        /// Keeps the standard about-box dispatch ID from the interface, so hosts can call it
        /// without knowing this control.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(-552)]
        public virtual extern void AboutBox();
    }

    // Event dispatch interface for UserCpuCard Control
    [ComImport, Guid("BA5A0B0E-1B6E-4CFA-A3FD-DD88588E8D0E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType((short)(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable))]
    public interface _DUserCpuCardEvents
    {
    }

    [ComEventInterface(typeof(_DUserCpuCardEvents), typeof(_DUserCpuCardEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _DUserCpuCardEvents_Event
    {
    }

    [ComImport, Guid("306C7802-DF90-4C02-AD54-C57662D154A3")]
    [CoClass(typeof(UserCpuCardClass))]
    public interface UserCpuCard : _DUserCpuCard, _DUserCpuCardEvents_Event
    {
    }

    internal sealed partial class _DUserCpuCardEvents_EventProvider
    {
        /// <summary>
        /// Detaches every sink helper from the connection point by its cookie, then releases the
        /// connection point.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                try
                {
                    if (m_ConnectionPoint != null)
                    {
                        foreach (_DUserCpuCardEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                        {
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        }
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
