/*
 * Runs the cargo-loading scene. The shared locomotive is parked on a scrolling track, and each
 * frame either slides the track toward a target x or steps a crane animation that swaps cargo on
 * the carts. nextCargoPos picks the next cargo slot on carts 1 to 3 from each cart's current frame
 * and sets cargoPos. trainJourney drives the track until it reaches that x, then readyForCargo
 * hands Update over to loadingCargo. loadingCargo reacts to the crane's frame labels, while
 * choosingCargo and cranePress turn the player's clicks into the next crane move. Once cart 3 is
 * done, the train runs off-screen at the speed GUI's speed, and nextScreen saves that state to
 * GameGlobals and leaves the scene.
 */
using UnityEngine;
using System.Collections;
using System;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;

public class LoadCargo : MonoBehaviour
{
	//Public
	public AudioClip trainStop;
    public AudioClip trainStart;
    public AudioClip trainRunning;
    public AudioClip StoplightPress;
    public AudioClip alterTrain;
    public AudioClip trainWrench;
    public AudioClip trainWrench2;
    public AudioClip trainHook;

	//Private
    private bool sound1Running = false;
    private bool sound2Running = false;

    private SpeedGUI speedGUI;
    private BgElements bgElements;
    private Stage stage;

	//Flash refs
	private MovieClip intro;
	private DisplayObjectContainer contentHolder;
	private float scale;
	private MovieClip cargoScene;
	private MovieClip crane;

    private MovieClip helpCargo;
    private MovieClip helpCrane;
    private MovieClip helpTrain;
    private bool shownHelpCargo = false;
    private bool shownHelpCrane = false;

	private MovieClip track;
	private MovieClip locomotive;
	private MovieClip firstCart;
	private MovieClip secondCart;
	private MovieClip thirdCart;
	private MovieClip currentCart;
	private MovieClip cargoClick;
	private MovieClip craneClik;

	//Train refs
	private MovieClip locoBWheel;
	private MovieClip locoFWheel;
	private MovieClip cart1BWheel;
	private MovieClip cart1FWheel;
	private MovieClip cart2BWheel;
	private MovieClip cart2FWheel;
	private MovieClip cart3BWheel;
	private MovieClip cart3FWheel;
	private float distTraveled = 0;
	private float rotate;
	private float oldPos;
	private MovieClip cargo;
	private MovieClip cargoContent;
	private MovieClip craneCargoSection;
	private MovieClip craneCargoContent;
	private MovieClip cargo_Ref;
	/// <summary>
	/// Target x for track; trainJourney moves track.x up until it reaches this value.
	/// </summary>
	private float cargoPos;
	
	private bool doCargo = false;
	private bool craneMoving = false;
	private bool chooseCargo = false;
	private bool frontCargo = false;
    private bool backCargo = false;
    private bool bigCargo = false;
	private bool trainMoving = true;
	/// <summary>
	/// 1 to 3 select the cart being loaded; 4 means every cart is done and the train is leaving.
	/// </summary>
	private int currentCartPos = 1;
	/// <summary>
	/// Counts chosen cargo slots; only while it is 1 does trainJourney slow the train into its
	/// stop.
	/// </summary>
	private float placedCargo;
	private float trainSpeed = 200;
	/// <summary>
	/// Makes big_off_done switch the crane section to frame 2 only once per removal, even though
	/// that label is seen on many frames.
	/// </summary>
	private bool changeCargo = true;
    private AudioSource[] music;
    private bool waitQuitMenu = false;
    private bool cargoClicked = false;
    /// <summary>
    /// When set, Update fades out music[1] as the train nears the right edge.
    /// </summary>
    private bool steerTrainIsNext = false;
	
