/*
 * Runs the train-driving scene, in which the locomotive and carts built earlier roll to the right
 * over looping parallax scenery while the player sets the speed with a drag handle, pulls a horn
 * and taps a whistle. Start takes the shared stage, content holder and music from LevelController
 * and places the locomotive kept in GameGlobals. It builds three scrolling layers and the driving
 * GUI. Update handles input, sound fades and the 20-second journey timer. LateUpdate then moves
 * the train, the camera pan and the wheels. nextScreen hands the locomotive back to GameGlobals
 * and loads the next level, chosen by which stages are completed.
 */
using UnityEngine;
using System.Collections;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using pumpkin.tweener;
using pumpkin.system;

public class SteerTrain : MonoBehaviour 
{
	private Stage stage;
	private float scaledContentOffSet;
	private float scale;
	private DisplayObjectContainer contentHolder;
	
	private DisplayObjectContainer ulHolder;
	private DisplayObjectContainer ulMidHolder;
	private DisplayObjectContainer bgHolder;
	private Camera followCam;
	/// <summary>
	/// Only a default; Start overwrites it with the speed stored in GameGlobals.
	/// </summary>
	private float speed = 300; //to be 300
	/// <summary>
	/// Screen x the pan tries to keep the locomotive at; targetPanPosition is this minus the
	/// locomotive x.
	/// </summary>
	private float locomotiveScreenOffset = 850;
	
	private MovieClip horn;
	private bool hornPressable = true;
	
	private MovieClip btn_horn;
	private MovieClip btn_wistle;
	
	private MovieClip btn_speed;
	private MovieClip speedControl;
	private bool changingSpeed = false;
	private float speedOrgPos;
	
	private MovieClip tempGoat;
	
	public AudioClip trainRunning;
	public AudioClip trainWhistle;
	public AudioClip trainFlute;
	
	public float GCtime;
	
	private MovieClip driveGUI;
	private MovieClip helperSpeed;
	
	private MovieClip track1;
	private MovieClip track2;
	private MovieClip panHolder_BG1;
	private MovieClip panHolder_ULmid1;
	private MovieClip panHolder_UL1;
	private MovieClip panHolder_BG2;
	private MovieClip panHolder_ULmid2;
	private MovieClip panHolder_UL2;
	
	private MovieClip train; 
	private MovieClip locomotive; 
	private MovieClip firstCart;
	private MovieClip secondCart;
	private MovieClip thirdCart;
	
	public  MovieClip firstCargo;
	public  MovieClip secondCargo;
	public  MovieClip thirdCargo;
	
	//for wheels rotation
	private MovieClip locoBWheel;
	private MovieClip locoFWheel;
	
	private MovieClip cart1BWheel;
	private MovieClip cart1FWheel;
	
	private MovieClip cart2BWheel;
	private MovieClip cart2FWheel;
	
	private MovieClip cart3BWheel;
	private MovieClip cart3FWheel;
	
	private float distTraveled = 0f;
	private float rotate = 0f;
	private float oldPos;
	private float orgSpeedPos;//orginal position for speed control movie clip
	
	/// <summary>
	/// Grows only while speed is above 50; it drives the music fades and the switch to the next
	/// screen at 20 seconds.
	/// </summary>
	private float timeTraveled = 0f;//count time when train started to move.
	
	private float panPosition=0;
	/// <summary>
	/// panPosition eases toward targetPanPosition each frame, so the view trails the locomotive
	/// instead of snapping to it.
	/// </summary>
	private float targetPanPosition;
	
	private AudioSource[] music;
	private BgElements bgElements;
	
	private float origHornPos;
	private bool hornMoving;
	private bool hornPlayed;
	
	private float mouseStartPos;
	private bool waitQuitMenu;
	private Vector2 ulTempPos = new Vector2();
	private Vector2 ulMidTempPos = new Vector2();
	private Vector2 bgTempPos = new Vector2();
	
	private Vector2 ulTempPos2 = new Vector2();
	private Vector2 ulMidTempPos2 = new Vector2();
	private Vector2 bgTempPos2 = new Vector2();
	
