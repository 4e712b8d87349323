/*
 * Holds the game's state machine and references to the spawners, scorekeeper and skin manager,
 * which the single surviving instance finds in Awake. Restart clears the pool and reinitialises
 * MobiusTime, then for a real game restarts ships, minerals, score and the in-game music;
 * asteroids restart in menus too. GameOver enters PostGame and starts a pause, after which Update
 * returns to Menus and shows the game over screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public enum GameState
{
    Menus,
    PreGame,
    InGame,
    PostGame
}

public class Game : MonoBehaviour
{
    private static Game _instance;
    public bool flipped = false;
    private GameState _gameState;
    public float gameOverPause = 2f;
    private float gameOverTimer;
    private Scorekeeper _scorekeeper;
    private CreateShips _shipSpawner;
    private CreateAsteroids _asteroidSpawner;
    private CreateMinerals _mineralSpawner;
    private SkinManager _skinManager;
    private GameOverHandler _GameOverEvent;

    public delegate void GameOverHandler();

    [Header( "Debugging" )]
    [SerializeField]
    private bool isDebugging;

    public static Game instance => _instance;

    public GameState GameState => _gameState;

    public Scorekeeper scorekeeper =>
        _scorekeeper == null ? _scorekeeper = Singleton<UIManager>.Instance.Scorekeeper : _scorekeeper;

    public CreateShips shipSpawner => _shipSpawner;

    public CreateAsteroids asteroidSpawner => _asteroidSpawner;

    public CreateMinerals mineralSpawner => _mineralSpawner;

    public SkinManager skin => _skinManager;

    protected void Awake()
    {
        if ( isDebugging )
            Debug.Log( "[Game] Awake" );
        if ( _instance == null )
            _instance = this;
        else if ( _instance != this )
        {
            Destroy( gameObject );
            return;
        }

        // Starts in Menus; Restart is what moves to InGame.
        _gameState = GameState.Menus;

        // quick way of warming up instance - all references will be then initialised early
        Pool pool = Singleton<Pool>.Instance;

        // local components
        _scorekeeper = FindObjectOfType<Scorekeeper>();
        _shipSpawner = FindObjectOfType<CreateShips>();
        _asteroidSpawner = FindObjectOfType<CreateAsteroids>();
        _mineralSpawner = FindObjectOfType<CreateMinerals>();
        _skinManager = FindObjectOfType<SkinManager>();

        OrientationManager.OnOrientationChanged += OnOrientationChanged;
    }

    protected void Start()
    {
    }

    protected void Update()
    {
        if ( gameOverTimer > 0f )
            gameOverTimer -= Time.deltaTime;

        if ( _gameState == GameState.PostGame && gameOverTimer <= 0f )
        {
            _gameState = GameState.Menus;
            Singleton<UIManager>.Instance.GameOverScreen.Show();
            _scorekeeper.SaveValues();
        }
    }

    protected void OnDestroy()
    {
        OrientationManager.OnOrientationChanged -= OnOrientationChanged;
    }

    void OnOrientationChanged( Orientation newOrientation )
    {
        // An orientation change restarts in place: from the menus it stays a menu restart,
        // otherwise a new game begins.
        Restart( _gameState == GameState.Menus );
    }

    public void Restart( bool isMenu = false )
    {
        // flipped alternates on every restart, menu ones included.
        flipped = !flipped;

        Pool.Instance.CleanUp();
        // MobiusTime.Init resets wave count etc. so should be called before
        // any restart methods which rely on the wave count
        Singleton<MobiusTime>.Instance.Init();

        if ( !isMenu )
        {
            _gameState = GameState.InGame;
            OrientationManager.Instance.LockScreenRotation( true );

            shipSpawner.Restart();
            mineralSpawner.Restart();
            scorekeeper.Restart();
            // Keeps the handlers added through AddGameOverHandler, such as FPSLogger's from its Start.
            _GameOverEvent -= OnGameOver;
            // Removing before adding keeps OnGameOver subscribed exactly once however many games
            // are started.
            _GameOverEvent += OnGameOver;

            AudioController.Instance.PlayInGameTrack( false );
        }
        asteroidSpawner.Restart();
    }

    public void AddGameOverHandler( GameOverHandler handler )
    {
        _GameOverEvent += handler;
    }

    public void GameOver()
    {
        // gameOverPause seconds must pass before Update leaves PostGame; the handlers run now.
        gameOverTimer = gameOverPause;

        _gameState = GameState.PostGame;
        _GameOverEvent();

        Joystick.theJoystick.Show( false );

        string eventName = "gameover";
        var eventData = new Dictionary<string, object>();
        // The analytics event records the wave reached and the final score.
        eventData.Add( "wave", MobiusTime.wave );
        eventData.Add( "score", scorekeeper.Score );
        Analytics.CustomEvent( eventName, eventData );
    }

    public void OnGameOver()
    {
    }
}