	/// <summary>
	/// Builds the scene and wires its click catchers, then fetches the wheels and carts from the
	/// locomotive and reparents it onto track, so moving track.x moves the whole train. It ends by
	/// picking the first cargo target, while trainMoving is still true, so the train starts driving
	/// at once.
	/// </summary>
	private void Start()
	{
        music = LevelController.Instance.music;
		contentHolder = LevelController.Instance.contentHolder;
        stage = LevelController.Instance.stage;
		scale = LevelController.Instance.scale;

		//Setup cargoScene
        cargoScene = new MovieClip("flas/cargoScreen.swf:main");
		contentHolder.addChild(cargoScene);
        crane = cargoScene.getChildByName("craneMc") as MovieClip;
        crane.stopAll();
		crane.addEventListener(MouseEvent.MOUSE_DOWN, cranePress);
        cargo_Ref = cargoScene.getChildByName("pos_ref") as MovieClip;

        craneClik = cargoScene.getChildByName("clickCatcherCrain") as MovieClip;
        craneClik.addEventListener(MouseEvent.MOUSE_DOWN, cranePress);
        cargoClick = cargoScene.getChildByName("clickCatcherCargo") as MovieClip;
		cargoClick.addEventListener(MouseEvent.MOUSE_DOWN, choosingCargo);

        helpCargo = cargoScene.getChildByName("FingerCargoMc") as MovieClip;
        helpCargo.mouseEnabled = false;
        helpCrane = cargoScene.getChildByName("FingerCrainMc") as MovieClip;
        helpCrane.mouseEnabled = false;
        helpTrain = cargoScene.getChildByName("FingerTrainMc") as MovieClip;
        helpTrain.mouseEnabled = false;

		track = cargoScene.getChildByName("trackpos_ref") as MovieClip;

		//Setup locomotive
		locomotive = GameGlobals.Instance.locomotive;
		locomotive.x = 0;
		locomotive.scaleX = 1;
		locomotive.scaleY = 1;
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

		track.addChild(locomotive);

		cargoScene.gotoAndStop(1);
        shownHelpCrane = false;
        helpCrane.visible = false;
        shownHelpCargo = false;
        helpCargo.visible = false;
        helpTrain.visible = false;

        StartCoroutine(loadGUI());

        gameObject.AddComponent("BgElements");
        bgElements = GetComponent<BgElements>();
        StartCoroutine(bgClickListener());

		nextCargoPos(currentCartPos);
        ELNERENAnalytics.LogEvent("LoadCargo started");
	}

    /// <summary>
    /// speedGUI stays null until this runs, half a second after Start. It then restores the speed
    /// button's saved position and rotation from GameGlobals.
    /// </summary>
    IEnumerator loadGUI()
    {
        yield return new WaitForSeconds(0.5f);

        contentHolder = LevelController.Instance.contentHolder;

        speedGUI = (SpeedGUI)GameObject.Find("speedGUI(Clone)").GetComponent("SpeedGUI");
        speedGUI.slideDown();
        speedGUI.setSpeedBtnPos(GameGlobals.instance.speedControlPos);
        speedGUI.setSpeedBtnRotation(GameGlobals.instance.speedControlRotation);
    }

    /// <summary>
    /// Waits briefly, then disables mouse input on the mountains and gives the background,
    /// mid-ground and scene clips to BgElements.
    /// </summary>
    IEnumerator bgClickListener()
    {
        yield return new WaitForSeconds(0.01f);
        MovieClip bg = cargoScene.getChildByName("bgMc") as MovieClip;

        MovieClip mountainsMc = bg.getChildByName("mountainsMc") as MovieClip;
        mountainsMc.mouseEnabled = false;

        bgElements.findCloudMcs(bg);

        MovieClip midBg = cargoScene.getChildByName("midBgMc") as MovieClip;

        bgElements.findTreeMCs(midBg);
        bgElements.findTreeMCs(cargoScene);

        bgElements.findFlowersMCs(midBg);
        bgElements.findFlowersMCs(cargoScene);
    }

    /// <summary>
    /// The hint type is fixed before the wait, cargo taking priority over crane. After 5 seconds
    /// (first play) or 10 seconds, the finger only appears if that same flag is still set, which
    /// choosingCargo and cranePress clear. A click during the wait therefore cancels the hint.
    /// </summary>
    IEnumerator showHelp()
    {
        int type = 0;
        if (shownHelpCargo)
            type = 1;
        else if (shownHelpCrane)
            type = 2;
        else
            type = 0;

        if (GameGlobals.instance.firstTimePlaying)
            yield return new WaitForSeconds(5f);
        else
            yield return new WaitForSeconds(10f);
        
        if (type == 1 && shownHelpCargo && currentCartPos < 4)
            helpCargo.visible = true;
        else if (type == 2 && shownHelpCrane && currentCartPos < 4)
            helpCrane.visible = true;
    }
	
	/// <summary>
	/// Hands Update from trainJourney to loadingCargo; doCargo is never cleared, and loadingCargo
	/// returns early while trainMoving is true.
	/// </summary>
	private void readyForCargo()
	{
		doCargo = true;
		trainMoving = false;
	}
	
