/*
 * Runs one obstacle scene: the player's assembled train rolls in from the left and stops before a
 * level crossing, a water pump or a fuel pump, and the player must work that obstacle before
 * driving off. Start builds the scene from a Flash clip, picks the obstacle and mounts the shared
 * locomotive on the moving track clip, and two short coroutines then hook up the speed control and
 * the background elements. Each Update moves the track while trainMoving is set; otherwise it
 * advances the chosen obstacle's label-driven animation, which clicks push forward. Clearing the
 * obstacle sets a far target and lets the speed control drive the train. On arrival the locomotive
 * and speed settings go to GameGlobals and the next scene loads.
 */
using System.Collections;
using UnityEngine;

using pumpkin.swf;
using pumpkin.events;
using pumpkin.display;

public class Obstacle : MonoBehaviour {
	
	/// <summary>
	/// These clips play on this object's audio source. trainRunning is the looping drive sound,
	/// gasFill is the looping fill sound for both pumps, and StoplightPress plays when an obstacle
	/// is cleared.
	/// </summary>
	public AudioClip trainStop;
	public AudioClip trainStart;	
	public AudioClip trainRunning;
	public AudioClip StoplightPress;
	public AudioClip alterTrain;
	public AudioClip gasHose;
	public AudioClip gasFill;
	
	/// <summary>
	/// Each flag lets its sound start only once per leg: sound1Running guards the running loop and
	/// sound2Running guards the stop or start clip. Both reset when the train reaches its target.
	/// </summary>
	private bool sound1Running = false, sound2Running = false;
	
	/// <summary>
	/// Approach speed in track units per second. Near the stop point it is replaced by the
	/// remaining distance, and after clearing it follows half the speed control's value.
	/// </summary>
	private float trainSpeed = 200f;
	
	private bool trainMoving = true;
	
	private SpeedGUI speedGUI; 
	private BgElements bgElements;
	
	private Stage stage;
	private DisplayObjectContainer contentHolder;
	
	/// <summary>
	/// Comes from LevelController and is subtracted from 1364 when right-aligning the gauge panels.
	/// </summary>
	private float scaledContentOffSet;
	
	
	private MovieClip obstacles;

	/// <summary>
	/// 1 is the level crossing, 2 the water pump and 3 the fuel pump; it is also the frame the main
	/// clip rests on.
	/// </summary>
	private int obstacleType;
	
	/// <summary>
	/// Set by a click while the train is stopped and kept set while the obstacle animation runs, so
	/// the per-frame handlers keep stepping it until they reset it.
	/// </summary>
	private bool obstacleClicked = false;
	
	private MovieClip stopLight;
	private MovieClip boom;
	private MovieClip waterPump;
	private MovieClip gasPump;
	
	private MovieClip boomClicker;
	private MovieClip waterPumpClicker;
	private MovieClip gasPumpClicker;
	private MovieClip waterPumpFiller;
	private MovieClip gasPumpFiller;
	
	private MovieClip gasExtre;
	private MovieClip waterExtre;
	
	private MovieClip pos_Ref;
	private MovieClip pos_Ref_boom;
	
	private MovieClip helpFingerBoom;
	private MovieClip helpFingerWater;
	private MovieClip helpFingerGas;
	private bool showHelpFingerBoom = false;
	private bool showHelpFingerLight = false;
	private bool showHelpFingerWater = false;
	private bool showHelpFingerGas = false;

	private MovieClip track;
	private MovieClip locomotive, firstCart, secondCart, thirdCart;
	private MovieClip locoBWheel, locoFWheel, cart1BWheel, cart1FWheel, cart2BWheel, cart2FWheel, cart3BWheel, cart3FWheel;
	
	/// <summary>
	/// X position the track must reach before the train stops. It starts as the obstacle's
	/// reference clip position and becomes stageWidth + 1000 once cleared, so the train leaves the
	/// screen.
	/// </summary>
	private float trainPos = 0f;
	/// <summary>
	/// Distance driven since clearing; the start sound is chosen for the first 250 units.
	/// </summary>
	private float distTraveled = 0f;
	private float rotate, oldPos;
	
	/// <summary>
	/// solved and cleared are set together when the obstacle is done. cleared switches trainJourney
	/// to speed-control driving and makes arrival load the next scene.
	/// </summary>
	private bool cleared = false, solved = false;
	private bool startedDriving = false;
	
