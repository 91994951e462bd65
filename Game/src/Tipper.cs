/*
 * Runs a scene where a train rolls along a track and halts at each cart that is on frame 4, and
 * the player clicks to tip cargo into that cart twice. Update drives it: while trainMoving it
 * calls trainJourney and rotateWheels, and otherwise a pending click goes to tipping. On the
 * second tip, tipping calls nextCargoPos, which sets the next target position cargoPos. When no
 * cart is left, nextCargoPos marks the scene cleared and the train runs off under the speed GUI.
 * nextScreen then stores the speed settings and the locomotive in GameGlobals before loading the
 * passenger level or the steering scene.
 */
using UnityEngine;
using System.Collections;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using pumpkin.utils;
using pumpkin.geom;

public class Tipper : MonoBehaviour {

	public AudioClip trainStop;
	public AudioClip trainStart;
	public AudioClip trainRunning;
	public AudioClip StoplightPress;
	public AudioClip alterTrain;
	
	/// <summary>
	/// Each is set once its sound has started, so trainJourney starts the running loop or the stop
	/// one-shot only once per approach. Both are cleared when the train reaches cargoPos.
	/// </summary>
	private bool sound1Running = false;
	private bool sound2Running = false;
	private SpeedGUI speedGUI;
	private BgElements bgElements;

	private Stage stage;
	private DisplayObjectContainer contentHolder;
	private float scale;
	private MovieClip tipperScene;
	private MovieClip pos_Ref;
	
	private MovieClip helpFingerTipper;
	private MovieClip helpFingerLight;
	private bool showHelpFingerTipper;
	
	private MovieClip tipper;
	private MovieClip clickCatcher;

	private MovieClip stopLight;
	private MovieClip track;
	private MovieClip locomotive;
	private MovieClip firstCart, secondCart, thirdCart;
	private MovieClip currentCart, cargo;

	private MovieClip locoBWheel, locoFWheel;
	private MovieClip cart1BWheel, cart1FWheel;
	private MovieClip cart2BWheel, cart2FWheel;
	private MovieClip cart3BWheel, cart3FWheel;
	
	private float trainPos;
	/// <summary>
	/// Grows by track.x - oldPos each frame after cleared, and is reset to 0 when the third cart or
	/// the exit becomes the target.
	/// </summary>
	private float distTraveled = 0;
	private float rotate;
	/// <summary>
	/// Holds track.x from the previous frame, which rotateWheels uses to get the per-frame
	/// displacement.
	/// </summary>
	private float oldPos;
	
	/// <summary>
	/// cleared and solved are both set only by nextCargoPos once the cart index reaches 4.
	/// </summary>
	private bool cleared;
	private bool solved;
	/// <summary>
	/// Set by tipperClick while the train is stopped, and cleared when the tipper animation reaches
	/// its "stop" label.
	/// </summary>
	private bool tipperClicked;
	
	/// <summary>
	/// Measured in track units per second and multiplied by Time.deltaTime wherever it moves the
	/// track.
	/// </summary>
	private float trainSpeed = 200;
	private bool trainMoving = true;
	
	//Tipping
	private int currentCartPos = 1;
	/// <summary>
	/// Counts targeted carts; trainJourney brakes gradually only while it equals 1 and uses a flat
	/// speed for later approaches.
	/// </summary>
	private int placedCargo = 0;
	private float cargoPos;
	/// <summary>
	/// Holds which tip of the current cart comes next, and is only ever 1 or 2.
	/// </summary>
	private float timesTipped = 1;
	//Stops animation early since it continues to next cart
	private string currentLabel = string.Empty;
	private bool cargoTipping = false;
	
	private AudioSource[] music;
	private bool waitQuitMenu;
	
	/// <summary>
	/// Counts showHelp calls, so that only the newest pending call can reveal the help finger.
	/// </summary>
	private int helpNr;
	/// <summary>
	/// When set, Update fades music[1] once the track passes 1.8 stage widths.
	/// </summary>
	private bool steerTrainIsNext = false;

