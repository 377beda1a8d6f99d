/*
 * Answers connectivity questions from the device network APIs and treats the emulator specially:
 * it always counts as connected and never as the Ethernet-only case.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using Microsoft.Devices;
using Microsoft.Phone.Net.NetworkInformation;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;

namespace ElmeLin.Phone
{
    public class NetworkStatusProvider
    {
        public bool IsConnected
        {
            get
            {
                if (Microsoft.Devices.Environment.DeviceType == DeviceType.Emulator)
                {
                    return true;
                }

                // On a device, the result is whatever the system reports for network availability.
                return NetworkInterface.GetIsNetworkAvailable();
            }
        }

        public bool IsConnectedToWifi
        {
            get
            {
                // Counts both Wi-Fi and Ethernet as the non-cellular case.
                return (Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                       Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
            }
        }

        public bool IsConnectedToZune
        {
            get
            {
                if (Microsoft.Devices.Environment.DeviceType == DeviceType.Emulator)
                {
                    return false;
                }

                // With a debugger attached this reports false, so only a device running without a
                // debugger can report true here.
                if (Debugger.IsAttached)
                {
                    return false;
                }

                return Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet;
            }
        }
    }
}
