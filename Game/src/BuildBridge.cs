/*
 * Runs the bridge-building scene: the player drags four bridge parts from a panel into their
 * slots, then drives the train across. Start borrows the stage, content holder and locomotive that
 * LevelController and GameGlobals share, and moves each cart onto its own track animation.
 * Dragging is split between mouse-down listeners on each part and Update, which moves the held
 * part with the mouse and drops it on release; checkPosition then snaps the part into place or
 * sends it back. Update also runs the stop light: when partsPlaced reaches 4 the crossing clears,
 * and from then on the locomotive track plays only while the speed GUI reports more than 50. Frame
 * 200 of the locomotive track calls nextScreen, which rebuilds the train and hands it and the
 * speed settings to the next scene.
 */
using UnityEngine;
using System.Collections;

using pumpkin;
using pumpkin.events;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.geom;
using pumpkin.tweener;

using libUniSWF.res;


public class BuildBridge : MonoBehaviour 
{
	public AudioClip trainRunning;
	public AudioClip press_Sound;
	public AudioClip placePart;
	public AudioClip placePartWrong;
	public AudioClip whistle;

	SpeedGUI speedGUI;
	BgElements bgElements;
	
	//Controls the drawing space
	Stage stage;
	DisplayObjectContainer contentHolder;
	/// <summary>
	/// Copied from LevelController in Start; scale divides stage sizes into content units, and
	/// scaledContentOffSet shifts the first panel column.
	/// </summary>
	float scaledContentOffSet;
	float scale;
	
	//All the movieclips
	MovieClip helpPanel;
	MovieClip helpStopLight;
	
	MovieClip locomotive;
	MovieClip firstCart;
	MovieClip secondCart;
	MovieClip thirdCart;
	
	MovieClip trackLoco;
	MovieClip trackFirst;
	MovieClip trackSecond;
	MovieClip trackThird;
	
	MovieClip carrHolderLoco;
	MovieClip carrHolderFirst;
	MovieClip carrHolderSecond;
	MovieClip carrHolderThird;
	
	MovieClip bridge;
	MovieClip bridgePanel;
	MovieClip[] bParts;
	MovieClip stopLight;
	
	MovieClip sky1;
	MovieClip sky2;
	MovieClip sol;
		
	MovieClip currentTarget;
	/// <summary>
	/// The part being dragged; it only has meaning while isMoving is true.
	/// </summary>
	MovieClip moving;
	
	bool isMoving;
	bool showHelpPanel;
	bool showHelpStopLight;
	/// <summary>
	/// Set once all four parts are placed; after that, Update only drives the train by speed.
	/// </summary>
	bool cleared;
	
	//Data for placing bridgeparts
	Vector2 originalPos;
	/// <summary>
	/// Return positions for wrongly dropped parts: x is the part's panel column and y is the height
	/// the parts tween to.
	/// </summary>
	Vector2[] partsOrigPos;
	/// <summary>
	/// Target slots, read from where the parts sit in the bridge clip before createBridgeParts
	/// moves them onto the panel.
	/// </summary>
	Vector2 bridgePos1;
	Vector2 bridgePos2;
	Vector2 bridgePos3;
	Vector2 bridgePos4;
	
	/// <summary>
	/// Panel columns a quarter of the stage width apart, starting at an eighth. With stageWidth
	/// 1024, scale 1 and offset 0 they are 128, 384, 640 and 896.
	/// </summary>
	float pos1;
	float pos2;
	float pos3;
	float pos4;
	
	/// <summary>
	/// Mark which columns are taken while placeBridgeParts spreads the parts out.
	/// </summary>
	bool pos1Used;
	bool pos2Used;
	bool pos3Used;
	bool pos4Used;
	
	/// <summary>
	/// Counts correct snaps; a snapped part loses mouse input, so each part is counted at most
	/// once.
	/// </summary>
	int partsPlaced;
	int remainingParts = 4;
	
	/// <summary>
	/// Stays false until the panel has finished sliding in (panelHelp), so parts cannot be grabbed
	/// mid-tween.
	/// </summary>
	bool canClick = false;
	
	AudioSource[] music;
	
	bool waitQuitMenu;
	
