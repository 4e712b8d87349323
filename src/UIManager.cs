/*
 * Singleton that exposes UI screens and objects set in the Inspector through read-only properties.
 * It also adjusts the CanvasScaler's match setting to the camera aspect. Start subscribes to
 * orientation changes and applies the current orientation once.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIManager : Singleton<UIManager>
{
    [SerializeField]
    GameObject scoreUI = null;
    public GameObject ScoreUI { get { return scoreUI; } }

    [SerializeField]
    GameObject joystickUI = null;
    public GameObject JoystickUI { get { return joystickUI; } }

    [Space]
    [SerializeField]
    MainMenuScreen mainMenuScreen = null;
    public MainMenuScreen MainMenuScreen { get { return mainMenuScreen; } }

    [SerializeField]
    SkinStoreScreen skinStoreScreen = null;
    public SkinStoreScreen SkinStoreScreen { get { return skinStoreScreen; } }

    [SerializeField]
    CreditsScreen creditsScreen = null;
    public CreditsScreen CreditsScreen { get { return creditsScreen; } }

    [SerializeField]
    GameOverScreen gameOverScreen = null;
    public GameOverScreen GameOverScreen { get { return gameOverScreen; } }

    [Space]
    [SerializeField]
    Scorekeeper scorekeeper = null;
    public Scorekeeper Scorekeeper { get { return scorekeeper; } }

    private CanvasScaler _canvasScaler;

    protected void Start()
    {
        _canvasScaler = GetComponent<CanvasScaler>();
        
        OrientationManager.OnOrientationChanged += UpdateAspect;
        // Applied once now, so the scaler fits before any orientation change arrives.
        UpdateAspect(OrientationManager.Instance.Orientation);

        // Replaces the serialized scoreUI with the scorekeeper's first child.
        scoreUI = scorekeeper.transform.GetChild(0).gameObject;
    }

    void UpdateAspect(Orientation newOrientation)
    {
        // E.g. 1080x1920 gives 0.5625; a wider camera, such as 1.78, weights matching 0.75 toward
        // height, otherwise 0 matches width.
        float referenceAspect = _canvasScaler.referenceResolution.x / _canvasScaler.referenceResolution.y;
        float currentAspect = Camera.main.aspect;
        if (currentAspect > referenceAspect)
        {
            _canvasScaler.matchWidthOrHeight = 0.75f;
        }
        else
        {
            _canvasScaler.matchWidthOrHeight = 0f;
        }
    }
}
