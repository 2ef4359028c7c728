using System;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Utility
{
    /// <summary>
    /// Copies structures to and from their unmanaged byte layout, so field order, packing and size
    /// follow the marshalling attributes of the type, not its managed layout.
    /// </summary>
    public class RawSerializing
    {
        /// <summary>
        /// Serialize a structure
        /// </summary>
        /// <param name="anything"></param>
        /// <returns></returns>
        public static byte[] Serialize(object anything)
        {
            int rawsize = Marshal.SizeOf(anything);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(anything, buffer, false);
            byte[] rawdatas = new byte[rawsize];
            Marshal.Copy(buffer, rawdatas, 0, rawsize);
            // The buffer is freed only on the normal path; an exception from the marshal calls
            // above would leave it allocated.
            Marshal.FreeHGlobal(buffer);
            return rawdatas;
        }

        /// <summary>
        /// Deserialize a structure
        /// Raw data must contain the exact structure data, that is
        /// Marshal.Sizeof(anytype) must be lower than or equal to rawdatas length
        /// </summary>
        /// <param name="rawdatas"></param>
        /// <param name="anytype"></param>
        /// <returns></returns>
        public static object Deserialize(byte[] rawdatas, Type anytype)
        {
            // Only the first rawsize bytes are used, so a longer array is accepted and its
            // trailing bytes are ignored.
            int rawsize = Marshal.SizeOf(anytype);
            // A short buffer gives null instead of an exception, so callers must check the result
            // before casting.
            if (rawsize > rawdatas.Length)
                return null;
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawdatas, 0, buffer, rawsize);
            object retobj = Marshal.PtrToStructure(buffer, anytype);
            Marshal.FreeHGlobal(buffer);
            return retobj;
        }
    }
}
