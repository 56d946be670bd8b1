// Stand-in for Outlook's object model (Outlook can't run here): the base that makes every
// stand-in object a COM object to Mono, so that Marshal.ReleaseComObject accepts it.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("3C6B2D4E-58A1-4F0B-9D27-6E1A0C5B7F42")]
    public class ImportedObject
    {
    }

    /// <summary>
    /// Each concrete class derived from this one registers Unknown.Create in its own static
    /// constructor; Mono then gives every new object an IUnknown of its own. Being the only class
    /// that calls ImportedObject's constructor, it keeps Mono's notice that it can't resolve that
    /// constructor as an internal call to one line a run.
    /// </summary>
    public abstract class ComObject : ImportedObject
    {
    }

    internal static class Unknown
    {
        private delegate int QueryInterfaceHandler(IntPtr self, ref Guid iid, out IntPtr result);
        private delegate int ReferenceCountHandler(IntPtr self);

        private static readonly QueryInterfaceHandler _queryInterface = QueryInterface;
        private static readonly ReferenceCountHandler _referenceCount = ReferenceCount;
        private static readonly IntPtr _vtable = CreateVtable();

        /// <summary>
        /// A new block per object, since Mono finds an object's proxy by this pointer.
        /// </summary>
        public static IntPtr Create(IntPtr outer)
        {
            IntPtr unknown = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(unknown, _vtable);
            return unknown;
        }

        private static IntPtr CreateVtable()
        {
            IntPtr vtable = Marshal.AllocHGlobal(3 * IntPtr.Size);
            Marshal.WriteIntPtr(vtable, 0, Marshal.GetFunctionPointerForDelegate(_queryInterface));
            Marshal.WriteIntPtr(vtable, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_referenceCount));
            Marshal.WriteIntPtr(vtable, 2 * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_referenceCount));
            return vtable;
        }

        private static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr result)
        {
            const int E_NOINTERFACE = unchecked((int)0x80004002);
            result = IntPtr.Zero;
            return E_NOINTERFACE;
        }

        private static int ReferenceCount(IntPtr self)
        {
            return 1;
        }
    }
}
