/*
 * Keeps the round score, a separate high score for portrait and landscape, and the token count,
 * persisting them in PlayerPrefs. Awake loads saved values and registers OnLaunch with the ship
 * launch event. Restart zeroes the score and recolours the labels for the current skin, and
 * AddPoints raises the current orientation's high score as soon as the score passes it. High
 * scores and tokens are written only by SaveValues, which OverrideHighscore also calls.
 */
using SA.IOSNative.GameKit;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Scorekeeper : MonoBehaviour {
    #region Player prefs keys
    private const string tokensKey = "t";
    private const string hsPortraitKey = "hsp";
    private const string hsLandscapeKey = "hsl";
    #endregion

    private int tokens, score, lastRoundHighScore;
    /// <summary>
    /// Holds both Orientation keys after Awake, so HighScore and SaveValues can index it without
    /// checks.
    /// </summary>
    private Dictionary<Orientation, int> highScores;

    public Text scoreText, highScoreText, scoreLabel, highScoreLabel;

    public int TokenScoreMilestone { get { return tokenScoreMilestone; } }

    public int Tokens { get { return tokens; } set { tokens = value; } }
    public int LastRoundHighScore { get { return lastRoundHighScore; } }
    public int Score { get { return this.score; } }
    public int HighScore { get { return this.highScores[OrientationManager.Instance.Orientation]; } }

    public static int mineralPoints = 50;

    [Header("Debugging")]
    [SerializeField]
    private bool isDebugging;

    #region Unlockables
    [System.Serializable]
    public class Achievement {
        public string name;
        public int nShips;
    }
    public Achievement[] achievements;
    #endregion
    
    [SerializeField]
    private int tokenScoreMilestone = 100;

    // Use this for initialization
    protected void Awake () {
		this.highScores = new Dictionary<Orientation, int>();
        this.highScores.Add(Orientation.Portrait, PlayerPrefs.HasKey(hsPortraitKey) ? PlayerPrefs.GetInt(hsPortraitKey) : 0);
        this.highScores.Add(Orientation.Landscape, PlayerPrefs.HasKey(hsLandscapeKey) ? PlayerPrefs.GetInt(hsLandscapeKey) : 0);

        // Default values
        if (PlayerPrefs.HasKey(tokensKey)) {
            // Without a saved value, tokens stays at the int default of 0.
            this.tokens = PlayerPrefs.GetInt(tokensKey);
        }
        AbstractShip.AddLaunchHandler(OnLaunch);
    }

    public void SaveValues() {
        if (isDebugging) {
            Debug.Log("Save");
        }
        PlayerPrefs.SetInt(tokensKey, this.tokens);
        PlayerPrefs.SetInt(hsPortraitKey, this.highScores[Orientation.Portrait]);
        PlayerPrefs.SetInt(hsLandscapeKey, this.highScores[Orientation.Landscape]);
        PlayerPrefs.Save();
    }

    public void Restart() {
        this.score = 0;
        // Captured before play so the round's result can later be compared with the record it
        // started against.
        this.lastRoundHighScore = this.HighScore;
        this.scoreText.text = this.score.ToString();
        this.highScoreText.text = this.HighScore.ToString();

        scoreLabel.color = SkinManager.Instance.CurrentSkin.mineralColour;
        scoreText.color = SkinManager.Instance.CurrentSkin.mineralColour;
        highScoreLabel.color = SkinManager.Instance.CurrentSkin.mineralColour;
        highScoreText.color = SkinManager.Instance.CurrentSkin.mineralColour;
    }

    public void AddPoints(int points) {
        if (Game.instance.GameState != GameState.InGame) {
            return;
        }
        this.score += points;
        this.scoreText.text = this.score.ToString();

        // Runs only while InGame; the high score follows the score upward live, e.g. a score of
        // 120 against a record of 100 sets the record to 120.
        if (this.score > this.HighScore) {
            this.highScores[OrientationManager.Instance.Orientation] = this.score;
            this.highScoreText.text = this.HighScore.ToString();
        }
    }

    public void OverrideHighscore(int newHighscore) {
        this.highScores[OrientationManager.Instance.Orientation] = newHighscore;
        SaveValues();
    }

    public void OnLaunch(int ship) {
        if (Game.instance.GameState != GameState.InGame) {
            return;
        }
        for (int i = 0; i < this.achievements.Length; i++) {
            // An achievement with nShips 5 unlocks when launch index 4 is reported.
            if (ship == this.achievements[i].nShips - 1) {
                Debug.Log("Achievement: " + this.achievements[i].name);
                UM_GameServiceManager.Instance.UnlockAchievement(this.achievements[i].name);
            }
        }
    }
}