	// Use this for initialization
	void Start () 
	{
		music = LevelController.Instance.music;
		// Started at volume 0 so that Update can fade it in while the locomotive track is before
		// frame 100.
		music[1].Play();
		music[1].volume = 0f;
		
		contentHolder = LevelController.Instance.contentHolder;
		// The arrow-key shortcuts in Update only act while this is 3.
		GameGlobals.Instance.currentScene = 3;
		
		stage = LevelController.Instance.stage;
		scaledContentOffSet = LevelController.Instance.scaledContentOffSet;
		scale = LevelController.Instance.scale;
		
		//bridgeScreen
		bridge = new MovieClip("flas/bridgescreen.swf:bridgeBG");
		bridge.gotoAndStop(1);
		contentHolder.addChild(bridge);
		
		LevelController.Instance.addQuitMenu();
		
		helpPanel = bridge.getChildByName("FingerMenuMc") as MovieClip;
		// The hint clips ignore the mouse so they cannot catch presses meant for the parts.
		helpPanel.mouseEnabled = false;
		helpStopLight = bridge.getChildByName("FingerStopMc") as MovieClip;
		helpStopLight.mouseEnabled = false;
		
		//Get all the smaller Mcs
		locomotive = GameGlobals.Instance.locomotive;
		firstCart = locomotive.getChildByName("firstCart") as MovieClip;
		secondCart = locomotive.getChildByName("secondCart") as MovieClip;
		thirdCart = locomotive.getChildByName("thirdCart") as MovieClip;

		
		//set up the bridge's stoplight
		stopLight = bridge.getChildByName("stopLightMc") as MovieClip;
		stopLight.mouseChildrenEnabled = false;
		stopLight.gotoAndStop(2);
		
		trackLoco = bridge.getChildByName("trackAnimMc") as MovieClip;
		// One extra track clip per cart, built from the same symbol; Update plays them behind the
		// locomotive's track.
		trackFirst = new MovieClip("flas/bridgescreen.swf:trackAnim");
		trackSecond = new MovieClip("flas/bridgescreen.swf:trackAnim");
		trackThird = new MovieClip("flas/bridgescreen.swf:trackAnim");

		carrHolderLoco = trackLoco.getChildByName("carrHolderMc") as MovieClip;
		carrHolderFirst = trackFirst.getChildByName("carrHolderMc") as MovieClip;
		carrHolderSecond = trackSecond.getChildByName("carrHolderMc") as MovieClip;
		carrHolderThird = trackThird.getChildByName("carrHolderMc") as MovieClip;
		
		
		// Reaching frame 200 of the locomotive track ends the scene through stopMc and nextScreen.
		trackLoco.addFrameScript(200, this.stopMc);
		
		// Each insert at index 5 pushes the previous one up, so from bottom to top the order ends
		// as trackThird, trackSecond, trackFirst.
		bridge.addChildAt(trackFirst,5);
		bridge.addChildAt(trackSecond,5);
		bridge.addChildAt(trackThird,5);
		
		trackFirst.y = trackLoco.y;
		trackSecond.y = trackLoco.y;
		trackThird.y = trackLoco.y;
		
		//reset locomotive and move it to our carrHolderMc
		locomotive.x = 0;
		locomotive.y = 0;
		Tweener.removeTweens(locomotive);
		
		locomotive.scaleX = 1f;
		locomotive.scaleY = 1f;
		
		
		// The carts are taken off the locomotive so each one can ride its own track clip.
		locomotive.removeChild(firstCart);
		locomotive.removeChild(secondCart);
		locomotive.removeChild(thirdCart);
		
		carrHolderLoco.addChild(locomotive);
		carrHolderFirst.addChild(firstCart);
		carrHolderSecond.addChild(secondCart);
		carrHolderThird.addChild(thirdCart);
		
		carrHolderLoco.gotoAndStop(1);
		carrHolderFirst.gotoAndStop(1);
		carrHolderSecond.gotoAndStop(1);
		carrHolderThird.gotoAndStop(1);
		
		
		
		trackFirst.gotoAndStop(1);
		trackSecond.gotoAndStop(1);
		trackThird.gotoAndStop(1);
		
		firstCart.x = 0;
		firstCart.y = 0;
		secondCart.x = 0;
		secondCart.y = 0;
		thirdCart.x = 0;
		thirdCart.y = 0;
		
		
		// Must follow the stage and scale lookups above, because the panel layout divides by
		// scale.
		createBridgeParts();
		StartCoroutine(loadGUI());
		
		this.gameObject.AddComponent("BgElements");
		bgElements = this.GetComponent<BgElements>();
		
		// The short delay lets this run on a later frame, after BgElements has been added above.
		StartCoroutine(bgClickListener());
		
		STFAnalytics.LogEvent("BuildBridge started");
	}
	