	void Start()
	{
		music=LevelController.Instance.music;//other scene had background music, so we reference here
		// Track 2 starts at volume 0 and Update fades it in over the first 10 seconds of travel.
		music[1].Pause();
		music[1].volume=.5f;
		music[2].Play();
		music[2].volume=0f;
		GameGlobals.Instance.currentScene=3;//set prefs to creating train
		
		contentHolder = LevelController.Instance.contentHolder;
		stage = LevelController.Instance.stage;
		scaledContentOffSet = LevelController.Instance.scaledContentOffSet;
		scale = LevelController.Instance.scale;
		
		//PanHolder
		ulHolder=new DisplayObjectContainer();
		// The three layers are added in back-to-front order, so bgHolder, which also holds the
		// locomotive, draws over both upper layers.
		contentHolder.addChild(ulHolder);
		ulMidHolder=new DisplayObjectContainer();
		contentHolder.addChild(ulMidHolder);
		
		bgHolder=new DisplayObjectContainer();
		contentHolder.addChild(bgHolder);
		
		panHolder_BG1 = new MovieClip("flas/loop_screen.swf:panholder_BG");
		panHolder_ULmid1 = new MovieClip("flas/loop_screen.swf:panholderULmid");
		panHolder_UL1 = new MovieClip("flas/loop_screen.swf:panholderUL");
	
		track1 = panHolder_BG1.getChildByName("trackpos_ref") as MovieClip;
		//panholder order they're added to stage
		ulHolder.addChild(panHolder_UL1);
		ulMidHolder.addChild(panHolder_ULmid1);
		bgHolder.addChild(panHolder_BG1); //speed = 1;
		
		//invoke panholders and set initial positions
		int panOffSetX=500;
		panHolder_BG1.x -= panOffSetX;
		panHolder_UL1.x -= panOffSetX;
		panHolder_ULmid1.x -= panOffSetX;
	
		locomotive = GameGlobals.Instance.locomotive;
		locomotive.x = 800;
		locomotive.y =	track1.y;
		locomotive.scaleX =	1f;
		locomotive.scaleY = 1f;
		
		// With x = 800 this gives 850 - 800 = 50, and panPosition is set to the same value so the
		// first frame starts with no easing jump.
		targetPanPosition = locomotiveScreenOffset-locomotive.x;
		panPosition = targetPanPosition;//set init position;
		
		locoBWheel = locomotive.getChildByName("backWheelMc") as MovieClip;
		locoFWheel = locomotive.getChildByName("frontWheelMc") as MovieClip;
		
		firstCart = locomotive.getChildByName("firstCart") as MovieClip;
		secondCart = locomotive.getChildByName("secondCart") as MovieClip;
		thirdCart = locomotive.getChildByName("thirdCart") as MovieClip;
		
		cart1BWheel = firstCart.getChildByName("backwheelMc") as MovieClip;
		cart1FWheel = firstCart.getChildByName("frontwheelMc") as MovieClip;
		
		cart2BWheel = secondCart.getChildByName("backwheelMc") as MovieClip;
		cart2FWheel = secondCart.getChildByName("frontwheelMc") as MovieClip;
		
		cart3BWheel = thirdCart.getChildByName("backwheelMc") as MovieClip;
		cart3FWheel = thirdCart.getChildByName("frontwheelMc") as MovieClip;
		
		bgHolder.addChild(locomotive);
		
		// Called once here so the layers and panholders are positioned before the first frame is
		// drawn.
		trainJourney();
		
		//gui
		driveGUI = new MovieClip("flas/loop_screen.swf:driving_gui");
		contentHolder.addChild(driveGUI);
		helperSpeed = driveGUI.getChildByName("FingerDragMc") as MovieClip;
		helperSpeed.gotoAndStop(1);
		helperSpeed.visible = false;
		helperSpeed.mouseEnabled = false;
		
		horn = driveGUI.getChildByName("draleTraMc") as MovieClip;
		horn.gotoAndStop(1);
		horn.mouseChildrenEnabled=false;
		// Places the horn near the right screen edge, corrected by the scaled content offset.
		horn.x = (1364f - scaledContentOffSet - horn.width * 1.2f);
		
		horn.addEventListener(MouseEvent.MOUSE_DOWN,hornStart);
		horn.addEventListener(MouseEvent.MOUSE_UP,hornStop);
		
		// Rest position that horn drags are clamped against and that the return tween goes back
		// to.
		origHornPos = horn.y;
		
		btn_wistle= driveGUI.getChildByName("wisBtnMc") as MovieClip;
		btn_wistle.gotoAndStop(1);
		btn_wistle.mouseChildrenEnabled=false;
		btn_wistle.addEventListener(MouseEvent.MOUSE_DOWN,wistleStart);
		
		speedControl = driveGUI.getChildByName("guiref") as MovieClip;
		btn_speed = driveGUI.getChildByName("handleMc") as MovieClip;
		speedOrgPos = speedControl.x;//beginning position of speed control
		btn_speed.x = speedOrgPos;
		btn_speed.mouseChildrenEnabled = false;
		// Reference point for the handle's tilt; rotation is 0.1 degree per pixel away from this
		// x.
		orgSpeedPos = btn_speed.x;//orginal speed position. changing value keep on old pos.
		
		btn_speed.addEventListener(MouseEvent.MOUSE_DOWN,speedControlStart);
		btn_speed.addEventListener(MouseEvent.MOUSE_UP,speedControlStop);
		
		//background elements	
		gameObject.AddComponent("BgElements");
		bgElements = GetComponent<BgElements>();
		StartCoroutine(bgClickListener());
		
		STFAnalytics.LogEvent("SteerTrain started");
		
		// Restores the speed, handle position and handle tilt saved in GameGlobals, replacing the
		// values set above.
		speed = GameGlobals.instance.speed;
		btn_speed.x = GameGlobals.instance.speedControlPos;
		btn_speed.rotation = GameGlobals.instance.speedControlRotation;
	}
	