	/// <summary>
	/// Frame 2 of a cart holds a front and a back section, and frame 3 holds one big cargo. Any
	/// other frame skips to the next cart by recursion. The target puts the chosen slot under
	/// cargo_Ref. For example, cargo_Ref.x 500, cart.x -300 and width 100 give a front target of
	/// 500 + |-300 + 50| = 750 and a back target of 500 + |-300 - 50| = 850. A frame-2 cart whose
	/// front and back are both already taken leaves cargo and cargoPos unchanged.
	/// </summary>
	private void nextCargoPos(int cart)
	{
		currentCartPos = cart;

		if (cart == 1)
		{
			if (firstCart.getCurrentFrame() == 2)
			{
				if (!frontCargo)
				{
					cargo = firstCart.getChildByName("frontMc") as MovieClip;
					cargoPos = cargo_Ref.x + Mathf.Abs(firstCart.x + cargo.width / 2);
					frontCargo = true;
					placedCargo ++;
				}
				else if (!backCargo)
				{
					cargo = firstCart.getChildByName("backMc") as MovieClip;
					cargoPos = cargo_Ref.x + Mathf.Abs(firstCart.x - cargo.width / 2);
					backCargo = true;
					placedCargo ++;
				}
			}
			else if (firstCart.getCurrentFrame() == 3)
			{
                if (!bigCargo)
                {
                    cargo = firstCart.getChildByName("cargoMc") as MovieClip;
                    cargoPos = cargo_Ref.x + Mathf.Abs(firstCart.x);
                    bigCargo = true;
                    placedCargo++;
                }
			}
			else
				nextCargoPos(currentCartPos + 1);
		}
		else if (cart == 2)
		{
			if (secondCart.getCurrentFrame() == 2)
			{
				if (!frontCargo)
				{
					cargo = secondCart.getChildByName("frontMc") as MovieClip;
					cargoPos = cargo_Ref.x + Mathf.Abs(secondCart.x + cargo.width / 2);
					frontCargo = true;
					placedCargo ++;
				}
				else if (!backCargo)
				{
					cargo = secondCart.getChildByName("backMc") as MovieClip;
					cargoPos = cargo_Ref.x + Mathf.Abs(secondCart.x - cargo.width / 2);
					backCargo = true;
					placedCargo ++;
				}
			}
			else if (secondCart.getCurrentFrame() == 3)
			{
                if (!bigCargo)
                {
                    cargo = secondCart.getChildByName("cargoMc") as MovieClip;
                    cargoPos = cargo_Ref.x + Mathf.Abs(secondCart.x);
                    bigCargo = true;
                    placedCargo++;
                }
			}
			else
				nextCargoPos(currentCartPos + 1);
		}
		else if (cart == 3)
		{
			if (thirdCart.getCurrentFrame() == 2)
			{
				if (!frontCargo)
				{
					cargo = thirdCart.getChildByName("frontMc") as MovieClip;
					cargoPos = cargo_Ref.x + Mathf.Abs(thirdCart.x + cargo.width / 2);
					frontCargo = true;
					// distTraveled restarts whenever a slot on the last cart is picked.
					distTraveled = 0;
					placedCargo ++;
				}
				else if (!backCargo)
				{
					cargo = thirdCart.getChildByName("backMc") as MovieClip;
					cargoPos = cargo_Ref.x + Mathf.Abs(thirdCart.x - cargo.width / 2);
					backCargo = true;
					distTraveled = 0;
					placedCargo ++;
				}
			}
			else if (thirdCart.getCurrentFrame() == 3)
			{
                if (!bigCargo)
                {
                    cargo = thirdCart.getChildByName("cargoMc") as MovieClip;
                    cargoPos = cargo_Ref.x + Mathf.Abs(thirdCart.x);
                    bigCargo = true;
                    distTraveled = 0;
                    placedCargo++;
                }
			}
			else
				nextCargoPos(currentCartPos + 1);
		}
		else if (cart == 4)
        {
            // Cart 4 means no cargo is left, so the target becomes two stage widths out and the
            // speed GUI takes over the train's speed.
            speedGUI.setStartSpeed();
            speedGUI.slideUp();

            cargoPos = (stage.stageWidth * 2) / scale;

            if (!GameGlobals.Instance.gotTipperCargo && !GameGlobals.Instance.gotPassenger)
                steerTrainIsNext = true;
        }
	}
	
