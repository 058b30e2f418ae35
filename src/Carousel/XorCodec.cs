using App.Text;

namespace Carousel;

/// <summary>
/// XOR+ Base64 通用编解码器（纯混淆，不是加密）。
/// </summary>
public static class XorCodec
{
    private const byte XorKey = 0x5A;

    /// <summary>XOR 解码：Base64 -> 字节数组 -> XOR 反转 -> UTF8 字符串。</summary>
    public static string DecodeText(string encoded)
    {
        // Bad Base64 or other failures return the fallback string instead of throwing, so callers
        // cannot tell a failure from real output.
        try
        {
            var data = System.Convert.FromBase64String(encoded);
            for (int i = 0; i < data.Length; i++)
                data[i] ^= XorKey;
            return System.Text.Encoding.UTF8.GetString(data);
        }
        catch
        {
            return StringTable.StringAt4();
        }
    }

    /// <summary>
    /// The XOR is its own inverse and flips only the low 4 bits. For example, 3 becomes 12 and 12
    /// becomes 3.
    /// </summary>
    public static int XorWithMask(int obfuscated) => obfuscated ^ 0x0F;

    /// <summary>XOR 解码：Base64 -> 字节数组 -> XOR 反转。返回 raw 字节（用于 SubjectPublicKeyInfo 等二进制 Base64）。</summary>
    public static byte[] DecodeBytes(string encoded)
    {
        try
        {
            var data = System.Convert.FromBase64String(encoded);
            for (int i = 0; i < data.Length; i++)
                data[i] ^= XorKey;
            return data;
        }
        catch
        {
            // An empty array signals failure. Callers must treat it as invalid data.
            return System.Array.Empty<byte>();
        }
    }
}
