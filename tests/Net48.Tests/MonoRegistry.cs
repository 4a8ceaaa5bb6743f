using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Net48.Tests
{
    /// <summary>
    /// A Mono registry in a folder of its own: a key is a folder with lower-case names below the
    /// hive, and its values are in values.xml there. Programs started through Run use it.
    /// </summary>
    public class MonoRegistry
    {
        public const string ProductKey = @"SOFTWARE\Wow6432Node\Classes\CLSID\{28348216-4658-427C-AD63-EBADD20F1ED2}";

        /// <summary>
        /// The registry of the test process itself; Mono reads MONO_REGISTRY_PATH at the first
        /// registry use, so a test touches this before it uses Microsoft.Win32.Registry.
        /// </summary>
        public static readonly MonoRegistry ForThisProcess = UseForThisProcess();

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));

        private static MonoRegistry UseForThisProcess()
        {
            var registry = new MonoRegistry();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry.Folder);
            return registry;
        }

        public string KeyFolder(string key) =>
            Path.Combine(Folder, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));

        public void CreateKey(string key) => Directory.CreateDirectory(KeyFolder(key));

        public bool KeyExists(string key) => Directory.Exists(KeyFolder(key));

        public void SetValue(string key, string name, object value)
        {
            CreateKey(key);
            var file = Path.Combine(KeyFolder(key), "values.xml");
            var values = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("values"));
            values.Root.Elements().Where(v => (string)v.Attribute("name") == name).Remove();
            values.Root.Add(new XElement("value", new XAttribute("name", name),
                new XAttribute("type", value is int ? "int" : "string"), value));
            values.Save(file);
        }

        public string GetValue(string key, string name)
        {
            var file = Path.Combine(KeyFolder(key), "values.xml");
            return File.Exists(file)
                ? XDocument.Load(file).Root.Elements().Where(v => (string)v.Attribute("name") == name)
                    .Select(v => v.Value).FirstOrDefault()
                : null;
        }

        /// <summary>
        /// Starts a part's program under Mono on this registry and returns its exit code.
        /// </summary>
        public int Run(string part, string program, params string[] args)
        {
            var start = new ProcessStartInfo("mono",
                $"\"{PartProgram(part, program)}\" " + string.Join(" ", args.Select(a => $"\"{a}\"")))
            {
                UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Folder;
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// The program built in its part's src folder, in the configuration of this test build.
        /// </summary>
        public static string PartProgram(string part, string program)
        {
            var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            var root = output;
            while (!File.Exists(Path.Combine(root.FullName, "Security.sln")))
            {
                root = root.Parent;
            }

            return Path.Combine(root.FullName, part, "src", "bin", output.Parent.Name, "net48", program);
        }
    }
}
