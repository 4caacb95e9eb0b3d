// Stand-in for KeyValidator of the maker's licence library Allies.Security, which cannot be had.
// It stands in for the licence check and the registration server, so it always refuses: no product
// code, registration key or registration is ever accepted, and ValidationError says why.
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Allies.Security
{
    public static class KeyValidator
    {
        public static string ProductName { get; set; }
        public static string CompanyName { get; set; }
        public static string ValidationError { get; private set; }

        public static bool isConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public static bool ValidateSerialNumber(string serialNumber)
        {
            return Refuse(String.Format("The Product Code '{0}' is not valid.", serialNumber));
        }

        public static string CreateRegistrationRequest()
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + ProductName));
                return BitConverter.ToString(hash, 0, 10);
            }
        }

        public static bool ValidateRegistrationKey(string registrationKey)
        {
            return Refuse("The Registration Key is not valid.");
        }

        public static bool RegisterProduct(string requestId, string serialNumber, string url, string secret)
        {
            return Refuse("Registration refused: no registration server is available.");
        }

        public static bool RegisterProduct(string registrationKey, string serialNumber, string secret)
        {
            return Refuse("Registration refused: the Registration Key is not valid.");
        }

        private static bool Refuse(string reason)
        {
            ValidationError = reason;
            return false;
        }
    }
}
