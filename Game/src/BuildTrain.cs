using UnityEngine;

using pumpkin.display;
using pumpkin.tweener;
using pumpkin.events;


public class BuildTrain : MonoBehaviour 
{
	public AudioClip enterTrain;
	public AudioClip trainStop;
	public AudioClip trainStart;
	public AudioClip trainRunning;
	public AudioClip StoplightPress;
	public AudioClip pressTrain;
	public AudioClip placeCart;
	public AudioClip trainEngine;
	public AudioClip placePassenger;
	public AudioClip placeSmallCargo;
	public AudioClip placeBigCargo;
	public AudioClip placeTipper;
	public AudioClip wrongPress;
	public AudioClip cargoFish;
	public AudioClip cargoShovel;
	public AudioClip cargoPenguin;
	public AudioClip cargoCarrots;
	public AudioClip cargoBananas;
	public AudioClip bigCargoBike;
	public AudioClip bigCargoElephant;
	public AudioClip bigCargoCar;
	public AudioClip bigCargoFlowers;
	public AudioClip bigCargoOil;
	public AudioClip bigCargoFruit;
	public AudioClip bigCargoGoat;
	public AudioClip bigCargoToilet;
	public AudioClip bigCargoTracks;
	public AudioClip passengerCartClick;
	public AudioClip TipperCartClick;
	public AudioClip locomotiveClick;
	private bool sound1Running = false; //trainRun sound
	private bool sound2Running = false; //trainstop sound
	private SpeedGUI speedGUI;
	private BgElements bgElements;
	private Stage stage;
	private MovieClip intro;
	private DisplayObjectContainer contentHolder;
	private float scaledContentOffSet;
	private float scale;
	private float trainSpeed = 250;
	private MovieClip helpTrain;
	private MovieClip helpPanel;
	private MovieClip helpStopLight;
	private MovieClip helpDrag;
	private bool showHelpDrag = false;
	private bool showHelpTrain = false;
	private bool showHelpPanel = false;
	private bool showHelpStopLight = false;
	private bool showHelpSpeed = false;
	private bool draggedTrain = false;
	private MovieClip LocoHiLight;
	private MovieClip firstHiLight;
	private MovieClip secondHiLight;
	private MovieClip thirdHiLight;
	private MovieClip stopLight;
	private MovieClip track; //mc in lib that stores all the carriages
	private MovieClip locomotive; //mc that displays carriages in train screen
	//for each cart in cartPanel, instantiate in train screen
	private MovieClip firstCart;
	private MovieClip secondCart;
	private MovieClip thirdCart;
	private MovieClip locoDriver;
	//wheels
	private MovieClip locoBWheel;
	private MovieClip locoFWheel;
	private MovieClip cart1BWheel;
	private MovieClip cart1FWheel;
	private MovieClip cart2BWheel;
	private MovieClip cart2FWheel;
	private MovieClip cart3BWheel;
	private MovieClip cart3FWheel;
	private float distTraveled;
	private float rotate;
	private float oldPos;
	private MovieClip moving = new MovieClip(); //holds current moving cart/ locomotive
	private MovieClip cartPanel;
	private Vector2 cartGlobalPos = new Vector2();
	private Vector2 originalPos;
	private int cartsPlaced = 0;
	private bool cart1Placed = false;
	private bool cart2Placed = false;
	private bool cart3Placed = false;
	private bool isMoving = false;
	private bool trainMoving = false;
	private bool trainPressed = false;
	private bool doRemove = false;
	private bool dragTrain = false;
	private bool changeCart = false;
	private Vector2 cartOnePos;
	private Vector2 cartTwoPos;
	private Vector2 cartThreePos;
	private Vector2 prevTrainPos;
	private Vector2 trainend;
	private bool changedOne = false;
	private bool cleared = false; //stoplight is green

	private bool readyToBuild = false; //cart panel has opened, build step
	private enum eWaitQuitMenu
	{
		nope,
		cartPanel,
		nextScreen,
		skipJourney
	}
	eWaitQuitMenu waitQuitMenu = eWaitQuitMenu.nope;

	private Vector2[] panelOrgPos = new Vector2[5];
	
	private bool resetPanelCarts = false;
	private bool alreadyMoingACart = false; //ensures only 1 cart can be moved
	private bool canRemove = true;
	private bool clickedOne = false;
	private bool alreadyClicking = false;

	public BuildTrain()
	{
	}