	/// <summary>
	/// Marks a pump's second phase: the pump has stopped on its back label, and the next click
	/// plays it on to start.
	/// </summary>
	private bool fillingWater = false, fillingGas = false;
		
		
	private AudioSource[] music;
		
	// Use this for initialization
	void Start () {
		// Background music on index 1 starts silent and is faded by Update.
		music = LevelController.Instance.music;
		music[1].Play();
		music[1].volume = 0f;
		
		contentHolder = LevelController.Instance.contentHolder;
		scaledContentOffSet = LevelController.Instance.scaledContentOffSet;
		stage = LevelController.Instance.stage;
		
		obstacles = new MovieClip("flas/obstacle_screen.swf:MainObstacle");
		obstacles.stop();
		contentHolder.addChild(obstacles);
		
		pos_Ref = obstacles.getChildByName("pos_ref") as MovieClip;
		pos_Ref_boom = obstacles.getChildByName("pos_ref_boomMc") as MovieClip;
		
		//STOPLIGHT OBSTACLE
		stopLight = obstacles.getChildByName("stopLightMc") as MovieClip;
		
		//LEVLEX-OBSTACLE
		boom = obstacles.getChildByName("boomMc") as MovieClip;
		boomClicker = obstacles.getChildByName("clickCatcherBoom") as MovieClip;
		boomClicker.addEventListener(MouseEvent.MOUSE_DOWN, ObstacleClick);
		helpFingerBoom = obstacles.getChildByName("FingerBoomMc") as MovieClip;
		helpFingerBoom.mouseEnabled = false;
		helpFingerBoom.play();
		boom.stop();
		
		//WATER-OBSTACLE
		obstacles.setFrame(2);
		waterPump = obstacles.getChildByName("waterMc") as MovieClip;
		waterPump.addEventListener(MouseEvent.MOUSE_DOWN, ObstacleClick);
		helpFingerWater = obstacles.getChildByName("FingerWaterMc") as MovieClip;
		helpFingerWater.mouseEnabled = false;
		helpFingerWater.play();
		waterPump.stop();
		waterExtre = obstacles.getChildByName("waterExtreMc") as MovieClip;
		waterPumpFiller = waterExtre.getChildByName("waterGaugeMc") as MovieClip;
		waterPumpFiller.stop();
		// Right-aligns the gauge panel: with offset 0 and a 100-wide gauge, x = 1364 - 120 = 1244.
		// Update repeats this each frame so the panel follows the gauge's current width.
		waterExtre.x = (1364 - scaledContentOffSet) - waterPumpFiller.width * 1.2f;
		
		//GAS-OBSTACLE
		obstacles.setFrame(3);
		gasPump = obstacles.getChildByName("gassMc") as MovieClip;
		gasPump.addEventListener(MouseEvent.MOUSE_DOWN, ObstacleClick);
		helpFingerGas = obstacles.getChildByName("FingerGassMc") as MovieClip;
		helpFingerGas.mouseEnabled = false;
		gasPump.stop();
		helpFingerGas.play();
		gasExtre = obstacles.getChildByName("gasExtreMc") as MovieClip;
		gasPumpFiller = gasExtre.getChildByName("gasGaugeMc") as MovieClip;
		gasPumpFiller.stop();
		gasExtre.x = (1364 - scaledContentOffSet) - gasPumpFiller.width * 1.2f;

		// The int overload excludes the upper bound, so this yields 1, 2 or 3. Any non-crossing
		// result becomes gas when the locomotive shows frame 1 or 4 and water otherwise, so the
		// crossing comes up about a third of the time.
		obstacleType = Random.Range(1, 4);
		
		if(obstacleType != 1) {
			if(GameGlobals.instance.locomotive.getCurrentFrame() == 1 || GameGlobals.instance.locomotive.getCurrentFrame() == 4) {
				obstacleType = 3;
			} else {
				obstacleType = 2;
			}
		}
		
		obstacles.gotoAndStop(obstacleType);
		
		track = obstacles.getChildByName("trackpos_ref") as MovieClip;
		// Starts the train 700 units left of its placed position so it drives in.
		track.x = track.x-700;
		
		stopLight = obstacles.getChildByName("stopLightMc") as MovieClip;
		
		if (obstacleType == 1) {
			trainPos = pos_Ref_boom.x;
		} else {
			trainPos = pos_Ref.x;
		}
		
		// The locomotive is the one kept in GameGlobals between scenes. Its position and scale are
		// reset before it is parented to the track, so changing track.x moves the whole train.
		locomotive = GameGlobals.Instance.locomotive;
		
		locomotive.x = 0;
		locomotive.y = 0;
		
		locomotive.scaleX = 1.1f;
		locomotive.scaleY = 1.1f;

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
		
		helpFingerWater.visible = false;
		helpFingerGas.visible = false;
		helpFingerBoom.visible = false;
		
		// Both coroutines wait 0.01 s before looking up the speed GUI and filling BgElements;
		// until loadGUI has run, speedGUI is unset.
		StartCoroutine(loadGUI ());
		
		gameObject.AddComponent("BgElements");
		bgElements = GetComponent<BgElements>();
		
		StartCoroutine(bgClickListener());
		
		ELNERENAnalytics.LogEvent("Obstacle started");
	}
	
