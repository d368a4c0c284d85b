/*
 * Finds the serial port name of one of four USB devices, with one public static method per device,
 * each built the same way. Called with true, a method opens that device's fixed key under
 * HKEY_LOCAL_MACHINE, reads its PortName value and returns it with ":" appended; if the key or the
 * value is missing, it calls itself once with false. Called with false, it asks WMI on the local
 * machine for every Win32_PnPEntity instance and returns the text inside the parentheses of the
 * first matching Caption, without a colon. So one device can come back as "COM3:" or "COM3"
 * depending on the path taken, and any exception or a missing device gives "".
 */
using System;
using Microsoft.Win32;

namespace ObtaLio
{
    /// <summary>
    /// this object will be used to get Registry Entries
    /// </summary>
    public class CRegistry
    {
        private static RegistryKey m_rkCurrentUser = Registry.CurrentUser;
        /// <summary>
        /// Every lookup in this class opens its device key relative to this HKEY_LOCAL_MACHINE
        /// base; OpenSubKey opens the subkey read-only and returns null when the path does not
        /// exist, which the methods treat as the cue for the WMI search.
        /// </summary>
        private static RegistryKey m_rkLocalMachine = Registry.LocalMachine;
        private static RegistryKey m_rkClassesRoot = Registry.ClassesRoot;

        /// <summary>
        /// Passing false skips the registry and goes straight to the WMI search; passing true tries
        /// the registry first and recurses once with false, so the recursion never goes deeper than
        /// one level.
        /// </summary>
        public static string GetEpochLTCCommPort(bool bRegistry)
        {
            // Stays empty unless a branch assigns it; the WMI branch leaves it empty when no
            // Caption matches.
            string str = "";

            try
            {
                if (bRegistry)
                {
                    string strPath = @"SYSTEM\CurrentControlSet\Enum\USB\Vid_1245&Pid_0075\1234567890\Device Parameters";
                    // A missing key, or a key without a PortName value, falls back to the device
                    // search.
                    RegistryKey regKeyVal = m_rkLocalMachine.OpenSubKey(strPath);
                    if (regKeyVal != null)
                    {
                        object val = regKeyVal.GetValue("PortName");
                        // The value's string form gets ":" appended, so a PortName of COM7 yields
                        // "COM7:".
                        str = (val != null) ? regKeyVal.GetValue("PortName") +
					":" :
                        GetEpochLTCCommPort(false); // if not found in Registry search mgmnt object;
                    }
                    else
                        str = GetEpochLTCCommPort(false);
                }
                else
                {
                    // Builds a path to the Plug and Play device class in the root\CIMV2 namespace;
                    // the server "." is the local machine.
                    System.Management.ManagementPath path =
                        new System.Management.ManagementPath();
                    path.Server = ".";
                    path.NamespacePath = "root\\CIMV2";
                    path.RelativePath = "Win32_PnPentity";

                    System.Management.ManagementClass originalClass = null;

                    // Set once a Caption match has filled str; the outer loop checks it after each
                    // instance so that the first matching device ends the search.
                    bool bSuccessful = false;

                    // The class is fetched with a two-second timeout and amended qualifiers, and
                    // the using block disposes it however the search ends: by a match, by running
                    // out of instances or by an exception.
                    using (originalClass = new System.Management.ManagementClass(
                        new System.Management.ManagementScope(path),
                        path, new System.Management.ObjectGetOptions(null,
                        new TimeSpan(0, 0, 0, 2), true)))
                    {
                        // GetInstances enumerates every Plug and Play device on the machine, so
                        // the first match in enumeration order is the one returned.
                        System.Management.ManagementObjectCollection col =
                            originalClass.GetInstances();
                        foreach (System.Management.ManagementObject mo in col)
                        {
                            string sss = mo.ToString();
                            Console.WriteLine("mo ..." + sss);
                            System.Management.PropertyDataCollection pdflg = mo.Properties;
                            // Only the Caption property matters; the loop walks the property list
                            // until it reaches it.
                            foreach (System.Management.PropertyData pdf in pdflg)
                            {

                                if (pdf.Name == "Caption")
                                {
                                    string strCaption = Convert.ToString(pdf.Value);
                                    // Either text qualifies, so an instance captioned with only
                                    // the generic "USB Serial Port" text also ends the search.
                                    // IndexOf compares case-sensitively, using the current
                                    // culture.
                                    if (((strCaption.IndexOf("EPOCH LTC") > -1) ||
                                        (strCaption.IndexOf("USB Serial Port") > -1)) && strCaption.IndexOf(")") > strCaption.IndexOf("("))
                                    {
                                        Console.WriteLine("Found EPOCH LTC ... ");
                                        // For "USB Serial Port (COM5)", nStart is 16 and nEnd is
                                        // 21, so nLen is 4 and Substring(17, 4) yields "COM5".
                                        int nStart = strCaption.IndexOf("(");
                                        int nEnd = strCaption.IndexOf(")");
                                        // Takes the text between the first "(" and the first ")";
                                        // a caption without them is not taken.
                                        int nLen = nEnd - nStart - 1;
                                        str = strCaption.Substring(nStart + 1, nLen);
                                        bSuccessful = true;
                                    } //if ((strCaption.IndexOf("EPOCH LTC") > -1) || (strCaption.IndexOf("USB Serial Port") > -1))
                                    else
                                    {
                                        // A Caption that does not match ends the property scan for
                                        // this instance only; the search goes on with the next
                                        // instance.
                                        break;
                                    } // else
                                } // if (pdf.Name == "Caption")
                            } // foreach (System.Management.PropertyData pdf in pdflg)
                            // Stops at the first instance that matched; later instances are not
                            // examined.
                            if (bSuccessful)
                            {
                                break;
                            } // if worked
                        } // foreach (System.Management.ManagementObject mo in col)

                    } // using
                } // else
            } // try
            catch
            {
                // Any exception, such as a registry access error or a WMI failure, makes the
                // result empty, so a caller sees the same value for a failure as for an absent
                // device.
                str = "";
            } // catch

            return str;
        } // GetEpochLTCCommPort

