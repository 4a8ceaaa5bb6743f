// Stand-in for WMI's Win32_Product class (System.Management), which Mono does not implement and
// which the Windows Installer serves on Windows. The uninstallers compile it in when they are not
// built on Windows: a product is an entry of the registry's Uninstall keys, found by its
// DisplayName, and uninstalling it removes that entry, as the Windows Installer does.

using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        private readonly string _name;

        /// <summary>
        /// Takes "SELECT * FROM Win32_Product WHERE Name = '...'" and undoes the \\ and \' escapes
        /// of the quoted name.
        /// </summary>
        public ManagementObjectSearcher(string queryString)
        {
            var literal = queryString.Substring(queryString.IndexOf('\'') + 1);
            var name = new StringBuilder();
            for (var i = 0; i < literal.Length - 1; i++)
            {
                if (literal[i] == '\\')
                {
                    i++;
                }

                name.Append(literal[i]);
            }

            _name = name.ToString();
        }

        public ManagementObjectCollection Get()
        {
            var products = new List<ManagementObject>();
            foreach (var uninstallKey in UninstallKeys)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(uninstallKey))
                {
                    foreach (var product in key?.GetSubKeyNames() ?? new string[0])
                    {
                        using (var productKey = key.OpenSubKey(product))
                        {
                            if (productKey?.GetValue("DisplayName") as string == _name)
                            {
                                products.Add(new ManagementObject(uninstallKey + "\\" + product, _name));
                            }
                        }
                    }
                }
            }

            return new ManagementObjectCollection(products);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly string _key;
        private readonly string _name;

        internal ManagementObject(string key, string name)
        {
            _key = key;
            _name = name;
        }

        /// <summary>
        /// Win32_Product's Name is the product's DisplayName.
        /// </summary>
        public object this[string propertyName] => propertyName == "Name" ? _name : null;

        /// <summary>
        /// Uninstall removes the product's Uninstall key and returns the uint 0 that
        /// Win32_Product.Uninstall returns on success.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "Uninstall")
            {
                throw new NotSupportedException(methodName);
            }

            Registry.LocalMachine.DeleteSubKeyTree(_key);
            return 0u;
        }
    }
}
