/*
 * Plays the game's sound through MasterAudio: named sounds, button and status-effect sounds whose
 * names are built from enum names, and one playlist per game state. Music and SFX each keep a
 * PlayerPrefs level (an index into VOLUMES) and an enabled flag. Every setter writes PlayerPrefs
 * and then calls ApplyVolumes, which recomputes both MasterAudio master volumes from the stored
 * values. Awake fills in any missing level key with the top index, so a first run starts at full
 * volume.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// The game's sound, through MasterAudio: one-shot and looping sounds, button sounds, status-effect
/// sounds, the music of each game state, and the music and SFX levels kept in PlayerPrefs.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    public enum GameState
    {
        VILLAGE,
        VILLAGE_MAP,
        BATTLE,
        BATTLE_FLEE,
        WIN,
        LOSE,
        TEST
    }

    public enum ButtonType
    {
        GENERIC,
        TOGGLE,
        BACK,
        TABSWITCH,
        SELECT_GENERIC,
        SELECT_HERO,
        SELECT_ENEMY,
        START_BATTLE
    }

    /// <summary>
    /// Index 0 is silent and index 4 is full volume; PlayerPrefs store the index, not the volume
    /// itself.
    /// </summary>
    public static readonly float[] VOLUMES = { 0f, 0.25f, 0.5f, 0.75f, 1f };
    public static readonly string GAME_MUSICVOLUME_KEY = "GameOptions_MusicVolume";
    public static readonly string GAME_SFXVOLUME_KEY = "GameOptions_SFXVolume";
    static readonly string GAME_MUSICENABLED_KEY = "GameOptions_MusicEnabled";
    static readonly string GAME_SFXENABLED_KEY = "GameOptions_SFXEnabled";

    /// <summary>
    /// Appended to the sounds that ask for it (footsteps...); the battle scene's ground sets it.
    /// </summary>
    public string m_GroundType;

    void Awake()
    {
        foreach (string key in new[] { GAME_MUSICVOLUME_KEY, GAME_SFXVOLUME_KEY })
        {
            if (!PlayerPrefs.HasKey(key))
            {
                // A missing level starts at the top index, 4, which gives a volume of 1f.
                PlayerPrefs.SetInt(key, VOLUMES.Length - 1);
            }
        }
        ApplyVolumes();
    }

    static int Level(string key)
    {
        // Clamps indexes that SetMusicVolume or SetSFXVolume stored out of range, so VOLUMES is
        // never read past its end; a stored 7 reads as 4.
        return Mathf.Clamp(PlayerPrefs.GetInt(key), 0, VOLUMES.Length - 1);
    }

    static bool Enabled(string key)
    {
        // A missing key reads as 1, so music and SFX count as enabled until they are explicitly
        // turned off.
        return PlayerPrefs.GetInt(key, 1) == 1;
    }

    void ApplyVolumes()
    {
        // A disabled channel gets 0 whatever its stored level, and that level is kept for when the
        // channel is enabled again.
        MasterAudio.PlaylistMasterVolume = IsMusicEnabled() ? VOLUMES[Level(GAME_MUSICVOLUME_KEY)] : 0f;
        MasterAudio.MasterVolumeLevel = IsSFXEnabled() ? VOLUMES[Level(GAME_SFXVOLUME_KEY)] : 0f;
    }

    string SoundName(string sound, bool appendGroundType)
    {
        // For example, "footstep" with ground "grass" becomes "footstep_grass"; an empty ground
        // type leaves the name unchanged.
        return appendGroundType && !string.IsNullOrEmpty(m_GroundType) ? sound + "_" + m_GroundType : sound;
    }

    public void PlaySoundAndForget(string sound, bool appendGroundType = false)
    {
        MasterAudio.PlaySoundAndForget(SoundName(sound, appendGroundType));
    }

    /// <summary>
    /// Plays a sound, fading in over fadeInTime when positive, that can be stopped later through the
    /// result (null when nothing played).
    /// </summary>
    public PlaySoundResult PlaySound(string sound, float fadeInTime = 0f, bool appendGroundType = false)
    {
        if (fadeInTime <= 0f)
        {
            return MasterAudio.PlaySound(SoundName(sound, appendGroundType));
        }
        // Starts the sound at volume 0 so the fade rises from silence to full.
        PlaySoundResult result = MasterAudio.PlaySound(SoundName(sound, appendGroundType), 0f);
        if (result != null && result.ActingVariation != null)
        {
            result.ActingVariation.FadeToVolume(1f, fadeInTime);
        }
        return result;
    }

    public void StopSound(PlaySoundResult result, float fadeOutTime)
    {
        if (result != null && result.ActingVariation != null)
        {
            result.ActingVariation.FadeOutNow(fadeOutTime);
        }
    }

    public void StopSound(string sound, float fadeOutTime)
    {
        // Fades out every playing instance of the named sound; no ground suffix is added here.
        MasterAudio.FadeOutAllOfSound(sound, fadeOutTime);
    }

    public void PlayButtonSound(ButtonType type)
    {
        // Enum names are lowercased, so SELECT_HERO plays "ui_button_select_hero".
        PlaySoundAndForget("ui_button_" + type.ToString().ToLower());
    }

    public void PlayStatusEffectIn(EffectType type)
    {
        PlaySoundAndForget("sfx_status_" + type.ToString().ToLower() + "_in");
    }

    public void PlayStatusEffectOut(EffectType type)
    {
        PlaySoundAndForget("sfx_status_" + type.ToString().ToLower() + "_out");
    }

    public void PlayStatusEffectFail(EffectType type)
    {
        PlaySoundAndForget("sfx_status_" + type.ToString().ToLower() + "_fail");
    }

    /// <summary>
    /// Switches to the state's playlist, or to its variant ("bossfight", "story"...) when one is given.
    /// </summary>
    public void SetGameState(GameState state, string variant = "")
    {
        string playlist = state.ToString().ToLower();
        // For example, BATTLE with "bossfight" switches to the playlist "battle_bossfight".
        MasterAudio.ChangePlaylistByName(string.IsNullOrEmpty(variant) ? playlist : playlist + "_" + variant);
    }

    public void PauseSFX()
    {
        MasterAudio.PauseMixer();
    }

    public void UnPauseSFX()
    {
        MasterAudio.UnpauseMixer();
    }

    public void SetMusicVolume(int index)
    {
        // Stored without clamping; Level clamps the index when it is read.
        PlayerPrefs.SetInt(GAME_MUSICVOLUME_KEY, index);
        ApplyVolumes();
    }

    public void SetSFXVolume(int index)
    {
        PlayerPrefs.SetInt(GAME_SFXVOLUME_KEY, index);
        ApplyVolumes();
    }

    /// <summary>
    /// The music level as shown on the options button, e.g. "75%".
    /// </summary>
    public string CurrentMusicLevel()
    {
        // Index 3 gives 0.75 × 100, shown as "75%".
        return Mathf.RoundToInt(VOLUMES[Level(GAME_MUSICVOLUME_KEY)] * 100f) + "%";
    }

    public string CurrentSFXLevel()
    {
        return Mathf.RoundToInt(VOLUMES[Level(GAME_SFXVOLUME_KEY)] * 100f) + "%";
    }

    public bool IsMusicEnabled()
    {
        return Enabled(GAME_MUSICENABLED_KEY);
    }

    public bool IsSFXEnabled()
    {
        return Enabled(GAME_SFXENABLED_KEY);
    }

    public void SetMusicEnabled(bool enabled)
    {
        PlayerPrefs.SetInt(GAME_MUSICENABLED_KEY, enabled ? 1 : 0);
        ApplyVolumes();
    }

    public void SetSFXEnabled(bool enabled)
    {
        PlayerPrefs.SetInt(GAME_SFXENABLED_KEY, enabled ? 1 : 0);
        ApplyVolumes();
    }
}
