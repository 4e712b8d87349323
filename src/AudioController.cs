/*
 * Plays looping music through two AudioSources that swap roles, cross-fading from the current one
 * to the other, and handles global and per-mixer-group muting. Awake claims the singleton and
 * reads each mixer's default volume. Start applies saved mute preferences, then after a frame
 * follows skin changes, which reload the menu and in-game clips and fade to whichever suits the
 * game state. PlayInGameTrack also starts a coroutine that rewinds the in-game track by one wave
 * each time game time passes a set number of waves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

public class AudioController : MonoBehaviour
{
    public const string KEY_MUTED = "audio-isMuted";
    public const string KEY_SFX_ENABLED = "audio-sfxEnabled";
    public const string KEY_MUSIC_ENABLED = "audio-musicEnabled";

    private static AudioController _instance;

    public static AudioController Instance => _instance;

    [Serializable]
    public enum MixerType
    {
        Sfx = 0,
        Music = 1
    }

    [Serializable]
    public class AudioMixerConfig
    {
        public MixerType type;
        public AudioMixerGroup group;
        public string volumeVarName = "volume";

        [HideInInspector]
        public float defaultVolume;
        [HideInInspector]
        public bool isMuted;
    }

    private AudioClip menu;
    private AudioClip inGame;

    [Header( "References" )]
    [SerializeField]
    private AudioSource audioSourceA;
    [SerializeField]
    private AudioSource audioSourceB;
    [SerializeField]
    private AnimationCurve fadeInCurve;
    [SerializeField]
    private AnimationCurve fadeOutCurve;
    private bool isMuted;
    private bool isFading;
    private Coroutine fadeCR;
    private Coroutine waveCR;

    private bool usingA = true;

    /// <summary>
    /// usingA decides which source is current; only the end of a completed fade flips it.
    /// </summary>
    private AudioSource CurrentSource => usingA ? audioSourceA : audioSourceB;

    private AudioSource FadeSource => usingA ? audioSourceB : audioSourceA;

    [Header( "Mixers" )]
    [SerializeField]
    private AudioMixerConfig[] mixerConfigs = new AudioMixerConfig[Enum.GetNames( typeof( MixerType ) ).Length];

    [Header( "Settings" )]
    [SerializeField]
    private float trackSwapTime = 1f;
    [SerializeField]
    private int wavesSupported = 9;

    public bool IsMuted { get { return isMuted; } }

    protected void Awake()
    {
        if ( _instance == null )
            _instance = this;
        else if ( _instance != this )
        {
            DestroyImmediate( gameObject );
            return;
        }

        audioSourceA.loop = true;
        audioSourceA.volume = 1f;

        audioSourceB.loop = true;
        audioSourceB.volume = 0f;

        for ( int i = 0; i < mixerConfigs.Length; i++ )
        {
            // The default volume captured here is what UnmuteAudioGroup restores.
            mixerConfigs[i].group.audioMixer.GetFloat(
                mixerConfigs[i].volumeVarName,
                out mixerConfigs[i].defaultVolume );
        }
    }

    protected IEnumerator Start()
    {
        // isMuted is only set by MuteAudio, so this branch runs only if that was called before
        // Start.
        if ( isMuted )
        {
            MuteAudio();
        }
        else
        {
            if ( PlayerPrefs.GetInt( KEY_SFX_ENABLED, 1 ) == 0 )
                MuteAudioGroup( MixerType.Sfx, false );

            if ( PlayerPrefs.GetInt( KEY_MUSIC_ENABLED, 1 ) == 0 )
                MuteAudioGroup( MixerType.Music, false );
        }

        yield return new WaitForEndOfFrame();
        
        SkinManager.OnSkinChanged += OnSkinChanged;
        OnSkinChanged( Singleton<SkinManager>.Instance.CurrentSkin );
    }

    protected void Update()
    {
        // Both sources follow the game time multiplier, so the incoming one keeps in step while fading.
        CurrentSource.pitch = MobiusTime.multiplier;
        FadeSource.pitch = MobiusTime.multiplier;
    }

    protected void OnDestroy()
    {
        SkinManager.OnSkinChanged -= OnSkinChanged;
    }

    void OnSkinChanged( Skin newSkin )
    {
        // The game state picks the clip; a skin missing a key logs an error and leaves the
        // previous clip in place.
        bool inMenu = ( Game.instance.GameState == GameState.Menus );
        // Load audio
        if ( newSkin.audioDict.ContainsKey( SoundType.MenuMusic ) )
            menu = newSkin.audioDict[SoundType.MenuMusic];
        else
            Debug.LogError( string.Format( "The {0} skin is missing the menu music.", newSkin.name ) );

        if ( newSkin.audioDict.ContainsKey( SoundType.InGameMusic ) )
            inGame = newSkin.audioDict[SoundType.InGameMusic];
        else
            Debug.LogError( string.Format( "The {0} skin is missing the in game music.", newSkin.name ) );

        FadeTo( inMenu ? menu : inGame );
    }

    #region Track Control
    public void PlayMenuTrack( bool keepPlayTime = true )
    {
        FadeTo( menu, keepPlayTime );
        if ( waveCR != null )
        {
            StopCoroutine( waveCR );
            waveCR = null;
        }
    }

    public void PlayInGameTrack( bool keepPlayTime = true )
    {
        FadeTo( inGame, keepPlayTime );
        if ( waveCR != null )
        {
            StopCoroutine( waveCR );
            waveCR = null;
        }
        // Any earlier wave tracker is stopped first so only one coroutine adjusts the track.
        waveCR = StartCoroutine( CR_TrackWaves() );
    }
    #endregion

    #region Coroutines

    void FadeTo( AudioClip clip, bool keepPlayTime = true )
    {
        if ( fadeCR != null )
            StopCoroutine( fadeCR );
        fadeCR = StartCoroutine( CR_FadeMusic( clip, keepPlayTime ) );
    }

    IEnumerator CR_FadeMusic( AudioClip targetClip, bool keepPlayTime )
    {
        isFading = true;

        FadeSource.clip = targetClip;
        if ( keepPlayTime )
            FadeSource.time = CurrentSource.time % FadeSource.clip.length;
        else
            FadeSource.time = 0f;
        FadeSource.Play();

        float speed = 1f / trackSwapTime;

        // The fade uses Time.deltaTime, not MobiusTime, so it lasts trackSwapTime real seconds
        // whatever the multiplier, with each volume shaped by its curve.
        for ( float t = 0f; t < 1f; t += ( Time.deltaTime * speed ) )
        {
            CurrentSource.volume = fadeOutCurve.Evaluate( t );
            FadeSource.volume = fadeInCurve.Evaluate( t );
            yield return null;
        }

        // The loop can end with t short of 1, so the final volumes are set exactly before the old
        // source stops and the roles swap.
        CurrentSource.volume = 0f;
        FadeSource.volume = 1f;

        CurrentSource.Stop();
        usingA = !usingA;
        isFading = false;
    }

    IEnumerator CR_TrackWaves()
    {
        // PlayInGameTrack starts the fade first, so here FadeSource is the incoming in-game
        // source; its position is moved to the current game time.
        FadeSource.time = MobiusTime.time;
        yield return new WaitWhile( () => isFading );

        float fWavesSupported = wavesSupported;

        float xMin = 0f;
        float xMax = CurrentSource.clip.length;

        while ( true )
        {
            // Once game time passes wavesSupported waves, the track is rewound one wave and the
            // threshold moves up by one; with 9 waves of 20 seconds this first happens at 180
            // seconds, next at 200.
            if ( MobiusTime.time >= fWavesSupported * MobiusTime.waveDuration )
            {
                float newTime = CurrentSource.time - MobiusTime.waveDuration;

                // The double modulo wraps negative times into the clip: a 150 second clip at 10
                // seconds gives -10, then ((-10 % 150) + 150) % 150 = 140.
                CurrentSource.time = ( ( ( ( newTime - xMin ) % ( xMax - xMin ) ) + ( xMax - xMin ) ) % ( xMax - xMin ) ) + xMin;

                fWavesSupported++;
            }

            yield return null;
        }
    }
    #endregion
    #region Mute

    public void MuteAudio()
    {
        // Silences everything through the global AudioListener, apart from the mixer groups.
        AudioListener.volume = 0f;
        isMuted = true;
    }

    public void UnmuteAudio()
    {
        AudioListener.volume = 1f;
        isMuted = false;
    }

    public bool IsAudioGroupMuted( MixerType group )
    {
        AudioMixerConfig mixerConfig = mixerConfigs.Where( x => x.type == group ).FirstOrDefault();

        if ( mixerConfig == null )
        {
            Debug.LogWarning( "[AudioController]::Couldn't find AudioMixerType for group: " + group.ToString() );
            return false;
        }

        return mixerConfig.isMuted;
    }

    public void MuteAudioGroup( MixerType group, bool savePlayerPrefs = true )
    {
        AudioMixerConfig mixerConfig = mixerConfigs.Where( x => x.type == group ).FirstOrDefault();

        if ( mixerConfig == null )
        {
            Debug.LogWarning( "[AudioController]::Couldn't find AudioMixerType for group: " + group.ToString() );
            return;
        }

        // -80 dB is the mixer's floor, so the group goes silent; the preference flag is updated
        // either way, and savePlayerPrefs only decides whether it is written to disk now.
        mixerConfig.group.audioMixer.SetFloat( mixerConfig.volumeVarName, -80f );
        mixerConfig.isMuted = true;

        switch ( mixerConfig.type )
        {
            case MixerType.Sfx:
                PlayerPrefs.SetInt( KEY_SFX_ENABLED, 0 );
                break;
            case MixerType.Music:
                PlayerPrefs.SetInt( KEY_MUSIC_ENABLED, 0 );
                break;
        }

        if ( savePlayerPrefs )
            PlayerPrefs.Save();
    }

    public void UnmuteAudioGroup( MixerType group, bool savePlayerPrefs = true )
    {
        AudioMixerConfig mixerConfig = mixerConfigs.Where( x => x.type == group ).FirstOrDefault();

        if ( mixerConfig == null )
        {
            Debug.LogWarning( "[AudioController]::Couldn't find AudioMixerType for group: " + group.ToString() );
            return;
        }

        // Restores the volume read from the mixer in Awake rather than a fixed level.
        mixerConfig.group.audioMixer.SetFloat( mixerConfig.volumeVarName, mixerConfig.defaultVolume );
        mixerConfig.isMuted = false;

        switch ( mixerConfig.type )
        {
            case MixerType.Sfx:
                PlayerPrefs.SetInt( KEY_SFX_ENABLED, 1 );
                break;
            case MixerType.Music:
                PlayerPrefs.SetInt( KEY_MUSIC_ENABLED, 1 );
                break;
        }

        if ( savePlayerPrefs )
            PlayerPrefs.Save();
    }
    #endregion
}