	private void Start ()
	{
		GameGlobals.Instance.currentScene = 1;
		contentHolder = LevelController.Instance.contentHolder;
		stage = LevelController.Instance.stage;
		scaledContentOffSet = LevelController.Instance.scaledContentOffSet;
		scale = LevelController.Instance.scale;
		
		//load MC
		intro = new MovieClip("flas/introanimation.swf:IntroAnim");
		// Frame 254 is where the intro stops. Frame 163 pauses the intro to start the train
		// entrance.
		intro.addFrameScript(254, new MovieClip.FrameCallback(this.stopMc));
		intro.addFrameScript(163, new MovieClip.FrameCallback(startTrain));
		contentHolder.addChild(intro); 
		
		//TUTORIAL CHARACTERS
		helpTrain = intro.getChildByName("clickFingerMc") as MovieClip;
		helpTrain.mouseEnabled = false;
		helpTrain.stop();
										
		helpPanel = intro.getChildByName("FingerMenuMc") as MovieClip;		//set as helper finger mc
		helpPanel.mouseEnabled = false;//set mouse enabled = false
		helpPanel.stop();		//stop mc
		helpPanel.visible = false;		//set visible = false
		
		helpStopLight = intro.getChildByName("FingerStopMc") as MovieClip;
		helpStopLight.mouseEnabled = false;
		helpStopLight.visible = false;
		
		helpDrag = intro.getChildByName("FingerDragMc") as MovieClip;
		helpDrag.mouseEnabled = false;
		helpDrag.stop();
		helpDrag.visible = false;
		
		//representing track & forground
		track = intro.getChildByName("trackpos_ref") as MovieClip;
		
		//continue with locomotive no carriages
        locomotive = new MovieClip("flas/train_carriages.swf:locomotive");
        locomotive.gotoAndStop(1);
		locomotive.scaleX = locomotive.scaleY = 1.5f;
		locomotive.name = "locomotive";
		
		locomotive.addEventListener(MouseEvent.MOUSE_DOWN, this.removeCartDown);
		locomotive.addEventListener(MouseEvent.MOUSE_UP, this.removeCartUp);
		LocoHiLight = locomotive.getChildByName("hiliteMc") as MovieClip;
		LocoHiLight.gotoAndStop(2);
		track.addChild(locomotive); 
		GameGlobals.Instance.locomotive = locomotive;
		
		// The driver child has a different name on frame 4 than on frame 1, so each is looked up
		// on its own frame and hidden.
		locomotive.gotoAndStop(4);
		locoDriver = locomotive.getChildByName("trainguyMc") as MovieClip;
		locoDriver.visible = false;
		locoDriver.stop();
		locomotive.gotoAndStop(1);
		locoDriver = locomotive.getChildByName("trainGuyMc") as MovieClip;
		locoDriver.visible = false;
		locoDriver.stopAll();
		
		//remove carriages from library and assign based on cart panel
		firstCart = createCart("firstCart", 1);
		firstCart.x = -250;
		firstHiLight = firstCart.getChildByName("hiliteMc") as MovieClip;
		firstHiLight.mouseEnabled = false;
        locomotive.stopAll();

		secondCart = createCart("secondCart", 1);
		secondCart.x = -500;
		secondHiLight = secondCart.getChildByName("hiliteMc") as MovieClip;
		secondHiLight.mouseEnabled = false;
		
		thirdCart = createCart("thirdCart", 1);
		thirdCart.x = -750;
		thirdHiLight = thirdCart.getChildByName("hiliteMc") as MovieClip;
		thirdHiLight.mouseEnabled = false;
		
		locomotive.addChild(firstCart);
		locomotive.addChild(secondCart);
		locomotive.addChild(thirdCart);
		
		locoBWheel = locomotive.getChildByName("backWheelMc") as MovieClip;
		locoFWheel = locomotive.getChildByName("frontWheelMc") as MovieClip;
		// The train's end point is 800 local units ahead of the locomotive in global space.
		// movingTrainTest tweens the locomotive to this point plus 400.
		trainend = track.localToGlobal(new Vector2( locomotive.x + 800, locomotive.y));
		
		stopLight = intro.getChildByName("stopLightMc") as MovieClip;//set as stoplight mc
		stopLight.gotoAndStop(2);//go to frame 2(red)
		stopLight.mouseChildrenEnabled = false;//in case for helper finger later on
		
        StartCoroutine(loadGUI());
        gameObject.AddComponent("BgElements");
        bgElements = GetComponent<BgElements>();
        StartCoroutine(bgClickListener());
        
        helpTrain.visible = false;

        ELNERENAnalytics.LogEvent("BuildTrain started");
    }
 
    //find the speed GUI and hide it
    private System.Collections.IEnumerator loadGUI()
    {
        // The speed GUI and background lookups wait briefly because those objects may not exist
        // yet on the first frame.
        yield return new WaitForSeconds(0.01f);
        contentHolder = LevelController.Instance.contentHolder;
        speedGUI = (SpeedGUI)GameObject.Find("speedGUI(Clone)").GetComponent("SpeedGUI");//load speed GUI
        speedGUI.hideGUI();
    }
 
    private System.Collections.IEnumerator bgClickListener()
    {
        yield return new WaitForSeconds(0.01f);
        
       	//bg listener	
		MovieClip bg = intro.getChildByName("bgMc") as MovieClip;
		MovieClip midBg = intro.getChildByName("midBgMc") as MovieClip;
		MovieClip front = intro.getChildByName("forgroundMc") as MovieClip;
		
		bgElements.findCloudMcs(bg);
		bgElements.findTreeMCs(midBg);
		bgElements.findFlowersMCs(midBg);
		bgElements.findFlowersMCs(front);
    }
   
	private System.Collections.IEnumerator showHelp()
	{
		// The hint type is chosen before the wait. After the wait each hint is shown only if its
		// flag is still set, so acting on the hint in time cancels it. Speed is checked second, so
		// it wins over drag, panel and stoplight.
		int type = 0;
		if(showHelpTrain)
		{
			type = 1;
		}else if(showHelpSpeed)
		{
			type = 5;
		}else if(showHelpDrag)
		{
			type = 2;
		}else if(showHelpPanel)
		{
			type = 3;
		}else if(showHelpStopLight)
		{
			type = 4;
		}else if(showHelpSpeed)
		{
			type = 5;
		}else
		{
			type = 0;
		}
		
		// Hints appear after 5 seconds on the first play and after 10 seconds after that.
		if(GameGlobals.instance.firstTimePlaying)
		{
			yield return new WaitForSeconds(5f);
		}else
		{
			yield return new WaitForSeconds(10f);
		}
		
		if(type == 1 && showHelpTrain)
		{
			helpTrain.visible = true;
		}else if(type == 2)
		{
			if(showHelpDrag && draggedTrain == false)
			helpDrag.visible = true;
		}else if(type == 3)
		{
			if(showHelpPanel)
			helpPanel.visible = true;
		}else if(type == 4)
		{
			if(showHelpStopLight)
			helpStopLight.visible = true;
		}else if(type == 5)
		{
			if(showHelpSpeed)
			speedGUI.showTutorial();
		}
	}
	
	private void startTrain(CEvent e)//start train
	{
		this.audio.clip = enterTrain;//switch sound to train entrance
		this.audio.Play();
		locoDriver.visible = true;//enable driver to appear on train
		intro.stop();//stop movie clip
		StartCoroutine(this.holdTrain());//wait a few seconds for train to enter	
	}
	  
	private System.Collections.IEnumerator holdTrain()//coroutine for wait
	{    
		yield return new WaitForSeconds(1f);//wait a second
		intro.play();//play train in
		trainMoving = true;//enable variable to move land contents
		movingTrainTest();
    }

	private void stopMc(CEvent e)
	{
		MovieClip m = e.currentTarget as MovieClip;
		m.stop();
	}
       
