/*
 * Runs the main menu panel. The play, store and credits buttons fade it out and hand over to the
 * game or to another screen. The achievements and leaderboard buttons dim the options and show a
 * loading overlay. If needed they first connect to the game service through one-shot connect and
 * disconnect handlers, then load the info and open the service's own UI, or show an error for two
 * seconds. CancelGameServiceConnection removes every pending handler, disconnects and restores the
 * options.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuScreen : MonoBehaviour
{
    CanvasGroup _canvasGroup;

	[SerializeField] GameObject joystickUI;
	[SerializeField] CanvasGroup optionCanvas;

	[Header("Loading Elements")]
	[SerializeField] GameObject loadingOverlay;
	[SerializeField] GameObject loadingLabel;
	[SerializeField] Text errorLabel;

	[Header("Settings")]
	[SerializeField] string leaderboardError = "UNABLE TO LOAD LEADERBOARD.";
	[SerializeField] string achievementsError = "UNABLE TO LOAD ACHIEVEMENTS.";

	// ##############################
	// MONOBEHAVIORS
	// ##############################

    void Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();

		loadingOverlay.SetActive(false);
		// Both labels start active while the overlay is hidden; SetLoadingOverlay and CR_SetError
		// choose which one shows.
		loadingLabel.SetActive(true);
		errorLabel.gameObject.SetActive(true);
    }

	// ##############################
	// PUBLIC METHODS
	// ##############################

    public void Show()
    {
        gameObject.SetActive(true);

        UITransitions.Instance.TransitionOn(_canvasGroup, () =>
        {

        });
    }

	// ##############################
	// BUTTONS
	// ##############################

    public void PlayButton()
    {
        UITransitions.Instance.TransitionOff(_canvasGroup, () =>
        {
			gameObject.SetActive(false);
			// Turns the in-game HUD back on before the round restarts.
			joystickUI.SetActive(true);
            UIManager.Instance.ScoreUI.SetActive(true);
            Game.instance.Restart();
        });
    }

    public void SkinStoreButton()
    {
        UITransitions.Instance.TransitionOff(_canvasGroup, () =>
        {
            gameObject.SetActive(false);
            UIManager.Instance.SkinStoreScreen.Show();
        });
    }

    public void CreditsButton()
    {
        UITransitions.Instance.TransitionOff(_canvasGroup, () =>
        {
            gameObject.SetActive(false);
			UIManager.Instance.CreditsScreen.Show();
        });
    }

	/// <summary>
	/// The achievements UI opens only after the achievements info loads, in OnAchievementsLoaded.
	/// </summary>
	public void AchievementsButton()
	{
		SetLoadingOverlay(true);

		// Connect to game service
		if (SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.ConnectionSate != UM_ConnectionState.CONNECTED)
		{
			// When not connected, the info load waits for OnPlayerConnectedAchievements; a
			// disconnect shows the achievements error instead.
			UM_GameServiceManager.OnPlayerConnected += OnPlayerConnectedAchievements;
			UM_GameServiceManager.OnPlayerDisconnected += OnPlayerDisconnectedAchievements;
			SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.Connect();
		}
		else
		{
			UM_GameServiceManager.ActionAchievementsInfoLoaded += OnAchievementsLoaded;
			SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.LoadAchievementsInfo();
		}
	}

    public void LeaderboardsButton()
    {
        SetLoadingOverlay(true);

		// Connect to game service
		if (SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.ConnectionSate != UM_ConnectionState.CONNECTED)
		{
			// Same connect-then-load order as AchievementsButton, using the leaderboard handlers.
			UM_GameServiceManager.OnPlayerConnected += OnPlayerConnectedLeaderboard;
			UM_GameServiceManager.OnPlayerDisconnected += OnPlayerDisconnectedLeaderboard;
			SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.Connect();
		}
		else
		{
			UM_GameServiceManager.ActionLeaderboardsInfoLoaded += OnLeaderboardInfoLoaded;
			SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.LoadLeaderboardsInfo();
		}
    }

	public void CancelGameServiceConnection()
	{
		// Removes every handler either button may have added, whatever stage the request reached;
		// removing one that was not added does nothing.
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnectedLeaderboard;
		UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnectedLeaderboard;
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnectedAchievements;
		UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnectedAchievements;
		UM_GameServiceManager.ActionLeaderboardsInfoLoaded -= OnLeaderboardInfoLoaded;
		UM_GameServiceManager.ActionAchievementsInfoLoaded -= OnAchievementsLoaded;

        SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.Disconnect();

		optionCanvas.interactable = true;
		optionCanvas.alpha = 1.0f;

		loadingOverlay.SetActive(false);
	}

	void OnPlayerConnectedLeaderboard()
	{
		// Both connection handlers are dropped before the load starts, so one press triggers at
		// most one load.
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnectedLeaderboard;
		UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnectedLeaderboard;
		UM_GameServiceManager.ActionLeaderboardsInfoLoaded += OnLeaderboardInfoLoaded;
		SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.LoadLeaderboardsInfo();
	}

	void OnPlayerConnectedAchievements()
	{
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnectedAchievements;
		UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnectedAchievements;
		UM_GameServiceManager.ActionAchievementsInfoLoaded += OnAchievementsLoaded;
		SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.LoadAchievementsInfo();
	}

	void OnPlayerDisconnectedLeaderboard()
	{
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnectedLeaderboard;
		UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnectedLeaderboard;
		// true selects the leaderboard message in CR_SetError.
		StartCoroutine(CR_SetError(true));
	}

	void OnPlayerDisconnectedAchievements()
	{
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnectedAchievements;
		UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnectedAchievements;
		StartCoroutine(CR_SetError(false));
	}

	void OnLeaderboardInfoLoaded(UM_Result res)
	{
		// Removed first so the handler reacts to only one load result.
		UM_GameServiceManager.ActionLeaderboardsInfoLoaded -= OnLeaderboardInfoLoaded;

		if (res.IsSucceeded)
		{
			SetLoadingOverlay(false);
			SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardsUI();
		}
		else
		{
			// The overlay stays up and switches to the error text; CR_SetError restores the
			// options two seconds later.
			Debug.LogError("[MainMenuScreen]::Failed to load leaderboard info. Error: " + res.Error.Description);
			StartCoroutine(CR_SetError(true));
		}
	}

	void OnAchievementsLoaded(UM_Result res)
	{
		UM_GameServiceManager.ActionAchievementsInfoLoaded -= OnAchievementsLoaded;

		if (res.IsSucceeded)
		{
			SetLoadingOverlay(false);
			SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.ShowAchievementsUI();
		}
		else
		{
			Debug.LogError("[MainMenuScreen]::Failed to load achievements info. Error: " + res.Error.Description);
			StartCoroutine(CR_SetError(false));
		}
	}

	void SetLoadingOverlay(bool isShown)
	{
		if (isShown)
		{
			// Dimmed, non-interactable options keep a second request from starting while one is
			// loading.
			optionCanvas.interactable = false;
			optionCanvas.alpha = 0.5f;
			loadingOverlay.SetActive(true);
			loadingLabel.SetActive(true);
			errorLabel.gameObject.SetActive(false);
		}
		else
		{
			optionCanvas.interactable = true;
			optionCanvas.alpha = 1.0f;
			loadingOverlay.SetActive(false);
		}
	}

	IEnumerator CR_SetError(bool isLoadingLeaderboard)
	{
		// Swaps the loading label for the error text, holds it for two seconds of scaled time,
		// then hides the overlay and re-enables the options.
		loadingOverlay.SetActive(true);
		loadingLabel.SetActive(false);
		errorLabel.gameObject.SetActive(true);

		errorLabel.text = isLoadingLeaderboard ? leaderboardError : achievementsError;

		yield return new WaitForSeconds(2.0f);

		loadingOverlay.SetActive(false);
		optionCanvas.interactable = true;
		optionCanvas.alpha = 1.0f;
	}
}
