/*
 * Reports machine facts: the hardware address of the first Ethernet adapter, and the Windows
 * version. The version comes from Environment.OSVersion's major and minor numbers, either as a
 * SysType value or as a display string.
 */
using System;
using System.Net.NetworkInformation;

namespace LOCKet
{
    public class LocketMac
    {
        public static string GetMacAddress()
        {
            string macAddress = "";

            NetworkInterface[] Interfaces = NetworkInterface.GetAllNetworkInterfaces();
            // Only the first Ethernet-type interface counts; the loop breaks after it.
            // PhysicalAddress.ToString gives hex digits without separators, and the result is
            // empty if no such interface exists.
            foreach (NetworkInterface Interface in Interfaces)
            {
                if (Interface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    macAddress += Interface.GetPhysicalAddress().ToString();
                    break;
                }
            }

            return macAddress;

        }

        public static SysType GetOsVersionType()
        {
            // Windows7 is both the starting value and the default. So 6.1, 6.3 or any major
            // version other than 5 and 6 all report Windows7.
            SysType types = SysType.Windows7;
            OperatingSystem osInfo = System.Environment.OSVersion;
            Version osVersion = osInfo.Version;

            switch (osVersion.Major)
            {
                case 5:
                    types = SysType.WindowsXP;
                    break;
                case 6:
                    if (osVersion.Minor == 0)
                    {
                        types = SysType.WindowsVista;
                    }
                    else if (osVersion.Minor == 2)
                    {
                        types = SysType.Windows8;
                    }
                    break;
                default:
                    types = SysType.Windows7;
                    break;
            }

            return types;

        }

        public static string GetOsVersionString()
        {
            string ver = string.Empty;

            OperatingSystem osInfo = System.Environment.OSVersion;
            Version osVersion = osInfo.Version;
            SysType types = SysType.Windows7;
            // Unlike GetOsVersionType, unmatched versions return an empty string; for example, 6.3
            // or 10.0 give "".
            switch (osVersion.Major)
            {
                case 3:
                    ver = "Windows NT 3.51";
                    break;
                case 4:
                    ver = "Windows NT 4.0";
                    break;
                case 5:
                    // Major 5 splits on minor: 5.0 is named Windows 2000, and any other 5.x is
                    // named Windows XP.
                    if (osVersion.Minor == 0)
                        ver = "Windows 2000";
                    else
                        ver = "Windows XP";
                    types = SysType.WindowsXP;
                    break;
                case 6:
                    if (osVersion.Minor == 0)
                    {
                        ver = "Windows Vista";
                        types = SysType.WindowsVista;
                    }
                    else if (osVersion.Minor == 1)
                    {
                        types = SysType.Windows7;
                        ver = "Windows 7";
                    }
                    else if (osVersion.Minor == 2)
                    {
                        types = SysType.Windows8;
                        ver = "Windows 8";
                    }
                    break;
                default:
                    break;
            }
            return ver;
        }
    }
}