	void Start()
	{
		music = LevelController.Instance.music;
		contentHolder = LevelController.Instance.contentHolder;
		stage = LevelController.Instance.stage;
		
		scale = LevelController.Instance.scale;

		tipperScene = new MovieClip("flas/tipperScreen.swf:mainTipper");
		tipperScene.stopAll();
		contentHolder.addChild(tipperScene);
		tipper = tipperScene.getChildByName("tipperMc") as MovieClip;
		// tipping only acts while the tipper's label is "start", so the clip is parked on that
		// label here.
		tipper.gotoAndStop(1);
		tipper.setFrameLabel("start");
		
		helpFingerTipper = tipperScene.getChildByName("FingerTipperMc") as MovieClip;
		clickCatcher = tipperScene.getChildByName("clickCatcherTipperMc") as MovieClip;
		clickCatcher.addEventListener(MouseEvent.MOUSE_DOWN, tipperClick);
		clickCatcher.mouseChildrenEnabled = false;
		
		helpFingerTipper.mouseEnabled = false;
		helpFingerTipper.visible = false;
		helpFingerTipper.play();

		stopLight = tipperScene.getChildByName("stopLightMc") as MovieClip;

		helpFingerLight = tipperScene.getChildByName("FingerStopMc") as MovieClip;
		helpFingerLight.mouseEnabled = false;
		helpFingerLight.visible = false;
		helpFingerLight.play();

		pos_Ref = tipperScene.getChildByName("pos_ref") as MovieClip;
		track = tipperScene.getChildByName("trackpos_ref") as MovieClip;

		// The locomotive clip is shared through GameGlobals; it is reset and parented to track, so
		// moving track.x carries the train and its carts.
		locomotive = GameGlobals.Instance.locomotive;
		locomotive.x = 0;
		locomotive.y = 0;
		locomotive.scaleX = 1;
		locomotive.scaleY = 1;
		
		track.addChild(locomotive);
		firstCart = locomotive.getChildByName("firstCart") as MovieClip;
		secondCart = locomotive.getChildByName("secondCart") as MovieClip;
		thirdCart = locomotive.getChildByName("thirdCart") as MovieClip;
		
		locoBWheel = locomotive.getChildByName("backWheelMc") as MovieClip;
		locoFWheel = locomotive.getChildByName("frontWheelMc") as MovieClip;

		cart1BWheel = firstCart.getChildByName("backwheelMc") as MovieClip;
		cart1FWheel = firstCart.getChildByName("frontwheelMc") as MovieClip;
		cart2BWheel = secondCart.getChildByName("backwheelMc") as MovieClip;
		cart2FWheel = secondCart.getChildByName("frontwheelMc") as MovieClip;
		cart3BWheel = thirdCart.getChildByName("backwheelMc") as MovieClip;
		cart3FWheel = thirdCart.getChildByName("frontwheelMc") as MovieClip;
		
		StartCoroutine(loadGUI());
		gameObject.AddComponent("BgElements");
		bgElements = GetComponent<BgElements>();
		StartCoroutine(bgClickListener());
		ELNERENAnalytics.LogEvent("Tipper started");
	}
	
	/// <summary>
	/// After a short wait, finds the speed GUI clone, restores its saved control position and
	/// rotation, and picks the first target with cart 1.
	/// </summary>
	IEnumerator loadGUI(){
		yield return new WaitForSeconds(0.01f);
		contentHolder = LevelController.Instance.contentHolder;
		//SpeedGUI
		speedGUI = (SpeedGUI)GameObject.Find("speedGUI(Clone)").GetComponent("SpeedGUI");
		speedGUI.slideDown();
		speedGUI.setSpeedBtnPos(GameGlobals.instance.speedControlPos);
		speedGUI.setSpeedBtnRotation(GameGlobals.instance.speedControlRotation);
		
		nextCargoPos(currentCartPos);
	}

	IEnumerator bgClickListener(){
		yield return new WaitForSeconds(0.01f);
		MovieClip temp = tipperScene.getChildByName("bgMc") as MovieClip;
		bgElements.findCloudMcs(temp);
		bgElements.findFlowersMCs(tipperScene);
		temp = tipperScene.getChildByName("midBgMc") as MovieClip;
		bgElements.findFlowersMCs(temp);
		bgElements.findTreeMCs(temp);
		
		bgElements.findTreeMCs(tipperScene);
	}
	
	/// <summary>
	/// Waits 5 seconds on a first play and 10 otherwise. tempNr snapshots the counter, so if a
	/// second call comes 3 seconds after the first, the first finds helpNr changed and shows
	/// nothing.
	/// </summary>
	IEnumerator showHelp(){
		helpNr++;
		int tempNr = helpNr;
		if (GameGlobals.instance.firstTimePlaying) {
			yield return new WaitForSeconds(5);
		}else{
			yield return new WaitForSeconds(10);
		}
		if(showHelpFingerTipper && tempNr == helpNr){
			helpFingerTipper.visible = true;
		}
	}	