	/// <summary>
	/// Finds the speed GUI by its clone name, slides it down and restores the control position and
	/// rotation that nextScreen stored in GameGlobals.
	/// </summary>
	IEnumerator loadGUI () {
		
		yield return new WaitForSeconds(0.01f);
		contentHolder = LevelController.Instance.contentHolder;
		
		speedGUI = GameObject.Find("speedGUI(Clone)").GetComponent("SpeedGUI") as SpeedGUI;
		speedGUI.slideDown();
		speedGUI.setSpeedBtnPos(GameGlobals.instance.speedControlPos);
		speedGUI.setSpeedBtnRotation(GameGlobals.instance.speedControlRotation);
		
	}
	
		/// <summary>
		/// Passes the background, mid-background and main clips to BgElements so it can locate
		/// cloud, tree and flower clips in them.
		/// </summary>
		IEnumerator bgClickListener() {
		yield return new WaitForSeconds(0.01f);
		
		MovieClip bg = obstacles.getChildByName( "bgMc" ) as MovieClip;
		bgElements.findCloudMcs(bg);
		
		MovieClip midBg = obstacles.getChildByName( "midBgMc" ) as MovieClip;
		bgElements.findTreeMCs(midBg);
		bgElements.findTreeMCs(obstacles);
		
		bgElements.findFlowersMCs(midBg);
		bgElements.findFlowersMCs(obstacles);
	}
	
	/// <summary>
	/// After 5 s on a first play or 10 s otherwise, shows at most one help finger, checking boom,
	/// then gas, then water. It shows nothing if the obstacle was done in the meantime.
	/// </summary>
	IEnumerator showHelp () {
		
		if(GameGlobals.instance.firstTimePlaying) {
			yield return new WaitForSeconds(5f);	
		} else {
			yield return new WaitForSeconds(10f);
		}
		
		if(!solved && !cleared) {	
			if(showHelpFingerBoom) {
				helpFingerBoom.visible = true; 
			} else if(showHelpFingerGas) {
				helpFingerGas.visible = true; 
			} else if(showHelpFingerWater) {
				helpFingerWater.visible = true; 
			}
		}
	}
	
	/// <summary>
	/// Clicks count only while the speed control is at 0, so the player must stop the train first.
	/// The crossing plays alterTrain, either pump plays gasHose, and the matching finger is hidden.
	/// </summary>
	void ObstacleClick(CEvent e) {
		if(speedGUI.getSpeed() == 0) {
			obstacleClicked = true;
			if(obstacleType == 1) {
				audio.PlayOneShot(alterTrain);
			} else {
				audio.PlayOneShot(gasHose);
			}
			if(!cleared) {
				if(obstacleType == 1) {
					showHelpFingerBoom = false;
					helpFingerBoom.visible = false;
				} else if (obstacleType == 2) {
					showHelpFingerWater = false;
					helpFingerWater.visible = false;
				} else {
					showHelpFingerGas = false;
					helpFingerGas.visible = false;
				}
			}
		}
		
		
			
	}
	
