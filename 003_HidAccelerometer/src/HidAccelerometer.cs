/*
 * COM interop declarations for an accelerometer component, with a managed bridge for its events.
 * The accelerometer and meter-reading classes are ComImport wrappers whose extern members the
 * runtime forwards to the COM object by the DispIds shown. Event subscriptions are handled by
 * IAccelerometerEvent_EventProvider, which the ComEventInterface attribute names as the provider
 * for IAccelerometerEvent_Event. The provider locates the COM object's IAccelerometerEvent
 * connection point, creates one sink helper per subscribed delegate and advises it. The COM source
 * then calls Reading or HDProtection on the sink, which forwards the call to its stored delegate.
 * Removing the last sink, or calling Dispose, unadvises and releases the connection point.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace HidAccelerometer;

/// <summary>Event sink helper for IAccelerometerEvent</summary>
[ClassInterface(ClassInterfaceType.None)]
[TypeLibType(TypeLibTypeFlags.FHidden)]
public sealed class IAccelerometerEvent_SinkHelper : IAccelerometerEvent
{
    /// <summary>
    ///   <para>Reference to the delegate that registered for the event.</para>
    /// </summary>
    public IAccelerometerEvent_ReadingEventHandler m_ReadingDelegate;

    /// <summary>
    ///   <para> Reference to the delegate that registered for the event.</para>
    /// </summary>
    public IAccelerometerEvent_HDProtectionEventHandler m_HDProtectionDelegate;

    /// <summary>This is the cookie returned when we register for events.</summary>
    public int m_dwCookie;

    /// <summary>
    /// Each helper carries only one of the two delegates; the other stays null so that event type
    /// is ignored. The cookie stays zero until Advise assigns one.
    /// </summary>
    internal IAccelerometerEvent_SinkHelper()
    {
        m_dwCookie = 0;
        m_ReadingDelegate = null;
        m_HDProtectionDelegate = null;
    }

    /// <summary>Manages sinking event invocations coming from unmanaged code.</summary>
    /// <param name="a">Unnamed argument of type MeterReading.</param>
    public void Reading(MeterReading a)
    {
        // A helper subscribed only for HDProtection has no Reading delegate, so a Reading call
        // that reaches it ends here without effect.
        if (m_ReadingDelegate != null)
            m_ReadingDelegate(a);
    }

    /// <summary>Manages sinking event invocations coming from unmanaged code.</summary>
    public void HDProtection()
    {
        // The same guard as Reading, for helpers that were subscribed only for Reading.
        if (m_HDProtectionDelegate != null)
            m_HDProtectionDelegate();
    }
}

/// <summary>Event provider for IAccelerometerEvent</summary>
internal sealed partial class IAccelerometerEvent_EventProvider : IAccelerometerEvent_Event, IDisposable
{
    /// <summary>
    /// This is the COM object passed to the constructor. It is set once, and Init searches it for
    /// the event connection point.
    /// </summary>
    private readonly System.Runtime.InteropServices.ComTypes.IConnectionPointContainer
        m_ConnectionPointContainer;

    /// <summary>
    /// Helpers appear in the order they were advised. The list is null before the first
    /// subscription and again after the last removal or Finalize.
    /// </summary>
    private System.Collections.ArrayList m_aEventSinkHelpers;
    /// <summary>
    /// Null means not connected. The add methods test it to decide whether to run Init, and
    /// Finalize tests it to decide whether there is anything to release.
    /// </summary>
    private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

    /// <summary>
    /// Looks up the connection point by the GUID of IAccelerometerEvent. The list is created only
    /// after the lookup returns, so a lookup that throws leaves the list unchanged.
    /// </summary>
    private void Init()
    {
        Guid guid = typeof(IAccelerometerEvent).GUID;
        m_ConnectionPointContainer.FindConnectionPoint(ref guid, out m_ConnectionPoint);
        m_aEventSinkHelpers = new System.Collections.ArrayList();
    }

    public void add_Reading(IAccelerometerEvent_ReadingEventHandler a)
    {
        // Locking on the provider serializes add, remove and Finalize, because they share the
        // connection point and the helper list.
        lock (this)
        {
            // Connects lazily on the first subscription, and again after a removal or Finalize has
            // released the connection.
            if (m_ConnectionPoint == null)
                Init();
            IAccelerometerEvent_SinkHelper accelerometerEventSinkHelper =
                new IAccelerometerEvent_SinkHelper();
            int pdwCookie = 0;
            // Advise registers the helper with the COM source, and the returned cookie identifies
            // this one registration for Unadvise. If Advise throws, the helper is never added to
            // the list.
            m_ConnectionPoint.Advise(accelerometerEventSinkHelper, out pdwCookie);
            accelerometerEventSinkHelper.m_dwCookie = pdwCookie;
            // The delegate is stored only after Advise. An event that arrives in between finds a
            // null delegate and is dropped by the sink's null check.
            accelerometerEventSinkHelper.m_ReadingDelegate = a;
            // Each call advises a new sink, even for a delegate that is already subscribed.
            // Subscribing the same handler twice therefore invokes it twice per event.
            m_aEventSinkHelpers.Add(accelerometerEventSinkHelper);
        }
    }

    public void remove_Reading(IAccelerometerEvent_ReadingEventHandler a)
    {
        lock (this)
        {
            // A null list means nothing is subscribed, so removing any handler does nothing.
            if (m_aEventSinkHelpers == null)
                return;
            // The count is taken before any removal. The loop breaks right after RemoveAt, so the
            // stale count is never used to index the shrunken list.
            int count = m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
                IAccelerometerEvent_SinkHelper aEventSinkHelper =
                    (IAccelerometerEvent_SinkHelper)m_aEventSinkHelpers[index];
                // Delegate Equals compares target and method. Only the first matching helper is
                // removed, so a handler added twice needs two removals, and an unknown handler
                // leaves everything unchanged.
                if (aEventSinkHelper.m_ReadingDelegate != null &&
                    aEventSinkHelper.m_ReadingDelegate.Equals(a))
                {
                    m_aEventSinkHelpers.RemoveAt(index);
                    m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                    // A count of one means the list held only this helper and is now empty.
                    // Example: with one Reading sink and one HDProtection sink, count is 2, so
                    // removing the Reading sink keeps the connection for the other.
                    if (count == 1)
                    {
                        // Both fields are cleared after the release so that the next add runs Init
                        // again instead of using the released connection point.
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                        m_ConnectionPoint = null;
                        m_aEventSinkHelpers = null;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Mirrors add_Reading, but stores the delegate in the helper's HDProtection slot.
    /// </summary>
    public void add_HDProtection(IAccelerometerEvent_HDProtectionEventHandler a)
    {
        lock (this)
        {
            if (m_ConnectionPoint == null)
                Init();
            IAccelerometerEvent_SinkHelper accelerometerEventSinkHelper =
                new IAccelerometerEvent_SinkHelper();
            int pdwCookie = 0;
            m_ConnectionPoint.Advise(accelerometerEventSinkHelper, out pdwCookie);
            accelerometerEventSinkHelper.m_dwCookie = pdwCookie;
            accelerometerEventSinkHelper.m_HDProtectionDelegate = a;
            m_aEventSinkHelpers.Add(accelerometerEventSinkHelper);
        }
    }

    /// <summary>
    /// Mirrors remove_Reading, but matches only helpers whose HDProtection delegate equals the
    /// argument. Reading helpers are skipped.
    /// </summary>
    public void remove_HDProtection(IAccelerometerEvent_HDProtectionEventHandler a)
    {
        lock (this)
        {
            if (m_aEventSinkHelpers == null)
                return;
            int count = m_aEventSinkHelpers.Count;
            for (int index = 0; index < count; ++index)
            {
                IAccelerometerEvent_SinkHelper aEventSinkHelper =
                    (IAccelerometerEvent_SinkHelper)m_aEventSinkHelpers[index];
                if (aEventSinkHelper.m_HDProtectionDelegate != null &&
                    aEventSinkHelper.m_HDProtectionDelegate.Equals(a))
                {
                    m_aEventSinkHelpers.RemoveAt(index);
                    m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                    if (count == 1)
                    {
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                        m_ConnectionPoint = null;
                        m_aEventSinkHelpers = null;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The explicit event implementations route += and -= on IAccelerometerEvent_Event to the add
    /// and remove methods above.
    /// </summary>
    event IAccelerometerEvent_ReadingEventHandler IAccelerometerEvent_Event.Reading
    {
        add => add_Reading(value);
        remove => remove_Reading(value);
    }

    event IAccelerometerEvent_HDProtectionEventHandler IAccelerometerEvent_Event.HDProtection
    {
        add => add_HDProtection(value);
        remove => remove_HDProtection(value);
    }

    /// <summary>
    /// Unadvises every sink still registered and releases the connection point.
    /// </summary>
    public void Finalize()
    {
        // If the connection point is already null, a second call, or a call after the last
        // removal, returns without doing any work.
        lock (this)
        {
            if (m_ConnectionPoint == null)
                return;
            // Every remaining cookie is unadvised before the connection point is released, so the
            // COM source stops calling the helpers.
            foreach (IAccelerometerEvent_SinkHelper aEventSinkHelper in m_aEventSinkHelpers)
                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
            Marshal.ReleaseComObject(m_ConnectionPoint);
            m_ConnectionPoint = null;
            m_aEventSinkHelpers = null;
        }
    }

    /// <summary>
    /// Only stores the container. No connection is made until the first add, and the cast throws
    /// InvalidCastException if the object does not implement IConnectionPointContainer.
    /// </summary>
    public IAccelerometerEvent_EventProvider(object pConnectionPoint) =>
        m_ConnectionPointContainer =
            (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)pConnectionPoint;

    /// <summary>
    /// Runs the unadvise and release path, then tells the garbage collector not to finalize this
    /// object.
    /// </summary>
    public void Dispose()
    {
        Finalize();
        GC.SuppressFinalize(this);
    }
}

/// <summary>Wrapper class for the 'HidAccelerometer.Accelerometer' class</summary>
[ClassInterface(ClassInterfaceType.None)]
[Guid("1F86749E-BDF3-43AA-B10D-0542B58CE9BA")]
[ComSourceInterfaces("HidAccelerometer.IAccelerometerEvent\0\0")]
[TypeLibType(TypeLibTypeFlags.FCanCreate)]
[ComImport]
public class AccelerometerClass : IAccelerometer, Accelerometer, IAccelerometerEvent_Event
{
    /// <summary>
    /// Calls dispatch to the COM object through the runtime. FindHidDevice takes a vendor id and a
    /// product id and reports success as a bool.
    /// </summary>
    [DispId(1610743808)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern bool FindHidDevice([In] int lVendorId, [In] int lProductId);

    [DispId(1610743809)]
    public virtual extern int Insensitivity
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        set;
    }

    [DispId(1610743811)]
    public virtual extern bool IsCalibrated
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743812)]
    [return: MarshalAs(UnmanagedType.Interface)]
    public virtual extern MeterReading GetReading();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743813)]
    public virtual extern bool Calibrate1();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743814)]
    public virtual extern bool Calibrate2();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743815)]
    public virtual extern bool Calibrate3();

    [DispId(1610743816)]
    public virtual extern int WakeInsensitivity
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        set;
    }

    [DispId(1610743818)]
    public virtual extern string ConfigFile
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(1610743819)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern bool RegisterForMotion();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743820)]
    public virtual extern void UnregisterForMotion();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743821)]
    public virtual extern void FireOnMotion(
        [MarshalAs(UnmanagedType.Interface), In] MeterReading piReading);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743823)]
    public virtual extern void FireOnHDProtection();

    /// <summary>
    /// The three raw values go in by value, and the three calibrated results come back through the
    /// ref floats, so callers must pass initialized variables.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743822)]
    public virtual extern void CalculateCalibratedValues(
        [In] int RawX,
        [In] int RawY,
        [In] int RawZ,
        [In] ref float pReturnX,
        [In] ref float pReturnY,
        [In] ref float pReturnZ);

    [DispId(1610743824)]
    public virtual extern CalibrationDetails CalibrationDetails
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [TypeLibFunc(TypeLibFuncFlags.FHidden)]
    [DispId(1610743829)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void UpdateCalculationData();

    /// <summary>
    /// The extern events take no body here. Subscriptions go through IAccelerometerEvent_Event,
    /// whose provider is the event provider class above.
    /// </summary>
    public virtual extern event IAccelerometerEvent_ReadingEventHandler Reading;

    public virtual extern event IAccelerometerEvent_HDProtectionEventHandler HDProtection;
}

/// <summary>
/// This dual interface declares the same DispIds as AccelerometerClass, so a DispId changed in one
/// must be changed in the other.
/// </summary>
[ComImport]
[Guid("6670CA25-CFCE-4D70-93C8-2D1004EB7FFA")]
[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
public interface IAccelerometer
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743808)]
    bool FindHidDevice([In] int lVendorId, [In] int lProductId);

    [DispId(1610743809)]
    int Insensitivity
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        set;
    }

    [DispId(1610743811)]
    bool IsCalibrated
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743812)]
    [return: MarshalAs(UnmanagedType.Interface)]
    MeterReading GetReading();

    [DispId(1610743813)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    bool Calibrate1();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743814)]
    bool Calibrate2();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743815)]
    bool Calibrate3();

    [DispId(1610743816)]
    int WakeInsensitivity
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        set;
    }

    [DispId(1610743818)]
    string ConfigFile
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(1610743819)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    bool RegisterForMotion();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743820)]
    void UnregisterForMotion();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743821)]
    void FireOnMotion([MarshalAs(UnmanagedType.Interface), In] MeterReading piReading);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743823)]
    void FireOnHDProtection();

    [DispId(1610743822)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void CalculateCalibratedValues(
        [In] int RawX,
        [In] int RawY,
        [In] int RawZ,
        [In] ref float pReturnX,
        [In] ref float pReturnY,
        [In] ref float pReturnZ);

    [DispId(1610743824)]
    CalibrationDetails CalibrationDetails
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610743829)]
    [TypeLibFunc(TypeLibFuncFlags.FHidden)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void UpdateCalculationData();
}

/// <summary>Coclass interface of the accelerometer: its methods and its events.</summary>
[ComImport]
[Guid("6670CA25-CFCE-4D70-93C8-2D1004EB7FFA")]
[CoClass(typeof(AccelerometerClass))]
public interface Accelerometer : IAccelerometer, IAccelerometerEvent_Event
{
}

/// <summary>Calibration state of each axis, as the device reports it.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct CalibrationDetails
{
    /// <summary>
    /// Pack 4 with default bool marshaling, which uses 4-byte Win32 BOOL values, gives three 4-byte
    /// fields: 12 bytes for the struct.
    /// </summary>
    public bool bCalibratedX;
    public bool bCalibratedY;
    public bool bCalibratedZ;
}

/// <summary>
/// The COM source invokes these two DispIds on each advised sink, which is why
/// IAccelerometerEvent_SinkHelper implements this interface.
/// </summary>
[ComImport]
[Guid("1571B847-BBB3-4E37-94D8-47B4C6ADCB71")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[TypeLibType(TypeLibTypeFlags.FDispatchable)]
public interface IAccelerometerEvent
{
    [DispId(1610743808)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Reading([MarshalAs(UnmanagedType.Interface), In] MeterReading piReading);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610743812)]
    void HDProtection();
}

/// <summary>The managed events of IAccelerometerEvent, served by IAccelerometerEvent_EventProvider.</summary>
[ComEventInterface(typeof(IAccelerometerEvent), typeof(IAccelerometerEvent_EventProvider))]
[TypeLibType(TypeLibTypeFlags.FHidden)]
[ComVisible(false)]
public interface IAccelerometerEvent_Event
{
    /// <summary>
    /// These events are served through IAccelerometerEvent_EventProvider, as the ComEventInterface
    /// attribute names it.
    /// </summary>
    event IAccelerometerEvent_ReadingEventHandler Reading;

    event IAccelerometerEvent_HDProtectionEventHandler HDProtection;
}

/// <summary>
/// Matches the parameterless HDProtection method of IAccelerometerEvent, so the sink can pass its
/// call straight to the delegate.
/// </summary>
[ComVisible(false)]
public delegate void IAccelerometerEvent_HDProtectionEventHandler();

/// <summary>
/// Matches the Reading method of IAccelerometerEvent, and passes the MeterReading through as an
/// interface pointer.
/// </summary>
[ComVisible(false)]
public delegate void IAccelerometerEvent_ReadingEventHandler(
    [MarshalAs(UnmanagedType.Interface), In] MeterReading piReading);

/// <summary>
/// Raw axis values are unsigned 16-bit, with a range of 0 to 65535.
/// </summary>
[Guid("E2759363-9C79-4A49-A200-9EFFC632D682")]
[ComImport]
[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
public interface IMeterReading
{
    [DispId(1610743808)]
    ushort RawX
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610743809)]
    ushort RawY
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610743810)]
    ushort RawZ
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610743811)]
    bool IsCalibrated
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610743815)]
    float Magnitude
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    /// <summary>
    /// Takes raw, calibrated and magnitude values at once. Of the float arguments, only the
    /// magnitude has a getter on this interface.
    /// </summary>
    [DispId(1610743824)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void InitializeReading(
        [In] ushort uRawX,
        [In] ushort uRawY,
        [In] ushort uRawZ,
        [In] bool bIsCalibrated,
        [In] float fCalibratedX,
        [In] float fCalibratedY,
        [In] float fCalibratedZ,
        [In] float fMagnitude);
}

/// <summary>
///   <para> MeterReading Class.</para>
/// </summary>
[Guid("5852D616-628A-4061-A389-1E8958ECCC0E")]
[TypeLibType(TypeLibTypeFlags.FCanCreate)]
[ClassInterface(ClassInterfaceType.None)]
[ComImport]
public class MeterReadingClass : IMeterReading, MeterReading
{
    /// <summary>
    /// A creatable ComImport class whose extern members forward to the COM reading object under the
    /// same DispIds as IMeterReading.
    /// </summary>
    [DispId(1610743808)]
    public virtual extern ushort RawX
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610743809)]
    public virtual extern ushort RawY
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610743810)]
    public virtual extern ushort RawZ
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610743811)]
    public virtual extern bool IsCalibrated
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610743815)]
    public virtual extern float Magnitude
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610743824)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void InitializeReading(
        [In] ushort uRawX,
        [In] ushort uRawY,
        [In] ushort uRawZ,
        [In] bool bIsCalibrated,
        [In] float fCalibratedX,
        [In] float fCalibratedY,
        [In] float fCalibratedZ,
        [In] float fMagnitude);
}

/// <summary>Coclass interface of one accelerometer reading.</summary>
[ComImport]
[Guid("E2759363-9C79-4A49-A200-9EFFC632D682")]
[CoClass(typeof(MeterReadingClass))]
public interface MeterReading : IMeterReading
{
}