	/// <summary>
	/// Runs once the train has stopped. A label ending in "_toggle" or "_done" runs on every frame
	/// the crane shows it, so each branch must be safe to repeat.
	/// </summary>
	private void loadingCargo()
	{
		if (trainMoving)
			return;

		//Getting the cargo in place
		if (!craneMoving)
		{
			if (currentCartPos == 1)
				currentCart = firstCart;
			else if (currentCartPos == 2)
				currentCart = secondCart;
			else if (currentCartPos == 3)
				currentCart = thirdCart;
			
			if (currentCart.getCurrentFrame() == 2)
			{
				crane.setFrameLabel("section_off");
				crane.play();
				craneMoving = true;
			}
			else if (currentCart.getCurrentFrame() == 3)
			{
				crane.setFrameLabel("big_off");
				crane.play();
				craneMoving = true;
			}
		}
		else if (crane.currentLabel == "section_off_toggle")
		{
			craneCargoSection = crane.getChildByName("sectionMc") as MovieClip;
			craneCargoSection.stopAll();

            // Frames 43 and 60 each play their wrench clip once; the alternating flags keep a clip
            // from replaying while the label holds that frame.
            if (!sound1Running && crane.getCurrentFrame() == 43)
            {
                audio.PlayOneShot(trainWrench);
                sound1Running = true;
                sound2Running = false;
            }
            else if (!sound2Running && crane.getCurrentFrame() == 60)
            {
                audio.PlayOneShot(trainWrench2);
                sound2Running = true;
                sound1Running = false;
            }

			// The crane's copy takes the cart section's frame, then its content is set to frame 2
			// and hidden along with the cart's cargo, so the section looks lifted off the train.
			craneCargoSection.setFrame(cargo.getCurrentFrame());
			craneCargoContent = craneCargoSection.getChildByName("contentMc") as MovieClip;
			craneCargoContent.setFrame(2);
			craneCargoContent.visible = false;
			cargo.visible = false;
		}
		else if (crane.currentLabel == "section_off_done")
		{
			crane.stopAll();
			// Unlocks choosingCargo; the cargo hint is only queued if neither hint flag is already
			// set.
			chooseCargo = true;
            if (!shownHelpCargo && !shownHelpCrane)
            {
                shownHelpCargo = true;
                StartCoroutine(showHelp());
            }
			craneCargoContent.visible = true;
		}	
		else if (crane.currentLabel == "section_on_toggle")
		{
			cargo.visible = true;
			cargoContent = cargo.getChildByName("contentMc") as MovieClip;
			// Carries the content the player picked on the crane back onto the cart's section.
			cargoContent.setFrame(craneCargoContent.getCurrentFrame());
			cargoContent.visible = true;
			cargoContent.stopAll();
		}
		else if (crane.currentLabel == "section_on_done")
		{
			crane.stopAll();
			craneMoving = false;

			// After the front section, the same cart is targeted again, and nextCargoPos picks the
			// back because frontCargo is set. After the back section, both flags reset and the
			// next cart is targeted.
			if (currentCart.getCurrentFrame() == 2 && !backCargo)
			{
				trainMoving = true;
				nextCargoPos(currentCartPos);
				backCargo = true;
			}
			else
			{
				trainMoving = true;
				frontCargo = false;
				backCargo = false;
				nextCargoPos(currentCartPos + 1);
			}
		}
		else if (crane.currentLabel == "big_off_toggle")
		{
			craneCargoSection = crane.getChildByName("sectionMc") as MovieClip;
			craneCargoSection.stopAll();
			
            if (!sound1Running && crane.getCurrentFrame() == 200)
            {
                audio.Stop();
                audio.PlayOneShot(trainWrench);
                sound1Running = true;
                sound2Running = false;
            }
            else if (!sound2Running && crane.getCurrentFrame() == 220)
            {
                audio.Stop();
                audio.PlayOneShot(trainWrench2);
                sound2Running = true;
                sound1Running = false;
            }

            craneCargoSection.setFrame(cargo.getCurrentFrame());
			// The frame copied from cargo is overwritten straight away, so the big section always
			// starts on frame 1 here.
			craneCargoSection.setFrame(1);
			craneCargoSection.visible = true;
			cargo.visible = false;
			changeCargo = true;
		}
		else if (crane.currentLabel == "big_off_done")
		{
			crane.stopAll();
            chooseCargo = true;
            if (!shownHelpCargo && !shownHelpCrane)
            {
                shownHelpCargo = true;
                StartCoroutine(showHelp());
            }

            if (changeCargo)
			{
				craneCargoSection.gotoAndStop(2);
				changeCargo = false;
			}
		}
		else if (crane.currentLabel == "big_on_toggle")
		{
			cargo.visible = true;
			cargo.setFrame(craneCargoSection.getCurrentFrame());
		}
		else if (crane.currentLabel == "big_on_done")
		{
			crane.stopAll();
			craneMoving = false;
            // Cleared so the next frame-3 cart can be picked by nextCargoPos.
            bigCargo = false;
			trainMoving = true;
			nextCargoPos(currentCartPos + 1);
		}
        //Sounds
        else if (crane.currentLabel == "big_on")
        {
            if (!sound1Running && crane.getCurrentFrame() == 260)
            {
                audio.Stop();
                audio.PlayOneShot(trainWrench);
                sound1Running = true;
                sound2Running = false;
            }
            else if (!sound2Running && crane.getCurrentFrame() == 280)
            {
                audio.Stop();
                audio.PlayOneShot(trainWrench2);
                sound2Running = true;
                sound1Running = false;
            }
        }
        else if (crane.currentLabel == "section_on")
        {
            if (!sound1Running && crane.getCurrentFrame() == 95)
            {
                audio.Stop();
                audio.PlayOneShot(trainWrench);
                sound1Running = true;
                sound2Running = false;
            }
            else if (!sound2Running && crane.getCurrentFrame() == 115)
            {
                audio.Stop();
                audio.PlayOneShot(trainWrench2);
                sound2Running = true;
                sound1Running = false;
            }
        }
	}
	
