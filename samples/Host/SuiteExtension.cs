using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Host
{
    /// <summary>
    /// The suite engine's extension object, as the parts receive it: a native COM object whose
    /// vtable (IUnknown, IDispatch, then the ISuiteExtension members in order) is built from
    /// delegates and wrapped with Marshal.GetObjectForIUnknown. QueryInterface answers every IID
    /// with the object itself.
    /// </summary>
    public sealed class SuiteExtension
    {
        private delegate int QueryInterfaceFn(IntPtr self, ref Guid iid, out IntPtr ppv);
        private delegate uint RefCountFn(IntPtr self);
        private delegate int GetTypeInfoCountFn(IntPtr self, out uint count);
        private delegate int GetTypeInfoFn(IntPtr self, uint index, uint lcid, out IntPtr info);
        private delegate int GetIDsOfNamesFn(IntPtr self, ref Guid iid, IntPtr names, uint count, uint lcid, IntPtr ids);
        private delegate int InvokeFn(IntPtr self, int id, ref Guid iid, uint lcid, ushort flags, IntPtr args, IntPtr result, IntPtr exception, IntPtr argError);
        private delegate int StringToStringFn(IntPtr self, IntPtr value, out IntPtr result);
        private delegate int StringFn(IntPtr self, IntPtr value);
        private delegate int StringStringFn(IntPtr self, IntPtr name, IntPtr value);

        private const int E_NOTIMPL = unchecked((int)0x80004001);

        /// <summary>
        /// The vtable's delegates stay reachable for the whole process: the runtime may release the
        /// COM object from a finalizer after this instance is gone.
        /// </summary>
        private static readonly List<Delegate> s_delegates = new List<Delegate>();
        private readonly IntPtr m_vtable;
        private readonly IntPtr m_native;
        private int m_refCount = 1;

        /// <summary>Suite properties by name.</summary>
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        /// <summary>The string table that ResolveString reads.</summary>
        public Dictionary<string, string> Strings { get; } = new Dictionary<string, string>();

        /// <summary>Each LogInfo line, in order.</summary>
        public List<string> Log { get; } = new List<string>();

        /// <summary>Each set_Property call, in order.</summary>
        public List<KeyValuePair<string, string>> PropertiesSet { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>The COM object handed to the parts.</summary>
        public object ComObject { get; }

        public SuiteExtension()
        {
            Delegate[] slots =
            {
                new QueryInterfaceFn((IntPtr self, ref Guid iid, out IntPtr ppv) => { ppv = self; m_refCount++; return 0; }),
                new RefCountFn(self => (uint)++m_refCount),
                new RefCountFn(self => (uint)--m_refCount),
                new GetTypeInfoCountFn((IntPtr self, out uint count) => { count = 0; return 0; }),
                new GetTypeInfoFn((IntPtr self, uint index, uint lcid, out IntPtr info) => { info = IntPtr.Zero; return E_NOTIMPL; }),
                new GetIDsOfNamesFn((IntPtr self, ref Guid iid, IntPtr names, uint count, uint lcid, IntPtr ids) => E_NOTIMPL),
                new InvokeFn((IntPtr self, int id, ref Guid iid, uint lcid, ushort flags, IntPtr args, IntPtr result, IntPtr exception, IntPtr argError) => E_NOTIMPL),
                new StringToStringFn((IntPtr self, IntPtr name, out IntPtr result) => Answer(string.Empty, out result)),
                new StringFn((self, line) => { Log.Add(Marshal.PtrToStringBSTR(line)); return 0; }),
                new StringToStringFn((IntPtr self, IntPtr name, out IntPtr result) => Answer(GetProperty(Marshal.PtrToStringBSTR(name)), out result)),
                new StringStringFn((self, name, value) => { SetProperty(Marshal.PtrToStringBSTR(name), Marshal.PtrToStringBSTR(value)); return 0; }),
                new StringToStringFn((IntPtr self, IntPtr value, out IntPtr result) => Answer(Format(Marshal.PtrToStringBSTR(value)), out result)),
                new StringToStringFn((IntPtr self, IntPtr id, out IntPtr result) => Answer(Resolve(Marshal.PtrToStringBSTR(id)), out result)),
            };
            lock (s_delegates)
            {
                s_delegates.AddRange(slots);
            }
            m_vtable = Marshal.AllocHGlobal(IntPtr.Size * slots.Length);
            for (int i = 0; i < slots.Length; i++)
            {
                Marshal.WriteIntPtr(m_vtable, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(slots[i]));
            }
            m_native = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(m_native, m_vtable);
            ComObject = Marshal.GetObjectForIUnknown(m_native);
        }

        public string GetProperty(string name)
        {
            return Properties.TryGetValue(name ?? string.Empty, out string value) ? value : string.Empty;
        }

        public void SetProperty(string name, string value)
        {
            Properties[name] = value;
            PropertiesSet.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>Replaces each [NAME] with that property's value.</summary>
        public string Format(string value)
        {
            return Regex.Replace(value ?? string.Empty, @"\[([^\[\]]+)\]", m => GetProperty(m.Groups[1].Value));
        }

        /// <summary>The string-table entry, or the id itself when there is none.</summary>
        public string Resolve(string id)
        {
            return Strings.TryGetValue(id ?? string.Empty, out string text) ? text : id;
        }

        private static int Answer(string value, out IntPtr result)
        {
            result = Marshal.StringToBSTR(value);
            return 0;
        }
    }
}