	//creates carriages based on amount of "packages" inside library
	private MovieClip createCart(string name, int type)//creates carts into train & panel
	{
		MovieClip mc = new MovieClip("flas/train_carriages.swf:carriage");//load carriages
		mc.mouseChildrenEnabled = false;//if child dispatched then call no events
		mc.stopAll();//stop everything from playing
		
		//go through every frame and child, hiding the contents
		for(int i = 1; i <= mc.getTotalFrames(); i ++)
		{
			mc.setFrame(i);//go to each frame
			mc.stopAll();//stop each frame
			for(int j = 1; j < mc.numChildren; j ++)
			{
				MovieClip mc1 = mc.getChildAt(j) as MovieClip;
				mc1.setFrame(j);
				mc1.stopAll();//stop all
				for(int k = 1; k <= mc1.getTotalFrames(); k ++)
				{//total frames of that index
					mc1.setFrame(k);
					mc1.stopAll();//stop all in that frame
					//type 1: passenger
					if(i == 1 && ((j == 4) || (j == 5)))
					{//index(child) of 4,5
						MovieClip content = mc1.getChildByName("passagersMc") as MovieClip;
						content.visible = false;
					}//type 2: cargo
					else if(i == 2 && ((j == 4) || (j == 5)))
					{//index of 4,5
						MovieClip content = mc1.getChildByName("contentMc") as MovieClip;
						content.visible = false;
					}//type 4: tipper
					else if((i == 4) && (j == 4))
					{//found content mc from index4
						MovieClip content = mc1.getChildByName("contentMc") as MovieClip;
						content.visible = false;
						MovieClip contenttop = mc1.getChildByName("contenttopMc") as MovieClip;
						contenttop.visible = false;
					}
				}
				if(i == 3)
				{
					mc1.gotoAndStop(1);
				}
			}
		}
		mc.name = name;
		// Type 1 carts ride on the locomotive and use the tap, remove and drag handlers. Any other
		// type is a draggable panel cart.
		if (type == 1)
		{
			mc.addEventListener(MouseEvent.MOUSE_DOWN, this.removeCartDown);
			mc.addEventListener(MouseEvent.MOUSE_UP, this.removeCartUp);
		}
		else
		{//if type = 2
			mc.addEventListener(MouseEvent.MOUSE_DOWN, this.onButtonMove);
			mc.addEventListener(MouseEvent.MOUSE_UP, this.onButtonStopMove);
		}
		return mc;
	}
	
	private void showCartPanel()
	{
		if (LevelController.Instance.showingQuitMenu())
		{
			waitQuitMenu = eWaitQuitMenu.cartPanel;
			return;
		}
		readyToBuild = true;
		firstHiLight.gotoAndStop(1);
		secondHiLight.gotoAndStop(1);
		thirdHiLight.gotoAndStop(1);
		cartPanel = new MovieClip("flas/introanimation.swf:build_bar");//instanting cartpanel			
		cartPanel.scaleX = cartPanel.scaleY = 1.1f;
		cartPanel.y = -250 * scale;
		contentHolder.addChild(cartPanel); //load cartpanel
		contentHolder.addChild(helpPanel); //on top of cartpanel
    
        //create panel carriages for build step
        for(int i = 1; i < 5; i ++)
        {
			//4 carts
			MovieClip mc = createCart(i.ToString(), 2);//add carriages to cart panel from here
			mc.scaleX = mc.scaleY = 0.75f;
			mc.gotoAndStop(i);
			// The four panel carts are spread a fifth of the stage width apart, starting an eighth
			// in. For example, with a stage width of 1000, scale 1 and no offset, they sit at x
			// 125, 325, 525 and 725.
			mc.x =  stage.stageWidth / 8f / scale + scaledContentOffSet + (i - 1) * (stage.stageWidth / 5f / scale);
			mc.y = 200;
			mc.name = i.ToString();
			cartPanel.addChild (mc);
			
			// Index 0 of panelOrgPos is never used, because panel carts are numbered 1 to 4.
			panelOrgPos[i].x = mc.x;
			panelOrgPos[i].y = mc.y;
        }

		// The panel tweens down into view, and the tutorial finger starts only after the tween
		// completes.
		Tweener.addTween (cartPanel, Tweener.Hash ("time", 2, "y", -50, "transition", Tweener.TransitionType.easeOutSine)).OnComplete(new TweenerObj.Callback(showHelper));
	}
	
	private void showHelper()
	{
		showHelpPanel = true;
		StartCoroutine(showHelp());
		helpPanel.play();
    }
     
    //for each mc inside cartpanel move class
	private void onButtonMove(CEvent e)
	{
		// Only one panel cart can be dragged at a time. It grows to train scale while it is
		// carried.
		if(!alreadyMoingACart)
		{
			alreadyMoingACart = true;
			MovieClip mc = e.currentTarget as MovieClip;
			isMoving = true;
            
            if(mc.name != "locomotive")
            {
				moving = mc;
			}
            
			mc.scaleX = mc.scaleY = 1.5f;
			originalPos.x = mc.x;
			originalPos.y = mc.y;
			this.audio.PlayOneShot(pressTrain);//play on child objects mc/cartpanel
			resetPanelCarts = true;
		}
	}
	
	//for each mc inside cartpanel stop move class
	private void onButtonStopMove(CEvent e)
	{	
		if(alreadyMoingACart) 
		{
			alreadyMoingACart = false;
			MovieClip mc = e.currentTarget as MovieClip;
			isMoving = false;
			
			//checkposition
			mc.scaleX = mc.scaleY = 0.75f;
			checkPosition(mc, 1);
			if(mc.name == "1")
			{
				mc.x = panelOrgPos[1].x;
				mc.y = panelOrgPos[1].y;
			}else if(mc.name == "2")
			{
				mc.x = panelOrgPos[2].x;
				mc.y = panelOrgPos[2].y;
			}else if(mc.name == "3")
			{
				mc.x = panelOrgPos[3].x;
				mc.y = panelOrgPos[3].y;
			}else if(mc.name == "4")
			{
				mc.x = panelOrgPos[4].x;
				mc.y = panelOrgPos[4].y;
			}
		}
	}
	
