// Stand-in for DarkTonic Master Audio: plays no sound; keeps which sounds are playing, at what volume, and answers for them.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation
    {
        public readonly string SoundGroupName;
        public float Volume { get; private set; }
        public SoundGroupVariation(string soundGroupName, float volume) { SoundGroupName = soundGroupName; Volume = volume; }
        public bool IsPlaying { get { return MasterAudio.playing.Contains(this); } }
        public void Stop() { MasterAudio.playing.Remove(this); }
        public void FadeOutNow(float fadeTime) { Stop(); }
        public void FadeToVolume(float newVolume, float fadeTime) { Volume = newVolume; }
    }

    public class PlaySoundResult
    {
        public bool SoundPlayed;
        public SoundGroupVariation ActingVariation;
    }

    // A sound stays playing until it is stopped or faded out: no clip is loaded, so none has a length to run out.
    public class MasterAudio : MonoBehaviour
    {
        internal static readonly List<SoundGroupVariation> playing = new List<SoundGroupVariation>();
        public static float MasterVolumeLevel { get; set; } = 1f;
        public static float PlaylistMasterVolume { get; set; } = 1f;
        public static bool IsMixerPaused { get; private set; }
        public static string CurrentPlaylistName { get; private set; }

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f)
        {
            if (string.IsNullOrEmpty(sType)) return null;
            SoundGroupVariation v = new SoundGroupVariation(sType, volumePercentage);
            playing.Add(v);
            return new PlaySoundResult { SoundPlayed = true, ActingVariation = v };
        }

        public static bool PlaySoundAndForget(string sType) { return PlaySound(sType) != null; }
        public static void FadeOutAllOfSound(string sType, float fadeTime) { playing.RemoveAll(v => v.SoundGroupName == sType); }
        public static void PauseMixer() { IsMixerPaused = true; }
        public static void UnpauseMixer() { IsMixerPaused = false; }
        public static void ChangePlaylistByName(string playlistName) { CurrentPlaylistName = playlistName; }
    }
}
