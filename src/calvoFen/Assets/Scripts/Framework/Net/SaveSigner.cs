/*
 * Signs a string with HMAC-SHA256 under a key read once from settings and returns the digest as 64
 * lowercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace TorsaVia
{
    /// <summary>
    /// 云存档签名（SaveArchiveReq.sign）：HMAC-SHA256(key, 压缩前 JSON 的 UTF-8 字节)，64 位小写十六进制。
    /// 密钥与服务端共享：环境变量 PROGRAM_SAVE_SIGN_KEY 或 server.ini 的 sign_key，缺省为 DefaultKey。
    /// </summary>
    public static class SaveSigner
    {
        public const string DefaultKey = "hunter-cloud-save-v1";

        private static byte[] _key;

        private static byte[] Key
        {
            get
            {
                // The key is read on first use and then cached, so a setting changed afterwards is
                // not picked up.
                if (_key == null)
                    _key = Encoding.UTF8.GetBytes(ServerAddressConfig.Setting("PROGRAM_SAVE_SIGN_KEY", "sign_key", DefaultKey));
                return _key;
            }
        }

        public static string Sign(string s)
        {
            // Null is signed as the empty string, so Sign(null) and Sign("") give the same digest.
            byte[] data = Encoding.UTF8.GetBytes(s ?? "");
            byte[] hash;
            using (var hmac = new HMACSHA256(Key))
                hash = hmac.ComputeHash(data);
            var sb = new StringBuilder(hash.Length * 2);
            // Each of the 32 hash bytes becomes two lowercase hex digits, for example 0x0A becomes
            // "0a".
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
