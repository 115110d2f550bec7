using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace TELRIVIA.MLV5.Common.Component
{
    /// <summary>
    /// Bluetooth SPP channel: a paired printer is reached through the serial line that the host's
    /// Bluetooth stack binds to its address, so output and status follow CommunicationSerial.
    /// The paired devices come from the host's stack (BluetoothHostStack).
    /// </summary>
    class CommunicationBluetooth : CommunicationSerial
    {
        private string deviceAddressValue = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceAddress">Bluetooth device address</param>
        public CommunicationBluetooth(string deviceAddress) : base(string.Empty, 57600, Parity.None, 8, StopBits.One)
        {
            DeviceAddress = deviceAddress;
        }

        public string DeviceAddress
        {
            get { return (deviceAddressValue); }
            set { deviceAddressValue = value; }
        }

        /// <summary>
        /// Open the serial line bound to the device address
        /// </summary>
        public override void Open()
        {
            string[] device;
            if (!BluetoothHostStack.GetDevices().TryGetValue(NormalizeAddress(DeviceAddress), out device) || device.Length < 3)
            {
                throw (new CommunicationException(new System.IO.IOException().Message, Communication_ErrorBTDeviceSearch));
            }
            PortName = device[2];
            base.Open();
        }

        /// <summary>
        /// Addresses of the devices the host knows
        /// </summary>
        /// <param name="timeout">msec (-1 = no limit)</param>
        public static object EnumerateBluetoothDevices(int timeout)
        {
            List<string> addresses = new List<string>();
            foreach (string[] device in BluetoothHostStack.GetDevices().Values)
            {
                addresses.Add(device[0]);
            }
            return (addresses.ToArray());
        }

        /// <summary>
        /// Pair with a device
        /// </summary>
        /// <param name="address">device address (12 hex digits, ':' or '-' optional)</param>
        /// <param name="pin">PIN (null or empty for SSP)</param>
        /// <param name="timeout">msec (-1 = no limit)</param>
        public static int Authenticate(string address, string pin, int timeout)
        {
            if ((null == address) || !Regex.IsMatch(address, "^[0-9A-Fa-f]{2}([:-]?[0-9A-Fa-f]{2}){5}$"))
            {
                return (Communication_ErrorBTIgnoreAddress);
            }
            if (!string.IsNullOrEmpty(pin) && !Regex.IsMatch(pin, "^[0-9A-Za-z]{1,16}$"))
            {
                return (Communication_ErrorBTIncorrectPIN);
            }

            string[] device;
            if (!BluetoothHostStack.GetDevices().TryGetValue(NormalizeAddress(address), out device))
            {
                return (Communication_ErrorBTDeviceSearch);
            }
            if (!string.IsNullOrEmpty(pin) && (device.Length > 3) && (pin != device[3]))
            {
                return (Communication_ErrorBTAuthenticate);
            }
            return (Communication_Success);
        }

        internal static string NormalizeAddress(string address)
        {
            return ((address ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty).Trim().ToUpperInvariant());
        }
    }
}