	private void checkPosition(MovieClip cart, int type)
	{
		if(type == 1)
		{
			cartGlobalPos = cartPanel.localToGlobal(new Vector2(cart.x, cart.y));
		}else
		{
			cartGlobalPos = locomotive.localToGlobal(new Vector2(cart.x, cart.y));
		}
				
		// Slot positions are recomputed on each check because the locomotive may have been dragged
		// since the last one.
		cartOnePos = track.localToGlobal(new Vector2(locomotive.x - 375, locomotive.y));
		cartTwoPos = track.localToGlobal(new Vector2(locomotive.x - 750, locomotive.y));
		cartThreePos = track.localToGlobal(new Vector2(locomotive.x - 1125, locomotive.y));
 		
 		// Drop targets are the three slots at 375, 750 and 1125 locomotive-local units behind the
 		// engine. A drop counts when it is within 150 scaled units. The first slot in range wins,
 		// so overlapping ranges favour the front cart.
 		if (Vector2.Distance(cartOnePos, cartGlobalPos) < 150 * scale)
 		{   
 			showHelpPanel = false;
			helpPanel.visible = false;
			
			firstCart.setFrame(cart.getCurrentFrame());
			
			cart1BWheel = firstCart.getChildByName("backwheelMc") as MovieClip;
			cart1FWheel = firstCart.getChildByName("frontwheelMc") as MovieClip;
			
			// cartsPlaced rises only when the slot was empty. Dropping onto a filled slot just
			// replaces the cart type and keeps the count.
			if(!cart1Placed)
			cartsPlaced ++;
			
			
			// Two carts placed shows the drag hint, and three or more shows the speed hint. A
			// single cart shows no new hint.
			if(cartsPlaced == 2)
			{
				showHelpDrag = true;
				StartCoroutine(showHelp());
				helpDrag.play();
			}else if(cartsPlaced >= 3)
			{
				showHelpSpeed = true;
				StartCoroutine(showHelp());
			}
			
			cart1Placed = true;
			firstHiLight.gotoAndStop(2);
			this.audio.PlayOneShot(placeCart);
		}
		else if (Vector2.Distance(cartTwoPos, cartGlobalPos) < 150 * scale)
		{
			showHelpPanel = false;
			helpPanel.visible = false;
        
 			secondCart.setFrame(cart.getCurrentFrame());
			
			cart2BWheel = secondCart.getChildByName("backwheelMc") as MovieClip;
			cart2FWheel = secondCart.getChildByName("frontwheelMc") as MovieClip;
	
			if(!cart2Placed)
			cartsPlaced ++;
			
			if(cartsPlaced == 2)
			{
				showHelpDrag = true;
				StartCoroutine(showHelp());
				helpDrag.play();
			}else if(cartsPlaced >= 3)
			{
				showHelpSpeed = true;
				StartCoroutine(showHelp());
			}

			cart2Placed = true;
			secondHiLight.gotoAndStop(2);
			this.audio.PlayOneShot(placeCart);
		}
		else if (Vector2.Distance(cartThreePos, cartGlobalPos) < 150 * scale)
		{
			showHelpPanel = false;
			helpPanel.visible = false;
        
			thirdCart.setFrame(cart.getCurrentFrame());
			
			cart3BWheel = thirdCart.getChildByName("backwheelMc") as MovieClip;
			cart3FWheel = thirdCart.getChildByName("frontwheelMc") as MovieClip;
 
 			if(!cart3Placed)
			cartsPlaced ++;
			
 			if(cartsPlaced == 2)
			{
				showHelpDrag = true;
				StartCoroutine(showHelp());
				helpDrag.play();
			}else if(cartsPlaced >= 3)
			{
				showHelpSpeed = true;
				StartCoroutine(showHelp());
			}
			
 			cart3Placed = true;
			thirdHiLight.gotoAndStop(2);
			this.audio.PlayOneShot(placeCart);
		}
		
		resetPanelCarts = false;		//stops cart panel code	
	}
	
    private void eventCompartment(CEvent e)//event cartPanel/build_cart/cart 1234
    {
	    MovieClip mc = e.currentTarget as MovieClip; 
	    print (mc.name);
    }
        
	private void removeCartDown(CEvent e) //if tutorial has played
	{
		// A press during the build step starts a tap, remove or drag gesture. alreadyClicking
		// blocks a second handler from starting another, since the cart and its parent locomotive
		// both have listeners. Outside the build step, a press plays the click reaction instead.
		if(GameGlobals.Instance.currentScene == 1 && readyToBuild && !alreadyClicking)
		{	
			MovieClip mc = e.currentTarget as MovieClip;
			
			if(mc.name != "locomotive")
			{
				moving = mc;
				cartGlobalPos = cartPanel.localToGlobal(new Vector2(mc.x, mc.y));
			}
			prevTrainPos = new Vector2(track.mouseX, track.mouseY);
			trainPressed = true;
			alreadyClicking = true;
			
			this.audio.PlayOneShot(placeCart);
			
		}else
		{
			MovieClip mc = e.currentTarget as MovieClip;
			if(mc.name != "locomotive")
			{
				clickedTrain(mc);
				// clickedOne makes the locomotive ignore the same press when a cart was hit. It is
				// cleared on release.
				clickedOne = true;
			}else if(mc.name == "locomotive" && !clickedOne)
			{
				clickedTrain(mc);
			}
		}
	}
	
	
	//determine what to do when clicked on train i.e open doors
	private void clickedTrain(MovieClip m)
	{
		if(m.name == "locomotive")
		{
			LevelController.Instance.audio.PlayOneShot(locomotiveClick);
			MovieClip getDriver;
			if(m.currentFrame == 4)
			{
				getDriver = locomotive.getChildByName("trainguyMc") as MovieClip;
			}else
			{
				getDriver = locomotive.getChildByName("trainGuyMc") as MovieClip;
			}
			getDriver.setFrameLabel("Click");
			getDriver.play();
			getDriver.looping = false;
		}else if (m.name == "firstCart" || m.name  == "secondCart" || m.name  == "thirdCart")
		{
			if(m.currentFrame == 1)//passengers
			{
				if(GameGlobals.Instance.boardedPassengers && !GameGlobals.Instance.atStation)
				{
					LevelController.Instance.audio.PlayOneShot(passengerCartClick);
				}
			}//cargo
			else if(m.currentFrame == 2)
			{
				MovieClip frontMCcontent = m.getChildByName ("frontMc").getChildByName("contentMc") as MovieClip;
				MovieClip backMCcontent = m.getChildByName ("backMc").getChildByName("contentMc") as MovieClip;
			
				if(m.mouseX > 0)
				{
					if(frontMCcontent.currentFrame == 1)//shovel
					{
						LevelController.Instance.audio.PlayOneShot(cargoShovel);
					}else if(frontMCcontent.currentFrame == 2)//banana
					{
						LevelController.Instance.audio.PlayOneShot(cargoBananas);
					}else if(frontMCcontent.currentFrame == 3)//fish
					{
						LevelController.Instance.audio.PlayOneShot(cargoFish);
					}else if(frontMCcontent.currentFrame == 4)//carrot
					{
						LevelController.Instance.audio.PlayOneShot(cargoCarrots);
					}else if(frontMCcontent.currentFrame == 5)//penguin
					{
						LevelController.Instance.audio.PlayOneShot(cargoPenguin);
					}	
				}else
				{
					if(backMCcontent.currentFrame == 1)//shovel
					{
						LevelController.Instance.audio.PlayOneShot(cargoShovel);
					}else if(backMCcontent.currentFrame == 2)//banana
					{
						LevelController.Instance.audio.PlayOneShot(cargoBananas);
					}else if(backMCcontent.currentFrame == 3)//fish
					{
						LevelController.Instance.audio.PlayOneShot(cargoFish);
					}else if(backMCcontent.currentFrame == 4)//carrot
					{
						LevelController.Instance.audio.PlayOneShot(cargoCarrots);
					}else if(backMCcontent.currentFrame == 5)//penguin
					{
						LevelController.Instance.audio.PlayOneShot(cargoPenguin);
					}
				}
			
			}else if(m.currentFrame == 3){// sound play: cargo Lorry
				MovieClip content = m.getChildByName("cargoMc") as MovieClip;
				
				if(content.currentFrame == 1)//parcels: no sound
				{
				}else if(content.currentFrame == 2)//car
				{
					LevelController.Instance.audio.PlayOneShot(bigCargoCar);
				}else if(content.currentFrame == 3)//fruit
				{
					LevelController.Instance.audio.PlayOneShot(bigCargoFruit);
				}else if(content.currentFrame == 4)//bike
				{
					LevelController.Instance.audio.PlayOneShot(bigCargoBike);
				}else if(content.currentFrame == 5)//oil
				{
					LevelController.Instance.audio.PlayOneShot(bigCargoOil);
				}else if(content.currentFrame == 6)//flower
				{
					LevelController.Instance.audio.PlayOneShot(bigCargoFlowers);
				}else if(content.currentFrame == 7)//elephant
				{
					LevelController.Instance.audio.PlayOneShot(bigCargoElephant);
				}else if(content.currentFrame == 8)//goat
				{
					LevelController.Instance.audio.PlayOneShot(bigCargoGoat);
				}else if(content.currentFrame == 9)//loo
				{
					LevelController.Instance.audio.PlayOneShot(bigCargoToilet);
				}else if(content.currentFrame == 10)//train track
				{
					LevelController.Instance.audio.PlayOneShot(bigCargoTracks);
				}
			}else if(m.currentFrame == 4)//tipper
			{
				LevelController.Instance.audio.PlayOneShot(TipperCartClick);
				MovieClip content = m.getChildByName("cargoMc") as MovieClip;
				content.looping = false;
				if(GameGlobals.Instance.tipperCompleted)
				{
					content.setFrameLabel("Click_anim");
					content.play();
				}
			}				
		}	
	}
	
