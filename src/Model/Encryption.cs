/*
 * Keeps key material for a programmer session and provides DES and AES string helpers.
 * GetRandomTempKey creates a random 32-byte temporary key, and GenerateProgrammerKey XORs it with
 * a caller-supplied buffer into the hex string ProgrammerKey. GetSecureBuffer then builds a
 * 1026-byte block once, from a two-byte header, fresh random bytes, ProgrammerKey encoded with a
 * mask taken from the local MAC text, and GUID bytes. GenerateImageDownloadEncryptionKey is that
 * block without its first two bytes. State is static but set in the private constructor, so
 * GetInstance must run first, and ProgrammerKey must be set before the first GetSecureBuffer call
 * because the block is cached.
 */
namespace PRIROLOR.Model
{
    using PRIROLOR.Util;
    using System;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    class Encryption
    {
        private static Encryption instance = null;
        private static int KeyLength = 32;
        private static byte[] TempKey;
        private static string ProgrammerKey;
        private static string LocalMac;
        private static byte[] ImageDownloadEncryptionKey;
        /// <summary>
        /// Cached once built; setting it to null makes GetSecureBuffer build it again.
        /// </summary>
        public static byte[] SecureBuffer; //安全数据
        public static Encryption GetInstance()
        {
            if (instance == null)
            {
                instance = new Encryption();
            }
            return instance;
        }

        private Encryption()
        {
            TempKey = new byte[KeyLength];
            ImageDownloadEncryptionKey = new byte[64];
            ProgrammerKey = string.Empty;
            LocalMac = GetMacAddress();
        }

        /// <summary>
        /// Takes the first interface that either has the Description en0 or has non-empty physical
        /// address text; PhysicalAddress.ToString gives upper-case hex with no separators. If no
        /// run of 12 hex digits is found, a fixed default string is used, so LocalMac is never
        /// empty.
        /// </summary>
        private static string GetMacAddress()
        {
            string Mac = "";
            NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface intface in networks)
            {
                if (intface.Description == "en0")
                {
                    Mac = intface.GetPhysicalAddress().ToString();
                    break;
                }
                Mac = intface.GetPhysicalAddress().ToString();
                if (Mac != "")
                {
                    break;
                }
            }
            Regex regex = new Regex("([0-9A-F][0-9A-F]){6}");
            if (!regex.IsMatch(Mac))
            {
                Mac = "AD127879F503";//默认客户端MAC
            }
            return Mac;
        }
        /// <summary>
        /// Replaces TempKey with 32 fresh random bytes. GenerateProgrammerKey XORs into this same
        /// array, so this call comes before that one.
        /// </summary>
        public static byte[] GetRandomTempKey()
        {
            TempKey = new byte[KeyLength];
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            rng.GetBytes(TempKey);
            return TempKey;
        }

        /// <summary>
        /// XORs the first 32 bytes of returnBuffer into TempKey in place and stores the result as
        /// hex in ProgrammerKey. returnBuffer needs at least 32 bytes, and afterwards TempKey no
        /// longer holds the random key.
        /// </summary>
        public static void GenerateProgrammerKey(byte[] returnBuffer)
        {
            for (int i = 0; i < KeyLength; i++)
            {
                TempKey[i] = (byte)(TempKey[i] ^ returnBuffer[i]);
            }
            ProgrammerKey = TransHelper.byteToHexStr(TempKey);
        }

        /// <summary>
        /// Skip(2) drops the two header bytes, leaving 1024 bytes; a buffer that is already cached
        /// is reused.
        /// </summary>
        public static byte[] GenerateImageDownloadEncryptionKey()
        {
            ImageDownloadEncryptionKey = GetSecureBuffer().Skip(2).ToArray();
            return ImageDownloadEncryptionKey;
        }