	/// <summary>
	/// Waits briefly before searching the panholders for clouds, trees and flowers and before
	/// moving the goat.
	/// </summary>
	IEnumerator bgClickListener() {
		//NEW BG ELEMENTS, SHOULD START INSTANTLY
		yield return new WaitForSeconds(0.01f);
		bgElements.findCloudMcs(panHolder_UL1);
		bgElements.findTreeMCs(panHolder_BG1);
		bgElements.findTreeMCs(panHolder_ULmid1);
		bgElements.findFlowersMCs(panHolder_BG1);
		bgElements.findFlowersMCs(panHolder_ULmid1);
		
		//Dyrgoat
		tempGoat = panHolder_BG1.getChildByName("dyrGoat1Mc") as MovieClip;
		// Converts the goat's position to global and then into bgHolder space, so it keeps its
		// screen place after being moved to a new parent.
		Vector2 dyrpos1 = panHolder_BG1.localToGlobal(new Vector2(tempGoat.x, tempGoat.y));
		Vector2 dyrpos2 = bgHolder.globalToLocal(new Vector2(dyrpos1.x, dyrpos1.y));
		
		panHolder_BG1.removeChild(tempGoat);
		bgHolder.addChild(tempGoat);
		
		tempGoat.x = dyrpos2.x;
		tempGoat.y = dyrpos2.y;
	}

	void hornStart(CEvent e)
	{
		if(hornPressable)
		{
			hornMoving = true;
			// Stores the pointer y so Update moves the horn by the drag distance, not straight to
			// the pointer.
			mouseStartPos =	driveGUI.mouseY;
		}
	}
	
	void hornStop(CEvent e)
	{
		hornMoving = false;
		hornPressable = false;
		// Slides the horn back to its rest y in 0.5 s; presses are ignored until activatehorn runs
		// when the tween ends.
		Tweener.addTween(horn, Tweener.Hash("time",0.5f,"y",origHornPos,"transition","easeOutSine")).OnComplete(activatehorn);
	}
	
	void activatehorn()
	{
		hornPressable = true;
	}
	
	void wistleStart(CEvent e)
	{
		btn_wistle.looping = false;
		btn_wistle.setFrameLabel("click");
		btn_wistle.play();
		
		LevelController.Instance.audio.PlayOneShot(trainWhistle);
	}
	
	void speedControlStart(CEvent e)
	{
		changingSpeed = true;
	}
	
	void speedControlStop(CEvent e)
	{	
		changingSpeed = false;
	}
	