        /// <summary>
        /// Same two-step lookup as the method above, for a second device with its own registry path
        /// and caption text; here the property scan also breaks as soon as a match is found.
        /// </summary>
        public static string GetEpoch600CommPort(bool bRegistry)
        {
            string str = "";

            try
            {
                if (bRegistry)
                {
                    // Fixed path, including its last instance segment; if the device was set up
                    // under any other instance name, OpenSubKey returns null and the WMI search
                    // runs instead.
                    string strPath = @"SYSTEM\CurrentControlSet\Enum\USB\Vid_1245&Pid_0077\Ver_1.00\Device Parameters";
                    RegistryKey regKeyVal = m_rkLocalMachine.OpenSubKey(strPath);
                    // Only checks that the key exists; the null test on val below handles a key
                    // that has no PortName.
                    if (regKeyVal != null)
                    {
                        object val = regKeyVal.GetValue("PortName");
                        // A value found here is returned with ":" appended, while the WMI branch
                        // returns the bare name.
                        str = (val != null) ? regKeyVal.GetValue("PortName") +
					":" :
                        GetEpoch600CommPort(false); // if not found in Registry search mgmnt object;
                    }
                    else
                        str = GetEpoch600CommPort(false);
                }
                else
                {
                    System.Management.ManagementPath path =
                        new System.Management.ManagementPath();
                    path.Server = ".";
                    path.NamespacePath = "root\\CIMV2";
                    path.RelativePath = "Win32_PnPentity";

                    System.Management.ManagementClass originalClass = null;

                    bool bSuccessful = false;

                    using (originalClass = new System.Management.ManagementClass(
                        new System.Management.ManagementScope(path),
                        path, new System.Management.ObjectGetOptions(null,
                        new TimeSpan(0, 0, 0, 2), true)))
                    {
                        System.Management.ManagementObjectCollection col =
                            originalClass.GetInstances();
                        foreach (System.Management.ManagementObject mo in col)
                        {
                            string sss = mo.ToString();
                            Console.WriteLine("mo ..." + sss);
                            System.Management.PropertyDataCollection pdflg = mo.Properties;
                            foreach (System.Management.PropertyData pdf in pdflg)
                            {

                                if (pdf.Name == "Caption")
                                {
                                    string strCaption = Convert.ToString(pdf.Value);
                                    // The first ")" must come after the first "("; for a caption
                                    // whose parentheses hold COM8, the text between them, "COM8",
                                    // becomes the result.
                                    if (((strCaption.IndexOf("EPOCH 600") > -1) ||
                                        (strCaption.IndexOf("USB Serial Port") > -1)) && strCaption.IndexOf(")") > strCaption.IndexOf("("))
                                    {
                                        Console.WriteLine("Found EPOCH 600 ... ");
                                        int nStart = strCaption.IndexOf("(");
                                        int nEnd = strCaption.IndexOf(")");
                                        // Counts only the characters strictly between the two
                                        // markers; for "(COM12)" starting at position 10, ")" is
                                        // at 16 and nLen is 16 - 10 - 1 = 5.
                                        int nLen = nEnd - nStart - 1;
                                        str = strCaption.Substring(nStart + 1, nLen);
                                        bSuccessful = true;
                                        // Leaves the property scan at once; bSuccessful then stops
                                        // the instance loop as well.
                                        break;
                                    } //if ((strCaption.IndexOf("EPOCH 600") > -1) || (strCaption.IndexOf("USB Serial Port") > -1))
                                    else
                                    {
                                        break;
                                    } // else
                                } // if (pdf.Name == "Caption")
                            } // foreach (System.Management.PropertyData pdf in pdflg)
                            if (bSuccessful)
                            {
                                break;
                            } // if worked
                        } // foreach (System.Management.ManagementObject mo in col)

                    } // using
                } // else
            } // try
            catch
            {
                // Errors and a missing device both yield "".
                str = "";
            } // catch

            return str;
        } // GetEpoch600CommPort

