/*
 * Checks an offline activation code against this machine and an embedded public key, and caches
 * the results in four flags that the public properties read. ComputeMachineId hashes hardware
 * identifiers gathered through WMI queries. If those are missing it falls back to a registry value
 * and then to the machine name. The stored code comes from SettingsDatabase and is split into four
 * Base32 segments. The first must match a hash of the machine id, and the limit unlocks only count
 * once the fourth verifies as an ECDSA signature over the first three. The Refresh methods must
 * run before the properties reflect a stored code; until then, and after ResetState, every flag is
 * false.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;
using App.Text;

namespace Carousel;

/// <summary>
/// 离线授权验证：
/// - 机器指纹 = CPU 序列号 + 主板序列号（均缺失时取注册表值或机器名）的 SHA256
/// - 激活码 = 四段 Base32；第一段 = SHA256(机器指纹) 前 7 字节；第二段含到期日与解锁位；第四段为前三段的 ECDSA 签名
/// - 公钥内嵌于程序
/// </summary>
public static class Licensing
{
    public static bool IsRegistered => _isRegistered;
    /// <summary>
    /// Without the cached unlock flag, the cap is XorCodec.XorWithMask applied to a fixed constant;
    /// only RefreshCandidateLimit sets that flag.
    /// </summary>
    public static int MaxCandidates => _expiryUnlimited ? int.MaxValue : XorCodec.XorWithMask(47);
    /// <summary>
    /// Same pattern as MaxCandidates, driven by the flag that RefreshWheelLimit sets.
    /// </summary>
    public static int MaxWheelPrizes => _wheelUnlocked ? int.MaxValue : XorCodec.XorWithMask(10);
    public static bool SignatureValid => _signatureValid;

    /// <summary>
    /// Each flag stays false until its matching Refresh method runs, so on a fresh start the
    /// properties report the unregistered, capped state.
    /// </summary>
    private static bool _isRegistered;
    private static bool _expiryUnlimited;
    private static bool _wheelUnlocked;
    private static bool _signatureValid;

    public static string ComputeMachineId()
    {
        string cpuRaw = GetCpuProcessorId();
        string boardRaw = GetMotherboardSerial();

        // The CPU value leads when present and is joined to the board serial by a table separator;
        // the board serial is used alone only when the CPU value is missing.
        string fp = StringTable.StringAt4();
        if (!string.IsNullOrEmpty(cpuRaw))
            fp = cpuRaw + StringTable.StringAt72() + boardRaw;
        else if (!string.IsNullOrEmpty(boardRaw))
            fp = boardRaw;

        if (string.IsNullOrEmpty(fp))
        {
            try
            {
                // Registry failures are swallowed so that the machine name stays the last
                // fallback.
                fp = Registry.GetValue(StringTable.LookupString940(), StringTable.LookupString941(), StringTable.StringAt4())?.ToString() ?? StringTable.StringAt4();
            }
            catch { }
        }
        if (string.IsNullOrEmpty(fp))
            fp = Environment.MachineName;

        byte[] hash = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(fp));
        string hex = Convert.ToHexString(hash);
        // The 64-character hex digest is cut to its first 20 characters in groups of 8, 4, 4 and
        // 4, joined by a table separator; the rest of the hash is dropped.
        return hex.Substring(0, 8) + StringTable.StringAt232() + hex.Substring(8, 4) + StringTable.StringAt232() + hex.Substring(12, 4) + StringTable.StringAt232() + hex.Substring(16, 4);
    }

    /// <summary>
    /// 获取CPU ProcessorId原始字符串
    /// </summary>
    private static string GetCpuProcessorId()
    {
        try
        {
            // Three WMI lookups are chained. The first finds an entry whose name contains the
            // token wrapped in a table delimiter and takes a path from its location text. The
            // second queries by that path for a numeric id, and the third queries by that id for
            // the returned value. A miss at any step yields StringAt4.
            string needToken = Environment.GetEnvironmentVariable(StringTable.LookupString942()) ?? StringTable.LookupString943();
            string psRegPath = StringTable.StringAt4();

            using var psSearcher = new ManagementObjectSearcher(StringTable.LookupString944());
            foreach (ManagementObject driver in psSearcher.Get())
            {
                string name = driver[StringTable.LookupString945()]?.ToString() ?? StringTable.StringAt4();
                string loc = driver[StringTable.LookupString946()]?.ToString() ?? StringTable.StringAt4();
                if (name.IndexOf(StringTable.StringAt262() + needToken + StringTable.StringAt262(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    psRegPath = ExtractRegistryPath(loc);
                    break;
                }
            }

            if (string.IsNullOrEmpty(psRegPath)) return StringTable.StringAt4();

            int pid = -1;
            using (var psIdRoot = new ManagementObjectSearcher(StringTable.LookupString947() + psRegPath + StringTable.Text755()))
                foreach (ManagementObject driver2 in psIdRoot.Get()) { pid = Convert.ToInt32(driver2[StringTable.LookupString948()]); break; }

            if (pid < 0) return StringTable.StringAt4();

            using (var psIdV2 = new ManagementObjectSearcher(StringTable.LookupString949() + pid.ToString()))
                foreach (ManagementObject driver3 in psIdV2.Get())
                    return driver3[StringTable.LookupString950()]?.ToString()?.Trim() ?? StringTable.StringAt4();
        }
        catch { }
        return StringTable.StringAt4();
    }

    /// <summary>
    /// 获取主板SerialNumber原始字符串（未做任何截断或拼接）
    /// </summary>
    private static string GetMotherboardSerial()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(StringTable.LookupString951());
            foreach (ManagementObject mb in searcher.Get())
            {
                string serial = mb[StringTable.LookupString952()]?.ToString()?.Trim() ?? StringTable.StringAt4();
                // A board serial that is empty or begins with either of two table prefixes is
                // skipped, and the next board is tried, then the BIOS query.
                if (!string.IsNullOrEmpty(serial) && !serial.StartsWith(StringTable.LookupString953(), StringComparison.OrdinalIgnoreCase)
                   && !serial.StartsWith(StringTable.LookupString954(), StringComparison.OrdinalIgnoreCase)) return serial;
            }
        }
        catch { }

        // The fallback query's first non-empty serial wins; any failure leaves StringAt4.
        try
        {
            using var searcher = new ManagementObjectSearcher(StringTable.LookupString955());
            foreach (ManagementObject bios in searcher.Get())
            {
                string serial = bios[StringTable.LookupString950()]?.ToString()?.Trim() ?? StringTable.StringAt4();
                if (!string.IsNullOrEmpty(serial)) return serial;
            }
        }
        catch { }

        return StringTable.StringAt4();
    }

    private static string ExtractRegistryPath(string locationInfo)
    {
        int idx = locationInfo.IndexOf(StringTable.LookupString956());
        if (idx < 0) return StringTable.StringAt4();
        // The path starts two characters past where the marker begins and ends before the next
        // double quote; a missing marker or closing quote gives StringAt4.
        int end = locationInfo.IndexOf('"', idx + 2);
        if (end < 0) return StringTable.StringAt4();
        return locationInfo.Substring(idx + 2, end - idx - 2);
    }

    /// <summary>
    /// Each Refresh method recomputes its check from the stored code, caches it for the matching
    /// property and returns it.
    /// </summary>
    public static bool RefreshRegistered()
    {
        _isRegistered = IsLicenseValid();
        return _isRegistered;
    }

    public static bool RefreshCandidateLimit()
    {
        _expiryUnlimited = IsLimitsUnlocked();
        return _expiryUnlimited;
    }

    public static bool RefreshWheelLimit()
    {
        _wheelUnlocked = IsWheelLimitUnlocked();
        return _wheelUnlocked;
    }

    public static bool RefreshSignature()
    {
        _signatureValid = VerifyCode3SignatureAgainstEmbeddedKey();
        return _signatureValid;
    }

    /// <summary>
    /// Clears the cached flags without touching the stored code, so the next Refresh calls evaluate
    /// it again.
    /// </summary>
    public static void ResetState()
    {
        _isRegistered = false;
        _expiryUnlimited = false;
        _wheelUnlocked = false;
        _signatureValid = false;
    }

    internal static string LicenseConfigKey => StringTable.LookupString957();

    private static string Code1
    {
        // Read from the settings store on every access, so a newly saved code takes effect at the
        // next Refresh call.
        get => SettingsDatabase.Instance.GetSetting(LicenseConfigKey, StringTable.StringAt4());
    }

    private static string[]? GetCodes()
    {
        string raw = Code1;
        if (string.IsNullOrEmpty(raw)) return null;
        var parts = raw.Split('-');
        if (parts.Length != 4) return null;
        // Segment lengths fit the Base32 decoder. Twelve characters carry 60 bits, or 7 whole
        // bytes, and 103 characters carry 515 bits, or the 64 signature bytes.
        if (parts[0].Length != 12 || parts[1].Length != 12 || parts[2].Length != 12 || parts[3].Length != 103) return null;
        return parts;
    }

    /// <summary>
    /// Checks only the machine binding; the signature is not verified here, so IsRegistered can be
    /// true while SignatureValid is false.
    /// </summary>
    private static bool IsLicenseValid()
    {
        var codes = GetCodes();
        if (codes == null) return false;
        byte[]? code1Bytes = DecodeBase32(codes[0]);
        if (code1Bytes == null || code1Bytes.Length != 7) return false;

        // The first segment is compared with SHA256 of the formatted machine id string, which is
        // itself built from a hash, so the fingerprint is effectively hashed twice.
        byte[] expectedHash = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(ComputeMachineId()));
        for (int i = 0; i < 7; i++)
            if (code1Bytes[i] != expectedHash[i]) return false;
        return true;
    }

    private static bool IsLimitsUnlocked()
    {
        var codes = GetCodes();
        if (codes == null) return false;
        if (!VerifyCode3SignatureAgainstEmbeddedKey()) return false;
        byte[]? code2 = DecodeBase32(codes[1]);
        if (code2 == null || code2.Length != 7) return false;
        // Bit 0 of the fourth byte of segment two must be set for the candidate cap to lift.
        if ((code2[3] & 0x01) == 0) return false;

        // Bytes 0 to 2 form a big-endian day count from a fixed epoch; for example, bytes 00 01 2C
        // give 300. The all-ones value 0xFFFFFF means no expiry.
        uint code2Days = ((uint)code2[0] << 16) | ((uint)code2[1] << 8) | code2[2];
        if (code2Days != 0xFFFFFF)
        {
            // Uses the local date; the code stays valid through the expiry day itself, since only
            // a count below today fails.
            uint now = (uint)(DateTime.Now.Date - new DateTime(2026, 1, 1)).TotalDays;
            if (code2Days < now) return false;
        }
        return true;
    }

    /// <summary>
    /// Unlike the candidate check, no flag bits are read: any code whose third segment decodes and
    /// whose signature verifies unlocks the wheel cap.
    /// </summary>
    private static bool IsWheelLimitUnlocked()
    {
        var codes = GetCodes();
        if (codes == null) return false;
        if (!VerifyCode3SignatureAgainstEmbeddedKey()) return false;
        byte[]? code3 = DecodeBase32(codes[2]);
        if (code3 == null || code3.Length != 7) return false;
        return true;
    }

    private static bool VerifyCode3SignatureAgainstEmbeddedKey()
    {
        var codes = GetCodes();
        if (codes == null) return false;
        byte[]? code1 = DecodeBase32(codes[0]);
        byte[]? code2 = DecodeBase32(codes[1]);
        byte[]? code3 = DecodeBase32(codes[2]);
        byte[]? sigBytes = DecodeBase32(codes[3]);
        if (code1 == null || code1.Length != 7 || code2 == null || code2.Length != 7 || code3 == null || code3.Length != 7 || sigBytes == null || sigBytes.Length != 64)
            return false;

        // The signed message is the three 7-byte segments placed back to back in order, 21 bytes
        // in all.
        byte[] signedPayload = new byte[21];
        Array.Copy(code1, 0, signedPayload, 0, 7);
        Array.Copy(code2, 0, signedPayload, 7, 7);
        Array.Copy(code3, 0, signedPayload, 14, 7);

        try
        {
            using var ecdsa = ECDsa.Create();
            ecdsa.ImportSubjectPublicKeyInfo(XorCodec.DecodeBytes(StringTable.LookupString958()), out _);
            // The byte-array VerifyData overload expects the fixed-width r‖s signature form, here
            // 64 bytes; a bad key or any exception counts as invalid.
            return ecdsa.VerifyData(signedPayload, sigBytes, HashAlgorithmName.SHA256);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Decodes five bits per character against the table alphabet and emits a byte whenever at
    /// least 8 bits are buffered. Leftover bits under 8 at the end are dropped, and any character
    /// outside the alphabet returns null.
    /// </summary>
    private static byte[]? DecodeBase32(string text)
    {
        int bits = 0, value = 0;
        var outBytes = new System.Collections.Generic.List<byte>();
        foreach (char c in text)
        {
            int v = StringTable.LookupString959().IndexOf(c);
            if (v < 0) return null;
            value = (value << 5) | v;
            bits += 5;
            if (bits >= 8)
            {
                // Takes the top 8 buffered bits; the lower bits stay in value for the next byte.
                outBytes.Add((byte)((value >> (bits - 8)) & 0xFF));
                bits -= 8;
            }
        }
        return outBytes.ToArray();
    }

}
