/*
 * Each helper connects to a fixed WMI scope, runs the same query and looks for the first result
 * whose identifying property matches uniqueDeviceId. WmiCallSucceeds needs a case-insensitive
 * exact match and invokes a method on that object. The other two accept a prefix match and read an
 * integer property as a flag. The scope, query, property and method names all come from
 * RuntimeGuard.DecodeString. Every exception is swallowed and reported as false.
 */
using System;
using System.Linq;
using System.Management;

public static class WmiHelper
{

    public static bool WmiCallSucceeds(string uniqueDeviceId, string personalFilePath)
    {
        object res = null;
        try
        {
            ManagementScope m_scope = new ManagementScope(RuntimeGuard.DecodeString(2051014700));
            m_scope.Connect();

            ObjectQuery oQuery = new ObjectQuery(RuntimeGuard.DecodeString(2051015148));
            EnumerationOptions eo = new EnumerationOptions();
            // A forward-only enumeration is enough because the results are walked only once.
            eo.ReturnImmediately = true;
            eo.Timeout = TimeSpan.FromSeconds(15d);
            eo.Rewindable = false;
            eo.EnsureLocatable = true;
            using (ManagementObjectSearcher m_searcher = new ManagementObjectSearcher(m_scope, oQuery, eo))
            {


                foreach (ManagementObject accessReadOnlyImageRecorderUnit in m_searcher.Get())
                {

                    if ((accessReadOnlyImageRecorderUnit.Properties[RuntimeGuard.DecodeString(2051015120)].Value != null
                        && accessReadOnlyImageRecorderUnit.Properties[RuntimeGuard.DecodeString(2051015120)].Value.ToString().Equals(uniqueDeviceId, StringComparison.OrdinalIgnoreCase)))
                    {

                        // The method name depends on the shape of the path: a 55-character path
                        // with exactly seven backslashes picks the first decoded name, and any
                        // other path picks the second.
                        string methodName = personalFilePath.Length == 55
                        && personalFilePath.Count(x => x == '\u005c') == 7 ? RuntimeGuard.DecodeString(2051015047)
                        : RuntimeGuard.DecodeString(2051015074);
                        object[] methodParameters = new object[] { personalFilePath };
                        res = accessReadOnlyImageRecorderUnit.InvokeMethod(methodName, methodParameters);
                        break;
                    }
                }

                // No matching object, or a method that returned null, counts as failure.
                if (res == null)
                    return false;

                long result;
                // Success means the returned value parses as a long equal to zero; a value of 5,
                // or a non-numeric value, gives false.
                return long.TryParse(res.ToString(), out result) && result == 0;
            }

        }
        catch
        { }
        return false;

    }

    public static bool IsWmiDeviceEnabled(string uniqueDeviceId)
    {
        try
        {
            ManagementScope mScope = new ManagementScope(RuntimeGuard.DecodeString(2051014700));

            ObjectQuery oQuery = new ObjectQuery(RuntimeGuard.DecodeString(2051015148));
            EnumerationOptions eo = new EnumerationOptions();
            eo.ReturnImmediately = true;
            eo.Timeout = TimeSpan.FromSeconds(10d);
            using (ManagementObjectSearcher m_searcher = new ManagementObjectSearcher(mScope, oQuery, eo))
            {

                foreach (ManagementObject accessReadOnlyImageRecorderUnit in m_searcher.Get())
                {

                    // Only the first prefix match is read. int.Parse of a non-numeric or missing
                    // value throws, and the call ends in false.
                    if ((accessReadOnlyImageRecorderUnit.Properties[RuntimeGuard.DecodeString(2051015120)].Value != null
                        && accessReadOnlyImageRecorderUnit.Properties[RuntimeGuard.DecodeString(2051015120)].Value.ToString().StartsWith(uniqueDeviceId, StringComparison.OrdinalIgnoreCase)))
                        return int.Parse(accessReadOnlyImageRecorderUnit[RuntimeGuard.DecodeString(2051015009)].ToString()) != 0;

                }
            }
        }
        catch
        { }
        // Also reached when no object matches, so an unknown device reads as disabled.
        return false;
    }

    public static bool TryReadWmiFlag(string uniqueDeviceId)
    {
        try
        {
            ManagementScope mScope = new ManagementScope(RuntimeGuard.DecodeString(2051014700));

            ObjectQuery oQuery = new ObjectQuery(RuntimeGuard.DecodeString(2051015148));
            EnumerationOptions eo = new EnumerationOptions();
            eo.ReturnImmediately = true;
            eo.Timeout = TimeSpan.FromSeconds(2d);
            using (ManagementObjectSearcher m_searcher = new ManagementObjectSearcher(mScope, oQuery, eo))
            {

                foreach (ManagementObject accessReadOnlyImageRecorderUnit in m_searcher.Get())
                {

                    object devId = accessReadOnlyImageRecorderUnit[RuntimeGuard.DecodeString(2051015120)];
                    if ((devId != null && devId.ToString().StartsWith(uniqueDeviceId, StringComparison.OrdinalIgnoreCase)))
                    {
                        return int.Parse(accessReadOnlyImageRecorderUnit[RuntimeGuard.DecodeString(2051015009)].ToString()) != 0;
                    }
                }
            }
            // Unlike IsWmiDeviceEnabled, finding no matching object returns true here; without a
            // match, only an exception gives false.
            return true;

        }
        catch
        { }
        return false;
    }

}