	/// <summary>
	/// cargoClicked is cleared on every click and set again only while a choice is open, so the
	/// crane can only be pressed after at least one cargo click. Each click moves the crane's
	/// content (sections) or section (big cargo) one frame forward and wraps at the end. With 4
	/// frames, frame 4 goes to 1.
	/// </summary>
	private void choosingCargo(CEvent e)
	{
        cargoClicked = false;

		if (chooseCargo)
		{
            cargoClicked = true;
            audio.PlayOneShot(alterTrain);

            shownHelpCargo = false;
            helpCargo.visible = false;
            if (!shownHelpCrane)
            {
                shownHelpCrane = true;
                StartCoroutine(showHelp());
            }

			if (currentCart.getCurrentFrame() != 3)
			{
				if (craneCargoContent.getCurrentFrame() < craneCargoContent.getTotalFrames())
					craneCargoContent.gotoAndStop(craneCargoContent.getCurrentFrame() + 1);
				else
					craneCargoContent.gotoAndStop(1);
			}
			else
			{
				if (craneCargoSection.getCurrentFrame() < craneCargoSection.getTotalFrames())
					craneCargoSection.gotoAndStop(craneCargoSection.getCurrentFrame() + 1);
				else
					craneCargoSection.gotoAndStop(1);
			}
		}
	}

	/// <summary>
	/// Plays the put-back animation for the current cart type and closes the choice; loadingCargo
	/// then follows the "_on" labels.
	/// </summary>
	private void cranePress(CEvent e)
	{
		if (chooseCargo && cargoClicked)
		{
            audio.PlayOneShot(alterTrain);
            shownHelpCrane = false;
            shownHelpCargo = false;
            helpCrane.visible = false;
            helpCargo.visible = false;
            if (currentCart.getCurrentFrame() == 3)
				crane.setFrameLabel("big_on");
			else
				crane.setFrameLabel("section_on");
			
			crane.play();
			chooseCargo = false;
			cargoClicked = false;
		}
	}
	