	//Find next cargoplace in cart
	//Input which cart is current. Changes current cart.
	void nextCargoPos(int cart){
		currentCartPos = cart;
		if(cart == 1){
			currentCart = firstCart;
			if (firstCart.getCurrentFrame() == 4) {
				cargoPos = pos_Ref.x + Mathf.Abs(firstCart.x);
				placedCargo++;
				trainMoving = true;				
			}else{
				currentCartPos++;
				nextCargoPos(currentCartPos);
			}
		}else if(cart == 2){
			currentCart = secondCart;
			if (secondCart.getCurrentFrame() == 4) {
				cargoPos = pos_Ref.x + Mathf.Abs(secondCart.x);
				placedCargo++;
				trainMoving = true;				
			}else{
				currentCartPos++;
				nextCargoPos(currentCartPos);
			}
		}else if(cart == 3){
			currentCart = thirdCart;
			if (thirdCart.getCurrentFrame() == 4) {
				cargoPos = pos_Ref.x + Mathf.Abs(thirdCart.x);
				distTraveled = 0;
				placedCargo++;
				trainMoving = true;				
			}else{
				currentCartPos++;
				nextCargoPos(currentCartPos);
			}
		}else if(cart >= 4){
			cargoPos = (stage.stageWidth*2)/scale;
			solved = true;
			speedGUI.setStartSpeed();
			speedGUI.slideUp();
			trainMoving = true;
			distTraveled = 0;
			oldPos = track.x;
			cleared = true;
			if(!GameGlobals.Instance.gotPassenger){
				steerTrainIsNext = true;
			}
		}
	}
	
	/// <summary>
	/// Ignored while the train moves. After the second tip has been reached the finger stays hidden
	/// for good; otherwise the help timer restarts.
	/// </summary>
	void tipperClick(CEvent e){
		if(!trainMoving){
			audio.PlayOneShot(alterTrain);
			tipperClicked = true;
			//if pressed twice hide help
			if (timesTipped >= 2) {
				showHelpFingerTipper = false;
				helpFingerTipper.visible = false;
			}else{
				helpFingerTipper.visible = false;
			}
			StartCoroutine(showHelp());	
		}
	}
	
	/// <summary>
	/// Called each frame while stopped with a click pending. At frame 40 of the tipper animation,
	/// the first tip reveals contentMc and plays Fill_anim01, and the second reveals contenttopMc
	/// and plays Fill_anim02.
	/// </summary>
	void tipping(){
		if(tipperClicked && !cleared && currentCartPos < 4){
			if(tipper.currentLabel == "start"){
				tipper.play();
				if (tipper.currentFrame == 40) {
					 cargo = currentCart.getChildByName("cargoMc") as MovieClip;
					//Colour hidden in the cart
					if(timesTipped == 1){
						MovieClip contentMc = currentCart.getChildByName("cargoMc").getChildByName("contentMc") as MovieClip;
						contentMc.visible = true;
						cargo.setFrameLabel("Fill_anim01");
						// Remembering the fill label lets Update stop the cargo clip as soon as
						// its label changes.
						currentLabel = cargo.currentLabel;
						cargoTipping = true;
						cargo.play();
					}else if(timesTipped == 2){
						MovieClip contenttopMc = currentCart.getChildByName("cargoMc").getChildByName("contenttopMc") as MovieClip;
						contenttopMc.visible = true;
						cargo.setFrameLabel("Fill_anim02");
						currentLabel = cargo.currentLabel;
						cargoTipping = true;
						cargo.play();
					}
				}
			}else if(tipper.currentLabel == "stop"){
				tipper.stop();
				tipperClicked = false;
				// After the second tip the next cart is looked up, and the tipper is reset for its
				// first tip.
				if (timesTipped >= 2) {
					currentCartPos++;
					nextCargoPos(currentCartPos);
					timesTipped = 1;
					tipper.setFrameLabel("start");
				}else{
					timesTipped++;
					//reset tipper
					tipper.setFrameLabel("start");
				}
			}
		}
	}
	