	/// <summary>
	/// Two-phase pump sequence driven by the clip's labels. In the first phase a click plays the
	/// pump from start; in pumping, frame 30 starts the looping fill sound, and frame 60 runs the
	/// gauge once and schedules the sound to stop. Reaching back stops the pump and waits for a
	/// second click. In the second phase that click plays on from back until the clip shows start
	/// again, which clears the obstacle.
	/// </summary>
	private void waterObstacle() {
		
		if(obstacleClicked) {
		
			if(fillingWater) {
				if(waterPump.currentLabel == "start") {
					waterPump.stop ();
					obstacleClicked = false;
					fillingWater = false;
					solved = true;
					cleared = true;
					gasPumpFiller.visible = false;
					waterPumpFiller.visible = false;
					// Sends the target 1000 units past the stage's right edge. distTraveled and
					// oldPos are reset so the start sound and wheel rotation count from here.
					trainPos = (stage.stageWidth + 1000);
					distTraveled = 0f;
					oldPos = track.x;
					
					audio.loop = false;
					audio.clip = StoplightPress;
					audio.Play ();
					
					// The speed control is reset and slid up; Update sets trainMoving once the
					// player raises the speed above 0.
					speedGUI.setStartSpeed();
					speedGUI.slideUp();
				} else if(waterPump.currentLabel == "back") {
					waterPump.play ();
					solved = false;
				}	
			} else {
				if(waterPump.currentLabel == "start") {
					waterPump.play();
					solved = false;
				} else if(waterPump.currentLabel == "pumping") {
					if(waterPump.currentFrame == 30) {
						audio.loop = true;
						audio.clip = gasFill;
						audio.Play ();
					} 
					
					if (waterPump.currentFrame == 60) {
						waterPumpFiller.looping = false;
						waterPumpFiller.play();
						StartCoroutine("stopFillSound");
					}
					
				} else if(waterPump.currentLabel == "back") {
					waterPump.stop();
					showHelpFingerWater = true;
					StartCoroutine(showHelp());
					obstacleClicked = false;
					fillingWater = true;
					solved = false;
				}
			
			}
		}
	}
	
	/// <summary>
	/// Same two-phase sequence as waterObstacle but on the fuel pump, with the fill sound starting
	/// at frame 41.
	/// </summary>
	private void gasObstacle() {
		if(obstacleClicked) {
			
			if(fillingGas) {
				if(gasPump.currentLabel == "start") {
					gasPump.stop ();
					obstacleClicked = false;
					fillingGas = false;
					solved = true;
					cleared = true;
					gasPumpFiller.visible = false;
					waterPumpFiller.visible = false;
					trainPos = (stage.stageWidth + 1000);
					distTraveled = 0f;
					oldPos = track.x;
					audio.loop = false;
					audio.clip = StoplightPress;
					audio.Play ();
					speedGUI.setStartSpeed();
					speedGUI.slideUp();
				} else if(gasPump.currentLabel == "back") {
					gasPump.play ();
					solved = false;
				}	
			} else {
				if(gasPump.currentLabel == "start") {
					gasPump.play();
					solved = false;
				} else if(gasPump.currentLabel == "pumping") {
					if(gasPump.currentFrame == 41) {
						audio.loop = true;
						audio.clip = gasFill;
						audio.Play ();
					}
					
					if (gasPump.currentFrame == 60) {
						gasPumpFiller.looping = false;
						gasPumpFiller.play();
						StartCoroutine("stopFillSound");
					}
					
				} else if(gasPump.currentLabel == "back") {
					gasPump.stop();
					showHelpFingerGas = true;
					StartCoroutine(showHelp());
					obstacleClicked = false;
					solved = false;
					fillingGas = true;
				}
			
			}
		}
	}
	
	/// <summary>
	/// The barrier plays from start. When it reaches back the crossing is cleared, and trainMoving
	/// is set here at once rather than waiting for Update to see a speed above 0.
	/// </summary>
	private void CrossingObstacle() {
		if(obstacleClicked) {
			if(!cleared) {
				if(boom.currentLabel == "start") {
					boom.play();
				}
				else if(boom.currentLabel == "back") {
					boom.stop();
					obstacleClicked = false;
					solved = true;
					trainMoving = true;
					cleared = true;
					gasPumpFiller.visible = false;
					waterPumpFiller.visible = false;
					trainPos = (stage.stageWidth + 1000);
					distTraveled = 0f;
					oldPos = track.x;
					audio.loop = false;
					audio.clip = StoplightPress;
					audio.Play ();
					speedGUI.setStartSpeed();
					speedGUI.slideUp();
				}
			
			}
		}
	}
	