	void checkPosition()
	{		
		if(changingSpeed)
		{
			// The handle only follows the pointer while inside the control's width; the 8% clamps
			// below keep it inside, so the check keeps passing.
			if(btn_speed.x > speedOrgPos-speedControl.width/ 2  &&  btn_speed.x <  speedOrgPos+speedControl.width/2)
			{			
				//changes the speed according to speed control pos
				btn_speed.x = contentHolder.mouseX;	
				// Speed grows with distance from the left edge. With width 400 and the handle
				// centred, speed = (200 + 0) * 1.75 = 350. It is then clamped to 0..600.
				speed = (speedControl.width/2+btn_speed.x-speedOrgPos) *1.75f ;
				
				if(speed<0) speed=0;
				if(speed>speedControl.width*1.5f) speed=speedControl.width*1.5f;
				
				//rotates spedd control pointer
				btn_speed.rotation = (btn_speed.x - orgSpeedPos) * 0.1f;

				//makes sure that speed control pointer does not move beyond control area
		    	if(btn_speed.x > speedOrgPos+speedControl.width/2-speedControl.width*0.08f)
		    	{
					btn_speed.x = speedOrgPos+speedControl.width/2-speedControl.width*0.08f;
					btn_speed.rotation = (btn_speed.x - orgSpeedPos) * 0.1f;
	    		}
	    		
	    		if(btn_speed.x < speedOrgPos-speedControl.width/2+speedControl.width*0.08f)
	    		{
	    			btn_speed.x = speedOrgPos-speedControl.width/2+speedControl.width*0.08f;
					btn_speed.rotation = (btn_speed.x - orgSpeedPos) * 0.1f;
	    		}
			}
		}		
	}
	
	void trainJourney()
	{
		// Moves the locomotive speed pixels per second; the pan then closes the gap at a rate of 3
		// per second.
		locomotive.x = locomotive.x + (speed * Time.deltaTime);
		targetPanPosition = locomotiveScreenOffset-locomotive.x;
		panPosition += (targetPanPosition-panPosition)* (Time.deltaTime * 3);//has to be * time.deltaTime
		
		//INSTANTANEOUS CLOUDSCROLLING
		bgHolder.x = panPosition;
		ulHolder.x = panPosition*0.3f;
		ulMidHolder.x = panPosition*0.6f;
		
		ulTempPos2.x = panHolder_UL1.x;
		ulTempPos2.y = panHolder_UL1.y;
		ulMidTempPos2.x = panHolder_ULmid1.x;
		ulMidTempPos2.y = panHolder_ULmid1.y;
		bgTempPos2.x = panHolder_BG1.x;
		bgTempPos2.y = panHolder_BG1.y;
		
		// Positions are tested in global, scaled screen space, so the thresholds below are
		// multiplied by scale.
		ulTempPos = ulHolder.localToGlobal(ulTempPos2);
		ulMidTempPos = ulMidHolder.localToGlobal(ulMidTempPos2);
		bgTempPos = bgHolder.localToGlobal(bgTempPos2);
		
		//MOVING THE PANHOLDERS
		if(bgTempPos.x <= -2340 * scale){
			panHolder_BG1.x = panHolder_BG1.x + 2340;
			
			tempGoat.x += 2340;
		}
		if(ulTempPos.x <= -1700 * scale){
			panHolder_UL1.x = panHolder_UL1.x + 1700;
		}
		if(ulMidTempPos.x <= -3000 * scale){
			panHolder_ULmid1.x = panHolder_ULmid1.x + 3000;
		}
	}
	
	void rotateWheels()
	{
		//rotates the wheels of locomotive and the carts. but only visually
		distTraveled = locomotive.x - oldPos;
		oldPos = locomotive.x;
		rotate = distTraveled;
		
		locoBWheel.rotation +=rotate;
		locoFWheel.rotation += rotate;
		
		cart1BWheel.rotation += rotate;
		cart1FWheel.rotation += rotate;
		
		cart2BWheel.rotation += rotate;
		cart2FWheel.rotation += rotate;
		
		cart3BWheel.rotation += rotate;
		cart3FWheel.rotation += rotate;
	}
	
	void prevScreen()
	{
		// Clears the scene and creates the train-building screen again.
		Destroy(gameObject);
		contentHolder.removeAllChildren();
		Instantiate(LevelController.Instance.buildTrain);
	}
	