        /// <summary>
        /// Same lookup again for a third device; its registry path is written with upper-case VID_
        /// and PID_, which still opens the key because registry key names are case-insensitive.
        /// </summary>
        public static string GetEpoch650CommPort(bool bRegistry)
        {
            string str = "";

            try
            {
                if (bRegistry)
                {
                    string strPath = @"SYSTEM\CurrentControlSet\Enum\USB\VID_1245&PID_00B7\Ver_1.00\Device Parameters";
                    RegistryKey regKeyVal = m_rkLocalMachine.OpenSubKey(strPath);
                    if (regKeyVal != null)
                    {
                        object val = regKeyVal.GetValue("PortName");
                        str = (val != null) ? regKeyVal.GetValue("PortName") +
					":" :
                        GetEpoch650CommPort(false); // if not found in Registry search mgmnt object;
                    }
                    else
                        str = GetEpoch650CommPort(false);
                }
                else
                {
                    System.Management.ManagementPath path =
                        new System.Management.ManagementPath();
                    path.Server = ".";
                    path.NamespacePath = "root\\CIMV2";
                    path.RelativePath = "Win32_PnPentity";

                    System.Management.ManagementClass originalClass = null;

                    bool bSuccessful = false;

                    using (originalClass = new System.Management.ManagementClass(
                        new System.Management.ManagementScope(path),
                        path, new System.Management.ObjectGetOptions(null,
                        new TimeSpan(0, 0, 0, 2), true)))
                    {
                        System.Management.ManagementObjectCollection col =
                            originalClass.GetInstances();
                        foreach (System.Management.ManagementObject mo in col)
                        {
                            string sss = mo.ToString();
                            Console.WriteLine("mo ..." + sss);
                            System.Management.PropertyDataCollection pdflg = mo.Properties;
                            foreach (System.Management.PropertyData pdf in pdflg)
                            {

                                if (pdf.Name == "Caption")
                                {
                                    string strCaption = Convert.ToString(pdf.Value);
                                    // Both caption texts are matched case-sensitively, so a
                                    // caption in different letter case does not match.
                                    if (((strCaption.IndexOf("EPOCH 650") > -1) ||
                                        (strCaption.IndexOf("USB Serial Port") > -1)) && strCaption.IndexOf(")") > strCaption.IndexOf("("))
                                    {
                                        Console.WriteLine("Found EPOCH 650 ... ");
                                        int nStart = strCaption.IndexOf("(");
                                        int nEnd = strCaption.IndexOf(")");
                                        int nLen = nEnd - nStart - 1;
                                        str = strCaption.Substring(nStart + 1, nLen);
                                        bSuccessful = true;
                                        break;
                                    } //if ((strCaption.IndexOf("EPOCH 650") > -1) || (strCaption.IndexOf("USB Serial Port") > -1))
                                    else
                                    {
                                        // Captions that do not match end the property loop for
                                        // this instance only.
                                        break;
                                    } // else
                                } // if (pdf.Name == "Caption")
                            } // foreach (System.Management.PropertyData pdf in pdflg)
                            if (bSuccessful)
                            {
                                break;
                            } // if worked
                        } // foreach (System.Management.ManagementObject mo in col)

                    } // using
                } // else
            } // try
            catch
            {
                str = "";
            } // catch

            return str;
        } // GetEpoch650CommPort