        public static byte[] GetSecureBuffer()
        {
            if (SecureBuffer != null)
                return SecureBuffer;
            // The UID is the UTF-8 bytes of ProgrammerKey; a 64-character hex key gives 64 bytes,
            // and EncodeProgerUID reads the first 20 of them.
            byte[] uid = Encoding.UTF8.GetBytes(ProgrammerKey);
            byte[] mac = Encoding.UTF8.GetBytes(LocalMac);
            RandomNumberGenerator random = RandomNumberGenerator.Create();
            byte[] data = new byte[1026];
            // Layout: bytes 0-1 are the header, 2-33 random, 34-53 the encoded UID, 54-65 the
            // first 12 GUID bytes, and 66-1025 stay zero.
            data[0] = 00;
            data[1] = 04;
            byte[] randomKey = new byte[KeyLength];
            random.GetBytes(randomKey);
            int offset = 2;
            for (int i = 0; i < KeyLength; i++)
            {
                data[offset++] = randomKey[i];
            }
            uint mask;
            // The mask comes from the first four characters of the MAC text, so it differs from
            // machine to machine.
            TransHelper.CombineU32From4bytes(mac, 0, true, out mask);
            EncodeProgerUID(mask, ref uid);

            for (int i = 0; i < 20; i++)
            {
                data[offset++] = uid[i];
            }
            byte[] guid = Guid.NewGuid().ToByteArray();
            for (int i = 0; i < 12; i++)
            {
                data[offset++] = guid[i];
            }

            SecureBuffer = data;
            return SecureBuffer;
        }