	//for each time dispatch cart is pressed
	private void removeCartUp(CEvent e)//stopDrag function is here to let go
	{
		// A release only ends a gesture that removeCartDown started. doRemove removals are
		// finished from Update instead.
		if(GameGlobals.Instance.currentScene == 1 && readyToBuild && alreadyClicking)
		{
			if(!doRemove)
			{
				MovieClip mc = e.currentTarget as MovieClip;
				changeTrain(mc);
			}
			trainPressed = false;
			alreadyClicking = false;	
		}else
		{
			clickedOne = false;
		}
	}
	 
	//change cart from open to close function does not play extra frames just change last-first
	private void changeTrain(MovieClip m)
	{	
		if(changeCart && !dragTrain) 
		{
			if(m.name == "firstCart" || m.name == "secondCart" || m.name == "thirdCart")
			{
				if(!changedOne && !doRemove)
				{
					changedOne = true;
					// Only passenger (frame 1) and cargo (frame 2) carts have doors. Each press
					// advances the back and front door clips by one frame and wraps back to the
					// start after the last frame, keeping the contents hidden.
					if((m.getCurrentFrame() == 1) || (m.getCurrentFrame() == 2))
					{
						MovieClip back = m.getChildByName("backMc") as MovieClip;
						if(back.getCurrentFrame() < back.getTotalFrames())
						{
							back.gotoAndStop(back.getCurrentFrame() + 1);
							if(m.getCurrentFrame() == 2)
							{
								MovieClip child = back.getChildByName("contentMc") as MovieClip;
								child.visible = false;
							}else
							{
								MovieClip child = back.getChildByName("passagersMc") as MovieClip;
								child.visible = false;
							}
						}else
						{
							back.gotoAndStop(0);			
							if(m.getCurrentFrame() == 2)
							{
								MovieClip child = back.getChildByName("contentMc") as MovieClip;
								child.visible = false;
							}else
							{
								MovieClip child = back.getChildByName("passagersMc") as MovieClip;
								child.visible = false;
							}			
						}
                        
						MovieClip front = m.getChildByName("frontMc") as MovieClip;
						if(front.getCurrentFrame() < front.getTotalFrames())
						{
							front.gotoAndStop(front.getCurrentFrame() + 1);
							if(m.getCurrentFrame() == 2)
							{
								MovieClip child = front.getChildByName("contentMc") as MovieClip;
								child.visible = false;
							}else
							{
								MovieClip child = front.getChildByName("passagersMc") as MovieClip;
								child.visible = false;
							}
						}else
						{
							front.gotoAndStop(0);
							if(m.getCurrentFrame() == 2)
							{
								MovieClip child = front.getChildByName("contentMc") as MovieClip;
								child.visible = false;
							}else
							{
								MovieClip child = front.getChildByName("passagersMc") as MovieClip;
								child.visible = false;
							}
						}
					}
				}
			}
			if(m.name == "locomotive" && !changedOne)
			{
				changedOne = true;
				showHelpTrain = false;
				helpTrain.visible = false;
				
				// Each locomotive press advances one frame and wraps to the start after the last.
				if(m.getCurrentFrame() < m.getTotalFrames())
				{	
					// Changing the locomotive frame re-adds the three carts, keeping them children
					// of the locomotive and on top of the new frame's content.
					m.gotoAndStop(m.getCurrentFrame() + 1); 
					locomotive.addChild(firstCart);
					locomotive.addChild(secondCart);
					locomotive.addChild(thirdCart);				
				}else
				{
					m.gotoAndStop(0);
					locomotive.addChild(firstCart);
					locomotive.addChild(secondCart);
					locomotive.addChild(thirdCart);			
				}	
			}
		}
		if(doRemove)
		{
			// A removal counts only if the cart ended more than 150 scaled units from its slot.
			// Otherwise it snaps back unchanged. cartOnePos, cartTwoPos and cartThreePos hold the
			// values from the last checkPosition, so they must have been set by an earlier
			// placement.
			cartGlobalPos = locomotive.localToGlobal(new Vector2(m.x, m.y));
			doRemove = false;
			changedOne = true;
		
			if (m.name == "firstCart")
			{
				if (Vector2.Distance(cartOnePos, cartGlobalPos) > 150 * scale)
				{
					// With type 2 the cart's local position is read through the locomotive, so a
					// cart dropped onto another slot fills that slot too.
					checkPosition(m, 2);
					// Frame 5 marks the slot as empty, and the panel slides back in so a new cart
					// can be chosen.
					firstCart.gotoAndStop(5);
					firstHiLight.gotoAndStop(1);
					cartsPlaced --;
					cart1Placed = false;	
					speedGUI.hideTutorial();
					showHelpSpeed = false;
					Tweener.addTween(cartPanel, Tweener.Hash ("time", 2, "y", -50, "transition", Tweener.TransitionType.easeOutSine)).OnComplete(new TweenerObj.Callback(showHelper));
				}
			}
			else if(m.name == "secondCart")
			{
				if (Vector2.Distance(cartTwoPos, cartGlobalPos) > 150 * scale)
				{
					checkPosition(m, 2);
					secondCart.gotoAndStop(5);
					secondHiLight.gotoAndStop(1);
					cartsPlaced --;
					cart2Placed = false;
					speedGUI.hideTutorial();
					showHelpSpeed = false;	
					Tweener.addTween(cartPanel, Tweener.Hash ("time", 2, "y", -50, "transition", Tweener.TransitionType.easeOutSine)).OnComplete(new TweenerObj.Callback(showHelper));
				}
			}
			else if(m.name == "thirdCart")
			{
				if (Vector2.Distance(cartThreePos, cartGlobalPos) > 150 * scale)
				{
					checkPosition(m, 2);
					thirdCart.gotoAndStop(5);
					thirdHiLight.gotoAndStop(1);
					cartsPlaced --;
					cart3Placed = false;
					speedGUI.hideTutorial();
					showHelpSpeed = false;	
					Tweener.addTween(cartPanel, Tweener.Hash ("time", 2, "y", -50, "transition", Tweener.TransitionType.easeOutSine)).OnComplete(new TweenerObj.Callback(showHelper));
				}
			}
		}
        //location of carts
		firstCart.x = -250;
		firstCart.y = locomotive.y;
		secondCart.x = -500;
		secondCart.y = locomotive.y;
		thirdCart.x = -750;
		thirdCart.y = locomotive.y;
	}
	
