/*
 * Builds each scene's Flash-style display layer on the overlay camera's stage, scales and centers
 * it for the screen's aspect ratio, and instantiates the prefabs for the loaded scene. Start works
 * out scale and offsets, then addContent creates the content holder, takes the quit dialog out of
 * the splash clip and hooks up its buttons. Update plays the quit dialog until its current frame
 * label equals quitLabel, and Escape toggles the dialog through showQuitMenu. OnDestroy unloads
 * the swf that goes with the scene name and frees unused assets.
 */
using UnityEngine;
using System.Collections;

using pumpkin.swf;
using pumpkin.display;
using pumpkin.tools;
using pumpkin.events;
using pumpkin.geom;

public class LevelController : MonoBehaviour {	

	public int frameRate = 30;
	
	/// <summary>
	/// Set by Start, or by the Instance getter, which creates a new GameObject with this component
	/// if none is set yet.
	/// </summary>
	static LevelController instance;
	public static LevelController Instance

	{ // This means that this is a get-only property

		get { 

			// If instance is null, which will be the case if there is no existing LevelController object in the scene
			if (instance == null) { // Create a new one
				instance = new GameObject ("LevelController").AddComponent<LevelController>();
			}

			return instance;
		}

	}

	
	public Stage stage;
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
	
	MovieClip quitMc;
	string quitLabel;
	
	void Start () {
		// Whichever LevelController runs Start last becomes the value Instance returns.
		instance = this;

		smallDevice = false;
		
		print("LevelControl started, smallDevice: "+smallDevice);
		
		Application.targetFrameRate = frameRate;
		
		// Without the overlay camera there is no stage, so this skips scaling and addContent;
		// quitMc stays null and Update then returns at once.
		if(MovieClipOverlayCameraBehaviour.instance == null){
	        return;
	    }
		
		
	
	    //get stage
	    stage = MovieClipOverlayCameraBehaviour.instance.stage;



		// Requires at least one AudioSource on the object named "Main Camera".
		music = GameObject.Find("Main Camera").GetComponents<AudioSource>();
		music[0].volume = 0.3f;
		
		// calculate scale and aspectratio
		scale = (float)Screen.height/768;
		deviceAspect = Screen.width/(float)Screen.height;
		maxAppAspect = 1364/768f;
		minAppAspect = 4/3f;

		// The app's aspect is clamped between 4:3 and 1364:768, so 1024x768 gives scale 1,
		// appAspect 1.333, aspectRelation 1 and appOffset 0.
		appAspect = Mathf.Max(Mathf.Min(deviceAspect, maxAppAspect), minAppAspect);
		
		aspectRelation = deviceAspect/appAspect;
		
		// Half the gap between screen width and app width: at 2560x1080, scale is 1.406,
		// aspectRelation is 1.335, and appOffset is about 321 pixels.
		appOffset = (aspectRelation-1) * 1364 * scale/2;
		
		stage.x = appOffset;
		
		addContent();
		
	}
	
	
	public float scale, deviceAspect, maxAppAspect, minAppAspect, appAspect, aspectRelation, appOffset, 
		contentOffSet, scaledContentOffSet;
	private bool isKindle;

	public bool smallDevice;
	
	public bool crossPromotionInstantiated;

	private bool firstUpdate = true;

