// Stand-in for the SystemInterface library: thin wrappers over Microsoft.Win32.Registry and RegistryKey.
using System;
using Microsoft.Win32;

namespace SystemInterface.Microsoft.Win32
{
    public interface IRegistry
    {
        IRegistryKey LocalMachine { get; }
        object GetValue(string keyName, string valueName, object defaultValue);
        void SetValue(string keyName, string valueName, object value);
    }

    public interface IRegistryKey : IDisposable
    {
        IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view);
        IRegistryKey OpenSubKey(string name);
        string[] GetSubKeyNames();
        object GetValue(string name);
    }

    public class RegistryWrap : IRegistry
    {
        public IRegistryKey LocalMachine => new RegistryKeyWrap(global::Microsoft.Win32.Registry.LocalMachine);

        public object GetValue(string keyName, string valueName, object defaultValue) =>
            global::Microsoft.Win32.Registry.GetValue(keyName, valueName, defaultValue);

        public void SetValue(string keyName, string valueName, object value) =>
            global::Microsoft.Win32.Registry.SetValue(keyName, valueName, value);
    }

    public class RegistryKeyWrap : IRegistryKey
    {
        private readonly RegistryKey _key;

        public RegistryKeyWrap(RegistryKey key)
        {
            _key = key;
        }

        private static IRegistryKey Wrap(RegistryKey key) => key == null ? null : new RegistryKeyWrap(key);

        public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) => Wrap(RegistryKey.OpenBaseKey(hKey, view));

        public IRegistryKey OpenSubKey(string name) => Wrap(_key.OpenSubKey(name));

        public string[] GetSubKeyNames() => _key.GetSubKeyNames();

        public object GetValue(string name) => _key.GetValue(name);

        public void Dispose() => _key.Dispose();
    }
}
