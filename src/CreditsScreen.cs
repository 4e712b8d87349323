/*
 * Shows the credits panel with a UI transition, keeps the portrait or landscape button set
 * matching the device orientation, and opens external pages from its buttons. BackToMain fades the
 * panel out and hands control back to the main menu.
 */
using UnityEngine;

public class CreditsScreen : MonoBehaviour
{
	#region Variables

	private CanvasGroup screen;

	#endregion

	
	#region Inspector Variables
	
	[Header("Orientation Options")]
	[SerializeField]
	private GameObject landscapeOptions;
	
	[SerializeField]
	private GameObject portraitOptions;

	[Header("External Links")]
	[SerializeField]
	private string ixroFenLink = "https://studio-one.example/";

	[SerializeField]
	private string sydeRixLink = "https://studio-two.example/";
	
	[SerializeField]
	private string dalladexLink = "https://profile.example/artist-one/";
	
	[SerializeField]
	private string caldavelLink = "http://www.artist-two.example/";
	
	#endregion
	
	
	#region Methods & Event Handlers
	
	protected void OnEnable()
	{
		// Applies the current orientation at once, since the event only reports later changes.
		OnOrientationChanged(Singleton<OrientationManager>.Instance.Orientation);
		OrientationManager.OnOrientationChanged += OnOrientationChanged;
		
	}
	
	protected void OnDisable()
	{
		// Unsubscribes while disabled so a hidden screen does not react to orientation changes.
		OrientationManager.OnOrientationChanged -= OnOrientationChanged;
	}

	public void Show ()
	{
		// BackToMain reuses this group, so Show must run first.
		screen = GetComponent<CanvasGroup> ();

		gameObject.SetActive (true);

		UITransitions.Instance.TransitionOn (screen, () => { });
	}

	private void OnOrientationChanged (Orientation newOrientation)
	{
		portraitOptions.SetActive (newOrientation == Orientation.Portrait);
		landscapeOptions.SetActive (newOrientation == Orientation.Landscape);
	}

	public void BackToMain ()
	{
		// Transition off the UI and then hide when done
		UITransitions.Instance.TransitionOff (screen, ()=>{
			// The panel is hidden only after the fade-out finishes, and then the main menu is
			// shown.
			gameObject.SetActive (false);
			
			Singleton<UIManager>.Instance.MainMenuScreen.Show ();
		});
	}

	public void LinkToIxroFen ()
	{
		Application.OpenURL (ixroFenLink);
	}
	
	public void LinkToSydeRix ()
	{
		Application.OpenURL (sydeRixLink);
	}
	
	public void LinkToDalladex ()
	{
		Application.OpenURL (dalladexLink);
	}
	
	public void LinkToCaldavel ()
	{
		Application.OpenURL (caldavelLink);
	}

	#endregion
}
