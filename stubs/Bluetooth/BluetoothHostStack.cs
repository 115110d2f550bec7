// Stand-in for the host's Bluetooth stack (discovery, pairing and the serial-port-profile link),
// which is not rebuilt here (README, "Stand-ins"). It is compiled into MLComponent.dll, where
// CommunicationBluetooth asks it for the paired devices. The stack's device table is the file
// named by the environment variable MLCOMPONENT_BLUETOOTH_DEVICES, one line per device:
// "AA:BB:CC:DD:EE:FF=name,serial line[,PIN]"; the serial line stands for the device's SPP link.
using System;
using System.Collections.Generic;

namespace TELRIVIA.MLV5.Common.Component
{
    internal static class BluetoothHostStack
    {
        /// <summary>
        /// The host's device table: normalized address → { address, name, serial line[, PIN] }
        /// </summary>
        public static Dictionary<string, string[]> GetDevices()
        {
            Dictionary<string, string[]> devices = new Dictionary<string, string[]>();
            string tablePath = Environment.GetEnvironmentVariable("MLCOMPONENT_BLUETOOTH_DEVICES");
            if (string.IsNullOrEmpty(tablePath) || !System.IO.File.Exists(tablePath))
            {
                return (devices);
            }

            foreach (string line in System.IO.File.ReadAllLines(tablePath))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    string address = line.Substring(0, separator).Trim();
                    List<string> device = new List<string> { address };
                    device.AddRange(line.Substring(separator + 1).Split(','));
                    devices[CommunicationBluetooth.NormalizeAddress(address)] = device.ToArray();
                }
            }
            return (devices);
        }
    }
}
