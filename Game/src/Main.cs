using System.Collections;
using System.Collections.Generic;
using pumpkin.swf;
using pumpkin.display;
using pumpkin.events;
using UnityEngine;

/// <summary>
/// Boot object for the app: starts analytics, sets the frame rate and loads the main menu scene,
/// after an orientation workaround on the listed Kindle models.
/// </summary>
public class Main : MonoBehaviour {
	
	public Stage stage;
	
	public int frameRate = 30;
	
	static Main instance;
	
	public DisplayObjectContainer contentHolder;
	
	MovieClip AppFrame;
	
	public GameObject speedGUI;
	
	public GameObject mainMenu;
	public GameObject introScreen;
	public GameObject buildTrain;
	public GameObject passengers;
	public GameObject loadCargo;
	public GameObject tipper;
	public GameObject steerTrain;
	public GameObject buildBridge;
	public GameObject obstacles;
	public GameObject topDown;
	public GameObject endStation;
	public GameObject crossPromotion;
	
	
	
	public MovieClip driveGUI;
	
	
	public AudioSource[] music;
	
	
	private bool firstUpdate = true;
	private MovieClip quitMc;
	private string quitLabel;
	
	
	public float scale;
	public float deviceAspect;  // the device's aspect ratio
	public float maxAppAspect;  // the maximum aspect ratio the app will support
	public float minAppAspect;  // the minimum aspect ratio that the app supports
	public float appAspect;  // the aspect ratio for content - based on max/min app aspect
	public float aspectRelation;  // a ratio used to scale the content to be the width of the device width 
	public float appOffset;  // a number used to offset the edge of the content due to aspect issues (wider than the app)
 
	public float contentOffSet;  // by how much the content is moved (half the difference in device vs content aspects - then divided)
	public float scaledContentOffSet;  // the move difference is scaled to match the division of devce vs content width
	
	/// <summary>
	/// Creates a new "Main" GameObject if none has registered yet; Start later overwrites instance
	/// with this component.
	/// </summary>
	public static Main Instance {
		get {
			if(instance == null) {
				instance = new GameObject("Main").AddComponent<Main>();
			}
			return instance;
		}
	}
	
	private bool isKindle = false; 
	
	// Use this for initialization
	void Start () {
		
		print ("Main started! - Should only happen once!!");
		
		ELNERENAnalytics.StartSession("ANALYTICS_API_KEY");
		
		
		//Kindleee
		if (SystemInfo.deviceModel == "Amazon Kindle Fire" ||
			SystemInfo.deviceModel == "Amazon KFOT" ||
			SystemInfo.deviceModel == "Amazon KFTT" ||
			SystemInfo.deviceModel == "Amazon KFJWI" ||
			SystemInfo.deviceModel == "Amazon KFJWA" ||
			SystemInfo.deviceModel == "Amazon KFSOWI"){
			isKindle = true;
		}		
		
        ELNERENAnalytics.LogEvent("IntroScreen started");
		
		instance = this;
		
		Application.targetFrameRate = frameRate;
		
		// Kindle devices skip the immediate load; the menu is loaded by kindleBackToAutoRotate
		// after the orientation reset.
		if(!isKindle){
			Application.LoadLevel("lvl_mainMenu");	
		}
	}
	
	void Update () {
		
		// firstUpdate makes this run once, on the first frame, so only one coroutine is started.
		if(isKindle && firstUpdate){
			//If we set the orientation back to autorotate too soon, the app gets confused
			//Setting the app to landscape left, and then back to autorotate seems to work
			firstUpdate = false;
			// Flips to the opposite landscape side; any other orientation is left unchanged before
			// autorotate is restored.
			if(Screen.orientation == ScreenOrientation.LandscapeRight){
				Screen.orientation = ScreenOrientation.LandscapeLeft;
			}else if(Screen.orientation == ScreenOrientation.LandscapeLeft){
				Screen.orientation = ScreenOrientation.LandscapeRight;
			}
			
			StartCoroutine("kindleBackToAutoRotate");
		}
		
	}
	//If we set the orientation back to autorotate too soon, the app gets confused
	IEnumerator kindleBackToAutoRotate(){
		// Total delay before the menu loads on Kindle is 2 + 4 = 6 seconds.
		yield return new WaitForSeconds(2);
		Screen.orientation = ScreenOrientation.AutoRotation;
		yield return new WaitForSeconds(4);
		Application.LoadLevel("lvl_mainMenu");
	}
	
}