	/// <summary>
	/// Scene names match those in addContent; lvl_passengers unloads two swfs, and a scene with no
	/// branch here unloads none.
	/// </summary>
	void OnDestroy () {
		// Unload swf files
		if(Application.loadedLevelName == "lvl_loadCargo"){
			MovieClipPlayer.unloadSwf("flas/cargoScreen.swf:main");
		}
		if(Application.loadedLevelName == "lvl_mainMenu"){
			MovieClipPlayer.unloadSwf("flas/menuscreen.swf:McSplash");
		}
		if(Application.loadedLevelName == "lvl_tipper"){
			MovieClipPlayer.unloadSwf("flas/tipperScreen.swf:mainTipper");
		}
		if(Application.loadedLevelName == "lvl_passengers"){
			MovieClipPlayer.unloadSwf("flas/passengerScreen.swf:passengerScreen");
			MovieClipPlayer.unloadSwf("flas/passengerScreenTicketPunch.swf:PassengerScreenTicketPunch");
		}
		if(Application.loadedLevelName == "lvl_buildBridge"){
			MovieClipPlayer.unloadSwf("flas/bridgescreen.swf:bridgeBG");
		}
		if(Application.loadedLevelName == "lvl_obstacle"){
			MovieClipPlayer.unloadSwf("flas/obstacle_screen.swf:MainObstacle");
		}
		if(Application.loadedLevelName == "lvl_endStation"){
			MovieClipPlayer.unloadSwf("flas/endScreen.swf:IntroAnim");
		}
		if(Application.loadedLevelName == "lvl_topDown"){
			MovieClipPlayer.unloadSwf("flas/topDown.swf:trackPuzzleAll");
		}

		Resources.UnloadUnusedAssets();
	}

	void Update(){
		if(quitMc == null) return;
		// Plays toward the label showQuitMenu or onNoClick chose, stops there, and hides the
		// dialog if it stopped on frame 1.
		if(quitMc.currentLabel != quitLabel){
			quitMc.play();
		}else{
			quitMc.stop();
			if(quitMc.currentFrame == 1){
				quitMc.visible = false;
				quitLabel = "turd";
			}
		}
		// GetKeyDown is true only on the frame the key goes down, so a held key toggles the dialog
		// once.
		if(Input.GetKeyDown(KeyCode.Escape)){
			// Removing and re-adding quitMc moves it above children added to contentHolder since.
			addQuitMenu();
			showQuitMenu(true);
		}
	}
	
	void OnApplicationPause(){
		STFAnalytics.OnAppPause();
	}
	
	public void showQuitMenu(bool show = true){
		// A request while the visible dialog is still animating is ignored, so it does not restart
		// mid-animation.
		if(quitMc.isPlaying && quitMc.visible){return;}
		if(quitLabel != "on"){
			print(" - showing Quit!");
			quitLabel = "on";
			quitMc.visible = true;
			quitMc.gotoAndPlay(2);
			
		}else{
			quitMc.gotoAndPlay(11);
			quitLabel = "off";
		}
		
		// onNoClick sets this button to frame 2; it is reset here each time the dialog opens or
		// closes.
		MovieClip noMC = quitMc.getChildByName("mcDialogQuitNo") as MovieClip;
		noMC.gotoAndStop(1);
	}
	
	public void onYesClick(CEvent e){
		print("Quit accepted!");
		Application.Quit();
	}
	
	public void onNoClick(CEvent e){
		MovieClip noMC = quitMc.getChildByName("mcDialogQuitNo") as MovieClip;
		noMC.gotoAndStop(2);
		// Only the target label changes; Update then plays the clip forward until it reaches
		// "off".
		quitLabel = "off";
	}

	
	public void addQuitMenu (){
		contentHolder.removeChild(quitMc);
		contentHolder.addChild(quitMc);
	}
	
	public bool showingQuitMenu(){
		return quitMc.visible;
	}
	