	IEnumerator loadGUI()
	{
		// The wait lets the lookup happen on a later frame; the speed GUI is found by its
		// instantiated clone name.
		yield return new WaitForSeconds(0.01f);
		contentHolder = LevelController.Instance.contentHolder;
		speedGUI = (SpeedGUI)GameObject.Find("speedGUI(Clone)").GetComponent("SpeedGUI");
		
		speedGUI.slideDown();
	}
	IEnumerator bgClickListener()
	{
		yield return new WaitForSeconds(0.01f);
		MovieClip temp = bridge.getChildByName("bgMc") as MovieClip;
		
		bgElements.findCloudMcs(temp);
		
		temp = bridge.getChildByName("forgroundMc") as MovieClip;
		
		bgElements.findFlowersMCs(temp);
		bgElements.findTreeMCs(temp);
	}
	/// <summary>
	/// Waits 5 s on a first play and 10 s otherwise, then shows the panel hint if it is still
	/// wanted, else the stop-light hint; Update hides either one if its flag has been cleared.
	/// </summary>
	IEnumerator showHelp()
	{
		if(GameGlobals.instance.firstTimePlaying)
		{
			yield return new WaitForSeconds(5f);
		}
		else
		{
			yield return new WaitForSeconds(10f);
		}
		if(showHelpPanel)
		helpPanel.visible = true;
		else if(showHelpStopLight)
		helpStopLight.visible = true;
	}
	
	void createBridgeParts()
	{
		bridgePanel = new MovieClip("flas/introanimation.swf:build_bar");
		bridgePanel.scaleX = 1.1f;
		// The panel starts above the view, and the tween below brings it down.
		bridgePanel.y = -250 * scale;
		bridge.addChildAt(bridgePanel,9);
		bParts = new MovieClip[4];
		bParts[0] = bridge.getChildByName("b1Mc") as MovieClip;
		bParts[1] = bridge.getChildByName("b2Mc") as MovieClip;
		bParts[2] = bridge.getChildByName("b3Mc") as MovieClip;
		bParts[3] = bridge.getChildByName("b4Mc") as MovieClip;
		
		bParts[0].name = "bPartOne";
		bParts[1].name = "bPartTwo";
		bParts[2].name = "bPartThree";
		bParts[3].name = "bPartFour";
		
		pos1 = (stage.stageWidth/8f/scale) + scaledContentOffSet;
		pos2 = pos1 + stage.stageWidth/4f/scale;
		pos3 = pos2 + stage.stageWidth/4f/scale;
		pos4 = pos3 + stage.stageWidth/4f/scale;
		
		// Must be read before the y assignments and placeBridgeParts below overwrite the parts'
		// positions.
		bridgePos1 = new Vector2(bParts[0].x, bParts[0].y);
		bridgePos2 = new Vector2(bParts[1].x, bParts[1].y);
		bridgePos3 = new Vector2(bParts[2].x, bParts[2].y);
		bridgePos4 = new Vector2(bParts[3].x, bParts[3].y);
		
		bParts[0].addEventListener(MouseEvent.MOUSE_DOWN, onButtonMove);
		bParts[0].addEventListener(MouseEvent.MOUSE_UP, onButtonStopMove);
		
		bParts[1].addEventListener(MouseEvent.MOUSE_DOWN, onButtonMove);
		bParts[1].addEventListener(MouseEvent.MOUSE_UP, onButtonStopMove);
		
		bParts[2].addEventListener(MouseEvent.MOUSE_DOWN, onButtonMove);
		bParts[2].addEventListener(MouseEvent.MOUSE_UP, onButtonStopMove);
		
		bParts[3].addEventListener(MouseEvent.MOUSE_DOWN, onButtonMove);
		bParts[3].addEventListener(MouseEvent.MOUSE_UP, onButtonStopMove);
		
		bParts[0].y = -150*scale;
		bParts[1].y = bParts[0].y;
		bParts[2].y = bParts[0].y;
		bParts[3].y = bParts[0].y;

		partsOrigPos = new Vector2[4];
		
		for(int i=0;i < 4; i++)
		{
			// Every column is still free here, so part i lands in column i+1.
			placeBridgeParts(i, i+1);
			partsOrigPos[i] = new Vector2(bParts[i].x, (stage.stageHeight/8f)/scale);
		}
		
		
		//animate panel to the front
		
		Tweener.addTween(bridgePanel, Tweener.Hash("time", 2, "y", -(stage.stageHeight/50f)/scale, "transition","easeOutSine")).OnComplete(panelHelp);
		//animate bParts to the front
		Tweener.addTween(bParts[0], Tweener.Hash("time", 2, "y", (stage.stageHeight/8f)/scale, "transition","easeOutSine"));
		Tweener.addTween(bParts[1], Tweener.Hash("time", 2, "y", (stage.stageHeight/8f)/scale, "transition","easeOutSine"));
		Tweener.addTween(bParts[2], Tweener.Hash("time", 2, "y", (stage.stageHeight/8f)/scale, "transition","easeOutSine"));
		Tweener.addTween(bParts[3], Tweener.Hash("time", 2, "y", (stage.stageHeight/8f)/scale, "transition","easeOutSine"));
	}
	
