/*
 * Keeps a scaled game clock: each frame adds Unity's delta time times the multiplier, drives an
 * Animator's Time and Wave parameters, and announces wave changes to registered handlers. Init
 * runs from Awake and on each restart. It zeroes the clock, records the Unity start time and
 * replaces the handler chain, so handlers must be added after it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MobiusTime : Singleton<MobiusTime>
{
    float _StartTime;

    float _Time;
    float _FixedTime;

    float _DeltaTime;
    float _FixedDeltaTime;

    int _Wave;

    float _WaveDuration = 20;
    float _ColourPeriod = 97;

    Animator _Animator;

    public delegate void NewWaveHandler( int wave );

    public NewWaveHandler _NewWave;

    [Header( "Debugging" )]
    [SerializeField]
    private bool isDebugging;
    public float _Multiplier = 1f;

    public static float multiplier
    {
        get
        {
            return Instance._Multiplier;
        }
        set
        {
            Instance._Multiplier = value;
        }
    }

    public static float startTime
    {
        get
        {
            return Instance._StartTime;
        }
    }

    public static float time
    {
        get
        {
            return Instance._Time;
        }
    }

    public static float fixedTime
    {
        get
        {
            return Instance._FixedTime;
        }
    }

    public static float deltaTime
    {
        get
        {
            return Instance._DeltaTime;
        }
    }

    public static float fixedDeltaTime
    {
        get
        {
            return Instance._FixedDeltaTime;
        }
    }

    public static int wave
    {
        get
        {
            return Instance._Wave;
        }
    }

    public static float waveDuration
    {
        get
        {
            return Instance._WaveDuration;
        }
    }

    public static float colourPeriod { get { return Instance._ColourPeriod; } }

    public static Animator animator
    {
        get
        {
            return Instance._Animator;
        }
    }

    public void Awake()
    {
        if ( isDebugging )
            Debug.Log( "[MobiusTime.Awake]" );
        Init();
    }

    public void OnSceneLoaded( Scene scene, LoadSceneMode mode )
    {
        if ( isDebugging )
            Debug.Log( "[MobiusTime.OnSceneLoaded]" );
        Init();
    }

    public void Init()
    {
        _StartTime = Time.time;

        _Time = 0f;
        _FixedTime = 0f;

        _Wave = 0;

        _NewWave = OnNewWave;

        _Animator = GetComponent<Animator>();
        _Animator.Rebind();
        _Animator.SetFloat( "Time", _Time );
    }

    public void Update()
    {
        if ( Input.GetKey( KeyCode.Z ) )
            multiplier -= 0.01f;
        if ( Input.GetKey( KeyCode.X ) )
            multiplier += 0.01f;

        _DeltaTime = Time.deltaTime * multiplier;
        _Time += _DeltaTime;
        _Animator.SetFloat( "Time", _Time );

        // Wave is the count of whole wave durations elapsed: 41 seconds at 20 per wave gives wave
        // 2. A change either way, including backward time, fires the handlers.
        int wave = Mathf.FloorToInt( _Time / waveDuration );
        if ( _Wave != wave )
        {
            _Wave = wave;
            _NewWave( wave );
            _Animator.SetInteger( "Wave", _Wave );
        }
    }

    public void FixedUpdate()
    {
        _FixedDeltaTime = Time.fixedDeltaTime * multiplier;
        // Fixed time accumulates separately, scaled the same way.
        _FixedTime += _FixedDeltaTime;
    }

    public static float Normalise( float time )
    {
        // Folds time into the range from -waveDuration to just under waveDuration: with 20, 25
        // gives 45 % 40 - 20 = -15, and 5 stays 5. For negative input the remainder keeps its
        // sign, so -25 gives -25, below that range.
        return ( time + waveDuration ) % ( 2 * waveDuration ) - waveDuration;
    }

    public static void AddNewWaveHandler( NewWaveHandler handler )
    {
        Instance._NewWave += handler;
    }

    public void OnNewWave( int wave )
    {
    }
}
