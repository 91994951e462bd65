/*
 * Runs the end station scene. Start builds the intro animation, parks the shared locomotive one
 * stage width left of the track marker and tweens it in. Update fades the music up, switches the
 * train sounds as the train nears its stop, spins the wheels by distance moved and reacts to
 * animation labels. A frame script on frame 254 stops the animation and starts endGame, which
 * waits out the confetti, clears it and loads the main menu. Leaving is postponed while the quit
 * menu is open, and the arrow keys jump back to steering or forward to the menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using pumpkin.events;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.text;

using pumpkin.tweener;
using pumpkin.note;
using pumpkin.utils;
public class EndStation : MonoBehaviour {

	private SpeedGUI speedGUI;
	private BgElements bgElements;
	private bool trainMoving = true;
	private bool showConfetti = true;
	Stage stage;
	DisplayObjectContainer contentHolder;
    float scaledContentOffSet;
    private float scale;
	 MovieClip endStation;
	 MovieClip track, locomotive,
	 firstCart, secondCart, thirdCart, locoDriver;
	public MovieClip firstCargo, secondCargo, thirdCargo;
	MovieClip  locoBWheel, locoFWheel, cart1BWheel,
		 cart1FWheel, cart2BWheel, cart2FWheel, cart3BWheel, cart3FWheel;
    float rotate;
    float oldPos;
    Vector2 locoTempPos, trainDest, trainDest2;
	
    public AudioClip trainStop, trainRunning;
	private bool sound1Running, sound2Running;
	private AudioSource[] music;
	private GameObject goConfettiShower;
	private ConfettiShower confettiShower;
	private MovieClip confettiShowerHolder;
	private bool confettiCreated;
	private float confettiStartTime;
	private	float CONFETTI_DURATION;
	private bool waitQuitMenu;

	// Use this for initialization
	void Start () {
		Debug.Log ("endstattion");
		
		 music = LevelController.Instance.music;
  		 music[1].Play();
  		music[1].volume = 0;
		
	    GameGlobals.instance.firstTimePlaying = false;
		
		contentHolder = LevelController.Instance.contentHolder;
		stage = LevelController.Instance.stage;
		
		endStation = new MovieClip("flas/endScreen.swf:IntroAnim");
		
		// When the animation reaches frame 254, stopMc halts it and begins the exit countdown.
		endStation.addFrameScript(254, stopMc);
		
		contentHolder.addChild(endStation);
		  
    	track = endStation.getChildByName("trackpos_ref") as MovieClip;
    	trainDest = endStation.localToGlobal(new Vector2(track.x, track.y));
	    locomotive = GameGlobals.Instance.locomotive;
	    locomotive.scaleX = 1.5f;
	    locomotive.scaleY = 1.5f;
	    locomotive.x = -stage.stageWidth;
	    locomotive.y = 0;
	    
	    locoBWheel = locomotive.getChildByName("backWheelMc") as MovieClip;
	    locoFWheel = locomotive.getChildByName("frontWheelMc") as MovieClip;
	    firstCart = locomotive.getChildByName("firstCart") as MovieClip;
	    secondCart = locomotive.getChildByName("secondCart") as MovieClip;
	    thirdCart = locomotive.getChildByName("thirdCart") as MovieClip;
	    
	    cart1BWheel = firstCart.getChildByName("backwheelMc") as MovieClip;
	    cart1FWheel =firstCart.getChildByName("frontwheelMc") as MovieClip;
	    cart2BWheel =secondCart.getChildByName("backwheelMc") as MovieClip;
	    cart2FWheel =secondCart.getChildByName("frontwheelMc") as MovieClip;
	    cart3BWheel =thirdCart.getChildByName("backwheelMc") as MovieClip;
	    cart3FWheel =thirdCart.getChildByName("frontwheelMc") as MovieClip;
	    
	    // The driver child is named "trainguyMc" on frame 4 and "trainGuyMc" on the other frames.
	    if (locomotive.currentFrame == 4){
	    locoDriver = locomotive.getChildByName("trainguyMc") as MovieClip;
	    }else{
	    locoDriver = locomotive.getChildByName("trainGuyMc") as MovieClip;
	    }
	    
	    // From here on, the locomotive's x and y are local to the track marker.
	    track.addChild(locomotive);
    	trainDest = endStation.localToGlobal(new Vector2(track.x, track.y));

	    
    	CONFETTI_DURATION = 4.835f;

    	confettiShowerHolder = endStation.getChildByName("mcConfettiHolder") as MovieClip;	
  		// Keeps the confetti layer from taking mouse input.
  		confettiShowerHolder.mouseEnabled = false;

    	movingTrainTest();

		StartCoroutine(loadGUI());
		gameObject.AddComponent("BgElements");
		bgElements = GetComponent<BgElements>();
	    StartCoroutine(bgClickListener());
	    
	    STFAnalytics.LogEvent("EndStation started");
	}
	
	/// <summary>
	/// Waits briefly, then finds the speed GUI clone by name and slides it down; Find gives null if
	/// that clone does not exist yet.
	/// </summary>
	IEnumerator loadGUI()
	{
		//Wait a little since contentHolder isnt created otherwise
		yield return new WaitForSeconds(0.01f);
		contentHolder = LevelController.Instance.contentHolder;
		speedGUI = (SpeedGUI)GameObject.Find("speedGUI(Clone)").GetComponent("SpeedGUI");
		speedGUI.slideDown();
	}
	
	 /// <summary>
	 /// After the same short delay, hands the cloud, flower and tree clips from the three
	 /// background layers to BgElements.
	 /// </summary>
	 IEnumerator bgClickListener()
    {
    	yield return new WaitForSeconds(0.01f);
    	
    	MovieClip bg = endStation.getChildByName("bgMc") as MovieClip;
    	bgElements.findCloudMcs(bg);
    	MovieClip front = endStation.getChildByName("forgroundMc") as MovieClip;
    	MovieClip midBg = endStation.getChildByName("midBgMc") as MovieClip;
    	bgElements.findFlowersMCs(front);
   		bgElements.findFlowersMCs(midBg);
   		bgElements.findTreeMCs(midBg);
    }

    private void stopMc(CEvent e) {
        MovieClip mc = e.currentTarget as MovieClip;
    	mc.stop();
    	StartCoroutine(endGame());
    }
	
	/// <summary>
	/// With confetti on, waits 3 s and then destroys both the shower and the scrap holder, found by
	/// its name; without confetti, waits 2 s.
	/// </summary>
	private IEnumerator endGame(){
		if(showConfetti){
			yield return new WaitForSeconds(3);
			Destroy(goConfettiShower);
			Destroy(GameObject.Find("goConfettiScrapsHolder"));
		}else{
			yield return new WaitForSeconds(2);
		}
		nextScreen();
	}

	
	/// <summary>
	/// The recorded start time plus CONFETTI_DURATION decides when Update stops the shower.
	/// </summary>
	public void createdConfettiShower()
	{
		confettiStartTime = Time.realtimeSinceStartup;
		goConfettiShower = new GameObject("goConfettiShowerHolder");
		confettiShower = goConfettiShower.AddComponent("ConfettiShower") as ConfettiShower;
		confettiShower.init();
		
		confettiShowerHolder.addChild(confettiShower.mc);
	}
	
	/// <summary>
	/// The check uses the global position from the previous call, which starts at zero. Within 200
	/// px of the destination the looping running sound gives way to a one-shot stop sound, e.g.
	/// destination 900 and train at 750 leaves a gap of 150. Each sound starts once because of its
	/// flag, and reaching the destination ends all further calls.
	/// </summary>
	private void trainJourney()
	    {
	    	if(locoTempPos.x<trainDest.x){
	    		locoTempPos = track.localToGlobal(new Vector2(locomotive.x, locomotive.y));
	    		trainDest = endStation.localToGlobal(new Vector2(track.x, track.y));
	    		if(trainDest.x - locoTempPos.x < 200){
	    			if(!sound2Running){
		    			audio.Stop();
			            audio.PlayOneShot(trainStop);
		            	sound2Running = true;
	    			}
		        }else if(!sound1Running){
	        		audio.clip = trainRunning;
			        audio.loop = true;
		            audio.Play();
		            sound1Running = true;
		            }
		           
	        }else if(locoTempPos.x>=trainDest.x){
	        	trainMoving = false;
	        }
	     }
	
	   private void rotateWheels(){
	    	// Wheel spin is twice the x distance moved since the last frame: moving 5 adds 10
	    	// degrees to each of the eight wheels.
	    	rotate = (locomotive.x - oldPos) * 2;
	    	oldPos = locomotive.x;
	    	locoBWheel.rotation += rotate;
	    	locoFWheel.rotation += rotate;
	    	cart1BWheel.rotation += rotate;
	    	cart1FWheel.rotation += rotate;
	    	cart2BWheel.rotation += rotate;
	    	cart2FWheel.rotation += rotate;
	    	cart3BWheel.rotation += rotate;
	    	cart3FWheel.rotation += rotate;
	    
	    }
	    
	    /// <summary>
	    /// Hands the locomotive back to GameGlobals, removes this scene and all confetti, then
	    /// instantiates the steering scene.
	    /// </summary>
	    private void prevScreen(){
	    	GameGlobals.Instance.locomotive = locomotive;
	    	Destroy(gameObject);
	    	Destroy(goConfettiShower);
	    	Destroy(GameObject.Find("goConfettiScrapsHolder"));
	    	contentHolder.removeAllChildren();	
	    	Instantiate(LevelController.Instance.steerTrain);
	    }
	    
	    private void nextScreen(){
	    	// While the quit menu is open, the exit is deferred, and Update retries it each frame
	    	// until the menu closes.
	    	if(LevelController.Instance.showingQuitMenu()){
         		waitQuitMenu = true;
	    		return;
	    	}
	    	GameGlobals.Instance.locomotive = locomotive;
	    	Destroy(gameObject);
	    	DestroyImmediate(GameObject.Find("speedGUI(Clone)"));
	    	contentHolder.removeAllChildren();
	    	Resources.UnloadUnusedAssets();
	    	Application.LoadLevel("lvl_mainMenu");
	    }
	   
	 
	   private void movingTrainTest(){
	     	Tweener.removeTweens(locomotive);
	     	// trainDest2 keeps its default zero, so the tween carries the locomotive over 3 s to x
	     	// 0, the track marker's own origin.
	     	Tweener.addTween(locomotive, Tweener.Hash("time", 3.0f, "x", trainDest2.x,  "transition", "easeOutSine"));
	    }

	// Update is called once per frame
	void Update () 
	{ 
	    if(waitQuitMenu){
	    	if(!LevelController.Instance.showingQuitMenu()){
	    		waitQuitMenu = false;
	    		nextScreen();
	    	}
	    	// While waiting on the quit menu, no other per-frame work runs.
	    	return;
	    }
	    // Ramps the volume 0.5 per second up to 0.5, so starting from 0 it takes about one second.
	    if (music[1].volume < 0.5f) 
	        music[1].volume += 0.5f * Time.deltaTime;
	        
	    if(trainMoving){
        	trainJourney();
        	rotateWheels();
	    }
	   
	    
	    // The shower is created once, on the animation label, and stopped once the duration has
	    // passed.
	    if (showConfetti && !confettiCreated && endStation.currentLabel == "start_confetti_shower")
		{
			createdConfettiShower();
			confettiCreated = true;
		}
		else if (showConfetti && confettiCreated && confettiShower.state != 3 && Time.realtimeSinceStartup >= confettiStartTime + CONFETTI_DURATION)
		{
			confettiShower.stop();
		}
		
		// Without the generated shower, the five confetti clips placed in the animation are hidden
		// on every frame spent at this label.
		if (!showConfetti && endStation.currentLabel == "start_confetti_shower")
		{
			MovieClip scrap = endStation.getChildByName("mcconf0") as MovieClip;
			scrap.visible = false;
			
			scrap = endStation.getChildByName("mcconf1") as MovieClip;
			scrap.visible = false;
			
			scrap = endStation.getChildByName("mcconf2") as MovieClip;
			scrap.visible = false;
			
			scrap = endStation.getChildByName("mcconf3") as MovieClip;
			scrap.visible = false;
			
			scrap = endStation.getChildByName("mcconf4") as MovieClip;
			scrap.visible = false;
		}
		
		if(endStation.currentLabel == "hideGuyInTrain"){
			locoDriver.visible = false;
		}
		
	    if(Input.GetKeyUp(KeyCode.LeftArrow)){
	    	Debug.Log("pressed prev, from steering");
	    	prevScreen();
	    }
	    if(Input.GetKeyUp(KeyCode.RightArrow)){
	    	Debug.Log("pressed next, from steering");
	    	nextScreen();
	    }
	}
}