	private void trainJourney()//train steps
	{
		Vector2 locoPos = track.localToGlobal(new Vector2(locomotive.x, locomotive.y));//locomotive global position
		Vector2 stopLightPos = intro.localToGlobal(new Vector2(stopLight.x, stopLight.y));//stoplight mc
		if(cartsPlaced < 2)//if only 1 or less carts placed then..
		{
			// With fewer than two carts, the train brakes once it is within 20% of the stage width
			// of the point 20% short of the stoplight. It stops there, and the build step begins.
			if(locoPos.x < stopLightPos.x - stage.stageWidth*0.2f)// cart x is less than stoplight less 20%
			{
				if (stopLightPos.x - stage.stageWidth*0.2f - locoPos.x < stage.stageWidth*0.2f) //if stoplight x diff to cart x is less than 20%
				{//then stop train
					if (!sound2Running)
					{
						this.audio.Stop();//stop audio

						this.audio.PlayOneShot(trainStop);//play trainStop sound
						sound2Running = true; //cut off
						sound1Running = false; //turn off
					}
				} 
				else if (!sound1Running && !this.audio.isPlaying) //if not playing any sound then play train sound
				{//else train running
					this.audio.clip = trainRunning;//switch train running to this clip
					this.audio.loop = true;//loop audio
					this.audio.Play();//Play
					sound1Running = true;
					sound2Running = false;
				}
			} 
			else 
			{//if stoplight x is less cart x
				//stop train and show carriages
				trainMoving = false;//disable train movement function block
				readyToBuild = true;//enable build step
			}
			
		}else if(cartsPlaced >= 3)//if 3 carts or more are placed
		{
			if(locoPos.x > stage.stageWidth*1.7f) //if train is past the stage by a % for 3carts
			{
				canRemove = false; //carts can't be changed when moving train
			}
			
			// During departure the train runs until it passes 2.6 stage widths in local units,
			// then moves to the next screen. Carts lock once it passes 1.7 stage widths globally.
			if(locomotive.x < stage.stageWidth*2.6f / scale)//if less than 2.6 %
			{
				trainSpeed = speedGUI.getSpeed()/2f;//speed control / 2 so the speed is not as extreme
				if(showHelpSpeed)
				{
					if(trainSpeed > 40)
					{
						showHelpSpeed = false;
						speedGUI.hideTutorial();
					}
				}
			
				locomotive.x += trainSpeed * Time.deltaTime; //speed control = trainspeed : also to show train moving x = y, X += Y
				// oldPos is updated only in rotateWheels, which runs after this, so this adds the
				// movement since the last wheel update.
				distTraveled += (locomotive.x - oldPos); //speed control = trainspeed
				if (!this.audio.isPlaying)
				{
					this.audio.clip = trainRunning;
					
					this.audio.Play();
					this.audio.loop = true;
				}
		                
		        if(this.audio.clip == trainRunning)
		        {
		        	// Engine volume follows the speed setting, where a speed of 500 gives full
		        	// volume.
		        	this.audio.volume = speedGUI.getSpeed() / 500f;
		        }		                
			}else//train has left the screen
			{
				trainMoving = false;
				nextScreen();//next scene /bottomup			 
			}
		}
	}
	
