/*
 * Boots the game and takes the AudioControl singleton through one long scenario. The menu theme
 * starts quiet and reaches full volume within 130 frames. Ten random battle-music picks never
 * match the pick before them. A one-shot chest sound's object is removed after it ends, pending
 * effects can be cleared, and the master and SFX sliders are converted into mixer decibels.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AudioControlTests : GameTest
{
    [Fact]
    public void MusicFadesInBattleMusicNeverRepeatsAndSoundEffectsPlayAndEnd()
    {
        Boot();
        AudioControl audio = AudioControl.instance;
        AudioSource music = audio.transform.Find("BackgroundMusic").GetComponent<AudioSource>();

        audio.SetBackgroundMusic(AudioControl.menuTheme);
        Assert.Equal(AudioControl.menuTheme, audio.GetBackgroundMusicName());
        Assert.True(music.isPlaying);
        Assert.True(music.volume < 0.1f);
        EngineLoop.RunFrames(130);
        Assert.Equal(1f, music.volume);

        List<string> played = new List<string>();
        for (int i = 0; i < 10; i++)
        {
            audio.LoadRandomBattleMusic();
            played.Add(AudioControl.curBattleMusicName);
            Assert.True(i == 0 || played[i] != played[i - 1]);
        }
        audio.PlayCurrentBattleMusic();
        Assert.Equal(played[9], audio.GetBackgroundMusicName());
        audio.SetBackgroundMusic(null);
        Assert.False(music.isPlaying);

        Transform effects = audio.transform.Find("SoundEffects");
        audio.PlaySoundEffect(AudioControl.SoundEffectType.ChestOpen, Vector3.zero, false, 1f, false);
        // The first child of SoundEffects stays for the whole test, so the new effect is child 1,
        // and a count of 1 later means the played effect's object is gone.
        AudioSource effect = effects.GetChild(1).GetComponent<AudioSource>();
        Assert.Equal("ChestOpen", effect.clip.name);
        Assert.True(effect.isPlaying);
        EngineLoop.RunFrames(70);
        Assert.Equal(1, effects.childCount);

        // The extra true argument queues an effect that ClearSoundEffects must drop, so one frame
        // later only the permanent child is left.
        audio.PlaySoundEffect(AudioControl.SoundEffectType.KeyGain, Vector3.zero, false, 1f, false, true);
        audio.ClearSoundEffects();
        EngineLoop.Frame();
        Assert.Equal(1, effects.childCount);

        audio.SetMasterVolume(0.5f);
        audio.SetSFXVolume(0f);
        float master, sfx;
        audio.audioMixer.GetFloat("MasterVolume", out master);
        audio.audioMixer.GetFloat("SFXVolume", out sfx);
        // The expected levels follow 20·log10 of the slider, so 0.5 gives about −6.0206 dB and 0
        // is expected at the −80 dB floor.
        Assert.Equal(-6.0206f, master, 3);
        Assert.Equal(-80f, sfx, 3);
    }
}
