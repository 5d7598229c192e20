/*
 * Wraps an XACT audio engine with one sound bank and wave banks for music and effects. It plays
 * one music cue and one voice cue at a time, plus any number of overlapping effect cues. The
 * constructor must create the engine before the banks that depend on it. PlaySfx adds each new cue
 * to sfx, and Update must be called regularly to dispose and drop cues that have finished.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TEA
{
    public class Sound
    {
        public AudioEngine audio_engine;
        public WaveBank bgmusic;
        public WaveBank soundfx;
        public WaveBank voices;
        public SoundBank sound_bank;
        public Cue bgm = null;
        public Cue voice = null;
        /// <summary>
        /// Effect cues still held by this class; Update disposes each one once it stops playing.
        /// </summary>
        public List<Cue> sfx;
        public Sound()
        {
            audio_engine = new AudioEngine("Content\\Audio\\Music_Archive.xgs");
            sound_bank = new SoundBank(audio_engine, "Content\\Audio\\Sound.xsb");
            bgmusic = new WaveBank(audio_engine, "Content\\Audio\\BGM.xwb");
            soundfx = new WaveBank(audio_engine, "Content\\Audio\\SFX.xwb");

            sfx = new List<Cue>();
        }
        public void Update(GameTime gametime)
        {
            for (int y = 0; y < sfx.Count; y++)
            {
                if (sfx[y].IsPlaying == false)
                {
                    sfx[y].Dispose();
                    sfx.Remove(sfx[y]);
                    // Stepping back after Remove keeps the next cue from being skipped. With [a,
                    // b, c] and b finished at y = 1, c shifts to index 1 and is checked next.
                    y--;
                }
            }
        }
        public void Load(string first_song)
        {
        }
        public void PlayMusic(string song_name)
        {
            // Stops any current song first, so only one bgm cue plays.
            StopMusic();
            bgm = sound_bank.GetCue(song_name);
            bgm.Play();
        }
        public void StopMusic()
        {
            // When no song is playing, bgm is null and Stop throws; the empty catch makes the call
            // a no-op in that case.
            try
            {
                bgm.Stop(AudioStopOptions.Immediate);
                bgm = null;
                audio_engine.Update();
            }
            catch
            {
            }
        }
        public void PauseMusic()
        {
            // Requires a song started by PlayMusic, since bgm is null otherwise.
            bgm.Pause();
        }
        public void PlaySfx(string song_name)
        {
            sfx.Add(sound_bank.GetCue(song_name));
            sfx[sfx.Count - 1].Play();
        }
        public void StopSfx()
        {
        }
        /// <summary>
        /// Uses the same single-cue handling as music, but with the voice field.
        /// </summary>
        public void PlayVoice(string song_name)
        {
            StopVoice();
            voice = sound_bank.GetCue(song_name);
            voice.Play();
        }
        public void StopVoice()
        {
            try
            {
                voice.Stop(AudioStopOptions.Immediate);
                voice = null;
                audio_engine.Update();
            }
            catch
            {
            }
        }
    }
}