	//rotate wheels at a rate related to track mc x force(locomotive)
	//by only checking each cart if placed
	private void rotateWheels()//Wheels on carts //trainWheels
	{
		// Wheels turn 2 degrees per unit moved. For example, a 10-unit step turns each wheel 20
		// degrees.
		rotate = (locomotive.x - oldPos) * 2; //times faster for rotation rate
		oldPos = locomotive.x; //oldpos x
		locoBWheel.rotation += rotate; //rotation + x
		locoFWheel.rotation += rotate; //rotation + x
		if(cart1Placed)
		{
			cart1BWheel.rotation += rotate; 
			cart1FWheel.rotation += rotate;
		}
		if (cart2Placed)
		{
			cart2BWheel.rotation += rotate; 
			cart2FWheel.rotation += rotate;
		}
		if (cart3Placed)
		{
			cart3BWheel.rotation += rotate; 
			cart3FWheel.rotation += rotate;
		}
	}
	
	//go back to topdown
	private void prevScreen()
	{	
		Object.Destroy (this.gameObject);
		contentHolder.removeAllChildren();
		Object.Instantiate(LevelController.Instance.topDown);//go back to topDown
	}
 	
 	//find mc in cartpanel, nextScreen, load based on passengerlvl or cargolvl
   	//if passenger then load passenger else if passenger not selected show cargoLvl
	private void nextScreen()
	{
		if (LevelController.Instance.showingQuitMenu())
		{
			waitQuitMenu = eWaitQuitMenu.nextScreen;
			return;
		}
		// Speed and control state are stored in the globals before this object and the speed GUI
		// are destroyed, because they cannot be read afterwards.
		GameGlobals.instance.speed = speedGUI.getSpeed();
		GameGlobals.instance.speedControlPos = speedGUI.getSpeedBtnPos();
		GameGlobals.instance.speedControlRotation = speedGUI.getSpeedBtnRotation();
		
		Object.Destroy (this.gameObject);
		contentHolder.removeAllChildren();
		
		Object.DestroyImmediate(GameObject.Find("speedGUI(Clone)"));//remove after action has finished
		System.GC.Collect();
		
		bool passenger = false;
		bool cargo = false;
		//set gameglobals package variables here, works forever as localsaved
		if(firstCart.getCurrentFrame() == 2 || firstCart.getCurrentFrame() == 3)
		{
			cargo = true;
			GameGlobals.Instance.gotCargo = true;
		}else if(secondCart.getCurrentFrame() == 2 || secondCart.getCurrentFrame() == 3)
		{
			cargo = true;
			GameGlobals.Instance.gotCargo = true;
		}else if(thirdCart.getCurrentFrame() == 2 || thirdCart.getCurrentFrame() == 3)
		{
			cargo = true;
			GameGlobals.Instance.gotCargo = true;
		}
		//tipper is part of cargo as well
		if(firstCart.getCurrentFrame() == 4)
		{
			GameGlobals.Instance.gotTipperCargo = true;
		}else if(secondCart.getCurrentFrame() == 4)
		{
			GameGlobals.Instance.gotTipperCargo = true;
		}else if(thirdCart.getCurrentFrame() == 4)
		{
			GameGlobals.Instance.gotTipperCargo = true;
		}
		
		if(firstCart.getCurrentFrame() == 1)
		{
			passenger = true;
			GameGlobals.Instance.gotPassenger = true;
		}else if(secondCart.getCurrentFrame() == 1)
		{
			passenger = true;
			GameGlobals.Instance.gotPassenger = true;
		}else if(thirdCart.getCurrentFrame() == 1)
		{
			passenger = true;
			GameGlobals.Instance.gotPassenger = true;
		}
		// The next level is chosen in this order: cargo (frames 2 and 3), then tipper, then
		// passengers, then the steer scene. The gotCargo, gotTipperCargo and gotPassenger flags
		// are only ever set to true here.
		GameGlobals.Instance.currentScene ++; //go to next train scene
		
		if(cargo)
		{
			Application.LoadLevel ("lvl_loadCargo");
		}else if(GameGlobals.Instance.gotTipperCargo)
		{
			Application.LoadLevel ("lvl_tipper");
		}
		else if(passenger)
		{
			Application.LoadLevel ("lvl_passengers");
		}else
		{
			Object.Instantiate(LevelController.Instance.steerTrain);
			Object.Instantiate(LevelController.Instance.speedGUI);
		}
	}
	
	//flash to unity train lerping
	private void movingTrainTest()
	{
		// Any running locomotive tween is removed first so the entrance tween is the only one
		// driving x.
		Tweener.removeTweens (locomotive);
		Tweener.addTween (locomotive, Tweener.Hash("time", 5.0f, "x", trainend.x + 400, "transition", Tweener.TransitionType.easeInOutSine)).OnComplete(new TweenerObj.Callback(showCartPanel));
	}
	
