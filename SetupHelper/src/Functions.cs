/*
 * Lets custom-action code log and read or write properties the same way whether it runs under a
 * Windows Installer Session or a COM ISuiteExtension. Each helper type-tests the passed object and
 * forwards to whichever host it is. An object of neither kind is ignored by the logging and
 * property-writing helpers, and is read as an empty string by GetProperty.
 */
namespace SetupHelper
{
    using Microsoft.Deployment.WindowsInstaller;
    using System;
    using System.Runtime.InteropServices;

    internal static class Functions
    {
        /// <summary>
        /// Standard Windows Installer return codes for a failed install and for success.
        /// </summary>
        internal const uint ErrorInstallFailure = 1603;
        internal const uint ErrorSuccess = 0;

        /// <summary>
        /// Accepts only a COM object; a managed object is rejected with ContextMarshalException
        /// before the cast, even if it implements ISuiteExtension.
        /// </summary>
        internal static ISuiteExtension GetExtensionFromDispatch(object pDispatch)
        {
            if (!Marshal.IsComObject(pDispatch))
            {
                throw new ContextMarshalException("Invalid dispatch object passed to CLR method");
            }

            return (ISuiteExtension)pDispatch;
        }

        internal static void LogInfo(object pObject, string message)
        {
            // pObject may be a session or a suite extension instance
            (pObject as Session)?.Log(message);
            (pObject as ISuiteExtension)?.LogInfo(message);
        }

        /// <summary>
        /// Returns an empty string when the object is neither host type. For a suite extension, the
        /// exact name UpgradeCode is read from UpgradeCodeSC instead, while "upgradecode" passes
        /// through unchanged because the compare is ordinal.
        /// </summary>
        internal static string GetProperty(object pObject, string propertyName)
        {
            string result = string.Empty;

            if (pObject is Session session)
            {
                result = session[propertyName];
            }

            if (pObject is ISuiteExtension instance)
            {
                if (0 == string.Compare("UpgradeCode", propertyName, StringComparison.Ordinal))
                {
                    propertyName = "UpgradeCodeSC";
                }

                result = instance.get_Property(propertyName);
            }

            return result;
        }

        /// <summary>
        /// Writes to whichever host type matches; the UpgradeCode renaming done by GetProperty is
        /// not applied here.
        /// </summary>
        internal static void SetProperty(object pObject, string propertyName, string propertyValue)
        {
            if (pObject is Session session)
            {
                session[propertyName] = propertyValue;
            }

            (pObject as ISuiteExtension)?.set_Property(propertyName, propertyValue);
        }
    }
}
