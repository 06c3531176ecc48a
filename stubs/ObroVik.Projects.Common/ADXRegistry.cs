// Stand-in for the registry wrapper of the smart tag vendor's common library
// (ObroVik.Projects.Common), which no package registry serves: only the members the smart tag
// module calls, over Microsoft.Win32's registry and its 32- and 64-bit views.
using System;
using Microsoft.Win32;

namespace ObroVik.Projects.Common
{
    public enum ADXTargetRegistryHive
    {
        trh32Bits,
        trh64Bits
    }

    /// <summary>A key of one hive, opened in the 32- or the 64-bit view.</summary>
    public class ADXRegistryKey : IDisposable
    {
        private readonly RegistryHive _hive;
        private readonly string _path;
        private readonly bool _writable;
        private RegistryKey _key;

        internal ADXRegistryKey(RegistryHive hive, ADXTargetRegistryHive target, string path, bool writable, bool create)
        {
            _hive = hive;
            _path = path;
            _writable = writable;
            TargetRegistryHive = target;
            _key = Open(create);
        }

        public ADXTargetRegistryHive TargetRegistryHive { get; private set; }

        internal bool Exists { get { return _key != null; } }

        private RegistryKey Open(bool create)
        {
            RegistryKey root = RegistryKey.OpenBaseKey(_hive, TargetRegistryHive == ADXTargetRegistryHive.trh32Bits ? RegistryView.Registry32 : RegistryView.Registry64);
            if (_path == string.Empty)
                return root;
            using (root)
                return create ? root.CreateSubKey(_path) : root.OpenSubKey(_path, _writable);
        }

        private string PathOf(string subKey)
        {
            return _path == string.Empty ? subKey : _path + "\\" + subKey;
        }

        public ADXRegistryKey CreateSubKey(string subKey)
        {
            return new ADXRegistryKey(_hive, TargetRegistryHive, PathOf(subKey), true, true);
        }

        /// <summary>Null when the key is missing.</summary>
        public ADXRegistryKey OpenSubKey(string subKey, bool writable)
        {
            var key = new ADXRegistryKey(_hive, TargetRegistryHive, PathOf(subKey), writable, false);
            return key.Exists ? key : null;
        }

        public void DeleteSubKey(string subKey, bool throwOnMissingSubKey)
        {
            _key.DeleteSubKey(subKey, throwOnMissingSubKey);
        }

        /// <summary>Opens the same key in the other view.</summary>
        public void SwapPlatform()
        {
            Dispose();
            TargetRegistryHive = TargetRegistryHive == ADXTargetRegistryHive.trh32Bits ? ADXTargetRegistryHive.trh64Bits : ADXTargetRegistryHive.trh32Bits;
            _key = Open(false);
        }

        public void Dispose()
        {
            if (_key != null)
                _key.Close();
            _key = null;
        }
    }

    /// <summary>A root of the registry, or a key opened under it (CurrentKey, null when missing).</summary>
    public class ADXRegistry : IDisposable
    {
        private readonly RegistryKey _root;

        private ADXRegistry(RegistryKey root, RegistryKey key)
        {
            _root = root;
            CurrentKey = key;
        }

        public RegistryKey CurrentKey { get; private set; }

        public static ADXRegistry CurrentUser { get { return new ADXRegistry(Registry.CurrentUser, null); } }
        public static ADXRegistry ClassesRoot { get { return new ADXRegistry(Registry.ClassesRoot, null); } }
        public static ADXRegistry LocalMachine { get { return new ADXRegistry(Registry.LocalMachine, null); } }

        public static ADXRegistryKey CurrentUser32 { get { return Root(RegistryHive.CurrentUser, ADXTargetRegistryHive.trh32Bits); } }
        public static ADXRegistryKey CurrentUser64 { get { return Root(RegistryHive.CurrentUser, ADXTargetRegistryHive.trh64Bits); } }
        public static ADXRegistryKey ClassesRoot32 { get { return Root(RegistryHive.ClassesRoot, ADXTargetRegistryHive.trh32Bits); } }
        public static ADXRegistryKey ClassesRoot64 { get { return Root(RegistryHive.ClassesRoot, ADXTargetRegistryHive.trh64Bits); } }
        public static ADXRegistryKey LocalMachine32 { get { return Root(RegistryHive.LocalMachine, ADXTargetRegistryHive.trh32Bits); } }
        public static ADXRegistryKey LocalMachine64 { get { return Root(RegistryHive.LocalMachine, ADXTargetRegistryHive.trh64Bits); } }

        private static ADXRegistryKey Root(RegistryHive hive, ADXTargetRegistryHive target)
        {
            return new ADXRegistryKey(hive, target, string.Empty, true, false);
        }

        public ADXRegistry OpenKey(string path, bool writable)
        {
            return new ADXRegistry(_root, _root.OpenSubKey(path, writable));
        }

        public ADXRegistry CreateKey(string path)
        {
            return new ADXRegistry(_root, _root.CreateSubKey(path));
        }

        public void Dispose()
        {
            if (CurrentKey != null)
                CurrentKey.Close();
            CurrentKey = null;
        }
    }
}
