// Stand-in for Microsoft.Win32.Registry, which throws PlatformNotSupportedException on .NET for
// Linux. NavigationHelper compiles it in when it is not built on Windows: each value is kept as a
// text file at <temp folder>/registry/<key path>/<value name>.

using System;
using System.IO;

namespace Microsoft.Win32
{
    public static class Registry
    {
        public static void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            var key = Path.Combine(Path.GetTempPath(), "registry", Path.Combine(keyName.Split('\\')));
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, valueName), Convert.ToString(value));
        }
    }
}
