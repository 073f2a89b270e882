/*
 * Converts strings, ints, floats and semicolon-joined lists to and from an encoded form by passing
 * them, with a fixed key, to XOREncoderDecoder. Decoders fall back to a default, or drop entries,
 * when the decoded text is empty or does not parse.
 */
using System;
using System.Collections.Generic;

public static class EncoderDecoder {
	private static string password;

    /// <summary>
    /// The key is assembled before any member runs, so every call uses the same key.
    /// </summary>
    static EncoderDecoder () {
        password = "KEY_PART_1";
        password += "KEY_PART_2";
    }

    public static string Encode(string data) {
        return XOREncoderDecoder.Encode(data, password);
    }

    public static string Decode(string data, string defaultValue) {
        string returnValue = XOREncoderDecoder.Decode(data, password);
        // An empty or null result yields the default, so an encoded empty string decodes to
        // defaultValue.
        if (string.IsNullOrEmpty(returnValue)) {
            return defaultValue;
        }
        return returnValue;
    }

    public static string EncodeInt(int value) {
        return Encode(value.ToString());
    }

    public static int DecodeInt(string encodedValue, int defaultValue) {
        string tmp = Decode(encodedValue, string.Empty);
        int returnValue = defaultValue;
        // A decoded value that is not a valid integer gives defaultValue instead of throwing.
        if (int.TryParse(tmp, out returnValue)) {
            return returnValue;
        }
        return defaultValue;
    }

    public static string EncodeFloat(float value) {
        return Encode(value.ToString());
    }

    public static float DecodeFloat(string encodedValue, float defaultValue) {
        string tmp = Decode(encodedValue, string.Empty);
        float returnValue = defaultValue;
        if (float.TryParse(tmp, out returnValue)) {
            return returnValue;
        }
        return defaultValue;
    }

    public static string EncodeListInt(List<int> values) {
        List<string> tmp = new List<string>();
        foreach (int v in values) {
            tmp.Add(v.ToString());
        }
        // For example, [1, 22, 3] becomes "1;22;3" before encoding.
        string data = string.Join(";", tmp.ToArray());
        return Encode(data);
    }

    public static List<int> DecodeListInt(string encodedValue) {
        string tmp = Decode(encodedValue, string.Empty);
        // Empty pieces are dropped and pieces that fail to parse are skipped, so an empty payload
        // gives an empty list.
        string[] arrays = tmp.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);
        List<int> returnValues = new List<int>();
        foreach (string v in arrays) {
            int value = 0;
            if (int.TryParse(v, out value)) {
                returnValues.Add(value);
            }
        }
        return returnValues;
    }

    public static string EncodeListString(List<string> values) {
        // An element containing ';' comes back as several elements, and empty elements are dropped
        // on decode.
        string data = string.Join(";", values.ToArray());
        return Encode(data);
    }

    public static List<string> DecodeListString(string encodedValue) {
        string tmp = Decode(encodedValue, string.Empty);
        string[] arrays = tmp.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);
        List<string> returnValues = new List<string>(arrays);
        return returnValues;
    }
}
