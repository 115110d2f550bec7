using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Windows;

namespace Telrivia.Barcode.Data
{
	/// <summary>
	/// Defines check digit calculation methods.
	/// </summary>
	/// <remarks>
	/// For documentation, see below URL.
	/// http://www.barcodebook.com/linear_linkme.html
	/// </remarks>
	public static class CheckDigit
    {
        #region Static Fields
        /// <summary>
        /// Object for lock.
        /// </summary>
        private static object m_oLockObject;
        #endregion
        /// <summary>
        /// Modulus 43.
        /// </summary>
        private static Dictionary<char, int> mModulus43Characters = null;

        /// <summary>
        /// Modulus 16. (Non number character.)
        /// </summary>
        private static Dictionary<char, int> mModulus16Characters = null;
        /// <summary>
        /// Modulus 16. (Non number character.)
        /// </summary>
        private static Dictionary<char, int> mModulus16AdditionalCharacters = null;

        #region Static Constructors
        /// <summary>
        /// Initializes static fields and static properties.
        /// </summary>
        static CheckDigit()
        {
            // Generate an object for lock.
            m_oLockObject = new object();
        }
        #endregion

        #region Static Properties
        /// <summary>
        /// Results of Modulus10Weight3 calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "12345678" to "123456784".
		/// <code>
		/// string data = "12345678";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateModulus10Weight3(data);
		/// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static string CalculateModulus10Weight3(string data)
        {
            // The weights alternate 3 and 1 counted from the rightmost character, so the last
            // character always weighs 3. Because the weights are anchored at the right end, a
            // leading zero never changes the sum.
            int[] weights = new int[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                if ((data.Length - i) % 2 == 0)
                {
                    weights[i] = 1;
                }
                else
                {
                    weights[i] = 3;
                }
            }
            // With modulus 10 and complement, a remainder of 0 becomes 10. LastDigit turns that 10
            // back into "0". Example: "12345678" gives 1 + 6 + 3 + 12 + 5 + 18 + 7 + 24 = 76, 76 %
            // 10 = 6, and 10 - 6 = 4.
            return CheckDigit.Calculate(data, weights,
                AdditionMethodTypes.All, 10, true, OverflowBehaviorTypes.LastDigit);
        }
        /// <summary>
        /// Results of Modulus10Weight3 calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "12345678" to "123456784".
		/// <code>
		/// string data = "12345678";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateModulus10Weight3(data);
		/// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static byte[] CalculateModulus10Weight3(byte[] data)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = CalculateModulus10Weight3(strData);

            // Convert to byte[] from string.
            return Encoding.ASCII.GetBytes(strResult);
        }
        /// <summary>
        /// Results of Modulus11Weight3 calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "123456789012" to "1234567890127".
		/// <code>
		/// string data = "123456789012";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateModulus11Weight3(data);
		/// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static string CalculateModulus11Weight3(string data)
        {
            // The weights match the modulus 10 version: 3 on the rightmost character, then
            // alternating with 1 moving left.
            int[] weights = new int[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                if ((data.Length - i) % 2 == 0)
                {
                    weights[i] = 1;
                }
                else
                {
                    weights[i] = 3;
                }
            }
            // After the complement, the value lies in 1 to 11. Remainder 1 gives 10 and remainder
            // 0 gives 11, and the Zero option reports both as "0". Example: "123456789012" gives
            // 92, 92 % 11 = 4, and 11 - 4 = 7.
            return CheckDigit.Calculate(data, weights,
                AdditionMethodTypes.All, 11, true, OverflowBehaviorTypes.Zero);
        }
        /// <summary>
        /// Results of Modulus11Weight3 calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "123456789012" to "1234567890127".
		/// <code>
		/// string data = "123456789012";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateModulus11Weight3(data);
		/// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static byte[] CalculateModulus11Weight3(byte[] data)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = CalculateModulus11Weight3(strData);