	/// <summary>
	/// Started by name when a gauge begins filling; after 2.5 s it ends the looping fill sound.
	/// </summary>
	private IEnumerator stopFillSound() {
		print("stopping fillsound");
		yield return new WaitForSeconds(2.5f);
		audio.loop = false;
		audio.Stop();
	}
	
	/// <summary>
	/// Moves the track toward trainPos. Before clearing, the train eases in over the last 200 units
	/// by taking the remaining distance as its speed, with a floor of 40: 150 units left gives 150
	/// per second, and 20 left gives 40. After clearing, speed is half the control's value and the
	/// running loop's volume is speed / 500.
	/// </summary>
	void trainJourney() {
		if(track.x < trainPos) {
			if(!cleared) {
				if(obstacleType == 1) {
					track.x = track.x + trainSpeed * Time.deltaTime;
					
					if(trainPos-track.x < 200) {
						trainSpeed = (trainPos-track.x);
						if(!sound2Running) {
							audio.Stop();
							audio.PlayOneShot( trainStop );
							sound2Running = true;
							audio.loop = false;
						}
						if(trainSpeed < 40) {
							trainSpeed = 40;
						}
					} else {
						if(!sound1Running && !audio.isPlaying){
							audio.clip = trainRunning;
							audio.loop = true;
							audio.Play ();
							sound1Running = true;
						}
					}
				} else {
					track.x = track.x + trainSpeed * Time.deltaTime;
					
					if(trainPos-track.x < 200) {
						trainSpeed = (trainPos-track.x);
						if(!sound2Running) {
							audio.Stop();
							audio.PlayOneShot( trainStop );
							sound2Running = true;
						}
						if(trainSpeed < 40) {
							trainSpeed = 40;
						}
					} else {
						if(!sound1Running && !audio.isPlaying){
							audio.clip = trainRunning;
							audio.loop = true;
							audio.Play ();
							sound1Running = true;
						}
					}
				}
			} else {
				trainSpeed = speedGUI.getSpeed()/2;
				track.x = track.x + trainSpeed * Time.deltaTime;
				if(audio.clip == trainRunning) {
					audio.volume = speedGUI.getSpeed() / 500;
				}
				
				if(distTraveled < 250) {
					if(!sound2Running && !audio.isPlaying) {
						audio.Stop();
						audio.PlayOneShot(trainStart);
						sound2Running = true;
					}
				} else {
					if(!sound1Running && !audio.isPlaying){
						audio.clip = trainRunning;
						audio.loop = true;
						audio.Play ();
						sound1Running = true;
					}
				}
				
				if(!audio.isPlaying) {
					audio.clip = trainRunning;
					audio.Play();
					audio.loop = true;
				}
				
				// oldPos still holds last frame's position here because rotateWheels updates it
				// after this call, so this adds one frame's movement.
				distTraveled = distTraveled + (track.x - oldPos);
			}
			
		} else if(track.x >= trainPos) {
			// On arrival the sound flags reset, and the obstacle's help timer and gauge are shown
			// unless the quit menu is open. A cleared train goes on to the next scene.
			sound1Running = false;
			sound2Running = false;
			if(!LevelController.Instance.showingQuitMenu()) {
				if(obstacleType == 1) {
					showHelpFingerBoom = true;
					StartCoroutine(showHelp());
				} else if(obstacleType == 2) {
					showHelpFingerWater = true;
					StartCoroutine(showHelp());
					waterPumpFiller.visible = true;
				} else {
					showHelpFingerGas = true;
					StartCoroutine(showHelp());
					gasPumpFiller.visible = true;
				}
			}
			
			
			trainMoving = false;
			if(cleared) {
				nextScreen();
			}
		}
	}
	
	/// <summary>
	/// Turns every wheel by twice the track's movement since the last frame (3 units gives 6
	/// degrees) and stores the position for the next frame.
	/// </summary>
	void rotateWheels () {
		rotate = (track.x-oldPos)*2;
		oldPos = track.x;
		locoBWheel.rotation += (rotate);
		locoFWheel.rotation += (rotate);
		cart1BWheel.rotation += (rotate);
		cart1FWheel.rotation += (rotate);
		cart2BWheel.rotation += (rotate);
		cart2FWheel.rotation += (rotate);
		cart3BWheel.rotation += (rotate);
		cart3FWheel.rotation += (rotate);
	}
	