        /// <summary>
        /// Find COM-Port of EPOCH 6LT
        /// </summary>
        /// <param name="bRegistry"></param>
        /// <returns></returns>
        public static string GetEpoch6LTCommPort(bool bRegistry)
        {
            // Returns "" from both failure paths; the lookup order and the form of the result
            // follow the other three methods.
            string str = "";

            try
            {
                if (bRegistry)
                {
                    // Fourth fixed device path; only its PortName value is read.
                    string strPath = @"SYSTEM\CurrentControlSet\Enum\USB\Vid_1245&Pid_00C7\Ver_1.00\Device Parameters";
                    RegistryKey regKeyVal = m_rkLocalMachine.OpenSubKey(strPath);
                    if (regKeyVal != null)
                    {
                        object val = regKeyVal.GetValue("PortName");
                        // Registry results carry a trailing ":", WMI results do not.
                        str = (val != null) ? regKeyVal.GetValue("PortName") +
                    ":" :
                        GetEpoch6LTCommPort(false); // if not found in Registry search mgmnt object;
                    }
                    else
                        str = GetEpoch6LTCommPort(false);
                }
                else
                {
                    System.Management.ManagementPath path =
                        new System.Management.ManagementPath();
                    path.Server = ".";
                    path.NamespacePath = "root\\CIMV2";
                    path.RelativePath = "Win32_PnPentity";

                    System.Management.ManagementClass originalClass = null;

                    bool bSuccessful = false;

                    using (originalClass = new System.Management.ManagementClass(
                        new System.Management.ManagementScope(path),
                        path, new System.Management.ObjectGetOptions(null,
                        new TimeSpan(0, 0, 0, 2), true)))
                    {
                        System.Management.ManagementObjectCollection col =
                            originalClass.GetInstances();
                        foreach (System.Management.ManagementObject mo in col)
                        {
                            string sss = mo.ToString();
                            Console.WriteLine("mo ..." + sss);
                            System.Management.PropertyDataCollection pdflg = mo.Properties;
                            foreach (System.Management.PropertyData pdf in pdflg)
                            {

                                if (pdf.Name == "Caption")
                                {
                                    string strCaption = Convert.ToString(pdf.Value);
                                    // Takes this device's own caption text or the generic
                                    // serial-port text; any other Caption ends the property scan
                                    // for that instance.
                                    if (((strCaption.IndexOf("EPOCH 6LT") > -1) ||
                                        (strCaption.IndexOf("USB Serial Port") > -1)) && strCaption.IndexOf(")") > strCaption.IndexOf("("))
                                    {
                                        Console.WriteLine("Found EPOCH 6LT ... ");
                                        int nStart = strCaption.IndexOf("(");
                                        int nEnd = strCaption.IndexOf(")");
                                        int nLen = nEnd - nStart - 1;
                                        str = strCaption.Substring(nStart + 1, nLen);
                                        bSuccessful = true;
                                        break;
                                    } //if ((strCaption.IndexOf("EPOCH 6LT") > -1) || (strCaption.IndexOf("USB Serial Port") > -1))
                                    else
                                    {
                                        break;
                                    } // else
                                } // if (pdf.Name == "Caption")
                            } // foreach (System.Management.PropertyData pdf in pdflg)
                            // The first matching instance ends the search.
                            if (bSuccessful)
                            {
                                break;
                            } // if worked
                        } // foreach (System.Management.ManagementObject mo in col)

                    } // using
                } // else
            } // try
            catch
            {
                str = "";
            } // catch

            return str;
        } // GetEpoch6LTCommPort

    } // class
} // namespace
