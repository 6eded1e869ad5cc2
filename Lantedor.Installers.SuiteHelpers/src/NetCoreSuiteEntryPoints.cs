using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Lantedor.Installers.SuiteHelpers
{
    // these are the actual "entry points" of the pieces of code we will call from the suite custom actions.
    public class NetCoreSuiteEntryPoints
    {
        // struct to pass the names of the properties to read and set
        public struct NetStruct
        {
            // property holding the version to check for
            public string Versionprop;
            // properties set to "1" when a matching version is installed
            public string X86Installedprop;
            /// <summary>
            /// Receives "1" when a match is found, after being reset to "0" at the start of each
            /// check; left empty when there is no x64 check.
            /// </summary>
            public string X64Installedprop;
        }

        /// <summary>
        /// The suite passes its extension as a COM dispatch object; anything that is not a COM
        /// object is rejected before the cast.
        /// </summary>
        private ISuiteExtension GetExtensionFromDispatch(object pDispatch)
        {
            if (!Marshal.IsComObject(pDispatch))
            {
                throw new ContextMarshalException("Invalid dispatch object passed to CLR method");
            }
            return (ISuiteExtension)pDispatch;
        }

        #region NET CORE 6
        /// <summary>
        /// Every entry point returns 0 whether or not the prerequisite was found. The result is
        /// given only through the installer properties.
        /// </summary>
        public uint CheckNetRuntime6(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            // pass the names of the properties to read and set
            // We read the version held by the property NETCORE6VERSION, which we will then compare to the versions of .NET found in the registry.
            // if a version in the registry is >= that version, we set the value of "NETCORE6_86INSTALLED" to "1"
            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE6VERSION",
                X64Installedprop = "NETCORE6_64INSTALLED",
                X86Installedprop = "NETCORE6_86INSTALLED"
            };
            // CheckNetRuntime writes NETCORE6_64INSTALLED only on a 64-bit OS.
            NetCoreHelpers.CheckNetRuntime(suiteExtension, net);
            return 0;
        }
        #endregion

        #region NET CORE 7
        public uint CheckNetRuntime7(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE7VERSION",
                X64Installedprop = "NETCORE7_64INSTALLED",
                X86Installedprop = "NETCORE7_86INSTALLED"
            };
            NetCoreHelpers.CheckNetRuntime(suiteExtension, net);
            return 0;
        }
        #endregion

        #region NET CORE 8
        public uint CheckNetRuntime8(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE8VERSION",
                X64Installedprop = "NETCORE8_64INSTALLED",
                X86Installedprop = "NETCORE8_86INSTALLED"
            };
            NetCoreHelpers.CheckNetRuntime(suiteExtension, net);
            return 0;
        }
        #endregion

        #region Windows Desktop Runtime 6
        /// <summary>
        /// The desktop runtime reuses the .NET runtime version property, so both checks require the
        /// same version number.
        /// </summary>
        public uint CheckWindowsDesktopRuntime6(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            // pass the names of the properties to read and set
            // We read the version held by the property NETCORE6VERSION, which we will then compare to the versions of the Desktop Runtime found in the registry.
            // if a version in the registry is >= that version, we set the value of "WINDESKTOPRUNTIME6_86INSTALLED" to "1"
            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE6VERSION",
                X64Installedprop = "WINDESKTOPRUNTIME6_64INSTALLED",
                X86Installedprop = "WINDESKTOPRUNTIME6_86INSTALLED"
            };
            NetCoreHelpers.CheckWindowsDesktopRuntime(suiteExtension, net);
            return 0;
        }
        #endregion

        #region Windows Desktop Runtime 7
        public uint CheckWindowsDesktopRuntime7(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE7VERSION",
                X64Installedprop = "WINDESKTOPRUNTIME7_64INSTALLED",
                X86Installedprop = "WINDESKTOPRUNTIME7_86INSTALLED"
            };
            NetCoreHelpers.CheckWindowsDesktopRuntime(suiteExtension, net);
            return 0;
        }
        #endregion

        #region Windows Desktop Runtime 8
        public uint CheckWindowsDesktopRuntime8(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE8VERSION",
                X64Installedprop = "WINDESKTOPRUNTIME8_64INSTALLED",
                X86Installedprop = "WINDESKTOPRUNTIME8_86INSTALLED"
            };
            NetCoreHelpers.CheckWindowsDesktopRuntime(suiteExtension, net);
            return 0;
        }
        #endregion

        #region ASP .NET CORE 6
        /// <summary>
        /// The ASP.NET Core check also reuses the NETCORE6VERSION property as its required version.
        /// </summary>
        public uint CheckAspNetCore6(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);
            // pass the names of the properties to read and set
            // We read the version held by the property NETCORE6VERSION, which we will then compare to the versions of ASP.NET Core found in the registry.
            // if a version in the registry is >= that version, we set the value of "ASPNETCORE6_86INSTALLED" to "1"
            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE6VERSION",
                X64Installedprop = "ASPNETCORE6_64INSTALLED",
                X86Installedprop = "ASPNETCORE6_86INSTALLED"
            };
            NetCoreHelpers.CheckAspNetCore(suiteExtension, net);
            return 0;
        }
        #endregion

        #region ASP .NET CORE 7
        public uint CheckAspNetCore7(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE7VERSION",
                X64Installedprop = "ASPNETCORE7_64INSTALLED",
                X86Installedprop = "ASPNETCORE7_86INSTALLED"
            };
            NetCoreHelpers.CheckAspNetCore(suiteExtension, net);
            return 0;
        }
        #endregion

        #region ASP .NET CORE 8
        public uint CheckAspNetCore8(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE8VERSION",
                X64Installedprop = "ASPNETCORE8_64INSTALLED",
                X86Installedprop = "ASPNETCORE8_86INSTALLED"
            };
            NetCoreHelpers.CheckAspNetCore(suiteExtension, net);
            return 0;
        }
        #endregion

        #region Windows Server Hosting 6
        public uint CheckNetCoreWinServerHosting6(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE6VERSION",
                X64Installedprop = string.Empty,
                X86Installedprop = "NETCOREWINSERVERHOSTING6_INSTALLED"
            };
            NetCoreHelpers.CheckNetCoreWinServerHosting(suiteExtension, net);
            return 0;
        }
        #endregion

        #region Windows Server Hosting 7
        public uint CheckNetCoreWinServerHosting7(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE7VERSION",
                X64Installedprop = string.Empty,
                X86Installedprop = "NETCOREWINSERVERHOSTING7_INSTALLED"
            };
            NetCoreHelpers.CheckNetCoreWinServerHosting(suiteExtension, net);
            return 0;
        }
        #endregion

        #region Windows Server Hosting 8
        public uint CheckNetCoreWinServerHosting8(object pDispatch)
        {
            ISuiteExtension suiteExtension = GetExtensionFromDispatch(pDispatch);

            NetStruct net = new NetStruct()
            {
                Versionprop = "NETCORE8VERSION",
                X64Installedprop = string.Empty,
                X86Installedprop = "NETCOREWINSERVERHOSTING8_INSTALLED"
            };
            NetCoreHelpers.CheckNetCoreWinServerHosting(suiteExtension, net);
            return 0;
        }
        #endregion
    }
}