	/// <summary>
	/// Returns the locomotive to GameGlobals and replaces this scene with the train-building scene.
	/// </summary>
	void prevScreen() {
		GameGlobals.Instance.locomotive = locomotive;
		Destroy(gameObject);
		contentHolder.removeAllChildren();
		Instantiate(LevelController.Instance.buildTrain);
	}
	
	/// <summary>
	/// Deferred while the quit menu is open: waitQuitMenu makes Update retry each frame until the
	/// menu closes. Otherwise it saves the speed and control state, marks obstacles completed,
	/// tears down this scene and the speed GUI, and instantiates the steering scene.
	/// </summary>
	void nextScreen() {
		if (LevelController.Instance.showingQuitMenu()) {
			waitQuitMenu = true;
			return;
		}
		GameGlobals.instance.speed = speedGUI.getSpeed();
		GameGlobals.instance.speedControlPos = speedGUI.getSpeedBtnPos();
		GameGlobals.instance.speedControlRotation = speedGUI.getSpeedBtnRotation();
		GameGlobals.Instance.obstaclesCompleted = true;
		GameGlobals.Instance.locomotive = locomotive;
		Destroy(gameObject);
		DestroyImmediate(GameObject.Find("speedGUI(Clone)"));
		Resources.UnloadUnusedAssets ();
		contentHolder.removeAllChildren();
		System.GC.Collect ();  
		Instantiate(LevelController.Instance.steerTrain);
	}
	
	private bool waitQuitMenu = false;
	
	// Update is called once per frame
	void Update () {
		// Music fades out at 0.5 per second once the track passes stageWidth + 700, and fades back
		// in up to 0.5 while the track is short of that point.
		if(track.x >= (stage.stageWidth + 700) && music[1].volume > 0) {
			music[1].volume -= 0.5f * Time.deltaTime;
		}
		
		if(track.x < (stage.stageWidth + 700) && music[1].volume < 0.5) {
			music[1].volume += 0.5f * Time.deltaTime;
		}
		
		// While a scene change is waiting, no other update work runs.
		if (waitQuitMenu) {
			if(!LevelController.Instance.showingQuitMenu()) {
				waitQuitMenu = false;
				nextScreen();
			}
			return;
		}
		
		waterExtre.x = (1364 - scaledContentOffSet) - waterPumpFiller.width * 1.2f;
		gasExtre.x = (1364 - scaledContentOffSet) - gasPumpFiller.width * 1.2f;
		
		// The obstacle sequence runs only while the train is stopped. trainJourney must run before
		// rotateWheels, which overwrites oldPos.
		if(trainMoving) {
			trainJourney();
			
			rotateWheels();
		} else {
			if(obstacleType == 1) {
				CrossingObstacle();
			} else if (obstacleType == 2) {
				waterObstacle();
			} else if (obstacleType == 3) {
				gasObstacle();
			}
		}
		
		
	
		// The stop light shows frame 4 once cleared. The first time the speed rises above 0 after
		// clearing, a pump that is still animating or filling jumps to back and plays once without
		// looping.
		if(cleared) {
			stopLight.gotoAndStop(4);	
			showHelpFingerLight = false;
			if(speedGUI.getSpeed() > 0) {
				if(!trainMoving && !startedDriving){
					startedDriving = true;
					if(obstacleType == 2) {
						if(waterPump.isPlaying || waterPumpFiller.isPlaying || fillingWater) {
							waterPump.setFrameLabel("back");
							waterPump.play();
							waterPump.looping = false;
						}
					}
					
					if(obstacleType == 3) {
						if(gasPump.isPlaying || gasPumpFiller.isPlaying || fillingGas) {
							gasPump.setFrameLabel("back");
							gasPump.play();
							gasPump.looping = false;
						}
					}
				}
		
				trainMoving = true;
			}
		} else if (solved) {
			stopLight.gotoAndStop(3);	
			StartCoroutine(showHelp ());
			showHelpFingerLight = true;
		} else { 
			stopLight.gotoAndStop(2);	
			showHelpFingerLight = false;
		}	
		
		
		
		// Arrow keys step directly to the previous or next scene.
		if(Input.GetKeyUp (KeyCode.LeftArrow)) {
			prevScreen();
		} 
		
		if(Input.GetKeyUp (KeyCode.RightArrow)) {
			nextScreen();
		}
		
	}
	
	
}