	/// <summary>
	/// Three speed modes. Past the last cart, the speed comes from the GUI at half value, and the
	/// volume is speed/500, so 250 gives 0.5. For the first slot, speed is 200 until the train is
	/// within 200*scale of the target; then speed equals the remaining distance, with a floor of
	/// 40. For example, 150 left gives 150 px/s and 30 left gives 40. Every later slot moves at
	/// 100.
	/// </summary>
	private void trainJourney()
	{
		if (track.x < cargoPos)
        {
            if (!sound1Running)
            {
                audio.PlayOneShot(trainRunning);
                sound1Running = true;

                // Running train loop stuff...
                audio.Play();
                audio.loop = true;
            }

			// The last bit of track is driven with the chosen speed
			if (currentCartPos > 3)
			{
				track.x += trainSpeed * Time.deltaTime;
				// The new speed is set after moving, so it takes effect on the next frame.
				trainSpeed = speedGUI.getSpeed() / 2;
				audio.volume = speedGUI.getSpeed() / 500;

                // Running train loop stuff...
                if (!audio.isPlaying)
                {
                    audio.clip = trainRunning;
                    audio.Play();
                    audio.loop = true;
                }

				// oldPos is still last frame's track.x here, because rotateWheels runs after this
				// method in Update.
				distTraveled += track.x - oldPos;
			}
			else if (placedCargo == 1)
			{
				track.x += trainSpeed * Time.deltaTime;
			    
				if (cargoPos - track.x < (200 * scale))
				{
					trainSpeed = cargoPos - track.x;

                    if (!sound2Running)
                    {
                        audio.PlayOneShot(trainStop);
                        sound2Running = true;
                    }
					
					if (trainSpeed < 40)
						trainSpeed = 40;
				}
			}
			else
			{
				trainSpeed = 100;
				track.x += trainSpeed * Time.deltaTime;
			}
		}
		else if (track.x >= cargoPos)
		{
			sound1Running = false;
			sound2Running = false;

			trainMoving = false;

			// Reaching the off-screen target leaves the scene. Otherwise the running loop stops
			// for the crane.
			if (currentCartPos > 3)
            {
				nextScreen();
            }
			else
				audio.Stop();

			readyForCargo();
		}
	}
	
	/// <summary>
	/// Spins all eight wheels by twice the track's movement this frame, so a 3 px move turns each
	/// one 6 degrees.
	/// </summary>
	private void rotateWheels()
	{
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
	
	/// <summary>
	/// Bound to the left arrow: it saves the locomotive to GameGlobals, clears the scene and
	/// recreates the build-train screen.
	/// </summary>
	private void prevScreen()
	{
		GameGlobals.Instance.locomotive = locomotive;

		Destroy(this.gameObject);
		contentHolder.removeAllChildren();
		Instantiate(LevelController.Instance.buildTrain);
	}
	
    /// <summary>
    /// If the quit menu is open, leaving is put off; Update keeps the crane stopped and calls this
    /// again once the menu closes. Otherwise it saves the speed settings and locomotive. The next
    /// step is the tipper level, then the passenger level, then the steer-train screen, in that
    /// order of priority.
    /// </summary>
    private void nextScreen()
	{
        if (LevelController.Instance.showingQuitMenu())
        {
            waitQuitMenu = true;
            crane.stopAll();
            return;
        }

        GameGlobals.instance.speed = speedGUI.getSpeed();
        GameGlobals.instance.speedControlPos = speedGUI.getSpeedBtnPos();
        GameGlobals.instance.speedControlRotation = speedGUI.getSpeedBtnRotation();
            
        GameGlobals.Instance.locomotive = locomotive;
		
		Destroy(this.gameObject);
        DestroyImmediate(GameObject.Find("speedGUI(Clone)"));
		contentHolder.removeAllChildren();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

		if (GameGlobals.Instance.gotTipperCargo)
			Application.LoadLevel("lvl_tipper");
		else if (GameGlobals.Instance.gotPassenger)
			Application.LoadLevel("lvl_passengers");
		else
        {
            Instantiate(LevelController.Instance.steerTrain);
            steerTrainIsNext = true;
        }
	}

    private void Update()
    {
        // While waiting on the quit menu, nothing else in the scene updates.
        if (waitQuitMenu)
        {
            crane.stopAll();
            if (!LevelController.Instance.showingQuitMenu())
            {
                waitQuitMenu = false;
                nextScreen();
            }
            return;
        }

        // If the next screen is steering train, fade out the music
        if (steerTrainIsNext)
        {
            // Fading starts at 1.8 stage widths, before the 2-width target. At 0.5 per second, a
            // volume of 1 reaches 0 in two seconds.
            if (track.x >= stage.stageWidth * 1.8f / scale &&
                music[1].volume > 0)
            {
                music[1].volume -= 0.5f * Time.deltaTime;
            }
        }

		// trainJourney can stop the train and set doCargo, so loadingCargo may start the crane in
		// that same frame.
		if (trainMoving)
		{
			trainJourney();
			rotateWheels();
		}
		if (doCargo)
			loadingCargo();
		
		// Arrow keys jump straight to the previous or next screen.
		if (Input.GetKeyUp(KeyCode.LeftArrow))
			prevScreen();
		if (Input.GetKeyUp(KeyCode.RightArrow))
			nextScreen();
    }
}