	private void addContent () {
		contentHolder = new DisplayObjectContainer();
		stage.addChild(contentHolder);
		
		contentHolder.scaleX = scale;
		contentHolder.scaleY = scale;
		// At 4:3 this is 170*scale, at 1364:768 it is 0, so 4:3 screens crop 170 units from each
		// side of the 1364-wide art and show 1024.
		contentOffSet = (1 - (appAspect - minAppAspect)/(maxAppAspect - minAppAspect)) * 340 * scale/2;
		scaledContentOffSet = contentOffSet/scale;
		contentHolder.x = -contentOffSet;
		
		// appFrame is never added to the stage; it is used only to get the quit dialog.
		MovieClip appFrame = new MovieClip("flas/menuscreen.swf:McSplash");
		
		
		appFrame.stopAll();
		quitMc = new MovieClip();
		quitMc = appFrame.getChildByName("mcDialogQuit") as MovieClip;
		quitMc.gotoAndStop(2);
		quitMc.stopAll();
		quitMc.visible = false;
		quitLabel = "turd";
		
		MovieClip yesMC = quitMc.getChildByName("mcDialogQuitYes") as MovieClip;
		yesMC.addEventListener( MouseEvent.CLICK, onYesClick);

		yesMC = quitMc.getChildByName("mcDialogQuitNo") as MovieClip;
		yesMC.addEventListener( MouseEvent.CLICK, onNoClick);
		
		// Unlisted scene names instantiate nothing; lvl_mainMenu and lvl_topDown get no speedGUI.
		if(Application.loadedLevelName == "lvl_mainMenu"){
			print("Mainmenu loaded - Starting waitCorout. SmallDevice: "+smallDevice);
			StartCoroutine("waitInstantiateCrossPromo");
			Instantiate(mainMenu);
		} else if (Application.loadedLevelName == "lvl_buildTrain") {
			Instantiate(buildTrain);
			Instantiate(speedGUI);
		} else if (Application.loadedLevelName == "lvl_loadCargo") {
			Instantiate(loadCargo);
			Instantiate(speedGUI);
		} else if (Application.loadedLevelName == "lvl_tipper") {
			Instantiate(tipper);
			Instantiate(speedGUI);
		} else if (Application.loadedLevelName == "lvl_passengers") {
			Instantiate(passengers);
			Instantiate(speedGUI);
		} else if (Application.loadedLevelName == "lvl_buildBridge") {
			Instantiate(buildBridge);
			Instantiate(speedGUI);
		} else if (Application.loadedLevelName == "lvl_obstacle") {
			Instantiate(obstacles);
			Instantiate(speedGUI);
		} else if (Application.loadedLevelName == "lvl_topDown") {
			Instantiate(topDown);
		} else if (Application.loadedLevelName == "lvl_endStation") {
			Instantiate(endStation);
			Instantiate(speedGUI);
		}
	}
	
	IEnumerator waitInstantiateCrossPromo(){
		print(" firstTimePla: "+GameGlobals.Instance.firstTimePlaying);
		// On small devices the cross-promotion is delayed 4 seconds, unless this is the first time
		// playing.
		if(smallDevice && !GameGlobals.Instance.firstTimePlaying){
			print ("Small device, Wait instantiating CrossPromo");
			yield return new WaitForSeconds (4);
			print ("Small device, instantiating CrossPromo");
		}
		
		if(crossPromoAllowed){
			Instantiate(crossPromotion);
			yield return new WaitForSeconds(1);

			crossPromotionInstantiated = true;

			// Checked again after the one-second wait, so clearing crossPromoAllowed meanwhile
			// stops show, though crossPromotionInstantiated is already true.
			if(crossPromoAllowed){
				crossPromotionController.Instance.show();
			}
		}

	}
	
	/// <summary>
	/// Fills arr with distinct values in [0, range); requires arr.Length &lt;= range. A clash takes
	/// the lowest unused value instead of redrawing, so for range 3, draws 2 then 2 give {2, 0}.
	/// </summary>
	public static void uniqueRandom(ref int[] arr, int range){
		bool[] used = new bool[range];
		
		for(int i = 0; i < used.Length; i++){
			used[i] = false;
		}
		
		for(int i = 0; i < arr.Length; i++){
			int rand = (int)(range * Random.value);
			// Random.value may return exactly 1, which would give range itself.
			if(rand >= range){
				rand = range - 1;
			}
			if(used[rand]){
				int j = 0;
				while(used[j]){
					j++;
				}
				rand = j;
			}
			
			used[rand] = true;
			arr[i] = rand;
		}
	}
	
	public bool crossPromoAllowed = true;
}
