// Stand-ins for the install parts of the smart tag vendor's common library
// (ObroVik.Projects.Common): Windows' global assembly cache and COM type libraries are host parts
// that are not on this machine. Only the install and uninstall steps of the module use them.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ObroVik.Projects.Common
{
    /// <summary>Windows' global assembly cache, which is not here: it holds nothing.</summary>
    public static class GACInstall
    {
        public static bool IsInstalled(string assemblyName)
        {
            return false;
        }

        public static int GetReferenceCount(string assemblyName)
        {
            return 0;
        }

        public static void AddAssemblyToCache(string assemblyPath, string referencePath)
        {
            throw new PlatformNotSupportedException("Windows' global assembly cache is not on this machine.");
        }

        public static void RemoveAssemblyFromCache(string assemblyName, string referencePath)
        {
            throw new PlatformNotSupportedException("Windows' global assembly cache is not on this machine.");
        }
    }

    /// <summary>The type library functions of Windows' oleaut32.dll.</summary>
    public static class Win32
    {
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        public static extern void RegisterTypeLib(ITypeLib ptlib, string szFullPath, string szHelpDir);

        [DllImport("oleaut32.dll", PreserveSig = false)]
        public static extern void UnRegisterTypeLib(ref Guid libID, ushort wVerMajor, ushort wVerMinor, int lcid, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);
    }

    /// <summary>Exports an assembly's COM type library, which needs Windows.</summary>
    public class TypelibExporter
    {
        public string TLBName { get; private set; }

        public ITypeLib ExportAssembly(Assembly assembly)
        {
            TLBName = Path.ChangeExtension(assembly.Location, ".tlb");
            throw new PlatformNotSupportedException("COM type libraries are not on this machine.");
        }
    }
}