	void panelHelp()
	{
		showHelpPanel = true;
		canClick = true;
		StartCoroutine(showHelp());

	}
	
	/// <summary>
	/// The checks cascade: if the requested column is taken, place is increased so the next block
	/// tries the following column, and from 4 it wraps round through a call starting at 1. For
	/// example, part 2 with place 3, pos3 taken and pos4 free moves on to 4 and gets x = pos4.
	/// </summary>
	void placeBridgeParts(int part, int place) //part is which part, place is where to put it
	{
		if(place == 1 && !pos1Used)
		{
			bParts[part].x = pos1;
			pos1Used = true;
			remainingParts--;
		}
		else if(place == 1 && pos1Used)
		{
			place++;
		}
		
		if(place == 2 && !pos2Used)
		{
			bParts[part].x = pos2;
			pos2Used = true;
			remainingParts--;
		}
		else if(place == 2 && pos2Used)
		{
			place++;
		}
		
		if(place == 3 && !pos3Used)
		{
			bParts[part].x = pos3;
			pos3Used = true;
			remainingParts--;
		}
		else if(place == 3 && pos3Used)
		{
			place++;
		}
		
		if(place == 4 && !pos4Used)
		{
			bParts[part].x = pos4;
			pos4Used = true;
			remainingParts--;
		}
		else if(place == 4 && pos4Used)
		{
			place = 1;
			placeBridgeParts(part, place);
		}
	}
	
	void onButtonMove(CEvent e)
	{
		// The isMoving check stops a second press from switching parts in the middle of a drag.
		if(canClick && !isMoving)
		{
			MovieClip m = e.currentTarget as MovieClip;
			
			isMoving = true;
			moving = m;
			showHelpPanel = false;
			helpPanel.visible = false;
			audio.PlayOneShot(press_Sound);
		}
		
	}
	
	void onButtonStopMove(CEvent e)
	{
		// This listener only fires over the part; Update's GetMouseButtonUp check handles releases
		// elsewhere.
		print(" Event MouseUp");
		if(canClick)
		{
			buttonStopMove(e.currentTarget as MovieClip);
		}
	}
	
	void buttonStopMove(MovieClip m)
	{
		isMoving = false;
		showHelpPanel = false;
		helpPanel.visible = false;
		checkPosition(m);
		
	}
	