            // Convert to byte[] from string.
            return Encoding.ASCII.GetBytes(strResult);
        }
        /// <summary>
        /// Results of Modulus10Weight3 calculating. (For UPC-E numbers system)
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "123456" to "1234565".
		/// <code>
		/// string data = "123456";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateModulus10Weight3ForUpcE(data);
		/// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static string CalculateModulus10Weight3ForUpcE(string data)
        {
            // Exactly six characters are required. Any other length throws before expansion.
            if (data.Length != 6)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Convert to 10 characters(manufacturer).
            string strMaunifacturer;
            // The sixth character selects how the six digits expand into ten. Every branch below
            // yields ten characters.
            string pos6 = data.Substring(5, 1);
            if (pos6 == "4")
            {
                // A final "4" keeps four leading digits, inserts five zeros, and then places the
                // fifth digit.
                strMaunifacturer = data.Substring(0, 4) + "00000" + data.Substring(4, 1);
            }
            else if (pos6 == "3")
            {
                // A final "3" keeps three leading digits, inserts five zeros, and then places
                // digits four and five.
                strMaunifacturer = data.Substring(0, 3) + "00000" + data.Substring(3, 2);
            }
            else if (pos6 == "0" || pos6 == "1" || pos6 == "2")
            {
                // A final 0, 1 or 2 is moved to the third place, followed by four zeros and digits
                // three to five.
                strMaunifacturer = data.Substring(0, 2) + pos6 + "0000" + data.Substring(2, 3);
            }
            else
            {
                // A final 5 to 9 stays last after the first five digits and four zeros. Example:
                // "123456" becomes "1234500006", which weighs to 45, so the check digit is 5.
                strMaunifacturer = data.Substring(0, 5) + "0000" + pos6;
            }

            // Calculate check digit.
            return CalculateModulus10Weight3(strMaunifacturer);
        }
        /// <summary>
        /// Results of Modulus10Weight3 calculating. (For UPC-E numbers system)
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "123456" to "1234565".
		/// <code>
		/// string data = "123456";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateModulus10Weight3ForUpcE(data);
		/// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static byte[] CalculateModulus10Weight3ForUpcE(byte[] data)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = CalculateModulus10Weight3ForUpcE(strData);

            // Convert to byte[] from string.
            return Encoding.ASCII.GetBytes(strResult);
        }
        /// <summary>
        /// Results of Modulus43 calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "*ABC-123*" to  "*ABC-123W*".
		/// <code>
		/// string data = "*ABC-123*";
        /// // Check digit don't coloecate START and STOP characters. You must 
        /// // remove START and STOP characters.
        /// string startstop = data.Substring(0, 1);
        /// string target = data.Substring(1, data.Length - 2);
        /// // Calculate check digit.
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateModulus43(target);
		/// string result = startstop + target + checkdigit + startstop;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static string CalculateModulus43(string data)
        {
            // The character table is built once, on the first call, inside the lock; later calls
            // find it non-null and skip the build. Reads below happen outside the lock, after the
            // table exists.
            lock (m_oLockObject)
            {
                if (mModulus43Characters == null)
                {
                    mModulus43Characters = new Dictionary<char, int>();
                    mModulus43Characters.Add('0', 0);
                    mModulus43Characters.Add('1', 1);
                    mModulus43Characters.Add('2', 2);
                    mModulus43Characters.Add('3', 3);
                    mModulus43Characters.Add('4', 4);
                    mModulus43Characters.Add('5', 5);
                    mModulus43Characters.Add('6', 6);
                    mModulus43Characters.Add('7', 7);
                    mModulus43Characters.Add('8', 8);
                    mModulus43Characters.Add('9', 9);
                    mModulus43Characters.Add('A', 10);
                    mModulus43Characters.Add('B', 11);
                    mModulus43Characters.Add('C', 12);
                    mModulus43Characters.Add('D', 13);
                    mModulus43Characters.Add('E', 14);
                    mModulus43Characters.Add('F', 15);
                    mModulus43Characters.Add('G', 16);
                    mModulus43Characters.Add('H', 17);
                    mModulus43Characters.Add('I', 18);
                    mModulus43Characters.Add('J', 19);
                    mModulus43Characters.Add('K', 20);
                    mModulus43Characters.Add('L', 21);
                    mModulus43Characters.Add('M', 22);
                    mModulus43Characters.Add('N', 23);
                    mModulus43Characters.Add('O', 24);
                    mModulus43Characters.Add('P', 25);
                    mModulus43Characters.Add('Q', 26);
                    mModulus43Characters.Add('R', 27);
                    mModulus43Characters.Add('S', 28);
                    mModulus43Characters.Add('T', 29);
                    mModulus43Characters.Add('U', 30);
                    mModulus43Characters.Add('V', 31);
                    mModulus43Characters.Add('W', 32);
                    mModulus43Characters.Add('X', 33);
                    mModulus43Characters.Add('Y', 34);
                    mModulus43Characters.Add('Z', 35);
                    mModulus43Characters.Add('-', 36);
                    mModulus43Characters.Add('.', 37);
                    mModulus43Characters.Add(' ', 38);
                    mModulus43Characters.Add('$', 39);
                    mModulus43Characters.Add('/', 40);
                    mModulus43Characters.Add('+', 41);
                    mModulus43Characters.Add('%', 42);
                    mModulus43Characters.Add('\0', 43);
                }
            }

            // An empty string is rejected here, before any lookup.
            if (data.Length < 1)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Calculate check digit.
            int nCheck = 0;
            foreach (char c in data)
            {
                // A character that is not a key in the table throws KeyNotFoundException, so
                // lower-case letters and any symbol outside the table stop the calculation.
                // Example: "ABC-123" gives 10 + 11 + 12 + 36 + 1 + 2 + 3 = 75.
                nCheck += mModulus43Characters[c];
            }
            // The plain remainder is the check value, with no complement. Example: 75 % 43 = 32.
            nCheck = nCheck % 43;

            // NOTE: result isn't only result.
            string result = string.Empty;
            // This is a reverse lookup from value to character. The remainder is 0 to 42, and each
            // of those values appears on exactly one key, so one character is always found.
            // Example: 32 maps to 'W', giving "ABC-123W".
            foreach (var pair in mModulus43Characters)
            {
                if (pair.Value == nCheck)
                {
                    result = pair.Key.ToString();
                    break;
                }
            }

            // Calculated check digit.
            return result;
        }
        /// <summary>
        /// Results of Modulus43 calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "*ABC-123*" to  "*ABC-123W*".
		/// <code>
		/// string data = "*ABC-123*";
        /// // Check digit don't coloecate START and STOP characters. You must 
        /// // remove START and STOP characters.
        /// string startstop = data.Substring(0, 1);
        /// string target = data.Substring(1, data.Length - 2);
        /// // Calculate check digit.
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateModulus43(target);
		/// string result = startstop + target + checkdigit + startstop;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static byte[] CalculateModulus43(byte[] data)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = CalculateModulus43(strData);

            // Convert to byte[] from string.
            return Encoding.ASCII.GetBytes(strResult);
        }
        /// <summary>
        /// Results of Modulus16 calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "10003450002722" to "100034500027226".
		/// <code>
		/// string data = "10003450002722";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateModulus16(data);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static string CalculateModulus16(string data)
        {
            // Both tables are built once, on the first call, each under the lock. Reads below
            // happen outside the lock.
            lock (m_oLockObject)
            {
                if (mModulus16Characters == null)
                {
                    mModulus16Characters = new Dictionary<char, int>();
                    mModulus16Characters.Add('0', 0);
                    mModulus16Characters.Add('1', 1);
                    mModulus16Characters.Add('2', 2);
                    mModulus16Characters.Add('3', 3);
                    mModulus16Characters.Add('4', 4);
                    mModulus16Characters.Add('5', 5);
                    mModulus16Characters.Add('6', 6);
                    mModulus16Characters.Add('7', 7);
                    mModulus16Characters.Add('8', 8);
                    mModulus16Characters.Add('9', 9);
                    mModulus16Characters.Add('-', 10);
                    mModulus16Characters.Add('$', 11);
                    // Value 11 has two keys here. The reverse lookup below returns the first of
                    // them met in enumeration order.
                    mModulus16Characters.Add('\\', 11);
                    mModulus16Characters.Add(':', 12);
                    mModulus16Characters.Add('/', 13);
                    mModulus16Characters.Add('.', 14);
                    mModulus16Characters.Add('+', 15);
                    mModulus16Characters.Add('A', 16);
                    mModulus16Characters.Add('B', 17);
                    mModulus16Characters.Add('C', 18);
                    mModulus16Characters.Add('D', 19);
                }
            }

            // The second table gives extra spellings for values 16 to 19. It is only consulted for
            // characters the first table lacks.
            lock (m_oLockObject)
            {
                if (mModulus16AdditionalCharacters == null)
                {
                    mModulus16AdditionalCharacters = new Dictionary<char, int>();
                    mModulus16AdditionalCharacters.Add('a', 16);
                    mModulus16AdditionalCharacters.Add('t', 16);
                    mModulus16AdditionalCharacters.Add('T', 16);
                    mModulus16AdditionalCharacters.Add('b', 17);
                    mModulus16AdditionalCharacters.Add('n', 17);
                    mModulus16AdditionalCharacters.Add('N', 17);
                    mModulus16AdditionalCharacters.Add('c', 18);
                    mModulus16AdditionalCharacters.Add('*', 18);
                    mModulus16AdditionalCharacters.Add('d', 19);
                    mModulus16AdditionalCharacters.Add('e', 19);
                    mModulus16AdditionalCharacters.Add('E', 19);
                    mModulus16AdditionalCharacters.Add('\0', 20);
                }
            }

            // An empty string is rejected here, before any lookup.
            if (data.Length < 1)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Calculate check digit.
            int nCheck = 0;
            foreach (char c in data)
            {
                if (mModulus16Characters.ContainsKey(c))
                {
                    nCheck += mModulus16Characters[c];
                }
                else
                {
                    // A character found in neither table throws KeyNotFoundException.
                    nCheck += mModulus16AdditionalCharacters[c];
                }
            }
            nCheck = nCheck % 16;
            if (nCheck != 0)
            {
                // This is the complement to 16, and a remainder of 0 stays 0. The result therefore
                // always lies in 0 to 15, a range the first table covers. Example:
                // "10003450002722" has digit sum 26, 26 % 16 = 10, and 16 - 10 = 6.
                nCheck = 16 - nCheck;
            }

            // NOTE: result isn't only result.
            string result = string.Empty;
            // This is a reverse lookup in the first table only. For 6 it returns "6". For 11 it
            // returns whichever of its two keys enumerates first.
            foreach (var pair in mModulus16Characters)
            {
                if (pair.Value == nCheck)
                {
                    result = pair.Key.ToString();
                    break;
                }
            }

            // Calculated check digit.
            return result;
        }
        /// <summary>
        /// Results of Modulus16 calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Byte corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "10003450002722" to "100034500027226".
		/// <code>
		/// string data = "10003450002722";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateModulus16(data);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static byte[] CalculateModulus16(byte[] data)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = CalculateModulus16(strData);

            // Convert to byte[] from string.
            return Encoding.ASCII.GetBytes(strResult);
        }
        /// <summary>
        /// Results of Check7DR calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "01234567" to "012345675".
		/// <code>
		/// string data = "01234567";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateCheck7DR(data);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static string CalculateCheck7DR(string data)
        {
            // Passing null weights selects the running-remainder path in Calculate, which
            // effectively computes the whole number mod 7. There is no complement here. Example:
            // 1234567 % 7 = 5.
            return CheckDigit.Calculate(data, null,
                AdditionMethodTypes.All, 7, false, OverflowBehaviorTypes.LastDigit);
        }
        /// <summary>
        /// Results of Check7DR calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Byte corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "01234567" to "012345675".
		/// <code>
		/// string data = "01234567";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateCheck7DR(data);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static byte[] CalculateCheck7DR(byte[] data)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = CalculateCheck7DR(strData);

            // Convert to byte[] from string.
            return Encoding.ASCII.GetBytes(strResult);
        }
        /// <summary>
        /// Results of Check7DSR calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "0123456" to "01234563".
		/// <code>
		/// string data = "0123456";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateCheck7DSR(data);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static string CalculateCheck7DSR(string data)
        {
            // This is the same remainder with the complement applied. Example: 123456 % 7 = 4, so
            // the result is 7 - 4 = 3. A remainder of 0 yields "7", which is under 10 and
            // therefore returned as is.
            return CheckDigit.Calculate(data, null,
                AdditionMethodTypes.All, 7, true, OverflowBehaviorTypes.LastDigit);
        }
        /// <summary>
        /// Results of Check7DSR calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Byte corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "0123456" to "01234563".
		/// <code>
		/// string data = "0123456";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateCheck7DSR(data);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static byte[] CalculateCheck7DSR(byte[] data)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = CalculateCheck7DSR(strData);

            // Convert to byte[] from string.
            return Encoding.ASCII.GetBytes(strResult);
        }
        /// <summary>
        /// Results of Check9DR calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "01234567" to "012345671".
		/// <code>
		/// string data = "01234567";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateCheck9DR(data);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static string CalculateCheck9DR(string data)
        {
            // This is the number mod 9 without a complement. Example: 1234567 has digit sum 28, so
            // 1234567 % 9 = 1.
            return CheckDigit.Calculate(data, null,
                AdditionMethodTypes.All, 9, false, OverflowBehaviorTypes.LastDigit);
        }
        /// <summary>
        /// Results of Check9DR calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Byte corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "01234567" to "012345671".
		/// <code>
		/// string data = "01234567";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateCheck9DR(data);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static byte[] CalculateCheck9DR(byte[] data)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = CalculateCheck9DR(strData);

            // Convert to byte[] from string.
            return Encoding.ASCII.GetBytes(strResult);
        }
        /// <summary>
        /// Results of Check9DSR calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "0123456" to "01234566".
		/// <code>
		/// string data = "0123456";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateCheck9DSR(data);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static string CalculateCheck9DSR(string data)
        {
            // This is mod 9 with the complement. Example: 123456 % 9 = 3, so the result is 9 - 3 =
            // 6. A remainder of 0 yields "9".
            return CheckDigit.Calculate(data, null,
                AdditionMethodTypes.All, 9, true, OverflowBehaviorTypes.LastDigit);
        }
        /// <summary>
        /// Results of Check9DSR calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Byte corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "0123456" to "01234566".
		/// <code>
		/// string data = "0123456";
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.CalculateCheck9DSR(data);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static byte[] CalculateCheck9DSR(byte[] data)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = CalculateCheck9DSR(strData);

            // Convert to byte[] from string.
            return Encoding.ASCII.GetBytes(strResult);
        }
        /// <summary>
        /// Calculate QR-Code parity.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <param name="encoding">Character encoding used in 'data'.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
        public static string CalculateQRParity(string data, Encoding encoding)
        {
            // The parity stays 0 for empty data; a single byte is its own parity, as the loop
            // below runs only from two bytes on.
            byte byteParity = 0;
            // Convert to byte[] from characters.
            byte[] arrayData = encoding.GetBytes(data);
            if (arrayData.LongLength == 1)
            {
                byteParity = arrayData[0];
            }

            // Calculate parity by Exclusive logical addition.
            for (long nIndex = 0; nIndex < arrayData.LongLength - 1; nIndex++)
            {
                // The first pass seeds the parity with bytes 0 and 1, and each later pass folds in
                // the next byte. The result is the XOR of every byte.
                if (nIndex < 1)
                {
                    byteParity = (byte)(arrayData[nIndex] ^ arrayData[nIndex + 1L]);
                }
                else
                {
                    byteParity ^= arrayData[nIndex + 1L];
                }
            }

            // Convert to Hex-character string.
            return TELRIVIA.MLV5.LibString.ToHexStringFromBytes(new byte[] { byteParity });
        }
        /// <summary>
        /// Results of CalculatePrice calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
        public static string CalculatePrice(string data)
        {
            // Exactly four characters are required, and each must parse as a digit or int.Parse
            // throws.
            if (data.Length != 4)
            {
                throw new ArgumentOutOfRangeException();
            }

            int nTotal = 0;
            for (int nIndex = 0; nIndex < data.Length; nIndex++)
            {
                // Convert to integer from character.
                string strDigit = data[nIndex].ToString(CultureInfo.InvariantCulture);
                int nDigit = int.Parse(strDigit, CultureInfo.InvariantCulture);

                // Multiple factor.
                switch (nIndex)
                {
                    // The positions weigh 2, 2, 3 and 5. The length check above keeps the default
                    // case from being reached.
                    case 0:
                    case 1:
                        nDigit *= 2;
                        break;
                    case 2:
                        nDigit *= 3;
                        break;
                    case 3:
                        nDigit *= 5;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Correct.
                switch (nIndex)
                {
                    // For positions 0, 1 and 3, the tens digit is subtracted from the product.
                    // Example: 7 × 2 = 14 becomes 14 - 1 = 13. Position 2 is never corrected.
                    case 0:
                    case 1:
                    case 3:
                        nDigit = nDigit - (nDigit / 10);
                        break;
                }

                // Add result after collecting tens.
                nTotal += nDigit;
            }

            // Remainder.
            nTotal *= 3;
            // Example: "1234" gives 2 + 4 + 9 + 18 = 33, then 33 × 3 = 99, and 99 % 10 = 9.
            nTotal = nTotal % 10;

            return nTotal.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Results of Price calculating.
        /// </summary>
        /// <param name="data">Targeting data for check.</param>
        /// <returns>
        /// Byte corresponding to a check digit.
        /// </returns>
        public static byte[] CalculatePrice(byte[] data)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = CalculatePrice(strData);

            // Convert to byte[] from string.
            return Encoding.ASCII.GetBytes(strResult);
		}

        /// <summary>
		/// Specifies the behavior of method for calculate check-digit.
		/// </summary>
        public enum AdditionMethodTypes
        {
            /// <summary>
            /// Add all digits.
            /// </summary>
            All,
            /// <summary>
            /// Add by multiplying each one digit by weight.
            /// </summary>
            EachDigit,
            /// <summary>
            /// Add by only one last digit by weight.
            /// </summary>
            LastDigit,
        }
        /// <summary>
        /// Specifies the behaviors of behavior of when it overflowed.
        /// </summary>
        public enum OverflowBehaviorTypes
        {
            /// <summary>
            /// Overflow behavior 'Zero'.
            /// </summary>
            Zero,
            /// <summary>
            /// Overflow behavior 'LastDigit'.
            /// </summary>
            LastDigit,
            /// <summary>
            /// Overflow behavior 'NoData'.
            /// </summary>
            NoData,
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Generates check digit.
        /// </summary>
        /// <param name="data">data for check.</param>
        /// <param name="weights">Weights to add with data.</param>
        /// <param name="additionMethod">Settings of digit to add weigth.</param>
        /// <param name="modulus">Modulus.</param>
        /// <param name="complement">Configure a complement of result.</param>
        /// <param name="overflowBehavior">Behavor of when it overflow modulas.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "12345678" to "123456784".
		/// <code>
		/// string data = "12345678";
        /// int[] weights = new int[data.Length];
        /// for (int i = 0; i < data.Length; i++)
        /// {
        ///     if ((data.Length - i) % 2 == 0)
        ///     {
        ///         weights[i] = 1;
        ///     }
        ///     else
        ///     {
        ///         weights[i] = 3;
        ///     }
        /// }
        /// CheckDigit.AdditionMethodTypes additionMethodTypes = CheckDigit.AdditionMethodTypes.All;
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.Calculate(data, weights, additionMethodTypes,
        ///     10, true, CheckDigit.OverflowBehaviorTypes.LastDigit);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static string Calculate(string data, int[] weights,
            AdditionMethodTypes additionMethod, int modulus, bool complement,
            OverflowBehaviorTypes overflowBehavior)
        {
            // Only characters 0 to 9 survive int.Parse below. Any other character throws
            // FormatException.
            string strResult;

            // Replace space to zero, and replace NBSP to space.
            string temp = string.IsNullOrEmpty(data) ? data : data.Replace(" ", "0").Replace("\xA0", " ");

            // Calculate parity.
            int nParity = 0;
            // If weight is nothing.
            if (weights == null)
            {
                // The parity acts as a running remainder of the digits read as one decimal number,
                // which never overflows for long input. Weights, the addition method and
                // modulus-only options are not used on this path.
                for (int nIndex = 0; nIndex < temp.Length; nIndex++)
                {
                    // Convert to integer from character.
                    string strDigit = temp[nIndex].ToString(CultureInfo.InvariantCulture);
                    int nDigit = int.Parse(strDigit, CultureInfo.InvariantCulture);

                    // Add to parity.
                    nParity = (nDigit + (nParity * 10)) % modulus;
                }
            }
            // If weight is exist.
            else
            {
                for (int nIndex = 0; nIndex < temp.Length; nIndex++)
                {
                    // If weight is exist.
                    if (nIndex < weights.Length)
                    {
                        // Convert to integer from character.
                        string strDigit = temp[nIndex].ToString(CultureInfo.InvariantCulture);
                        int nDigit = int.Parse(strDigit, CultureInfo.InvariantCulture);

                        // Multiple weight.
                        nDigit *= weights[nIndex];

                        // Add to parity.
                        switch (additionMethod)
                        {
                            case AdditionMethodTypes.All:
                                nParity += nDigit;
                                break;
                            case AdditionMethodTypes.EachDigit:
                                // EachDigit adds the decimal digits of the product. Example: 8 × 3
                                // = 24 adds 2 + 4 = 6.
                                while (nDigit > 0)
                                {
                                    nParity += (nDigit % 10);
                                    nDigit /= 10;
                                }
                                break;
                            case AdditionMethodTypes.LastDigit:
                                // LastDigit adds only the units digit of the product. Example: 24
                                // adds 4.
                                nParity += nDigit % 10;
                                break;
                        }
                    }
                }

                // Complete by remainder.
                nParity %= modulus;
            }

            // If we have to complement result.
            if (complement)
            {
                // With the complement, a remainder of 0 becomes the modulus itself, so modulus 10
                // can yield 10. The overflow rules below then turn that into one digit.
                nParity = modulus - nParity;
            }

            // Return result.
            if (nParity < 10)
            {
                strResult = nParity.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                switch (overflowBehavior)
                {
                    case OverflowBehaviorTypes.Zero:
                        strResult = "0";
                        break;
                    case OverflowBehaviorTypes.LastDigit:
                        // Example: 10 becomes "0" and 12 becomes "2".
                        int nLastDigit = nParity % 10;
                        strResult = nLastDigit.ToString(CultureInfo.InvariantCulture);
                        break;
                    case OverflowBehaviorTypes.NoData:
                    default:
                        // Unknown enum values fall through here as well and return an empty
                        // string.
                        strResult = string.Empty;
                        break;
                }
            }

            return strResult;
        }
        /// <summary>
        /// Generates check digit.
        /// </summary>
        /// <param name="data">data for check.</param>
        /// <param name="weights">Weights to add with data.</param>
        /// <param name="additionMethod">Settings of digit to add weigth.</param>
        /// <param name="modulus">Modulus.</param>
        /// <param name="complement">Configure a complement of result.</param>
        /// <param name="overflowBehavior">Behavor of when it overflow modulas.</param>
        /// <returns>
        /// Character string corresponding to a check digit.
        /// </returns>
		/// <example>
        /// Calculate check digit for "12345678" to "123456784".
		/// <code>
		/// string data = "12345678";
        /// int[] weights = new int[data.Length];
        /// for (int i = 0; i < data.Length; i++)
        /// {
        ///     if ((data.Length - i) % 2 == 0)
        ///     {
        ///         weights[i] = 1;
        ///     }
        ///     else
        ///     {
        ///         weights[i] = 3;
        ///     }
        /// }
        /// CheckDigit.AdditionMethodTypes additionMethodTypes = CheckDigit.AdditionMethodTypes.All;
		/// string checkdigit = Telrivia.Barcode.Data.CheckDigit.Calculate(data, weights, additionMethodTypes,
        ///     10, true, CheckDigit.OverflowBehaviorTypes.LastDigit);
        /// string result = data + checkdigit;
        /// System.Console.WriteLine("Calculate check digit " + result);
		/// </code>
		/// </example>
        public static byte[] Calculate(byte[] data, int[] weights,
            AdditionMethodTypes additionMethod, int modulus, bool complement,
            OverflowBehaviorTypes overflowBehavior)
        {
            // Convert to string from byte[].
            string strData = Encoding.ASCII.GetString(data);

            // Calculate check digit.
            string strResult = Calculate(strData, weights, additionMethod, modulus, complement, overflowBehavior);

            // Convert to byte[] from string.
            byte[] result = Encoding.ASCII.GetBytes(strResult);
            // ASCII decoding turns bytes above 0x7F into '?'. Calculate then rejects that
            // character because it is not a digit.
            return result;
        }
        #endregion
    }
}
