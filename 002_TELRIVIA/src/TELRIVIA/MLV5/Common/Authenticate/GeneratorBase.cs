/*
 * Encodes a user ID as UTF-8 Base64 with one check character in front, and reverses that,
 * rejecting text whose check character does not match. Both directions compute the check the same
 * way. Padding '=' is dropped and the Base64 is upper-cased. Each character is mapped to its table
 * value, the values are summed and reduced modulo 43, and the character holding that value is
 * returned. The table is shared static state, built under a lock on first use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;


namespace TELRIVIA.MLV5.Common.Authenticate
{
    /// <summary>
    /// 認証ファイル生成ベースクラス
    /// </summary>
    class GeneratorBase
    {
        #region 定数定義

        /// <summary>
        /// 認証ファイルジェネレータ用定数
        /// </summary>
        protected static class Const
        {
            /// <summary>
            /// コードページ(認証ファイル用)
            /// </summary>
            public static string CodePage = "UTF-8";

            /// <summary>
            /// 認証情報ファイル署名鍵ペア
            /// </summary>
            public struct KeyPair
            {
                /// <summary>
                /// RSA public key in the XML key-value form read by FromXmlString. It carries only
                /// modulus and exponent, so it can verify signatures but not create them; Reader
                /// loads it for that check.
                /// </summary>
                public const string PublicKey = "<RSAKeyValue><Modulus>xnR119vTeuImACtUZw0icERzIhy6PVlLhUYNj8tFdS0k1p4rQoFtanZyBTmjvqZnVrHD3Tn3OYfLt3DFq40iUwGS5n3JTwG9IsSeOm+1PHW30Y3+eh8OD7zY8hpKUxunW9idCOJ8ZLPQXMiDcF7/dmdQOXmit+HalS0hRxdOho0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            }
        }   // 定数定義
        #endregion // 定数定義



        #region メンバー変数定義
        /// <summary>
        /// Guards the first build of the shared check-character table, so that concurrent first
        /// callers of CalculateModulus43 fill it only once.
        /// </summary>
        private static object m_oLockObject;
        #endregion // メンバー変数定義



        #region パブリック プロパティ定義

        /// <summary>
        /// 認証情報ファイル署名公開鍵
        /// </summary>
        protected static string SignaturePublicKey
        {
            get { return Const.KeyPair.PublicKey; }
        }
        #endregion // パブリック プロパティ定義



        #region プライベート プロパティ定義


        /// <summary>
        /// モジュラス43文字定義
        /// </summary>
        private static Dictionary<char, int> Modulus43Characters { get; set; }
        #endregion // プライベート プロパティ定義



        #region パブリック メソッド定義

        /// <summary>
        /// Creates the lock before any static method runs, since CalculateModulus43 locks on it on
        /// every call.
        /// </summary>
        static GeneratorBase()
        {
            m_oLockObject = new object();
        }


        /// <summary>
        /// UserIDをエンコードして返します。
        /// </summary>
        /// <param name="sRawValue"></param>
        /// <returns></returns>
        protected static string EncodeUserID(string sRawValue)
        {
            // 文字列をBase64に変換し、先頭にモジュラス43のチェック文字を付加して返す

            string sBase64 = Convert.ToBase64String(
                Encoding.GetEncoding(Const.CodePage).GetBytes(sRawValue));

            // The check covers only the unpadded, upper-cased body, so letters that differ only in
            // case give the same check character. Example: "A" encodes to "QQ==". "QQ" sums to
            // 26+26=52, and 52 % 43 = 9, giving check '9'. An empty ID yields empty Base64, which
            // CalculateModulus43 rejects with ArgumentOutOfRangeException.
            string sCheckSum = CalculateModulus43(sBase64.Replace("=", "").ToUpper());

            StringBuilder sbResult = new StringBuilder();

            // The check character comes first and the Base64 keeps its padding, e.g. "9QQ==";
            // DecodeUserID splits on exactly this layout.
            sbResult.Append(sCheckSum);
            sbResult.Append(sBase64);

            return sbResult.ToString();
        }


        /// <summary>
        /// エンコードされたUserIDをデコードして返します。
        /// </summary>
        /// <param name="sRawValue"></param>
        /// <returns></returns>
        protected static string DecodeUserID(string sRawValue)
        {
            Encoding oEnc = Encoding.GetEncoding(Const.CodePage);

            // The first character is the check and the rest is Base64. An empty input makes
            // Substring throw, and a one-character input leaves empty Base64, which
            // CalculateModulus43 rejects.
            string sModulus = sRawValue.Substring(0, 1);
            string sBase64 = sRawValue.Substring(1, sRawValue.Length - 1);
            string sCheckSum = CalculateModulus43(sBase64.Replace("=", "").ToUpper());

            // A mismatch throws; Reader catches it, blanks the ID and calls SetFalsificated.
            if (sCheckSum != sModulus)
            {
                throw new System.InvalidOperationException();
            }

            // A body that is not valid Base64 makes FromBase64String throw FormatException.
            return oEnc.GetString(Convert.FromBase64String(sBase64));
        }
        #endregion // パブリック メソッド定義



        #region プライベート メソッド定義

        /// <summary>
        /// モジュラス43計算用の文字を設定します。
        /// </summary>
        private static void SetModulus43Chars()
        {
            // Each character maps to its place in this list: digits 0–9, upper-case letters 10–35,
            // seven symbols 36–42 and '\0' 43. Only upper-case letters appear, which is why
            // callers upper-case first; every Base64 character except '=' is present.
            Modulus43Characters = new Dictionary<char, int>();
            Modulus43Characters.Add('0', 00);
            Modulus43Characters.Add('1', 01);
            Modulus43Characters.Add('2', 02);
            Modulus43Characters.Add('3', 03);
            Modulus43Characters.Add('4', 04);
            Modulus43Characters.Add('5', 05);
            Modulus43Characters.Add('6', 06);
            Modulus43Characters.Add('7', 07);
            Modulus43Characters.Add('8', 08);
            Modulus43Characters.Add('9', 09);
            Modulus43Characters.Add('A', 10);
            Modulus43Characters.Add('B', 11);
            Modulus43Characters.Add('C', 12);
            Modulus43Characters.Add('D', 13);
            Modulus43Characters.Add('E', 14);
            Modulus43Characters.Add('F', 15);
            Modulus43Characters.Add('G', 16);
            Modulus43Characters.Add('H', 17);
            Modulus43Characters.Add('I', 18);
            Modulus43Characters.Add('J', 19);
            Modulus43Characters.Add('K', 20);
            Modulus43Characters.Add('L', 21);
            Modulus43Characters.Add('M', 22);
            Modulus43Characters.Add('N', 23);
            Modulus43Characters.Add('O', 24);
            Modulus43Characters.Add('P', 25);
            Modulus43Characters.Add('Q', 26);
            Modulus43Characters.Add('R', 27);
            Modulus43Characters.Add('S', 28);
            Modulus43Characters.Add('T', 29);
            Modulus43Characters.Add('U', 30);
            Modulus43Characters.Add('V', 31);
            Modulus43Characters.Add('W', 32);
            Modulus43Characters.Add('X', 33);
            Modulus43Characters.Add('Y', 34);
            Modulus43Characters.Add('Z', 35);
            Modulus43Characters.Add('-', 36);
            Modulus43Characters.Add('.', 37);
            Modulus43Characters.Add(' ', 38);
            Modulus43Characters.Add('$', 39);
            Modulus43Characters.Add('/', 40);
            Modulus43Characters.Add('+', 41);
            Modulus43Characters.Add('%', 42);
            Modulus43Characters.Add('\0', 43);
        }


        /// <summary>
        /// モジュラス43文字を算出して単一文字で返却します。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string CalculateModulus43(string data)
        {
            // The table is rebuilt only when missing or empty, and the test runs inside the lock
            // so two first callers don't both build it.
            lock (m_oLockObject)
            {
                if (Modulus43Characters == null
                    || Modulus43Characters.Count < 1)
                {
                    SetModulus43Chars();
                }
            }

            if (data.Length < 1)
            {
                throw new ArgumentOutOfRangeException();
            }

            int iModNum = 0;

            foreach (char c in data)
            {
                // A character with no table entry, such as '!' inside a hand-edited encoded ID,
                // throws KeyNotFoundException.
                iModNum = iModNum + Modulus43Characters[c];
            }

            // The remainder is 0–42. The '\0' entry (43) can therefore add to a sum but is never
            // returned.
            iModNum = iModNum % 43;

            string sModBase = string.Empty;

            // Reverse lookup by value; the values are unique, so the first match is the only one.
            foreach (KeyValuePair<char, int> kvpModulus in Modulus43Characters)
            {
                if (kvpModulus.Value == iModNum)
                {
                    sModBase = kvpModulus.Key.ToString();
                    return sModBase;
                }
            }

            // ここに到達しない
            throw new InvalidOperationException();
        }
        #endregion // プライベート メソッド定義

    }   // class GeneratorBase
}
