using System;
using System.Text;

/// <summary>
/// XORs the UTF-8 bytes of a value with the repeated password, kept as Base64 text. Decode gives
/// string.Empty for empty or malformed input.
/// </summary>
public static class XOREncoderDecoder {
    public static string Encode(string data, string password) {
        return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(data), password));
    }

    public static string Decode(string data, string password) {
        if (string.IsNullOrEmpty(data)) {
            return string.Empty;
        }
        try {
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(data), password));
        } catch (FormatException) {
            return string.Empty;
        }
    }

    private static byte[] Xor(byte[] bytes, string password) {
        byte[] key = Encoding.UTF8.GetBytes(password);
        for (int i = 0; i < bytes.Length; i++) {
            bytes[i] ^= key[i % key.Length];
        }
        return bytes;
    }
}