	void nextScreen()
	{
		// If the quit menu is open, the move is deferred; Update polls each frame and calls this
		// again once the menu closes.
		if(LevelController.Instance.showingQuitMenu()){
			waitQuitMenu=true;
			return;
		}
		// Keeps the locomotive, with its carts and cargo, in GameGlobals so the next scene can
		// show it.
		GameGlobals.Instance.locomotive=locomotive;
		Destroy(gameObject);
		contentHolder.removeAllChildren();
		System.GC.Collect();

		//next level logic
		if(GameGlobals.Instance.bridgeCompleted == false){
			Application.LoadLevel("lvl_buildBridge");
		}else if(GameGlobals.Instance.obstaclesCompleted == false){
			Application.LoadLevel("lvl_obstacle");
		}else if(GameGlobals.Instance.topDownCompleted == false){
			Application.LoadLevel("lvl_topDown");
		}else if(GameGlobals.Instance.boardedPassengers == true){
			Application.LoadLevel("lvl_passengers");
		}else{
			Application.LoadLevel("lvl_endStation");
		}
		
		music[2].Pause();
	}

	void Update()
	{
		// While a screen change is pending, all other input and movement handling is skipped.
		if(waitQuitMenu){
			if(!LevelController.Instance.showingQuitMenu()){
				waitQuitMenu=false;
				nextScreen();
			}
			return;
		}
		
		// Music fades out at 0.5 per second from 19 seconds of travel, just before the switch at
		// 20.
		if(timeTraveled >= 19 && music[2].volume > 0){
			music[2].volume -= .5f * Time.deltaTime;
		}
		if(timeTraveled <= 10 && music[2].volume < 0.5f){
			music[2].volume += .5f * Time.deltaTime;
		}
		
		if(hornMoving)
		{
			// Horn y is kept between its rest position and 30% of stage height. It follows the
			// pointer only when the pointer is below where the drag started.
			if(horn.y < origHornPos){
				horn.y = origHornPos;
			}else if(horn.y > stage.stageHeight * 0.3f / scale - 10){
				horn.y = stage.stageHeight * 0.3f / scale;
			}else if(driveGUI.mouseY - mouseStartPos >= 0){
				horn.y = driveGUI.mouseY - (mouseStartPos - origHornPos);
			}
			// The flute plays once each time the pointer is pulled more than a third of the stage
			// height from rest; moving back within that range allows it again.
			if(Mathf.Abs(origHornPos - driveGUI.mouseY) > stage.stageHeight/3)
			{
				if(!hornPlayed)
				{
					LevelController.Instance.audio.PlayOneShot(trainFlute);
					hornPlayed = true;
				}
			}
			else
			{
				hornPlayed = false;
			}
		}

		// Engine volume follows speed: 300 gives 0.6, and speeds above 500 give values over 1.
		audio.volume = speed / 500;
			
		if(!audio.isPlaying) 
		{
			audio.clip = trainRunning;
			audio.Play();
			audio.loop = true;
		}
		
		//countdow from 20 to next screen when train started to move
		if(speed>50)
		{
			timeTraveled = timeTraveled + Time.deltaTime;
			// Journey time only counts while speed is above 50, so a stopped train never leaves
			// the scene by timer.
			if(timeTraveled>=20) nextScreen();
		}
		
		// A mouse-up anywhere ends the speed drag and releases the horn, since the buttons' own
		// MOUSE_UP only fires over them.
		if(Input.GetMouseButtonUp(0)) 
		{
			changingSpeed = false;
			
			if(hornMoving)
			{
				hornMoving = false;
				Tweener.addTween(horn, Tweener.Hash("time",0.5f,"y",origHornPos,"transition","easeOutSine")).OnComplete(activatehorn);
				hornPressable = false;
			}
			
			//x val of handle
			if(btn_speed.x > speedOrgPos+speedControl.width/2-speedControl.width*0.08f)
			{
				btn_speed.x = speedOrgPos+speedControl.width/2-speedControl.width*0.08f;
			}
			if(btn_speed.x < speedOrgPos-speedControl.width/2+speedControl.width*0.08f)
   		 	{
    			btn_speed.x = speedOrgPos-speedControl.width/2+speedControl.width*0.08f;
    		}
		}
		
		//	check for keyboard events
		if (Input.GetKeyUp(KeyCode.LeftArrow))
			prevScreen();
		if (Input.GetKeyUp(KeyCode.RightArrow))
			nextScreen();
		
		if(changingSpeed) checkPosition();
		
	}
	
	//	LateUpdate functions
	void LateUpdate()
	{
		// Runs after Update, so speed changes made by input this frame apply to the movement, pan
		// and wheel turn of the same frame.
		trainJourney();
		rotateWheels();
	}
}
