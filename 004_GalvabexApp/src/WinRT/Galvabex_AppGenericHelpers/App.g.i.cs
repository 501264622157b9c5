namespace WinRT.Galvabex_AppGenericHelpers
{
    /// <summary>
    /// GlobalVtableLookup
    /// </summary>
    internal static class GlobalVtableLookup
    {
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            global::WinRT.ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            global::WinRT.ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }
        private static global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] LookupVtableEntries(global::System.Type type)
        {
            var typeName = type.ToString();
            // This string check is a perf optimization
            switch (typeName)
            {
                case "System.IO.FileStream" :
                case "Galvabex.Telegram.TelegramFileStream" :
                case "System.Threading.Tasks.Task" :
                case "System.Threading.Tasks.Task`1[System.Int32]" :
                case "System.Threading.Tasks.Task`1[Galvabex.Mirror.MirrorPassReport]" :
                case "System.IO.Stream" :
                    return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                    {
                        new() { IID = ABI.System.IDisposableMethods.IID, Vtable = ABI.System.IDisposableMethods.AbiToProjectionVftablePtr }
                    };
                default:
                    break;
            }
            return null;
        }
        private static string LookupRuntimeClassName(global::System.Type type)
        {
            var typeName = type.ToString();
            // This string check is a perf optimization
            switch (typeName)
            {
                case "System.IO.FileStream" :
                case "Galvabex.Telegram.TelegramFileStream" :
                case "System.Threading.Tasks.Task" :
                case "System.Threading.Tasks.Task`1[System.Int32]" :
                case "System.Threading.Tasks.Task`1[Galvabex.Mirror.MirrorPassReport]" :
                case "System.IO.Stream" :
                    return "Windows.Foundation.IClosable";
                default:
                    break;
            }
            return null;
        }
    }
}
namespace WinRT.Galvabex_AppVtableClasses
{
    /// <summary>
    /// Galvabex_App_AppWinRTTypeDetails
    /// </summary>
    internal sealed class Galvabex_App_AppWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                // These interface types are unreachable or undiscoverable.
                // In either case, they are still needed for marshalling operations.
                new() { IID = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.IID, Vtable = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.AbiToProjectionVftablePtr },
                new() { IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.IID, Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.AbiToProjectionVftablePtr },
            };
        }
    }

    /// <summary>
    /// Galvabex_App_Galvabex_App_XamlTypeInfo_XamlUserTypeWinRTTypeDetails
    /// </summary>
    internal sealed class Galvabex_App_Galvabex_App_XamlTypeInfo_XamlUserTypeWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                // These interface types are unreachable or undiscoverable.
                // In either case, they are still needed for marshalling operations.
                new() { IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlTypeMethods.IID, Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlTypeMethods.AbiToProjectionVftablePtr },
            };
        }
    }

    /// <summary>
    /// Galvabex_App_MainWindowWinRTTypeDetails
    /// </summary>
    internal sealed class Galvabex_App_MainWindowWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                // These interface types are unreachable or undiscoverable.
                // In either case, they are still needed for marshalling operations.
                new() { IID = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID, Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr },
            };
        }
    }

    /// <summary>
    /// Galvabex_App_Galvabex_App_XamlTypeInfo_XamlMemberWinRTTypeDetails
    /// </summary>
    internal sealed class Galvabex_App_Galvabex_App_XamlTypeInfo_XamlMemberWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                // These interface types are unreachable or undiscoverable.
                // In either case, they are still needed for marshalling operations.
                new() { IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMemberMethods.IID, Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMemberMethods.AbiToProjectionVftablePtr },
            };
        }
    }
    /// <summary>
    /// Galvabex_App_Galvabex_App_XamlTypeInfo_XamlMetaDataProviderWinRTTypeDetails
    /// </summary>
    internal sealed class Galvabex_App_Galvabex_App_XamlTypeInfo_XamlMetaDataProviderWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                // These interface types are unreachable or undiscoverable.
                // In either case, they are still needed for marshalling operations.
                new() { IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.IID, Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.AbiToProjectionVftablePtr },
            };
        }
    }
}
namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    /// <summary>
    /// AutoInitialize
    /// </summary>
    internal class AutoInitialize
    {
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            global::Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    /// <summary>
    /// AutoInitialize
    /// </summary>
    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // Tell Bootstrap.dll where to load Microsoft.WindowsAppRuntime.dll from.
            global::System.Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", global::System.AppContext.BaseDirectory);

            global::Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