	/// <summary>
	/// Maps the part's name to its index, with any other name treated as 3. A part snaps only if it
	/// is within 150*scale of its own slot; at scale 1, a part 120 away snaps and one 160 away
	/// returns to partsOrigPos.
	/// </summary>
	void checkPosition(MovieClip m)
	{
		int i = 0;
		if(m.name == "bPartOne")
		{
			i = 0;
		}
		else if(m.name == "bPartTwo")
		{
			i = 1;
		}
		else if(m.name == "bPartThree")
		{
			i = 2;
		}
		else
		{
			i = 3;
		}
		
		if(Vector2.Distance(new Vector2(bParts[0].x, bParts[0].y), bridgePos1) < 150*scale && m.name == "bPartOne")
		{
			bParts[0].x = bridgePos1.x;
			bParts[0].y = bridgePos1.y;
			partsPlaced += 1; 
			m.mouseEnabled = false;
			audio.PlayOneShot(placePart);
		}
		else if(Vector2.Distance(new Vector2(bParts[1].x, bParts[1].y), bridgePos2) < 150*scale && m.name == "bPartTwo")
		{
			bParts[1].x = bridgePos2.x;
			bParts[1].y = bridgePos2.y;
			partsPlaced += 1; 
			m.mouseEnabled = false;
			audio.PlayOneShot(placePart);
		}
		else if(Vector2.Distance(new Vector2(bParts[2].x, bParts[2].y), bridgePos3) < 150*scale && m.name == "bPartThree")
		{
			bParts[2].x = bridgePos3.x;
			bParts[2].y = bridgePos3.y;
			partsPlaced += 1; 
			m.mouseEnabled = false;
			audio.PlayOneShot(placePart);
		}
		else if(Vector2.Distance(new Vector2(bParts[3].x, bParts[3].y), bridgePos4) < 150*scale && m.name == "bPartFour")
		{
			bParts[3].x = bridgePos4.x;
			bParts[3].y = bridgePos4.y;
			partsPlaced += 1; 
			m.mouseEnabled = false;
			audio.PlayOneShot(placePart);
		}
		else
		{
			m.x = partsOrigPos[i].x;
			m.y = partsOrigPos[i].y;
			audio.PlayOneShot(placePartWrong);
		}
		
	}
	
	void stopMc(CEvent e)
	{
		nextScreen();
	}
	
