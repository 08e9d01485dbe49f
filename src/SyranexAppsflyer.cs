using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

// Monobehaviour used to handle Appsflyer on both unity iOs and Android
public class SyranexAppsflyer : MonoBehaviour
{
	
	
	void Start(){
		// set this bool to true so that the app continues to run even when it's not in focus on the screen
		Application.runInBackground = true;

		// choose the screen orientation
		if (SyranexSetupController.Instance.IsPortraitMode) {
			Screen.orientation = ScreenOrientation.Portrait;			
		} else {			
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}

		// do the unity Appsflyerinit call
		AppsFlyer.setAppsFlyerKey(SyranexSetupController.Instance.GetSyranexSettings().AppsflyerDevkey);
		AppsFlyer.init(SyranexSetupController.Instance.GetSyranexSettings().AppsflyerDevkey,"AppsFlyerTrackerCallbacks");
		AppsFlyer.setAppID (SyranexSetupController.Instance.GetSyranexSettings().AppsflyerAndroidPackageName);
		AppsFlyer.setCustomerUserID (SyranexSetupController.Instance.DeviceId());

		print("SyranexAppsflyer on Start Android");
		AppsFlyer.loadConversionData("SetupController");
		AppsFlyer.setGCMProjectNumber ("SyranexSetupController.Instance.GetSyranexSettings().AppsflyerAndroidGCMProjectNumber");
	}

	public void didReceiveConversionDataWithError (string error)
	{
		print ("AppsFlyerTrackerCallbacks:: got conversion data error = " + error);
	}

	/// <summary>
	/// Parses the query parameters of the attribution string into key/value pairs.
	/// </summary>
	public void onAppOpenAttribution (string validateResult)
	{
		print ("AppsFlyerTrackerCallbacks:: got onAppOpenAttribution  = " + validateResult);

		// Drops the last two characters, then keeps the text after the first '?'; with no '?',
		// IndexOf gives -1 and the whole rest is kept. Input shorter than two characters throws.
		validateResult = validateResult.Substring (0, validateResult.Length - 2);
		validateResult = validateResult.Substring (validateResult.IndexOf ("?")+1);

		string[] values =	validateResult.Split('&');
		string[] keyValueArray;

		Dictionary<string, string> dict = new Dictionary<string, string> ();

		for(int i=0;i<values.Length;i++){
			// A pair without '=' gets an empty value, and a repeated key keeps its last value.
			keyValueArray =	values[i].Split('=');
			dict [keyValueArray [0]] = keyValueArray.Length > 1 ? keyValueArray [1] : "";
		}

	}

	public void onAppOpenAttributionFailure (string error)
	{
		print ("AppsFlyerTrackerCallbacks:: got onAppOpenAttributionFailure error = " + error);
	}
}