	/// <summary>
	/// Has three modes. After cleared, speed is half the GUI speed and the running loop's volume is
	/// the GUI speed over 500. On the first approach, within 200 units the speed equals the
	/// remaining distance, clamped to at least 40. Any later approach moves at a flat 100.
	/// </summary>
	void trainJourney(){
		//if train is not yet in position
		if(track.x < cargoPos){
			if(cleared){
				trainSpeed = speedGUI.getSpeed()/2;
				track.x += trainSpeed * Time.deltaTime;
				if (audio.clip == trainRunning) {
					audio.volume = speedGUI.getSpeed()/500;
				}
				if(!audio.isPlaying){
					audio.clip = trainRunning;
					audio.Play();
					audio.loop = true;
				}else if(!sound1Running && !audio.isPlaying){
					audio.clip = trainRunning;
					audio.loop = true;
					audio.Play();
					sound1Running = true;
				}
				// oldPos still holds the previous frame's position here, because Update calls
				// rotateWheels only after this method.
				distTraveled += (track.x - oldPos);
				
			}else if(placedCargo == 1){
				track.x += trainSpeed * Time.deltaTime;
				if ((cargoPos - track.x) < 200) {
					// For example, with 150 units left the speed becomes 150, below 180, so the
					// stop sound plays once; with 30 units left the speed is clamped to 40.
					trainSpeed = (cargoPos - track.x);
					if(!sound2Running && trainSpeed < 180){
						audio.Stop();
						audio.PlayOneShot(trainStop);
						sound2Running = true;
						audio.loop = false;
					}
					if(trainSpeed < 40){
						trainSpeed = 40;
					}
				}else{
					if(!sound1Running && !audio.isPlaying){
						audio.clip = trainRunning;
						audio.loop = true;
						audio.Play();
						sound1Running = true;
					}
					trainSpeed = 200;
				}
				
			}else{
				trainSpeed = 100;
				track.x += trainSpeed * Time.deltaTime;
			}
		}else if(track.x >= cargoPos){
			// On arrival, sound and motion stop, the sound flags reset for the next approach, and
			// the help timer starts; past the third cart the scene ends.
			audio.Stop();
			trainMoving = false;
			sound1Running = false;
			sound2Running = false;
			showHelpFingerTipper = true;
			
			//Show help
			StartCoroutine(showHelp());

			if(currentCartPos > 3){
				nextScreen();
			}
		}
	}
	
	void rotateWheels(){
		// Wheels turn 2 rotation units per track unit moved, so a 5-unit step adds 10 to every
		// wheel.
		rotate = (track.x - oldPos) * 2;
		oldPos = track.x;
		locoBWheel.rotation += rotate;
		locoFWheel.rotation += rotate;
		cart1BWheel.rotation += rotate;
		cart1FWheel.rotation += rotate;
		cart2BWheel.rotation += rotate;
		cart2FWheel.rotation += rotate;
		cart3BWheel.rotation += rotate;
		cart3FWheel.rotation += rotate;
	}
	
	void prevScreen(){
		// The locomotive is handed back before the display tree is cleared, so the next scene can
		// reuse it.
		GameGlobals.Instance.locomotive = locomotive;
		Destroy(gameObject);
		contentHolder.removeAllChildren();
		Instantiate(LevelController.Instance.buildTrain);
	}
	
	void nextScreen(){
		// While the quit menu is open, the switch is deferred, and Update retries it each frame
		// until the menu closes.
		if(LevelController.Instance.showingQuitMenu()){
			waitQuitMenu = true;
		}else{
			GameGlobals.instance.speed = speedGUI.getSpeed();
			GameGlobals.instance.speedControlPos = speedGUI.getSpeedBtnPos();
			GameGlobals.instance.speedControlRotation = speedGUI.getSpeedBtnRotation();
			GameGlobals.Instance.tipperCompleted = true;
			GameGlobals.Instance.locomotive = locomotive;
			Destroy(gameObject);
			DestroyImmediate(GameObject.Find("speedGUI(Clone)"));
			contentHolder.removeAllChildren();
			
			if(GameGlobals.Instance.gotPassenger){
				Application.LoadLevel("lvl_passengers");
			}else{
				Instantiate(LevelController.Instance.steerTrain);
				steerTrainIsNext = true;
			}
		}
	}
	
	void Update(){
		if(waitQuitMenu){
			if(!LevelController.Instance.showingQuitMenu()){
				waitQuitMenu = false;
				nextScreen();
			}
		}else{
			
			// Fades music by 0.5 volume per second; from a volume of 1 it takes about 2 seconds.
			if(steerTrainIsNext && track.x >= (stage.stageWidth * 1.8f)/scale && music[1].volume > 0){
				music[1].volume -= 0.5f * Time.deltaTime;
			}			
			//Make sure the animation stops at the right time, sometimes with two cargo it could contintue
			if(cargoTipping && currentLabel != cargo.currentLabel){
				cargo.stop();
				cargoTipping = false;
			}
			if(trainMoving) {
				trainJourney();
				rotateWheels();
			}else if (tipperClicked) {
				tipping();
			}
			// The stoplight shows frame 4 once the cargo is done and frame 2 while carts remain.
			if(cleared){
				stopLight.gotoAndStop(4);
			}else if(solved){
				stopLight.gotoAndStop(4);
			}else{
				stopLight.gotoAndStop(2);
			}
			// The arrow keys jump straight to the previous or next scene.
			if(Input.GetKeyUp(KeyCode.LeftArrow)){
				prevScreen();
			}
			if(Input.GetKeyUp(KeyCode.RightArrow)){
				nextScreen();
			}
		}
	}
}