	/// <summary>
	/// Tears down this scene and instantiates the steerTrain prefab.
	/// </summary>
	void prevScreen()
	{
		MonoBehaviour.Destroy(gameObject);
		contentHolder.removeAllChildren();
		
		MonoBehaviour.Instantiate(LevelController.Instance.steerTrain);
	}
	void nextScreen()
	{
		// If the quit menu is open when frame 200 is reached, the tracks halt and Update calls
		// nextScreen again once the menu closes.
		if(LevelController.Instance.showingQuitMenu())
		{
			trackLoco.stop();
			trackFirst.stop();
			trackSecond.stop();
			trackThird.stop();
			
			waitQuitMenu = true;
		}
		else
		{
			// The speed and the speed control's position and rotation are stored so the next scene
			// drives on at that speed and shows the control in the same place.
			GameGlobals.instance.speed = speedGUI.getSpeed();
			GameGlobals.instance.speedControlPos = speedGUI.getSpeedBtnPos();
			GameGlobals.instance.speedControlRotation = speedGUI.getSpeedBtnRotation();
			
			carrHolderFirst.removeChild(firstCart);
			carrHolderSecond.removeChild(secondCart);
			carrHolderThird.removeChild(thirdCart);
			
			// Reassembles the train: carts go back onto the locomotive, 250 apart at 1.5 scale,
			// reversing what Start did.
			locomotive.addChild(firstCart);
			locomotive.addChild(secondCart);
			locomotive.addChild(thirdCart);
			
			locomotive.scaleX = 1.5f;
			locomotive.scaleY = 1.5f;
			
			GameGlobals.Instance.locomotive = locomotive;
			
			firstCart.x = -250;
			secondCart.x = -500;
			thirdCart.x = -750;
			
			MonoBehaviour.Destroy(gameObject);
			MonoBehaviour.DestroyImmediate(UnityEngine.GameObject.Find("speedGUI(Clone)"));
			contentHolder.removeAllChildren();
			System.GC.Collect();
			
			MonoBehaviour.Instantiate(LevelController.Instance.steerTrain);
		}
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Fades the music out from frame 140 on, and back in before frame 100 toward 0.5, at 0.5
		// per second; at 60 fps that is about 0.008 per frame, so 0 to 0.5 takes about one second.
		if(trackLoco.currentFrame >= 140 && music[1].volume > 0)
		{
			music[1].volume -= 0.5f * Time.deltaTime;
		}
		if(trackLoco.currentFrame < 100 && music[1].volume < 0.5)
		{
			music[1].volume += 0.5f * Time.deltaTime;
		}
		
		if(helpPanel.visible && !showHelpPanel)
			helpPanel.visible = false;
		
		if(helpStopLight.visible && !showHelpStopLight)
			helpStopLight.visible = false;
		
		// While waiting, the rest of Update is skipped, so there is no dragging or train movement.
		if(waitQuitMenu) // wait for quit menu to close
		{
			if(!LevelController.Instance.showingQuitMenu())
			{
				waitQuitMenu = false;
				nextScreen();
			}
		}
		else
		{	
			if(cleared)
			{
				// Frame 4 is the light's final state. The track plays only above speed 50, and the
				// looping trainRunning clip starts if nothing is playing.
				stopLight.gotoAndStop(4);
				if(speedGUI.getSpeed() > 50)
				{
					trackLoco.play();
					if(!audio.isPlaying)
					{
						audio.clip = trainRunning;
						audio.Play();
						audio.loop = true;
					}
				}
				else
				{
					trackLoco.stop();
					// Stops the engine sound but leaves the whistle playing.
					if(!audio.isPlaying || audio.clip == trainRunning)
					{
						audio.Stop();
					}
				}
				showHelpStopLight = false;
				helpStopLight.visible = false;
				
			}
			else if(partsPlaced >= 4)
			{
				// Runs only once: it sets cleared, so later frames take the branch above.
				if(stopLight.getCurrentFrame() != 3)
				{
					cleared = true;
					speedGUI.setStartSpeed();
					GameGlobals.Instance.bridgeCompleted = true;
					showHelpStopLight = false;
					helpStopLight.visible = false;
					audio.clip = whistle;
					audio.Play();
					speedGUI.slideUp();
					
					Tweener.addTween(bridgePanel, Tweener.Hash("time", 1.5f, "y", -500 * scale, "transition", "easeInSine"));
					
					stopLight.gotoAndStop(3);
				}
			}
			else if(trackLoco.getCurrentFrame() >= 30)
			{
				trackLoco.stop();
				stopLight.gotoAndStop(2);
			}
			else
			{
				
				
				stopLight.gotoAndStop(2);
			}
			
			
			//Animates the other tracks
			if(trackLoco.getCurrentFrame() >= 21)
			{
				trackFirst.gotoAndPlay(trackLoco.getCurrentFrame()-21);
			}
			if(trackLoco.getCurrentFrame() >= 42)
			{
				trackSecond.gotoAndPlay(trackLoco.getCurrentFrame()-42);
			}
			if(trackLoco.getCurrentFrame() >= 63)
			{
				trackThird.gotoAndPlay(trackLoco.getCurrentFrame()-63);
			}
		
			
			// Drops a part that is released away from it, where its own MOUSE_UP listener does not
			// fire.
			if(Input.GetMouseButtonUp(0) && isMoving)
			{
				buttonStopMove(moving);
			}
			
			if(isMoving)
			{
				// The dragged part follows the mouse in contentHolder coordinates.
				moving.x = contentHolder.mouseX;
				moving.y = contentHolder.mouseY;
			}
			
			// Keyboard shortcuts: left returns to the previous scene, and right marks the bridge
			// completed and skips ahead.
			if(Input.GetKeyUp(KeyCode.LeftArrow) && GameGlobals.Instance.currentScene == 3)
			{
				prevScreen();
			}
			if(Input.GetKeyUp(KeyCode.RightArrow) && GameGlobals.Instance.currentScene == 3)
			{
				GameGlobals.Instance.bridgeCompleted = true;
				nextScreen();
			}
		}
	}
}
