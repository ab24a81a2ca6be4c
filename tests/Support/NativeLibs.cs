using System;
using System.IO;

namespace RalsaRex.Tests
{
    /// <summary>
    /// The runner shadow-copies assemblies but not the native libraries beside them; this puts the
    /// native library next to the copy that will look for it.
    /// </summary>
    internal static class NativeLibs
    {
        public static void BesideAssemblyOf(Type managed, string lib)
        {
            var src = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lib);
            var dst = Path.Combine(Path.GetDirectoryName(managed.Assembly.Location), lib);
            if (File.Exists(src) && !File.Exists(dst))
            {
                File.Copy(src, dst);
            }
        }
    }
}
