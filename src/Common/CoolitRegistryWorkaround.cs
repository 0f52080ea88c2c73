/*
 * Clears four power-management values under every instance subkey of one USB device's enumeration
 * key in HKLM. FixUpRegistry opens the root key read-only, opens each instance's Device Parameters
 * subkey for writing, and passes each value name to CheckRegistryKey. CheckRegistryKey resets a
 * nonzero DWORD to 0, or a binary value whose first byte is nonzero to a single zero byte. Results
 * are OR-ed, so the return is true if any value changed; any exception ends the scan and returns
 * what was found so far.
 */
using System;
using System.Linq;

using Microsoft.Win32;

namespace BootstrapperUI.Common
{
    /// <summary>
    /// Fixes affected CoolIT Systems Copperhead device driver instances that have been set with bad Device Parameter values.
    /// </summary>
    public static class CoolitRegistryWorkaround
    {
        /// <summary>
        /// Each subkey under this path is one device instance.
        /// </summary>
        private const string RootKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_1B1C&PID_0C04";
        private const string SubKey = @"\Device Parameters";
        private const string DeviceSelectiveSuspended = @"DeviceSelectiveSuspended";
        private const string EnhancedPowerManagementEnabled = @"EnhancedPowerManagementEnabled";
        private const string SelectiveSuspendEnabled = @"SelectiveSuspendEnabled";
        private const string AllowIdleIrpInD3 = @"AllowIdleIrpInD3";

        /// <summary>Fix Up HKEY_LOCAL_MACHINE from the bad Copperhead driver values.</summary>
        /// <returns>Returns true if a bad key is modified.</returns>
        public static bool FixUpRegistry()
        {
            bool isBadRegistryKeyFixed = false;

            try
            {
                // This key is opened read-only; writes go through the child opened below with
                // writable true. A missing path yields null, so nothing is touched and false is
                // returned.
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(RootKey))
                {
                    if (rKey != null)
                    {
                        foreach (string subkeyName in rKey.GetSubKeyNames())
                        {
                            // Yields null when an instance has no Device Parameters subkey, which
                            // CheckRegistryKey treats as nothing to fix.
                            using (RegistryKey rKeyWrite = rKey.OpenSubKey(subkeyName + SubKey, true))
                            {
                                // Uses non-short-circuit |=, so all four values are checked even
                                // after an earlier one was reset.
                                isBadRegistryKeyFixed |= CheckRegistryKey(rKeyWrite, DeviceSelectiveSuspended);
                                isBadRegistryKeyFixed |= CheckRegistryKey(rKeyWrite, EnhancedPowerManagementEnabled);
                                isBadRegistryKeyFixed |= CheckRegistryKey(rKeyWrite, SelectiveSuspendEnabled);
                                isBadRegistryKeyFixed |= CheckRegistryKey(rKeyWrite, AllowIdleIrpInD3);
                            }
                        }
                    }
                }
            }
            catch
            {
                //App Execution does not depend on this code working.
            }

            return isBadRegistryKeyFixed;
        }

        private static bool CheckRegistryKey(RegistryKey rKey, string valueName)
        {
            bool isBadRegistryKeyFixed = false;

            // Checking the name first keeps GetValueKind from being called on a value that is not
            // there.
            if (rKey != null && rKey.GetValueNames().Contains(valueName))
            {
                if (rKey.GetValueKind(valueName) == RegistryValueKind.DWord)
                {
                    // A stored 1 gives true and is rewritten to 0; a stored 0 is left alone.
                    isBadRegistryKeyFixed = ((int)rKey.GetValue(valueName, 0) != 0);
                    if (isBadRegistryKeyFixed)
                    {
                        SetDword(rKey, valueName, 0);
                    }
                }
                else if (rKey.GetValueKind(valueName) == RegistryValueKind.Binary)
                {
                    // Only the first byte decides, so {0x00, 0x01} counts as already clean.
                    isBadRegistryKeyFixed = (((byte[])rKey.GetValue(valueName, new byte[] { 0x00 }))[0] != 0x00);
                    if (isBadRegistryKeyFixed)
                    {
                        // Writes a one-byte array, so a longer value is replaced by {0x00}.
                        SetBinary(rKey, valueName, 0x00);
                    }
                }
            }

            return isBadRegistryKeyFixed;
        }

        private static void SetDword(RegistryKey rKey, string valueName, int value)
        {
            // Passing an int makes SetValue store the value as a DWORD.
            rKey.SetValue(valueName, value);
        }

        private static void SetBinary(RegistryKey rKey, string valueName, byte[] value)
        {
            rKey.SetValue(valueName, value);
        }

        private static void SetBinary(RegistryKey rKey, string valueName, byte value)
        {
            SetBinary(rKey, valueName, new byte[] { value });
        }
    }
}
