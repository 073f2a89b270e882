/*
 * Keeps player settings and counters in static properties backed by PlayerPrefs. The static
 * constructor fills in defaults and then loads, so the first access to any member reads the stored
 * values. Save encodes every property to a string under its short key and flushes. Each load
 * passes the matching default to EncoderDecoder, and booleans are stored as the integers 1 and 0.
 */
using UnityEngine;

public static class Registry
{
    const string KeyGameVersion = "1";
    const string KeyAutoSignIn = "2";
    const string KeySoundFX = "3";
    const string KeyMusic = "4";
    const string KeyBestScore = "5";
    const string KeyKilledEntityCount = "12";
    const string KeyKilledHeadShotEntityCount = "13";
    const string KeyKilledOverShotEntityCount = "14";
    const string KeyWonTrainingMatchCount = "15";
    const string KeyWonMatchCount = "16";
    const string KeyIsGameFirstRun = "17";

    const bool DefaultAutoSignIn = true;
    const float DefaultSoundFX = 1;
    const float DefaultMusic = 1;
    const int DefaultBestScore = 0;
    const bool DefaultIsGameFirstRun = true;

    public static bool AutoSignIn { get; set; }
    public static float SoundFX { get; set; }
    public static float Music { get; set; }
    public static int BestScore { get; set; }
    public static bool IsGameFirstRun { get; set; }
    public static int KilledEntityCount { get; set; }
    public static int KilledHeadShotEntityCount { get; set; }
    public static int KilledOverShotEntityCount { get; set; }

    static Registry()
    {
        // Default values
        AutoSignIn = DefaultAutoSignIn;
        SoundFX = DefaultSoundFX;
        Music = DefaultMusic;
        BestScore = DefaultBestScore;
        IsGameFirstRun = DefaultIsGameFirstRun;

        Load();
    }

    /// <summary>
    /// Empty; calling it triggers the static constructor, and so the load, at a chosen moment
    /// rather than on first use.
    /// </summary>
    public static void Initialize()
    {
    }

    /// <summary>
    /// Sets every key first and then calls PlayerPrefs.Save, so the flush writes the full set.
    /// </summary>
    public static void Save()
    {
        SaveToPlayerPrefs();
        PlayerPrefs.Save();
    }

    static void Load()
    {
        LoadFromPlayerPrefs();
    }

    static void LoadFromPlayerPrefs()
    {
        var encoded = PlayerPrefs.GetString(KeyGameVersion);
        // Decoded but not used when loading. Save always writes GameManager.GameVersion.
        var gameVersion = EncoderDecoder.DecodeInt(encoded, GameManager.GameVersion);

        encoded = PlayerPrefs.GetString(KeyAutoSignIn);
        var tempInt = EncoderDecoder.DecodeInt(encoded, 1);
        // Any stored value other than 1 reads as false.
        AutoSignIn = tempInt == 1;

        encoded = PlayerPrefs.GetString(KeySoundFX);
        SoundFX = EncoderDecoder.DecodeFloat(encoded, DefaultSoundFX);

        encoded = PlayerPrefs.GetString(KeyMusic);
        Music = EncoderDecoder.DecodeFloat(encoded, DefaultMusic);

        encoded = PlayerPrefs.GetString(KeyBestScore);
        BestScore = EncoderDecoder.DecodeInt(encoded, DefaultBestScore);

        encoded = PlayerPrefs.GetString(KeyIsGameFirstRun);
        tempInt = EncoderDecoder.DecodeInt(encoded, DefaultIsGameFirstRun ? 1 : 0);
        IsGameFirstRun = tempInt == 1;

        encoded = PlayerPrefs.GetString(KeyKilledEntityCount);
        KilledEntityCount = EncoderDecoder.DecodeInt(encoded, 0);
        
        encoded = PlayerPrefs.GetString(KeyKilledHeadShotEntityCount);
        KilledHeadShotEntityCount = EncoderDecoder.DecodeInt(encoded, 0);
        
        encoded = PlayerPrefs.GetString(KeyKilledOverShotEntityCount);
        KilledOverShotEntityCount = EncoderDecoder.DecodeInt(encoded, 0);
    }

    /// <summary>
    /// Each key gets a string from EncoderDecoder, matching the GetString-then-decode reads in
    /// LoadFromPlayerPrefs. The version written is always GameManager.GameVersion.
    /// </summary>
    static void SaveToPlayerPrefs()
    {
        var encoded = EncoderDecoder.EncodeInt(GameManager.GameVersion);
        PlayerPrefs.SetString(KeyGameVersion, encoded);

        encoded = EncoderDecoder.EncodeInt(AutoSignIn ? 1 : 0);
        PlayerPrefs.SetString(KeyAutoSignIn, encoded);

        encoded = EncoderDecoder.EncodeFloat(SoundFX);
        PlayerPrefs.SetString(KeySoundFX, encoded);

        encoded = EncoderDecoder.EncodeFloat(Music);
        PlayerPrefs.SetString(KeyMusic, encoded);

        encoded = EncoderDecoder.EncodeInt(BestScore);
        PlayerPrefs.SetString(KeyBestScore, encoded);

        // The first-run flag is always written as 0, whatever IsGameFirstRun holds, so after any
        // save the next load reads false.
        encoded = EncoderDecoder.EncodeInt(0);
        PlayerPrefs.SetString(KeyIsGameFirstRun, encoded);

        encoded = EncoderDecoder.EncodeInt(KilledEntityCount);
        PlayerPrefs.SetString(KeyKilledEntityCount, encoded);

        encoded = EncoderDecoder.EncodeInt(KilledHeadShotEntityCount);
        PlayerPrefs.SetString(KeyKilledHeadShotEntityCount, encoded);

        encoded = EncoderDecoder.EncodeInt(KilledOverShotEntityCount);
        PlayerPrefs.SetString(KeyKilledOverShotEntityCount, encoded);
    }
}