	private void Update()
	{
		if (!LevelController.Instance.showingQuitMenu())
		{
			// Showing the cart panel or leaving the screen is put off while the quit menu is open
			// and replayed here once the menu closes.
			if (waitQuitMenu != eWaitQuitMenu.nope)
			{
				if (waitQuitMenu == eWaitQuitMenu.cartPanel)
				{
					waitQuitMenu = eWaitQuitMenu.nope;
					showCartPanel();
				}
				else
				{
					// This is set before nextScreen so that Update stops calling trainJourney on
					// the frames left before the object is destroyed.
					waitQuitMenu = eWaitQuitMenu.skipJourney;
					nextScreen();
					return;
				}
			}
		}

		//hiding stuff
		if(helpTrain.visible)
		{
			if(showHelpTrain == false)
			{
				helpTrain.visible = false;
			}
		}
		
		
		if(helpDrag.visible)
		{
			if(showHelpDrag == false)
			{
				helpDrag.visible = false;
			}
		}
		
		if(helpPanel.visible)
		{
			if(showHelpPanel == false)
			{
				helpPanel.visible = false;
			}	
		}
		
		
		if(helpStopLight.visible)
		{
			if(showHelpStopLight == false)
			{
				helpStopLight.visible = false;
			}	
		}
		
		//decide between opening a cart, removing a cart or dragging the train
		if(trainPressed && canRemove)
		{
			// Each frame while the train is pressed, the pointer's offset from the press point
			// picks one mode. Under 10 scaled units on both axes and no drag yet means a tap that
			// opens or closes a cart. Over 30 units vertically means removing a cart. Over 30
			// units horizontally means dragging the train. Once dragTrain or doRemove is set, the
			// other branches are blocked until release.
			if(Mathf.Abs(track.mouseX - prevTrainPos.x) < 10 * scale && Mathf.Abs(track.mouseY - prevTrainPos.y) < 10 * scale && !dragTrain)
			{//short press: open/close cart
				dragTrain = false;
				doRemove = false;
				changeCart = true;
				changedOne = false;
			}else if(Mathf.Abs(track.mouseY - prevTrainPos.y) > 30 * scale && !dragTrain && moving.getCurrentFrame() != 5)
			{//vertical drag: remove cart
				trainMoving = false;
				doRemove = true;
				changeCart = false;
				dragTrain = false;
				// The cart being removed is raised in the locomotive's display list so it draws
				// above the other carts while following the pointer.
				locomotive.setChildIndex(moving, 44);
			}else if(Mathf.Abs(track.mouseX - prevTrainPos.x) > 30 * scale && !doRemove)
			{//horizontal drag: move train
				dragTrain = true;
				doRemove = false;
				changeCart = false;
				draggedTrain = true;
				showHelpDrag = false;
				helpDrag.visible = false;
			}
		}
        
        if(trainMoving && waitQuitMenu != eWaitQuitMenu.skipJourney)
        {	
         trainJourney();
         rotateWheels();
        }
        
        if(cleared)
        {
        	stopLight.gotoAndStop(4);
 			showHelpStopLight = false;
			helpStopLight.visible = false;
        }else if(cartsPlaced >= 3)
        {
        	
        	showHelpDrag = false;
			helpDrag.visible = false;
			
        	helpStopLight.play();
        	
        	if(stopLight.getCurrentFrame() != 4)
        	{
				// This block runs every frame while three or more carts are placed and the light
				// is not yet on frame 4. The light is set to frame 4 just below, so the panel
				// tween and the speed GUI slide happen only once per build.
				Tweener.addTween (cartPanel, Tweener.Hash ("time", 1.5f, "y", -stage.stageHeight / 2f / scale, "transition", Tweener.TransitionType.easeInSine));  
				speedGUI.setStartSpeed();	
				speedGUI.slideUp();
			}
			
        	 stopLight.gotoAndStop(4);
        	 // A third placed cart starts the departure leg of trainJourney, because cartsPlaced
        	 // >= 3 takes the departure branch there.
        	 trainMoving = true;
        }else
        {
        	stopLight.gotoAndStop(2);
        }
     
        if (isMoving)
        {//dragged panel cart follows the mouse
			moving.x = cartPanel.mouseX;
			moving.y = cartPanel.mouseY + moving.height/2;//so middle of mc is mouse y x
        }
		
		if(dragTrain) 
		{//canmove loco when at 1 index
			locomotive.x += track.mouseX - prevTrainPos.x;//set locomotive as mouse x; speed of track?
			prevTrainPos.x = track.mouseX;//track mouse x is mouse x
			Vector2 pos = track.localToGlobal(new Vector2(locomotive.x, locomotive.y));//x,y are locomotive x,y
			
			// Train dragging keeps the locomotive between 0.5 and 1.5 stage widths in global
			// space. On an assumed 1024-wide stage, that is x from 512 to 1536.
			if(pos.x > stage.stageWidth*1.5f)
			{//if global x > 1.5 stage width
				Vector2 newPos = track.globalToLocal(new Vector2(stage.stageWidth*1.5f, pos.y));
				locomotive.x = newPos.x; //locomotive global x = stage X, local y stays as global y
			}else if(pos.x < stage.stageWidth*0.5f)
			{//if global x < half stage width
				Vector2 newPos = track.globalToLocal(new Vector2(stage.stageWidth*0.5f, pos.y));
				locomotive.x = newPos.x;//locomotive global x = stage X, local y stays as global y
			}
			rotateWheels();
		}else if(doRemove)
		{//does not cover actual object drag
			moving.x = locomotive.mouseX;//drag local x & y with touch x,y
			moving.y = locomotive.mouseY + 50;
		}
		
		if (Input.GetMouseButtonUp (0))
		{//Reset string moving, dragTrain, doRemove stored in mc stored in strings moving & cartPanel
			isMoving = false; //cartpanel moving false
			trainPressed = false;//locomotive mc pressed

		    // This if has no braces, so it governs only the moving-null check. Everything after it
		    // runs on every release.
		    if(doRemove)
			if(moving != null)//when locomotive is pressed
		    {
				changeTrain(moving);//change cart mc from open <-> close
			}
					
			dragTrain = false;//no longer dragging
			
			// Panel carts are named "1" to "4", so only a panel cart snaps back to its slot. Carts
			// on the train and the locomotive fail every name test.
			if(readyToBuild)
			{//scale to 0.75 & go back to oriinal
				if(moving.name == "1")
				{
					moving.x = panelOrgPos[1].x;
					moving.y = panelOrgPos[1].y;
					moving.scaleX = moving.scaleY = 0.75f;
				}else if(moving.name == "2")
				{
					moving.x = panelOrgPos[2].x;
					moving.y = panelOrgPos[2].y;
					moving.scaleX = moving.scaleY = 0.75f;
				}else if(moving.name == "3")
				{
					moving.x = panelOrgPos[3].x;
					moving.y = panelOrgPos[3].y;
					moving.scaleX = moving.scaleY = 0.75f;
				}else if(moving.name == "4")
				{
					moving.x = panelOrgPos[4].x;
					moving.y = panelOrgPos[4].y;
					moving.scaleX = moving.scaleY = 0.75f;
				}
			}
			// Carts are re-seated at fixed offsets behind the locomotive, 250 units apart, which
			// undoes any offset left by a drag or a removal.
			firstCart.x = -250;
			firstCart.y = locomotive.y;
			secondCart.x = -500;
			secondCart.y = locomotive.y;
			thirdCart.x = -750;
			thirdCart.y = locomotive.y;
		}
		
		
		//TESTING CODE
		if(Input.GetKeyUp (KeyCode.LeftArrow)) 
		{
			firstCart.setFrame(1);
			secondCart.setFrame(2);
			thirdCart.setFrame(4);
			locoDriver.visible = true;
			prevScreen();
		}
		if(Input.GetKeyUp (KeyCode.RightArrow)) 
		{
			firstCart.setFrame(1);
			secondCart.setFrame(2);
			thirdCart.setFrame(4);
			locoDriver.visible = true;
			nextScreen();
		}
		if(Input.GetKeyUp (KeyCode.UpArrow)) 
		{
			intro.gotoAndStop(254);
			showCartPanel();	
			locomotive.x = stage.stageWidth / 2f + 750;
		}
	}
}