        /// <summary>
        /// Reads five 32-bit words from the first 20 bytes of data and passes each through
        /// TransHelper._iror_ with an amount taken from one 4-bit nibble of key: word i uses (key
        /// &gt;&gt; 4i) &amp; 0xF. Example: key 0x00043210 gives amounts 0, 1, 2, 3 and 4. data is
        /// then replaced by the bytes of the five results.
        /// </summary>
        public static void EncodeProgerUID(uint key, ref byte[] data)
        {
            uint[] longuid = new uint[5];
            uint[] outuid = new uint[5];
            uint u32;
            for (int i = 0; i < 5; i++)
            {
                TransHelper.CombineU32From4bytes(data, (ushort)(4 * i), true, out u32);
                longuid[i] = u32;
            }
            for (int i = 0; i < 5; i++)
            {
                outuid[i] = TransHelper._iror_(longuid[i], (byte)(((key >> (i << 2)) & 0xf)));
            }
            data = TransHelper.DivU32From4bytes(outuid, true);
        }
        //私用DES算法加密
        /// <summary>DES加密字符串 </summary>
        /// <param name="indata">待加密的字符串</param>
        /// <param name="sKey">密钥,要求为8位</param>
        /// <returns>加密成功返回加密后的字符串，失败返回null</returns>
        public static string Encrypt(string indata, string sKey)
        {
            // Key and IV are both the 8-byte modifykey fold of sKey's UTF-8 bytes. The output is
            // text: each cipher byte as 0xNN followed by a comma, with a newline after every 16
            // bytes, which Decrypt removes again.
            string strtemp = "";
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            System.IO.MemoryStream mStream = new System.IO.MemoryStream();

            byte[] inputByteArray;
            byte[] key;
            key = System.Text.Encoding.UTF8.GetBytes(sKey);

            inputByteArray = System.Text.Encoding.UTF8.GetBytes(indata);
            key = modifykey(key);

            CryptoStream cStream = new CryptoStream(mStream, des.CreateEncryptor(key, key),
                CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            int colcnt = 0;
            string rn = Environment.NewLine;
            foreach (byte b in mStream.ToArray())
            {

                strtemp = "0x" + b.ToString("X2") + ",";
                ret.AppendFormat(strtemp);
                colcnt++;
                if (colcnt == 16)
                {
                    colcnt = 0;
                    ret.AppendFormat(rn);
                }
            }
            return ret.ToString();
        }

        //私用DES算法解密
        /// <summary>DES解密字符串</summary>
        /// <param name="stringToDecrypt">待解密的字符串</param>
        /// <param name="sKey">密钥,要求为8位，和加密密钥相同</param>
        /// <returns>解密成功返回解密后的字符串，失败返宏爱null</returns>
        public static string Decrypt(string stringToDecrypt, string sKey)
        {

            // Turns Encrypt's text back into bytes by removing 0x, commas and newlines and reading
            // hex pairs; non-hex text throws from Convert.ToInt32. Returns null when the DES key
            // setter rejects the folded key, or when FlushFinalBlock fails, as can happen with a
            // wrong key.
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            string rn = Environment.NewLine;
            stringToDecrypt = stringToDecrypt.Replace("0x", "");
            stringToDecrypt = stringToDecrypt.Replace(",", "");
            stringToDecrypt = stringToDecrypt.Replace(rn, "");
            byte[] inputByteArray = new byte[stringToDecrypt.Length / 2];
            for (int x = 0; x < stringToDecrypt.Length / 2; x++)
            {
                int i = (Convert.ToInt32(stringToDecrypt.Substring(x * 2, 2), 16));
                inputByteArray[x] = (byte)i;
            }
            byte[] key;

            key = System.Text.Encoding.UTF8.GetBytes(sKey);
            key = modifykey(key);

            try
            {
                des.Key = key;
                des.IV = key;
            }
            catch (Exception)
            {
                return null;
            }
            System.IO.MemoryStream mStream = new System.IO.MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, des.CreateDecryptor(), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);


            try
            {
                cStream.FlushFinalBlock();
            }
            catch
            {
                return null;
            }

            return System.Text.Encoding.UTF8.GetString(mStream.ToArray());

        }
        /// <summary>
        /// Folds any key into 8 bytes: shorter keys are zero-padded and longer ones are XORed in
        /// 8-byte rounds. Example: a 10-byte key k0..k9 gives k0^k8, k1^k9, k2, ..., k7, and a key
        /// of exactly 8 bytes comes back unchanged.
        /// </summary>
        private static byte[] modifykey(byte[] rkey)
        {
            byte[] temp = new byte[8];
            int len = rkey.Length;
            for (int i = 0; i < 8; i++)
            {
                temp[i] = 0;
            }
            if (len < 8)
            {
                for (int i = 0; i < len; i++)
                {
                    temp[i] = rkey[i];
                }
            }
            else
            {
                int l = 0;
                while (l < len)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        temp[i] ^= rkey[l];
                        l++;
                        if (!(l < len))
                        {
                            break;
                        }
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// AES密钥
        /// </summary>
        private static string AESKey
        {
            get
            {
                return "AES_KEY_PLACEHOLDER_0123456789AB";
            }
        }
        /// <summary>
        /// AES加密 Rijndael 算法
        /// </summary>
        /// <param name="encryptStr">加密字符串</param>
        /// <returns></returns>
        public static string AESEncrypt(string encryptStr)
        {
            // Uses ECB mode with PKCS7 padding and a key made of AESKey's UTF-8 bytes, with no IV,
            // and returns the ciphertext as Base64.
            byte[] KeyArray = UTF8Encoding.UTF8.GetBytes(AESKey);
            byte[] EncryptArray = UTF8Encoding.UTF8.GetBytes(encryptStr);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = KeyArray;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(EncryptArray, 0, EncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// AES解密 Rijndael 算法
        /// </summary>
        /// <param name="encryptStr">解密字符串</param>
        /// <returns></returns>
        public static string AESDEncrypt(string encryptStr)
        {
            // Reverses AESEncrypt with the same key and mode. Invalid Base64 throws
            // FormatException and bad padding throws CryptographicException; neither is caught
            // here.
            byte[] KeyArray = UTF8Encoding.UTF8.GetBytes(AESKey);
            byte[] EncryptArray = Convert.FromBase64String(encryptStr);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = KeyArray;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(EncryptArray, 0, EncryptArray.Length);
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
    }

}
