/*
 * Packs a save string as UTF-8 bytes, then gzip, then Base64 text, and TryDecompress undoes those
 * steps in reverse order. The two methods share no state beyond the size cap. Neither one throws
 * on bad input: Compress returns null, and TryDecompress returns false with a reason in detail.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace TorsaVia
{
    /// <summary>
    /// 云存档压缩（SaveArchiveReq.zip = 1 / LoadArchiveResult.zip = 1 时 data 的编码）：
    /// UTF-8 JSON → gzip → Base64。服务端原样保存，下行时原样返回。
    /// </summary>
    public static class SaveCodec
    {
        // 解压后的上限，防止损坏/恶意数据把内存撑爆
        private const int MaxTextBytes = 64 * 1024 * 1024;

        /// <summary>压缩；失败返回 null（调用方改发未压缩的原文）。</summary>
        public static string Compress(string s)
        {
            // A null input gives null without any log entry, which is the same result the caller
            // gets when compression fails.
            if (s == null) return null;
            try
            {
                byte[] raw = Encoding.UTF8.GetBytes(s);
                using (var output = new MemoryStream())
                {
                    // leaveOpen is true, so disposing the gzip stream writes its trailer into
                    // output without closing output. Reading output inside this using block would
                    // give a truncated stream.
                    using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
                        gzip.Write(raw, 0, raw.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[CloudSave] 存档压缩失败（改发原文）：" + e.Message);
                return null;
            }
        }

        /// <summary>解压 Compress 的结果；失败时 detail 说明原因。</summary>
        public static bool TryDecompress(string packed, out string text, out string detail)
        {
            text = null;
            detail = null;
            if (string.IsNullOrEmpty(packed)) { detail = "数据为空"; return false; }
            byte[] bytes;
            // Surrounding whitespace is trimmed before decoding. Text that is not valid Base64 is
            // reported through detail instead of being thrown.
            try { bytes = Convert.FromBase64String(packed.Trim()); }
            catch (FormatException) { detail = "不是有效的 Base64"; return false; }
            try
            {
                using (var input = new MemoryStream(bytes))
                using (var gzip = new GZipStream(input, CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = gzip.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // The cap is checked before each write, so output never grows past
                        // MaxTextBytes. For example, with 67,100,000 bytes already written, a full
                        // 81,920-byte read would reach 67,181,920, which is over 67,108,864, so it
                        // fails.
                        if (output.Length + read > MaxTextBytes) { detail = "解压后超过上限"; return false; }
                        output.Write(buffer, 0, read);
                    }
                    // GetBuffer can return an array longer than the data written, so only
                    // output.Length bytes are decoded.
                    text = Encoding.UTF8.GetString(output.GetBuffer(), 0, (int)output.Length);
                }
            }
            catch (InvalidDataException e) { detail = "gzip 数据损坏：" + e.Message; return false; }
            catch (Exception e) { detail = e.GetType().Name + "：" + e.Message; return false; }
            // A stream that decompresses to nothing counts as a failure, so a true result never
            // comes with empty text.
            if (text.Length == 0) { text = null; detail = "解压后为空"; return false; }
            return true;
        }
    }
}
