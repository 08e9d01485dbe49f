using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mathlab Script if you want to call function to start mathlab do this:
/// GameObject.Find ("HomeScreenManager").GetComponent<ShowMathlabScript>().DisplayMathlabScreen ();
/// </summary>
public class ShowMathlabScript : MonoBehaviour
{

	/// <summary>
	/// Opens the mathlab panel and stops background music, also clearing the flag that would play
	/// it on start.
	/// </summary>
	public void DisplayMathlabScreen(){
		print ("Showing mathlab");
		SyranexHomeGameScreen.Instance.ShowPanel ();
		SoundManager.instance.playMusicOnStart = false;
		SoundManager.instance.StopMusic ();
	}

}
