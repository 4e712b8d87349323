/*
 * Runs the end-of-round results screen. Show credits the earned tokens and saves them, then fades
 * the panel in. CR_GameOver then reveals the high score, the score and the tokens in turn, with
 * count-ups that a tap can skip. Afterwards, if the device has a network, it either submits the
 * score or asks the game service for a login once; OnPlayerConnected submits the score if that
 * login succeeds. The buttons stop the animation before fading out and handing control on, and
 * OnDisable removes every game-service handler this class adds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using uNote.Attributes;

public class GameOverScreen : MonoBehaviour 
{
    [Header("Elements")]
	[SerializeField] Text orientationText;

	[SerializeField] GameObject highScoreContainer;
	[SerializeField] Text highScoreValue;
	[SerializeField] GameObject newHighScore;

	[SerializeField] GameObject scoreContainer;
    [SerializeField] Text scoreValue;
	
    [SerializeField] GameObject tokensContainer;
    [SerializeField] Text tokenValue;
    [SerializeField] Text newTokens;

    [SerializeField] GameObject loadingElement;

    [Header("Settings")]
    [SerializeField] Vector3 tokenGrowScale;
    [SerializeField] Vector3 tokenShrinkScale;

    [Header("Orientation Options")]
    [SerializeField] GameObject portraitOptions;
    [SerializeField] GameObject landscapeOptions;

    /// <summary>
    /// Looked up in both Start and Show, because Show can run on an inactive object before Start
    /// has been called.
    /// </summary>
    CanvasGroup _canvasGroup;
    /// <summary>
    /// Set on the first login request and never cleared in this class, so a later game over without
    /// a connection skips the login prompt.
    /// </summary>
    bool hasAskedForLogin = false;
    /// <summary>
    /// Handle of the running CR_GameOver, kept so the buttons can stop it; null when no animation
    /// is running.
    /// </summary>
    Coroutine gameOverCoroutine;
    /// <summary>
    /// Token balance before this round's tokens were added; the token count-up starts from here.
    /// </summary>
    int startTokens;
    /// <summary>
    /// True while a CR_ScaleDown runs, so repeated growth bumps share one shrink coroutine instead
    /// of starting several.
    /// </summary>
    bool isScalingDown;

	// ##############################
	// MONOBEHAVIORS
	// ##############################

    void Start()
    {
        if (_canvasGroup == null)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        newTokens.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Subscribed only while enabled, so the option layout follows rotation while this screen
        // is shown.
        OrientationManager.OnOrientationChanged += OnOrientationChanged;
    }

    void OnDisable()
    {
        OrientationManager.OnOrientationChanged -= OnOrientationChanged;
        // These handlers are added only while a login or score submit is pending; removing them
        // here keeps late callbacks from reaching a closed screen. Removing a handler that was
        // never added does nothing.
        UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnected;
        UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnected;
        UM_GameServiceManager.ActionScoreSubmitted -= OnScoreSubmitted;
        // Deactivating stops a running shrink, so it is finished here for the next count-up.
        isScalingDown = false;
        tokenValue.transform.localScale = Vector3.one;
    }

	// ##############################
	// PUBLIC METHODS
	// ##############################

    public void Show()
    {
        if (_canvasGroup == null)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        // Setup
        gameObject.SetActive(true);
        UIManager.Instance.JoystickUI.SetActive(false);
        UIManager.Instance.ScoreUI.SetActive(false);
        SetupScreen();

        // Record tokens
        int newEarnedTokens = Mathf.FloorToInt(Game.instance.scorekeeper.Score / Game.instance.scorekeeper.TokenScoreMilestone);
        // Read before the addition, so CR_GameOver can count from the old balance up to the new
        // one.
        startTokens = Game.instance.scorekeeper.Tokens;
        Game.instance.scorekeeper.Tokens += newEarnedTokens;
        Game.instance.scorekeeper.SaveValues();

        // Orientation
        OrientationManager.Instance.LockScreenRotation(false);

        // Transition
        UITransitions.Instance.TransitionOn(_canvasGroup, () =>
        {
            // The animation starts only after the fade-in completes.
            gameOverCoroutine = StartCoroutine(CR_GameOver());
        });

		AudioController.Instance.PlayMenuTrack(true);
    }

    void SetupScreen()
    {
        // Every result element starts hidden so CR_GameOver can reveal them one at a time.
        highScoreContainer.SetActive(false);
        newHighScore.SetActive(false);
        scoreContainer.SetActive(false);
        tokensContainer.SetActive(false);
        newTokens.gameObject.SetActive(false);

        loadingElement.SetActive(false);
        orientationText.text = string.Format("({0})", OrientationManager.Instance.Orientation);
        // Applies the layout for the current orientation now instead of waiting for a change
        // event.
        OnOrientationChanged(OrientationManager.Instance.Orientation);
    }

    void OnOrientationChanged(Orientation newOrientation)
    {
        // Portrait shows the portrait options; any other orientation value shows the landscape
        // ones.
        if (newOrientation == Orientation.Portrait)
        {
            portraitOptions.SetActive(true);
            landscapeOptions.SetActive(false);
        }
        else
        {
            portraitOptions.SetActive(false);
            landscapeOptions.SetActive(true);
        }
    }

	// ##############################
	// GAME OVER ANIMATION ROUTINE
	// ##############################

    IEnumerator CR_GameOver()
    {
        // Animate the score count-ups and wait for input
		int startScore = 0;
		int targetScore = Game.instance.scorekeeper.Score;
		int highScore = Game.instance.scorekeeper.LastRoundHighScore;

        // Calculate round score and tokens
        int earnedTokens = Mathf.FloorToInt(Game.instance.scorekeeper.Score / Game.instance.scorekeeper.TokenScoreMilestone);
        int targetTokens = startTokens + earnedTokens;

        // Update Labels
        yield return StartCoroutine(CR_WaitOrTap(0.33f));
		highScoreValue.text = highScore.ToString();
		highScoreContainer.SetActive(true);

        yield return StartCoroutine(CR_WaitOrTap(0.33f));
        scoreValue.text = "0";
		scoreContainer.SetActive(true);

        // A zero score skips the pause and the count-up; the label already reads 0.
        if (targetScore != 0)
        {
            yield return StartCoroutine(CR_WaitOrTap(0.33f));

            // The count-up length grows with the base-10 log of the score. 12000 gives log10(100)
            // = 2 seconds and 1200 gives 1 second. Any score below about 213 (120 × 10^0.25) is
            // held at the 0.25 second minimum.
            float scoreLerpTime = Mathf.Max(0.25f, Mathf.Log(targetScore / 120.0f, 10.0f));
            int tempScore = 0;

            for (float t = 0.0f; t < scoreLerpTime; t += Time.deltaTime)
            {
                tempScore = Mathf.RoundToInt(Mathf.Lerp(startScore, targetScore, t / scoreLerpTime));
                UpdateScoreLabels(tempScore, highScore);

                // A new touch ends the count-up early; the exact final score is written just after
                // the loop.
                if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
                {
                    break;
                }

                yield return null;
            }
        }
        
        UpdateScoreLabels(targetScore, highScore);

		// Update tokens
        yield return StartCoroutine(CR_WaitOrTap(0.33f));
		tokenValue.text = startTokens.ToString();
        newTokens.text = string.Format("+{0}", earnedTokens);
		tokensContainer.SetActive(true);

		if (earnedTokens > 0)
		{
			newTokens.gameObject.SetActive(true);
            yield return StartCoroutine(CR_WaitOrTap(0.33f));

			// Simplifies to 0.3 × earnedTokens^0.34 seconds: 1 token takes 0.3 s and 100 tokens
			// about 1.44 s. Bigger rewards take longer, but the time grows much more slowly than
			// the count.
			float tokenLerpTime = (earnedTokens * (3.0f / (10.0f * Mathf.Pow(earnedTokens, 0.66f))));
			int tempEarnedTokens = earnedTokens;
            int prevEarnedTokens = tempEarnedTokens;

            for (float t = 0.0f; t < tokenLerpTime; t += Time.deltaTime)
            {
                // Counts the pending "+N" down from earnedTokens to 0, truncated to an int, while
                // the balance shows targetTokens minus that value. Example: with 10 earned, at
                // half time 5 are pending and the label shows startTokens + 5.
                tempEarnedTokens = (int)(Mathf.Lerp(earnedTokens, 0, t / tokenLerpTime));

                if (tempEarnedTokens == 0)
                {
                    newTokens.gameObject.SetActive(false);
                }
                else
                {
                    newTokens.text = string.Format("+{0}", tempEarnedTokens);
                }

                tokenValue.text = (targetTokens - tempEarnedTokens).ToString();

                // Each time the shown count changes, the label grows by tokenGrowScale on each
                // axis, capped at 1.25, and CR_ScaleDown pulls it back toward 1.
                if (tempEarnedTokens != prevEarnedTokens)
                {
                    tokenValue.transform.localScale = new Vector3(Mathf.Min(tokenValue.transform.localScale.x + tokenGrowScale.x, 1.25f), 
                                                                  Mathf.Min(tokenValue.transform.localScale.y + tokenGrowScale.y, 1.25f), 
                                                                  Mathf.Min(tokenValue.transform.localScale.z + tokenGrowScale.z, 1.25f));

                    if (!isScalingDown)
                    {
                        StartCoroutine(CR_ScaleDown());
                    }
                }

                prevEarnedTokens = tempEarnedTokens;

                if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
                {
                    break;
                }

                yield return null;
            }

			// After a finished or skipped loop, the exact balance is shown and the "+N" label is
			// hidden.
			newTokens.gameObject.SetActive(false);
			tokenValue.text = targetTokens.ToString();
		}
		else
		{
			newTokens.gameObject.SetActive(false);
		}

		// Check network connection
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			gameOverCoroutine = null;
			yield break;
		}

		// Wait for login (is optional feature)
		if (SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.ConnectionSate != UM_ConnectionState.CONNECTED)
		{
			if (!hasAskedForLogin)
			{
				UM_GameServiceManager.OnPlayerConnected += OnPlayerConnected;
				UM_GameServiceManager.OnPlayerDisconnected += OnPlayerDisconnected;
				SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.Connect();
				hasAskedForLogin = true;
			}
		}
		else
		{
			UploadScore();
		}

        // Cleared when the routine ends on its own, so a stored handle always refers to a running
        // animation.
        gameOverCoroutine = null;
    }

	// ##############################
	// GAME OVER ANIMATION HELPERS
	// ##############################

    IEnumerator CR_ScaleDown()
    {
        // Shrinks the label by tokenShrinkScale per second until its x scale reaches 1, then sets
        // every axis to exactly 1 and clears the flag. Only x is tested, so y and z are corrected
        // by that final reset.
        isScalingDown = true;

        while (tokenValue.transform.localScale.x > 1.0f)
        {
            tokenValue.transform.localScale -= tokenShrinkScale * Time.deltaTime;

            if (tokenValue.transform.localScale.x <= 1.0f)
            {
                isScalingDown = false;
                tokenValue.transform.localScale = Vector3.one;
                yield break;
            }

            yield return null;
        }
    }

	void UpdateScoreLabels(int score, int highScore)
	{
		// The highScore passed in is last round's value. Once the count passes it, the high-score
		// label follows the score and the new-high-score badge appears.
		scoreValue.text = score.ToString();
		if (score > highScore)
		{
			highScore = score;
			highScoreValue.text = highScore.ToString();
			if (newHighScore.activeSelf == false)
			{
				newHighScore.SetActive(true);
			}
		}
	}

    IEnumerator CR_WaitOrTap(float waitForSeconds, bool newTapOnly = true)
    {
        // Waits up to waitForSeconds and ends early on a touch. With newTapOnly, only a touch that
        // began this frame counts; otherwise any held touch ends the wait. Every call in this
        // class uses the default.
        for (float t = 0.0f; t < waitForSeconds; t += Time.deltaTime)
        {
            if (Input.touchCount > 0)
            {
                if (newTapOnly && Input.touches[0].phase == TouchPhase.Began)
                {
                    break;
                }

                if (!newTapOnly)
                {
                    break;
                }   
            }
            
            yield return null;
        }
    }

	// ##############################
	// GAME SERVICE
	// ##############################

    public void CancelGameServiceConnection()
    {
        // Removes the pending login handlers and hides the loading element.
        UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnected;
        UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnected;
        loadingElement.SetActive(false);
    }

	void OnPlayerConnected()
	{
		// The login handlers are one-shot: both are removed whichever of them fires first.
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnected;
        UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnected;

		loadingElement.SetActive(false);
        UploadScore();
	}

	void OnPlayerDisconnected()
	{
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnected;
        UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnected;

        loadingElement.SetActive(false);
	}

	void OnScoreSubmitted(UM_LeaderboardResult res)
	{
		// Removed first so each submission result is handled once.
		UM_GameServiceManager.ActionScoreSubmitted -= OnScoreSubmitted;

		// Submission failed
		if (res == null || res.IsFailed)
		{
            // The logged message falls back to "(null)" when there is no result or no error
            // description.
            string message = "(null)";
            if (res != null && res.Error != null && !string.IsNullOrEmpty(res.Error.Description))
            {
                message = res.Error.Description;
            }

            Debug.LogError(string.Format("[GameOverScreen]::Score submit failed.\nOrientation: {0}\nMessage: {1}", OrientationManager.Instance.Orientation, message));
		}
		else
		{
            // On success, the player's all-time public leaderboard score replaces the local high
            // score if it is higher; it is narrowed from long to int.
            UM_Score submittedScore = res.Leaderboard.GetCurrentPlayerScore(UM_TimeSpan.ALL_TIME, UM_CollectionType.PUBLIC);
			if (submittedScore.LongScore > Game.instance.scorekeeper.LastRoundHighScore)
			{
				Game.instance.scorekeeper.OverrideHighscore((int)submittedScore.LongScore);
			}
		}
	}

	private void UploadScore()
	{
		// A zero score is never submitted; the leaderboard id is chosen by the current
		// orientation.
		if (Game.instance.scorekeeper.Score != 0)
		{
            // Subscribed before submitting so the result event is not missed.
            UM_GameServiceManager.ActionScoreSubmitted += OnScoreSubmitted;

            string id = string.Empty;
			if (OrientationManager.Instance.Orientation == Orientation.Portrait)
			{
				id = "highscoresPortrait";
			}
			else if (OrientationManager.Instance.Orientation == Orientation.Landscape)
			{
                id = "highscoresLandscape";
			}

			SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.SubmitScore(id, Game.instance.scorekeeper.Score);
		}
	}

	// ##############################
	// BUTTONS
	// ##############################

    public void Restart()
    {
        // Stopping the animation first keeps it from writing labels during the fade-out.
        if (gameOverCoroutine != null)
        {
            StopCoroutine(gameOverCoroutine);
            gameOverCoroutine = null;
        }

        UITransitions.Instance.TransitionOff(_canvasGroup, () =>
        {
            UIManager.Instance.ScoreUI.SetActive(true);
            UIManager.Instance.JoystickUI.SetActive(true);
            gameObject.SetActive(false);

            Game.instance.Restart();
        });
    }

    public void SkinStore()
    {
        if (gameOverCoroutine != null)
        {
            StopCoroutine(gameOverCoroutine);
            gameOverCoroutine = null;
        }

        // Same stop-then-fade order as Restart; the store is shown only after this screen is
        // deactivated.
        UITransitions.Instance.TransitionOff(_canvasGroup, () =>
        {
            gameObject.SetActive(false);
            UIManager.Instance.SkinStoreScreen.Show();
        });
    }

    public void Menu()
    {
        if (gameOverCoroutine != null)
        {
            StopCoroutine(gameOverCoroutine);
            gameOverCoroutine = null;
        }

        UITransitions.Instance.TransitionOff(_canvasGroup, () =>
        {
            gameObject.SetActive(false);
            UIManager.Instance.MainMenuScreen.Show();
        });
    }
}
