/*
 * Runs one station stop of the train game: the train rolls in on a scrolling track, stops, lets
 * the player board queued passengers after a ticket-punch minigame or drag riders off onto the
 * platform, then rolls out and hands over to the next scene. Start builds the scene from Flash
 * movie clips, reads shared state from GameGlobals and LevelController, and launches coroutines
 * for the ticket man, the hint hands and the queue animations. Update does the per-frame work:
 * train motion and wheel spin, the stoplight frame, mouse-up release, and the drag helpers. Flags
 * such as isMovingPassenger, isRemovingPassenger, isMovingClickHand, clickHandLocked and
 * currentHelphand are shared between mouse handlers, coroutines and Update, and pass control from
 * one step to the next. nextScreen writes speed, control and locomotive state back to GameGlobals
 * and advances the station number before creating the steering scene.
 */
using System;
using System.Collections;
using UnityEngine;

using pumpkin.swf;
using pumpkin.display;
using pumpkin.events;



public class Passengers : MonoBehaviour
{			
		/// <summary>
		/// Public clips, so Unity can assign them from the inspector; all of them play through this
		/// component's audio source.
		/// </summary>
		public AudioClip trainStop,trainStart,trainRunning,StoplightPress;
		public AudioClip alterTrain, holePunch, emptyPunch;
		public AudioClip clickHold, clickRelease;
		public AudioClip craneDrop;
		
		/// <summary>
		/// Guards in trainJourney so the running loop and the start or stop one-shot each begin
		/// only once per arrival or departure; both are reset when the track reaches posRef.
		/// </summary>
		private bool sound1Running, sound2Running;
		private SpeedGUI speedGUI;
		private BgElements bgElements; 	
		private Stage stage;
		private MovieClip intro;
		private DisplayObjectContainer contentHolder;
		/// <summary>
		/// Screen scale from LevelController; pixel thresholds such as 200*scale and 150*scale are
		/// multiplied by it, and stage widths are divided by it.
		/// </summary>
		private float scale;
		
		
		/// <summary>
		/// -1 means the click-hand-to-ticket distance has not been measured yet; the first press in
		/// onClickHandMove measures it.
		/// </summary>
		private float initDistanceClickToTicket=-1;
		/// <summary>
		/// Starting pixels per second while entering; trainJourney overwrites it as it eases in
		/// and, when leaving, sets it from the speed control.
		/// </summary>
		private float trainSpeed = 250.0f;
		
		/// <summary>
		/// Normal flow for a queued passenger: idleQueue, then walkingQueue, then idleWaitTicket at
		/// the waiting spot or ticketCheck at the desk, then isPlaced once put in a cart.
		/// </summary>
		private enum ePassengerState {idleQueue,idleWaitTicket,walkingQueue,ticketCheck,isDragged,isPlaced};		
		private enum eTicketmanState {idle,ready,cut};
		
		/// <summary>
		/// True while updateHelpHand45 is sliding the drag hint; helphandController sets it and
		/// waits for updateHelpHand45 to clear it.
		/// </summary>
		private bool movingHelphand45=false;
		private bool[] lsHelphandShown;
		private bool helphand2Visible=false;
		private bool helphand3Visible=false;
		private Vector2 helphand45Position;
		/// <summary>
		/// Current hint step: 0 none, 1 to 3 show the static hands lsHelphands[0..2], 4 drags from
		/// the ticket area to a cart, 5 drags from a cart to the platform.
		/// </summary>
		private int currentHelphand = 0;
		private MovieClip[] lsHelphands;
		/// <summary>
		/// Drag hint points: [0] start of the boarding drag, [1] the cart target, [2] a random
		/// platform point used as the drop-off target.
		/// </summary>
		private Vector2[] lsDynamicHelphandsPos;
		
		
		///////////////////////// BG Elements /////////////////////////

		private bool trainMoving = true;
		MovieClip passengerScene,passengerBG,stationType,stopLight;

		private bool entering = true;
		/// <summary>
		/// Update picks the stoplight frame from these: cleared gives 4, otherwise solved gives 3,
		/// otherwise 2.
		/// </summary>
		private bool solved, cleared;
		MovieClip track, train, locomotive, firstCart, secondCart, thirdCart;
		// Passengers *********************************************
		
		public int passengerSeats;  // Actual number of passengers lined up 
		
		/// <summary>
		/// ticketPosRef is the last queue slot (the ticket desk), lastPosRef the slot before it
		/// (the waiting spot).
		/// </summary>
		private Vector2 ticketPosRef, lastPosRef;
		/// <summary>
		/// Queue slots read from the pos_ref clips; the last index is the ticket desk and the one
		/// before it is where the front passenger waits.
		/// </summary>
		private Vector2[] passengerPosRefs;
		/// <summary>
		/// Sized to the six passenger symbols, but only the first numQueueingPassengers entries are
		/// filled and read.
		/// </summary>
		private passengerInfo[] lsPassengers;
		private int currentTicketPassengerIdx;
		private int numQueueingPassengers;

		/// <summary>
		/// pos is the logical queue position that moveQueue and updatePassengerPositions step and
		/// copy to the clip; nextPosRefIdx is the slot it is walking toward.
		/// </summary>
		struct passengerInfo {
			public Vector2 pos;
			public int nextPosRefIdx;
			public MovieClip mcPassenger;
			public ePassengerState passengerState;
		};
		
		/// <summary>
		/// movePassengerOrigPos starts at (-1,-1) and is captured on the first boarding drag only;
		/// the drag scale is measured against it.
		/// </summary>
		private Vector2 movePassengerOffset, lastMovePassengerPos, movePassengerOrigPos;
		private MovieClip movePassenger;
		private bool isMovingPassenger=false;
		
		private Vector2 removePassengerOffset, removePassengerOrigPos;
		private MovieClip removePassenger;
		private bool isRemovingPassenger=false;
		
		/// <summary>
		/// Always three carts, matching the locomotive's firstCart, secondCart and thirdCart
		/// children.
		/// </summary>
		private passengerCartInfo[] lsCarts;
		/// <summary>
		/// Last cart whose compartment was highlighted while dragging; checkCarts first sets it to
		/// the last passenger cart.
		/// </summary>
		private int currentPassengerCartIdx = 0;
		/// <summary>
		/// Indices 0 to 2 hold the platform start x for stations 1 to 3 and indices 3 to 5 the
		/// matching end x.
		/// </summary>
		private float[] platformStartEnds;
	
		/// <summary>
		/// Vacancy mirrors whether the compartment's passagersMc child is visible; the
		/// PlacedOnThisStation flags stop a rider boarded at this stop from being dragged off again
		/// here.
		/// </summary>
		struct passengerCartInfo {
			public MovieClip mcCart;
			public MovieClip mcBackCompartment;
			public Vector2 backPos;
			public MovieClip mcFrontCompartment;
			public Vector2 frontPos;
			public bool backCompartmentVacant, frontCompartmentVacant;
			public bool frontPlacedOnThisStation, backPlacedOnThisStation;
		};		
		
		
		///////////////////////// Ticket Punching ///////////////////////////
		private pumpkin.display.MovieClip ticketPunchScene;
		private pumpkin.display.MovieClip mcTicketPuncher,mcKlipperTop;
		
		private pumpkin.display.MovieClip mcClickHand ,mcClickHandTop, mcCurrentTicketArm, ticketHandPosRef;
		private pumpkin.display.MovieClip[] lsTicketArms;
		private pumpkin.display.MovieClip mcClickHandPosRef,mcTicketMan;
		private bool ticketGuyOccupied=false;
		private Vector2 moveClickHandOffset;

		/// <summary>
		/// Read by the ticketMan coroutine; idlePassenger sets ready when a passenger reaches the
		/// desk and punchTicketScene sets cut after the punch.
		/// </summary>
		private eTicketmanState ticketmanState = eTicketmanState.idle;
		
		/// <summary>
		/// Frame the click hand is frozen on while dragged; updateClickHandMove counts it back from
		/// moveClickHandEndFrameNum.
		/// </summary>
		private int currentMoveClickHandFrameNum;
		private int moveClickHandEndFrameNum;
		/// <summary>
		/// One ninth of the first measured distance, giving nine distance bands that map to nine
		/// hand frames.
		/// </summary>
		private float distanceClickToTicketStep;
		private bool isMovingClickHand = false;
		private bool punchDone = false;
		private bool punchingTicketSceneActive = false;
		private bool clickHandLocked = false;
		
		private Vector2 ticketHandPos;
		
		
		/// <summary>
		/// Queue slot clip names in walking order; the last is the ticket desk.
		/// </summary>
		private string[] passengerPosRefNames = new string[]{"pos_ref01","pos_ref02","pos_ref03","pos_ref04","pos_ref05"}; 
		/// <summary>
		/// Passenger symbol names; index plus one is also the frame of a compartment's passagersMc,
		/// and the ticket arm clips carry the same names.
		/// </summary>
		private string[] passengerMcs = new string[]{"passOldLadyMc","pasBoyMc","pasChaufforMc","pasDadMc","pasMomMc","pasPinkGirlMc"}; 
		
		#region Wheels
		MovieClip locoBWheel,locoFWheel,cart1BWheel,cart1FWheel,cart2BWheel,cart2FWheel,cart3BWheel,cart3FWheel;
		#endregion


		/// <summary>
		/// oldPos is last frame's track x; rotateWheels and trainJourney both measure movement from
		/// it.
		/// </summary>
		private float distTraveled, rotate, oldPos;
		private MovieClip posRef;
		
		private bool boarded;
		/// <summary>
		/// Set when nextScreen is called while the quit menu is open; Update retries nextScreen
		/// once the menu closes.
		/// </summary>
		private bool waitQuitMenu;
		
		private AudioSource[] music;
		
		private void Start(){
			music = LevelController.Instance.music;
			// When passengers are already aboard, music track 1 starts silent and Update fades it
			// in.
			if (GameGlobals.Instance.boardedPassengers){
				music[1].Play ();
				music[1].volume = 0;
			}
			
			contentHolder = LevelController.Instance.contentHolder;
			stage = LevelController.Instance.stage;
			scale = LevelController.Instance.scale;
			
			boarded = GameGlobals.Instance.boardedPassengers;

			#region Passengers
			///////////////////////// Passenger Screen /////////////////////////
			passengerScene = new MovieClip("flas/passengerScreen.swf:passengerScreen");
			passengerScene.stop();
			
			
			// Init Platform SizeStart End
			platformStartEnds = new float[6];
			for (int i=0;i<3;i++) {
				passengerScene.gotoAndStop(i+1);
				MovieClip mcStartPlatform = passengerScene.getChildByName("pos_ref_Station_Start") as MovieClip;
				MovieClip mcEndPlatform = passengerScene.getChildByName("pos_ref_Station_end") as MovieClip;
				platformStartEnds[i] = mcStartPlatform.x;
				platformStartEnds[i+3] = mcEndPlatform.x;
			}
			// Back to frame 1, so later child lookups on the scene, including the platform refs
			// used by the hints and dropPassenger, read frame 1's layout.
			passengerScene.gotoAndStop(1);
			
			//#### TicketMan
			mcTicketMan = passengerScene.getChildByName("TicketManMc") as MovieClip;
			print("Stationnumber: "+GameGlobals.Instance.passengerStationNumber);
			// Station 3 has no ticket man or gates; initPassengers also lines nobody up there, so
			// that stop is only for dropping riders off.
			if (GameGlobals.Instance.passengerStationNumber==3){
				mcTicketMan.stop();
				mcTicketMan.visible = false;
				
				MovieClip mcForeground = passengerScene.getChildByName("forgroundMc") as MovieClip;
				MovieClip mcGate = mcForeground.getChildByName("gate1Mc") as MovieClip;
				mcGate.visible = false;
				mcGate = mcForeground.getChildByName("gate2Mc") as MovieClip;
				mcGate.visible = false;
				mcGate = mcForeground.getChildByName("gate3Mc") as MovieClip;
				mcGate.visible = false;
			}else{
				ticketmanState = eTicketmanState.idle;
				// ticketMan runs for the life of the scene and only reacts to ticketmanState.
				StartCoroutine("ticketMan");
			}
			
			//#### HelpHands
			helphand45Position = new Vector2(0,0);
			lsHelphandShown = new bool[5];
			for (int i=0;i<lsHelphandShown.Length;i++){
				lsHelphandShown[i] = false;
			}			
			// Init lsHelphands			
			lsHelphands = new MovieClip[4];
			
			lsHelphands[0] = passengerScene.getChildByName("Finger1Mc") as MovieClip;
			lsHelphands[3] = passengerScene.getChildByName("Finger4Mc") as MovieClip;
			lsHelphands[0].mouseEnabled = false;
			lsHelphands[0].stop();
			lsHelphands[0].visible = false;
			lsHelphands[3].mouseEnabled = false;
			lsHelphands[3].stop();
			lsHelphands[3].visible = false;
			currentHelphand = 0;
			
			lsDynamicHelphandsPos = new Vector2[3];
			lsDynamicHelphandsPos[0].Set(lsHelphands[3].x,lsHelphands[3].y);
			MovieClip mcPosRef = passengerScene.getChildByName("pos_ref_StationFinger") as MovieClip;
			lsDynamicHelphandsPos[1].Set(mcPosRef.x,mcPosRef.y);
			
			MovieClip mcStart = passengerScene.getChildByName("pos_ref_Station_Start") as MovieClip;
			MovieClip mcEnd= passengerScene.getChildByName("pos_ref_Station_end") as MovieClip;			
			// Random.Next excludes the upper bound, so the drop-off hint lands in [start, end) of
			// frame 1's platform.
			System.Random rnd = new System.Random();
			int randomX = rnd.Next((int)mcStart.x,(int)mcEnd.x) ;
			lsDynamicHelphandsPos[2].Set(randomX,mcStart.y);
			
			StartCoroutine(helphandController());
			
			
			MovieClip midBgMc = passengerScene.getChildByName("midBgMc") as MovieClip;
			midBgMc.stopAll();
			passengerBG = passengerScene.getChildByName("bgPassengerMc") as MovieClip;
			stationType = passengerBG.getChildByName("stationMc") as MovieClip;
			lsPassengers = new passengerInfo[passengerMcs.Length];
			lsCarts = new passengerCartInfo[3];
			// Station numbers 1 to 3 are used directly as frame numbers of the background, station
			// and mid-background clips.
			int bgGotoIdx = GameGlobals.Instance.passengerStationNumber;
			passengerBG.gotoAndStop(bgGotoIdx);
			stationType.gotoAndStop(bgGotoIdx);
			midBgMc.gotoAndStop(bgGotoIdx);
			passengerPosRefs = new Vector2[passengerPosRefNames.Length];
			for (int i=0;i<passengerPosRefNames.Length;i++){
				MovieClip posRef = passengerScene.getChildByName(passengerPosRefNames[i]) as MovieClip;
				passengerPosRefs[i].x = posRef.x;
				passengerPosRefs[i].y = posRef.y;
			}
			// Sentinel checked in onPassengerMove.
			movePassengerOrigPos.x = -1;
			movePassengerOrigPos.y = -1;
		
	
			contentHolder.addChild(passengerScene);
			
			posRef = passengerScene.getChildByName("posRefMc") as MovieClip;		
			track = passengerBG.getChildByName("trackpos_ref") as MovieClip;	// moving bg
			
			// The track starts a quarter of the stage width to the left; trainJourney moves it
			// right until it reaches posRef.x.
			track.x = (float) -stage.stageWidth/4;			
			
			// The locomotive clip is carried between scenes in GameGlobals; its transform is reset
			// before it is added to this track, and nextScreen stores it back.
			locomotive = GameGlobals.Instance.locomotive;
			locomotive.x = 0; 
			locomotive.y = 0;
			locomotive.scaleX = 1; 
			locomotive.scaleY = 1;		
			
			locoBWheel = locomotive.getChildByName("backWheelMc") as MovieClip;
			locoFWheel = locomotive.getChildByName("frontWheelMc") as MovieClip;
			
			// A cart on frame 1 is treated as a passenger cart throughout: it gets two seats, a
			// drop-off listener and compartment hit boxes.
			lsCarts[0].mcCart = locomotive.getChildByName("firstCart") as MovieClip;
			lsCarts[1].mcCart = locomotive.getChildByName("secondCart") as MovieClip;
			lsCarts[2].mcCart = locomotive.getChildByName("thirdCart") as MovieClip;
			
			// When the middle cart is not a passenger cart, the cart drag hint shifts one cart
			// width toward the passenger cart: right by the first cart's width if that one is on
			// frame 1, else left by the third's. With a 200 px first cart the target moves from x
			// to x+200.
			float deltaX = 0;
			if (lsCarts[1].mcCart.getCurrentFrame() != 1){
			// en boggievogn er der og skal forskydes helphands
				if (lsCarts[0].mcCart.getCurrentFrame() == 1){
					deltaX = lsCarts[0].mcCart.width;
				}
				else if (lsCarts[2].mcCart.getCurrentFrame() == 1){
					deltaX = -lsCarts[2].mcCart.width;
				}
			}
			if (deltaX != 0){
				lsDynamicHelphandsPos[1].Set(mcPosRef.x+deltaX,mcPosRef.y);
			}
			
			cart1BWheel = lsCarts[0].mcCart.getChildByName("backwheelMc") as MovieClip;
			cart1FWheel = lsCarts[0].mcCart.getChildByName("frontwheelMc") as MovieClip;
			
			cart2BWheel = lsCarts[1].mcCart.getChildByName("backwheelMc") as MovieClip;
			cart2FWheel = lsCarts[1].mcCart.getChildByName("frontwheelMc") as MovieClip;
			
			cart3BWheel = lsCarts[2].mcCart.getChildByName("backwheelMc") as MovieClip;
			cart3FWheel = lsCarts[2].mcCart.getChildByName("frontwheelMc") as MovieClip;
			
			// Adding the locomotive to the track makes it move with track.x.
			track.addChild(locomotive);		
			track.mouseChildrenEnabled = true;
			
			stopLight = passengerScene.getChildByName("stopLightMc") as MovieClip;
			stopLight.gotoAndStop(2);
			stopLight.mouseChildrenEnabled = false;
				
			// Taken from the last two entries of passengerPosRefNames.
			MovieClip mcPosRefTicket = passengerScene.getChildByName(passengerPosRefNames[passengerPosRefNames.Length-1]) as MovieClip;		
			ticketPosRef.x = mcPosRefTicket.x;
			ticketPosRef.y = mcPosRefTicket.y;
			
			
			MovieClip mcPosRefLast = passengerScene.getChildByName(passengerPosRefNames[passengerPosRefNames.Length-2]) as MovieClip;		
			lastPosRef.x = mcPosRefLast.x;
			lastPosRef.y = mcPosRefLast.y;
			
			
			// Needs lsCarts[].mcCart and passengerPosRefs, both set above.
			initPassengers();
			
			// speedGUI stays null until loadGUI's short wait ends; trainJourney only reads it
			// after entering becomes false.
			StartCoroutine(loadGUI());
			
			// Adds the BgElements component by name and then fetches it, so bgClickListener can
			// use it.
			gameObject.AddComponent("BgElements");
			bgElements = GetComponent<BgElements>(); 	
			StartCoroutine(bgClickListener());
			#endregion

			ELNERENAnalytics.LogEvent("Passengers started");
		}
		
		//-------------------------------------------------------------------------------
		void initClickToTicketDistance(){
			mcClickHand.setFrameLabel("idle");
			mcClickHandPosRef = mcClickHand.getChildByName("pos_ref") as MovieClip;
			Vector2 handPos = mcClickHand.localToGlobal(new Vector2(mcClickHandPosRef.x,mcClickHandPosRef.y));
			initDistanceClickToTicket = Vector2.Distance(ticketHandPos, handPos);
			distanceClickToTicketStep = initDistanceClickToTicket/9;
		}
		
		//-------------------------------------------------------------------------------	
		void initTicketPunchScene(){
			print("InitTicketPunch");
			if (mcTicketPuncher != null){
				return; // Already ini
			}
			print("Flaboeffe!");
			
			ticketPunchScene = new MovieClip("flas/passengerScreenTicketPunch.swf:PassengerScreenTicketPunch");         
			ticketPunchScene.stop();
	
			lsHelphands[1] = ticketPunchScene.getChildByName("Finger2Mc") as MovieClip;
			lsHelphands[2] = ticketPunchScene.getChildByName("Finger3Mc") as MovieClip;
			lsHelphands[1].mouseEnabled = false;
			lsHelphands[1].stop();
			lsHelphands[1].visible = false;
			lsHelphands[2].mouseEnabled = false;
			lsHelphands[2].stop();
			lsHelphands[2].visible = false;

			mcTicketPuncher = ticketPunchScene.getChildByName("klipperMc") as MovieClip;  
			mcTicketPuncher.setFrameLabel("control");
			mcTicketPuncher.stop();
			mcClickHand = mcTicketPuncher.getChildByName("clickHandMc") as MovieClip;
			mcClickHand.setFrameLabel("push");
			mcClickHand.stop();
			// The drag frames sit just before the push label, so the end frame is the one before
			// push, and the hand starts there.
			moveClickHandEndFrameNum = mcClickHand.getCurrentFrame()-1;
			currentMoveClickHandFrameNum = moveClickHandEndFrameNum;
			
			mcKlipperTop = ticketPunchScene.getChildByName("KlipperTopMc") as MovieClip;
 			// The top clip is moved to the control frame so clickHandMcTop can be found, then put
 			// on introAni.
 			mcKlipperTop.gotoAndStop("control");
			mcClickHandTop = mcKlipperTop.getChildByName("clickHandMcTop") as MovieClip;
			mcClickHandTop.stop();
			mcClickHandTop.mouseEnabled = false;
			mcKlipperTop.gotoAndStop("introAni");
			
			mcClickHand.addEventListener(MouseEvent.MOUSE_DOWN,onClickHandMove);
			mcClickHand.addEventListener(MouseEvent.MOUSE_UP,onClickHandStopMove);
			
			mcTicketPuncher.setFrameLabel("lockPose");
			
			ticketHandPosRef = ticketPunchScene.getChildByName("pos_ref") as MovieClip;		
			ticketHandPos = new Vector2();
			// The ticket target is converted through contentHolder, since the punch scene is only
			// added to contentHolder later in punchTicketScene.
			ticketHandPos = contentHolder.localToGlobal(new Vector2(ticketHandPosRef.x,ticketHandPosRef.y));

			// Ticket arm clips share the passenger symbol names, which
			// setCurrentPassengerTicketArm matches on.
			lsTicketArms = new MovieClip[passengerMcs.Length];
			for (int i=0;i<passengerMcs.Length;i++){
				lsTicketArms[i] = ticketPunchScene.getChildByName(passengerMcs[i]) as MovieClip;
			}
		}
		
		
		//-------------------------------------------------------------------------------	
		IEnumerator loadGUI(){		
			yield return new WaitForSeconds(0.02f);
			contentHolder = LevelController.Instance.contentHolder; 
			speedGUI = (SpeedGUI)GameObject.Find("speedGUI(Clone)").GetComponent("SpeedGUI"); 
			speedGUI.slideDown();
			speedGUI.setSpeedBtnPos(GameGlobals.Instance.speedControlPos);
			speedGUI.setSpeedBtnRotation(GameGlobals.Instance.speedControlRotation);
		}
		
		//-------------------------------------------------------------------------------
		
		IEnumerator bgClickListener(){
			yield return new WaitForSeconds(0.2f);
			MovieClip bg1 = passengerScene.getChildByName("bgMc") as MovieClip;
			MovieClip bg2 = passengerScene.getChildByName("midBgMc") as MovieClip;
			MovieClip bg3 = passengerScene.getChildByName("forgroundMc") as MovieClip;
			MovieClip bg4 = passengerScene.getChildByName("bgPassengerMc") as MovieClip;
			MovieClip stationMc= bg4.getChildByName("stationMc") as MovieClip;
			stationMc.mouseEnabled = false;
			
			bgElements.findCloudMcs(bg1); // light clouds
			bgElements.findTreeMCs(bg2);
			bgElements.findTreeMCs(passengerScene);
			bgElements.findFlowersMCs(bg2); // Flowers mid
			bgElements.findFlowersMCs(bg3); // Flowers fore
		}
		
		//-------------------------------------------------------------------------------
		IEnumerator helphandController(){
			float delay = GameGlobals.Instance.firstTimePlaying ? 10f : 15f;
			int lastHelphand = 0;
			while (true){
				while (currentHelphand == 0){
					yield return new WaitForSeconds(1f);
				}
				lastHelphand = currentHelphand;
				yield return new WaitForSeconds(delay);
				// The player acted during the wait, so timing restarts for the new step.
				if (lastHelphand != currentHelphand){
					continue;
				}
				
				if (currentHelphand >= 1 && currentHelphand <= 3){
					// Static hands: show and play until the step changes
					MovieClip mcHand = lsHelphands[currentHelphand-1];
					mcHand.visible = true;
					mcHand.play();
					if (currentHelphand == 2){ helphand2Visible = true; }
					if (currentHelphand == 3){ helphand3Visible = true; }
					
					while (lastHelphand == currentHelphand){
						yield return null;
					}
					
					mcHand.visible = false;
					mcHand.stop();
					if (lastHelphand == 2){ helphand2Visible = false; }
					if (lastHelphand == 3){ helphand3Visible = false; }
				}else{
					// Dragging hand: repeat press, drag and release
					MovieClip mcDragHand = lsHelphands[3];
					mcDragHand.visible = true;
					while (lastHelphand == currentHelphand){
						mcDragHand.x = lsDynamicHelphandsPos[currentHelphand-4].x;
						mcDragHand.y = lsDynamicHelphandsPos[currentHelphand-4].y;
						mcDragHand.setFrameLabel("finger_drag_start");
						mcDragHand.play();
						// Waits for the press animation to play past its label before the slide
						// begins.
						while (lastHelphand == currentHelphand && mcDragHand.currentLabel == "finger_drag_start"){
							yield return null;
						}
						if (lastHelphand != currentHelphand){
							break;
						}
						
						mcDragHand.stop();
						if (currentHelphand == 4){
							helphand45Position.Set(lsDynamicHelphandsPos[0].x,lsDynamicHelphandsPos[0].y);
						}else{
							helphand45Position.Set(lsDynamicHelphandsPos[1].x,lsDynamicHelphandsPos[1].y);
						}
						// Hands the slide to updateHelpHand45, which clears the flag on arrival.
						movingHelphand45 = true;
						while (lastHelphand == currentHelphand && movingHelphand45){
							yield return null;
						}
						if (lastHelphand != currentHelphand){
							break;
						}
						
						mcDragHand.setFrameLabel("finger_Drag_end");
						mcDragHand.play();
						while (lastHelphand == currentHelphand && mcDragHand.currentLabel == "finger_Drag_end"){
							yield return null;
						}
					}
					
					// Reached on any step change, including a break in the middle of a cycle.
					movingHelphand45 = false;
					mcDragHand.visible = false;
					mcDragHand.stop();
				}
			}
		}
		
		/// <summary>
		/// Moves the drag hint 10 units per frame toward its target, so speed depends on frame
		/// rate: 300 units takes 30 frames. MoveTowards lands exactly on the target, which lets the
		/// equality test end the slide.
		/// </summary>
		void updateHelpHand45(){
			if (movingHelphand45){
				if (currentHelphand == 4){
					helphand45Position = Vector2.MoveTowards(helphand45Position, lsDynamicHelphandsPos[1] ,10);
				}
				else{
					helphand45Position = Vector2.MoveTowards(helphand45Position, lsDynamicHelphandsPos[2] ,10);
				}
				
				lsHelphands[3].x = helphand45Position.x;
				lsHelphands[3].y = helphand45Position.y;

				
				if ((currentHelphand == 4 && helphand45Position == lsDynamicHelphandsPos[1]) ||
					(currentHelphand == 5 && helphand45Position == lsDynamicHelphandsPos[2]) )
				{
					movingHelphand45 = false;
				}
			}
		}		
		
		/// <summary>
		/// Runs once when the train has stopped on arrival. For each passenger cart it reads
		/// vacancy from the passenger clips' visibility, caches global compartment positions for
		/// the drag hit boxes and registers the drop-off press handler. Other carts are marked full
		/// so neither dragging nor placing uses them.
		/// </summary>
		void checkCarts(){
			for (int i=0;i<3;i++){
				if (lsCarts[i].mcCart.getCurrentFrame()==1){
					lsCarts[i].frontPlacedOnThisStation = false;
					lsCarts[i].backPlacedOnThisStation = false;
					lsCarts[i].mcFrontCompartment = lsCarts[i].mcCart.getChildByName("frontMc") as MovieClip;
					lsCarts[i].mcBackCompartment = lsCarts[i].mcCart.getChildByName("backMc") as MovieClip;
					
					MovieClip mcFrontCompartmentPassenger = lsCarts[i].mcFrontCompartment.getChildByName("passagersMc") as MovieClip;
					lsCarts[i].frontCompartmentVacant = !mcFrontCompartmentPassenger.visible;
			
					
					MovieClip mcBackCompartmentPassenger = lsCarts[i].mcBackCompartment.getChildByName("passagersMc") as MovieClip;
					lsCarts[i].backCompartmentVacant = !mcBackCompartmentPassenger.visible;
				
					
					Vector2 globalPos = lsCarts[i].mcFrontCompartment.localToGlobal(new Vector2(lsCarts[i].mcFrontCompartment.x,lsCarts[i].mcFrontCompartment.y));
					lsCarts[i].frontPos.x = globalPos.x;
					lsCarts[i].frontPos.y = globalPos.y;
					
					globalPos = lsCarts[i].mcFrontCompartment.localToGlobal(new Vector2(lsCarts[i].mcBackCompartment.x,lsCarts[i].mcBackCompartment.y));
					lsCarts[i].backPos.x = globalPos.x;
					lsCarts[i].backPos.y = globalPos.y;
				
				
					// Passenger jumping off train
					lsCarts[i].mcCart.addEventListener(MouseEvent.MOUSE_DOWN,eventPossibleDropOffDown);
					currentPassengerCartIdx = i;
				}else{
					// Non-passenger carts count as full.
					lsCarts[i].frontCompartmentVacant = false;
					lsCarts[i].backCompartmentVacant = false;
				}
			}
			
			// Init HelpHand
			if (GameGlobals.Instance.passengerStationNumber==3 && GameGlobals.Instance.numPassengersOnBoard>0){
				currentHelphand = 5;
			}
		}
		
		/// <summary>
		/// Starts pulling a rider off a cart. It is ignored at station 1 or while the train is not
		/// stopped. The press side picks the compartment: a positive mouseX in cart space takes the
		/// front one, otherwise the back. Only riders not boarded at this stop can leave.
		/// </summary>
		void eventPossibleDropOffDown(CEvent _event){
			if (GameGlobals.Instance.passengerStationNumber==1 || !GameGlobals.Instance.atStation){ 
				return;
			}
			
			MovieClip mcCart = _event.currentTarget as MovieClip;
			// Stays 0 if the name matches none of the three carts.
			int cartIdx = 0;
			if (mcCart.name == "firstCart"){
				cartIdx = 0;
			}
			
			if (mcCart.name == "secondCart"){
				cartIdx = 1;
			}
			
			if (mcCart.name == "thirdCart"){
				cartIdx = 2;
			}
			
			bool jumpingOff = false;
			
			if (mcCart.mouseX>0){ // right
				if (!lsCarts[cartIdx].frontCompartmentVacant && !lsCarts[cartIdx].frontPlacedOnThisStation){
					MovieClip mcFrontCompartmentPassenger = lsCarts[cartIdx].mcFrontCompartment.getChildByName("passagersMc") as MovieClip;
					// Compartment frame n shows passengerMcs[n-1]; frame 3, for example, maps to
					// pasChaufforMc, whose copy in the scene becomes the clip being dragged.
					MovieClip mcPassenger = mcFrontCompartmentPassenger.getChildByName(passengerMcs[mcFrontCompartmentPassenger.getCurrentFrame()-1]) as MovieClip;
					mcFrontCompartmentPassenger.visible = false;
					lsCarts[cartIdx].frontCompartmentVacant = true;
					
					removePassenger = passengerScene.getChildByName(mcPassenger.name) as MovieClip;
					
					jumpingOff = true;
				}
				
				
			}else{ // left
				if (!lsCarts[cartIdx].backCompartmentVacant && !lsCarts[cartIdx].backPlacedOnThisStation){
					MovieClip mcBackCompartmentPassenger = lsCarts[cartIdx].mcBackCompartment.getChildByName("passagersMc") as MovieClip;
					MovieClip mcPassenger = mcBackCompartmentPassenger.getChildByName(passengerMcs[mcBackCompartmentPassenger.getCurrentFrame()-1]) as MovieClip;
					mcBackCompartmentPassenger.visible = false;	
					lsCarts[cartIdx].backCompartmentVacant = true;

					removePassenger = passengerScene.getChildByName(mcPassenger.name) as MovieClip;
						
					jumpingOff = true;
				}
			}
			
			
			if (jumpingOff){
				currentHelphand = 0;

				// Counts down toward the station 3 departure check in dropPassenger.
				GameGlobals.Instance.currentNumPassengersOnBoard--;
				
				isRemovingPassenger = true;
				removePassenger.scaleX = GameGlobals.Instance.passengerScaleInTrain;
				removePassenger.scaleY = GameGlobals.Instance.passengerScaleInTrain;
				removePassenger.visible = true;		
				removePassengerOffset.x= 0;
				removePassengerOffset.y= -removePassenger.height/1.5f;
				// Update also calls dropPassenger on mouse-up; dropPassenger clears
				// isRemovingPassenger, so whichever runs second does nothing.
				removePassenger.addEventListener(MouseEvent.MOUSE_UP,eventPossibleDropOffUp);
				removePassenger.stop();
				StartCoroutine("playHangAnimationFromTrain");
				
				// Scaling during the drag is measured from the ticket desk height.
				removePassengerOrigPos.x = ticketPosRef.x;
				removePassengerOrigPos.y = ticketPosRef.y;
			}
		}
		
		
		void eventPossibleDropOffUp(CEvent _event){
			if (isRemovingPassenger){ 
				dropPassenger(removePassenger);			
			}	
		}		
		
		/// <summary>
		/// Lands the dragged rider on the platform of the current station. If x is outside that
		/// station's platform, x is replaced by a random value inside it; y snaps to frame 1's
		/// platform start. Station 3 uses platformStartEnds[2] and [5]. When the last rider leaves
		/// at station 3, the train departs.
		/// </summary>
		void dropPassenger(MovieClip _mcPassenger){
			if (isRemovingPassenger){ 
				print("Dropping passenger");
				
				// A landed rider can no longer be pressed.
				removePassenger.mouseEnabled = false;
				
				if ((removePassenger.x < platformStartEnds[GameGlobals.Instance.passengerStationNumber-1]) || (removePassenger.x > platformStartEnds[GameGlobals.Instance.passengerStationNumber+2]))
				{
					System.Random rnd = new System.Random();
					int randomX = rnd.Next((int)(platformStartEnds[GameGlobals.Instance.passengerStationNumber-1]),(int)(platformStartEnds[GameGlobals.Instance.passengerStationNumber+2])) ;
					removePassenger.x = randomX;
				}
				
				MovieClip mcStart = passengerScene.getChildByName("pos_ref_Station_Start") as MovieClip;
				removePassenger.y = mcStart.y;
				removePassenger.scaleX = GameGlobals.Instance.passengerScaleInTrain;
				removePassenger.scaleY = GameGlobals.Instance.passengerScaleInTrain;
				StartCoroutine("passengerOnPlatform");
				
				if (GameGlobals.Instance.passengerStationNumber==3 && GameGlobals.Instance.currentNumPassengersOnBoard==0){// Train leaves
					greenLight();
					GameGlobals.Instance.boardedPassengers = false;
				} 
			}
			isRemovingPassenger = false;		
		}
		
		/// <summary>
		/// Shrinks the rider as it is dragged above the desk height: 1 - dy/Screen.height, never
		/// below 0.3. Origin y 600, current 300 and screen height 800 give 0.625; below the origin
		/// the scale goes over 1. The clip's origin is then placed height/1.5 below the pointer.
		/// </summary>
		void updateRemovingPassenger(){
			if (!isRemovingPassenger){
				return;
			}

			float iScaleF = Math.Max(0.3f,1-(removePassengerOrigPos.y-removePassenger.y)/Screen.height);
			
					
			removePassenger.scaleX = iScaleF;
			removePassenger.scaleY = iScaleF;
			
			removePassengerOffset.y= -removePassenger.height/1.5f;
			
			float tX = removePassenger.x-passengerScene.mouseX+removePassengerOffset.x;
			float tY = removePassenger.y-passengerScene.mouseY+removePassengerOffset.y;
			removePassenger.x -= tX;
			removePassenger.y -= tY;
		}
		
		
		/// <summary>
		/// Captures removePassenger on start, so a later drag cannot redirect it. It plays hangLand
		/// through, then keeps the rider on its idle loop with the shadow hidden until the scene is
		/// destroyed.
		/// </summary>
		IEnumerator passengerOnPlatform(){ // Lands on platform
			MovieClip thisPassenger = removePassenger;
			thisPassenger.setFrameLabel ("hangLand"); 
			while (thisPassenger.currentLabel == "hangLand"){
				yield return null;
			}
			
			thisPassenger.setFrameLabel ("idle"); 
			MovieClip mcSkygge = thisPassenger.getChildByName("mcSkygge") as MovieClip;
			if (mcSkygge!=null){
				mcSkygge.visible = false;
			}
			thisPassenger.play();
			while (true){
				while (thisPassenger.currentLabel == "idle"){
					if (mcSkygge!=null){
						mcSkygge.visible = false;
					}
					yield return null;
				}
				thisPassenger.setFrameLabel("idle");
			}
		}
		
		#region Passengers
		//-------------------------------------------------------------------------------
		void initPassengers(){
			// Hide all passengers;
			for (int i = 0;i<passengerMcs.Length;i++){
				MovieClip mcSource = passengerScene.getChildByName(passengerMcs[i]) as MovieClip;
				mcSource.visible = false;
			}	
			
			print("Init passengers, currentstation: " + GameGlobals.Instance.passengerStationNumber);
			
			// Train enters - Take passengers on board
			if (GameGlobals.Instance.passengerStationNumber == 1 || GameGlobals.Instance.passengerStationNumber == 2 ){
				passengerSeats = 0;
				if (lsCarts[0].mcCart.getCurrentFrame()==1) {passengerSeats += 2;}
				if (lsCarts[1].mcCart.getCurrentFrame()==1) {passengerSeats += 2;}				
				if (lsCarts[2].mcCart.getCurrentFrame()==1) {passengerSeats += 2;}
				 
				if (GameGlobals.Instance.passengerStationNumber == 1){
					if (passengerSeats > 4) {  // 4 seats is beste case
						passengerSeats = 4;
					} else {
						passengerSeats /= 2; // divide by 2 for ready passengers
					}
					GameGlobals.Instance.numPassengersOnBoard = passengerSeats;
				}else{
					passengerSeats -= GameGlobals.Instance.numPassengersOnBoard;  
				}
				
				print("Number of passengers to line up: "+ passengerSeats );
				
				int lenPassengersBank = passengerMcs.Length;
				int[] lsPassengerIdxs = new int[lenPassengersBank];
				
				if (GameGlobals.Instance.passengerStationNumber == 1){
					// At station 1 the index list is filled by LevelController.uniqueRandom;
					// station 2 draws from the indices station 1 left in lsRemainingPassengerIdxs.
					LevelController.uniqueRandom(ref lsPassengerIdxs, lenPassengersBank);
				}else{
					for (int i=0;i<passengerSeats;i++){
						lsPassengerIdxs[i] = GameGlobals.Instance.lsRemainingPassengerIdxs[i];
					}
				}
				
				// Init first X passengers queueing ready for tickets
				for (int i=0;i<passengerSeats;i++){
					passengerInfo thisPassenger = new passengerInfo();
					if (GameGlobals.Instance.passengerStationNumber == 1){
						thisPassenger.mcPassenger = passengerScene.getChildByName(passengerMcs[lsPassengerIdxs[i]]) as MovieClip;
					}
					else{
						thisPassenger.mcPassenger = passengerScene.getChildByName(passengerMcs[GameGlobals.Instance.lsRemainingPassengerIdxs[i]]) as MovieClip;
					}
					thisPassenger.passengerState = ePassengerState.idleQueue;
					// Passenger i starts at slot Length-2-i and walks one slot forward: i=0 starts
					// at the waiting spot and aims for the desk, i=3 starts at slot 0. Four
					// passengers at most fit the five slots.
					thisPassenger.pos = passengerPosRefs[passengerPosRefs.Length-2-i];		
					thisPassenger.mcPassenger.x = thisPassenger.pos.x;
					thisPassenger.mcPassenger.y = thisPassenger.pos.y;
					thisPassenger.nextPosRefIdx = passengerPosRefs.Length-1-i;
					thisPassenger.mcPassenger.visible = true;
					// Only the front passenger can be clicked to start the ticket step.
					if (i==0){ // first in line starts at ticket desk.
						currentHelphand = 1; // Slide the klippemaskine
						thisPassenger.passengerState = ePassengerState.idleWaitTicket; 
						thisPassenger.mcPassenger.addEventListener(MouseEvent.MOUSE_DOWN, eventWalkToTicketGuy);
						
						// idlePassanger will later be started, playing waitTicketIdle,
						// when ready move... back to playing control.
					}
					lsPassengers[i] = thisPassenger;
				}
				
				numQueueingPassengers = passengerSeats;  // antal passagerer i passager banken - der skal lige ticket sæt til den første
			
				// Remove current passages from bank
				if (GameGlobals.Instance.passengerStationNumber == 1 ){
					for (int i=passengerSeats;i<lenPassengersBank;i++){
						GameGlobals.Instance.lsRemainingPassengerIdxs.Add(lsPassengerIdxs[i]);
					}		
				}
				
				startIdlePassengers();
			}
		}		
		#endregion




		//------------------------------------------------------------
		
		//------------------------------------------------------------
		void trainJourney(){
			if (track.x < posRef.x) { 
				if (entering){ 					
					track.x += trainSpeed  * Time.deltaTime;
					if (posRef.x - track.x < 200*scale) {
						trainSpeed = (posRef.x - track.x);
						if (!sound2Running) { 
							audio.Stop();
							audio.PlayOneShot(trainStop); 
							sound2Running=true; 
							audio.loop = false;
						}
						if (trainSpeed <40f){trainSpeed=40f;}
					} else if (!sound1Running && !audio.isPlaying) {
						audio.clip = trainRunning; 
						audio.loop = true;
						audio.Play(); 
						sound1Running=true; 
					}
				 
				} else if (!entering){ 
					trainSpeed = speedGUI.getSpeed()/2;
					
					track.x += trainSpeed * Time.deltaTime;
					if (audio.clip == trainRunning) {
						audio.volume = speedGUI.getSpeed()/500;
					}
					if (distTraveled < 250*scale && !sound2Running && !audio.isPlaying) {
					    audio.Stop();
					    audio.PlayOneShot(trainStart);
						sound2Running=true;
					}
					if (!audio.isPlaying) {
						audio.clip = trainRunning;
						audio.Play();
						audio.loop = true;
						}
					// oldPos is only updated in rotateWheels, which Update calls after this, so
					// the difference is this frame's movement.
					distTraveled += track.x-oldPos;
				}
				
			}else if (track.x>=posRef.x){
				trainMoving=false;
				sound1Running=false; sound2Running=false;
				if (!entering){
					nextScreen();
				}else{
					checkCarts();
					GameGlobals.Instance.atStation = true;
				}
			}
		}
		
		/// <summary>
		/// Turns every wheel by twice the track movement this frame: 5 px gives 10 degrees.
		/// </summary>
		void rotateWheels(){		
			//Rotate wheels
			rotate = (track.x-oldPos)*2;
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
	/// Plays cut or ready once when requested, then falls back to idle; idle replays whenever its
	/// label ends, until the state changes.
	/// </summary>
	private IEnumerator ticketMan() {
			mcTicketMan.gotoAndPlay("idle");
			while (true){
				
				if (ticketmanState == eTicketmanState.cut){					
					mcTicketMan.gotoAndPlay ("cut");
					while(ticketmanState == eTicketmanState.cut && mcTicketMan.currentLabel == "cut") {
						yield return null;
					}
					ticketmanState = eTicketmanState.idle;
				}
				
				if (ticketmanState == eTicketmanState.ready){					
					mcTicketMan.gotoAndPlay ("ready");
					while(ticketmanState == eTicketmanState.ready && mcTicketMan.currentLabel == "ready") {
						yield return null;
					}
					ticketmanState = eTicketmanState.idle;
				}
				
				if (ticketmanState == eTicketmanState.idle){
					mcTicketMan.gotoAndPlay ("idle");
					while(ticketmanState == eTicketmanState.idle && mcTicketMan.currentLabel == "idle") {
						yield return null;
					}
				}				
			yield return null;
			}					
	}
		
		/// <summary>
		/// Ignored while someone is at the desk. Removing the press listener stops a second click
		/// from restarting the walk, then the punch scene is built if needed and the queue starts
		/// moving.
		/// </summary>
		void eventWalkToTicketGuy(CEvent _event){
			if (ticketGuyOccupied){
				return;
			}
			currentHelphand = 0;
			MovieClip mcCurrentPassenger = _event.currentTarget as MovieClip;
			
			ticketGuyOccupied = true;
			mcCurrentPassenger.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
			
			initTicketPunchScene();
			startMoveQueue();
			
		}
		
		/// <summary>
		/// Runs the punch minigame for one passenger. After the intro, the idle hand animation
		/// replays with an empty punch sound until the player drags the hand, which freezes it on
		/// the frame that updateClickHandMove picks. Once the hand is locked, a press plays the
		/// punch, then the ticket arm and the ticket man's cut. The scene is then removed and the
		/// passenger becomes draggable to a cart.
		/// </summary>
		IEnumerator punchTicketScene(int _passengerIdx){
			print("Punch Ticket Scene!");
			punchingTicketSceneActive = true;			
			contentHolder.addChild(ticketPunchScene);
			mcTicketPuncher.setFrameLabel ("introAni"); 
			mcTicketPuncher.play();
			mcKlipperTop.setFrameLabel ("introAni"); 
			mcKlipperTop.play();
			
			setCurrentPassengerTicketArm(_passengerIdx);
			
			while (mcTicketPuncher.currentLabel == "introAni") {
				yield return null;
			}
			mcTicketPuncher.stop();
			mcKlipperTop.stop();
			currentHelphand = 2;

			while (!punchDone) {
				if (! isMovingClickHand && !clickHandLocked){
					mcClickHand.setFrameLabel ("idle");
					mcClickHand.play();
					mcClickHandTop.setFrameLabel ("idle");
					mcClickHandTop.play();
					// Plays again each time the idle loop restarts.
					audio.PlayOneShot(emptyPunch);
				}
				
				while(mcClickHand.currentLabel == "idle" || mcClickHand.currentLabel == "move"){
					if (isMovingClickHand){
						mcClickHand.stop();
						mcClickHand.setFrame(currentMoveClickHandFrameNum);
						mcClickHandTop.stop();
						mcClickHandTop.setFrame(currentMoveClickHandFrameNum);
						break;
					}
					yield return null;
				}
				
				if (clickHandLocked){
					currentHelphand = 3;
					// onClickHandMove starts the push animation when the locked hand is pressed.
					while (!mcClickHand.isPlaying){
						yield return null;
					}
					yield return new WaitForSeconds(0.15f);
					mcCurrentTicketArm.play();
					currentHelphand = 0;
					
					while (mcClickHand.currentLabel == "push"){
						yield return null;
					}
					
					mcTicketPuncher.gotoAndPlay ("playTicketArm");
					mcKlipperTop.gotoAndPlay ("playTicketArm");
					
					while (mcTicketPuncher.currentLabel == "playTicketArm"){
						yield return null;
					}
					
					ticketmanState = eTicketmanState.cut;
					
					punchDone = true;
					clickHandLocked = false;
				}
				yield return null;
			}
			
			print ("PunchScene punchDone!");
			contentHolder.removeChild(ticketPunchScene);
			punchDone = false;
			punchingTicketSceneActive = false;
			// Stops every running iTween tween.
			iTween.Stop();


			// From here the passenger can be dragged to a cart.
			lsPassengers[_passengerIdx].mcPassenger.addEventListener(MouseEvent.MOUSE_DOWN, onPassengerMove);
			lsPassengers[_passengerIdx].mcPassenger.addEventListener(MouseEvent.MOUSE_UP, onPassengerStopMove);
			
			currentHelphand = 4;

			print("Ready to move passenger into cart");

		}		
		
		/// <summary>
		/// On a locked hand a press plays the punch and its sound, which punchTicketScene waits
		/// for. Otherwise it starts a drag: the distance is measured on the first press, and the
		/// pointer offset from the hand is stored.
		/// </summary>
		void onClickHandMove(CEvent _event){
			print ("onClickHandMove");
			if (clickHandLocked){
				mcClickHand.play();
				mcClickHandTop.play();
				audio.PlayOneShot(holePunch);
			}else{
				
			
				mcClickHand = _event.currentTarget as MovieClip;
	
				if (initDistanceClickToTicket == -1){
					initClickToTicketDistance();
				}
				
				isMovingClickHand = true;
				moveClickHandOffset.x = ticketPunchScene.mouseX-mcClickHand.x;
				moveClickHandOffset.y = ticketPunchScene.mouseY-mcClickHand.y;
				currentHelphand = 0;
			}
		}
		
		/// <summary>
		/// Releasing an unlocked hand locks it in the push pose wherever it is, so the next press
		/// punches.
		/// </summary>
		void onClickHandStopMove(CEvent _event){
			if (!clickHandLocked){
				clickHandLocked = true;
				mcTicketPuncher.gotoAndStop("lockPose");
				mcKlipperTop.gotoAndStop("lockPose");
				
				mcClickHand.gotoAndStop("push");
				mcClickHandTop.gotoAndStop("push");
			}
			
			isMovingClickHand = false;
		}
		
		/// <summary>
		/// Drags the click hand while the punch scene is active. A move is refused if the hand's
		/// pos_ref would go more than 150*scale left of or above the ticket target. The frame comes
		/// from the distance: with a 50 px step, 230 px gives ceil(4.6)=5, so the frame is end-5.
		/// Within 1.5 steps the hand locks.
		/// </summary>
		void updateClickHandMove(){
			if (!punchingTicketSceneActive){
				return;  // ticket kontrollen afsluttet
			}
			
			
			if (! isMovingClickHand){
				return; // Lige flyttet passager
			}
			
			if (clickHandLocked){
				return;
			}
			
			float tX = mcClickHand.x-ticketPunchScene.mouseX+moveClickHandOffset.x;
			float tY = mcClickHand.y-ticketPunchScene.mouseY+moveClickHandOffset.y;
			
			
			// The distance and rotation below use this position from before the move.
			Vector2 handPos = mcClickHand.localToGlobal(new Vector2(mcClickHandPosRef.x,mcClickHandPosRef.y));
			Vector2 nextPos = new Vector2(handPos.x,handPos.y);
			nextPos.x -= tX;
			nextPos.y -= tY;
			
			
			bool ableToMove = true;
			if (nextPos.x < ticketHandPos.x-150*scale){
				ableToMove = false;
			}
			
			if (ableToMove && nextPos.y < ticketHandPos.y-150*scale){
				ableToMove = false;
			}
			
			if (!ableToMove){
				print(" Not within bounds!");
				return;
			}
			
			mcClickHand.x -= tX;
			mcClickHand.y -= tY;
		
			mcClickHandTop.x -= tX;
			mcClickHandTop.y -= tY;
			
		
			
			float distanceClickToTicket = Vector2.Distance(ticketHandPos, handPos);
			float distanceY = Math.Abs(ticketHandPos.y - handPos.y);
			
			int frameNum = (int)(Math.Ceiling(distanceClickToTicket/distanceClickToTicketStep));
			if (frameNum > 9) {frameNum = 9;}
			
			int frameNumY = (int)(Math.Ceiling(distanceY/distanceClickToTicketStep));
			// Tilt shrinks as the vertical gap grows: a 100 px gap with a 50 px step gives
			// |9-2|*1.7 = 11.9 degrees.
			float rotDist = Math.Abs(9-frameNumY)*1.7f; 
			mcClickHandTop.rotation = rotDist;
			mcClickHand.rotation = rotDist;
			
			if (distanceClickToTicket < distanceClickToTicketStep*1.5f){
				clickHandLocked = true;
				mcTicketPuncher.gotoAndStop("lockPose");
				mcKlipperTop.gotoAndStop("lockPose");
				mcClickHand.gotoAndStop ("push");
				mcClickHandTop.gotoAndStop ("push");
			}else{
				currentMoveClickHandFrameNum = moveClickHandEndFrameNum-frameNum;
			}

		}
		
		/// <summary>
		/// Shows only the ticket arm named like the passenger, reset to frame 1, stopped and
		/// non-looping, so the later play runs once.
		/// </summary>
		void setCurrentPassengerTicketArm(int _passengerIdx){
			for (int i=0;i<lsTicketArms.Length;i++){
				if (lsPassengers[_passengerIdx].mcPassenger.name == lsTicketArms[i].name){
					mcCurrentTicketArm = lsTicketArms[i];
					mcCurrentTicketArm.setFrame(1);
					mcCurrentTicketArm.visible= true;
					mcCurrentTicketArm.stop();
					mcCurrentTicketArm.looping = false;
					
				}else{
					lsTicketArms[i].visible = false;
				}
			}
		}		
			
		/// <summary>
		/// Starts a boarding drag and the hanging animation; the original position is recorded only
		/// while the -1 sentinel is still in place.
		/// </summary>
		void onPassengerMove(CEvent _event){
			currentHelphand = 0;
			audio.PlayOneShot (clickHold);
			isMovingPassenger = true;
			movePassenger = _event.currentTarget as MovieClip;
			
			StartCoroutine("playHangAnimationToTrain");
			
			movePassengerOffset.x = 0;
			movePassengerOffset.y = -movePassenger.height/1.5f;
				
			if (movePassengerOrigPos.y == -1){
				movePassengerOrigPos.x = movePassenger.x;
				movePassengerOrigPos.y = movePassenger.y;
			}
		}
		
		void onPassengerStopMove(CEvent _event){
			if (!isMovingPassenger){
				return;
			}
			placePassengerInCart(movePassenger);
		}
		
		/// <summary>
		/// Puts the dragged passenger into a compartment and checks whether everyone is aboard. The
		/// highlighted compartment of currentPassengerCartIdx is preferred, front before back;
		/// otherwise it takes the first vacant one scanning carts 0 to 2, front before back. If
		/// neither is found, the front compartment of currentPassengerCartIdx from the first
		/// assignment is used.
		/// </summary>
		void placePassengerInCart(MovieClip _mcMovePassenger){
			isMovingPassenger = false;
			
			// The shadow comes back only if the passenger is released no more than 40 px above
			// where it started.
			if (movePassenger.y+40>=movePassengerOrigPos.y){
				MovieClip mcSkygge =  movePassenger.getChildByName("mcSkygge") as MovieClip;
				if (mcSkygge!=null){
					mcSkygge.visible = true;	
				}
			}	
			
			bool mcFound = false;
			MovieClip mcCompartment = lsCarts[currentPassengerCartIdx].mcFrontCompartment;
			// Exact comparison works because updatePassengerMove assigns exactly 1.4f.
			if (lsCarts[currentPassengerCartIdx].mcFrontCompartment.scaleX == 1.4f){
				lsCarts[currentPassengerCartIdx].frontCompartmentVacant = false;
				mcCompartment = lsCarts[currentPassengerCartIdx].mcFrontCompartment;
				lsCarts[currentPassengerCartIdx].frontPlacedOnThisStation = true;
				mcFound = true;
			}else if (lsCarts[currentPassengerCartIdx].mcBackCompartment.scaleX == 1.4f){
				lsCarts[currentPassengerCartIdx].backCompartmentVacant = false;
				mcCompartment = lsCarts[currentPassengerCartIdx].mcBackCompartment;
				lsCarts[currentPassengerCartIdx].backPlacedOnThisStation = true;
				mcFound = true;
			}
			
			if (! mcFound){
				for (int i=0;i<lsCarts.Length;i++){
					if (lsCarts[i].frontCompartmentVacant){
						lsCarts[i].frontCompartmentVacant = false;
						mcCompartment = lsCarts[i].mcFrontCompartment;
						lsCarts[i].frontPlacedOnThisStation = true;
						break;
					}else if (lsCarts[i].backCompartmentVacant){
						lsCarts[i].backCompartmentVacant = false;
						mcCompartment = lsCarts[i].mcBackCompartment;
						lsCarts[i].backPlacedOnThisStation = true;
						break;
					}
				}
			}
			
			
			mcCompartment.scaleX = 1;
			mcCompartment.scaleY = 1;
			
			MovieClip mcPassagerCompartment = mcCompartment.getChildByName("passagersMc") as MovieClip;			
			mcPassagerCompartment.gotoAndStop(passengerNameToFrameNumber(movePassenger.name));
			mcPassagerCompartment.visible = true;
			
			movePassenger.visible = false;
				
			audio.PlayOneShot (clickRelease);
			// Riders pulled off later start at this scale.
			GameGlobals.Instance.passengerScaleInTrain = 0.5f;
			GameGlobals.Instance.currentNumPassengersOnBoard++;

			// Frees the desk for the next passenger's click.
			ticketGuyOccupied = false;
			
			//CHECK HER OM ALLE PASSAGERER ER ON BOARD
			int numOnboard = 0;
			for (int i=0;i<numQueueingPassengers;i++){
				if (lsPassengers[i].mcPassenger.name == movePassenger.name){
					lsPassengers[i].passengerState = ePassengerState.isPlaced;
				}
				if (lsPassengers[i].passengerState == ePassengerState.isPlaced){
					numOnboard++;
				}
			}
			// Every queued passenger placed means departure; otherwise the pay hint comes back for
			// the next one.
			if (numOnboard == numQueueingPassengers){
				print("Aaaaallll aboard!");
				GameGlobals.Instance.atStation = false;
				GameGlobals.Instance.boardedPassengers = true;
				greenLight();				
			}else{
				currentHelphand = 1; // Man skal betale
			}
		}
		
		/// <summary>
		/// Follows the pointer like updateRemovingPassenger, with the scale never below 0.5, and
		/// highlights the compartment under the passenger. A compartment is hit when global x lies
		/// within 120*scale left of its cached x and y lies from 100 above to 120 below. With
		/// (800,300) and scale 0.8 that is x 704 to 800 and y 200 to 420. The front compartment
		/// wins over the back of the same cart.
		/// </summary>
		void updatePassengerMove(){			
			if (!isMovingPassenger){
				return;
			}
			
			movePassengerOffset.y= -movePassenger.height/1.5f;
			
			float tX = movePassenger.x-passengerScene.mouseX+movePassengerOffset.x;
			float tY = movePassenger.y-passengerScene.mouseY+movePassengerOffset.y;
		
			movePassenger.x -= tX;
			movePassenger.y -= tY;
			
			
			float iScaleF = Math.Max(0.5f,1-(movePassengerOrigPos.y-movePassenger.y)/Screen.height);
				
			movePassenger.scaleX = iScaleF;
			movePassenger.scaleY = iScaleF;
			
			bool cratePop = false;
			for (int i=0;i<3;i++){
				if (lsCarts[i].mcCart.currentFrame == 1){   
					Vector2 movePos = new Vector2(movePassenger.x,movePassenger.y);
					Vector2 globalPos = passengerScene.localToGlobal(movePos);
					
					if (lsCarts[i].frontCompartmentVacant && globalPos.x > lsCarts[i].frontPos.x-120*iScaleF &&
						globalPos.x < lsCarts[i].frontPos.x && globalPos.y > lsCarts[i].frontPos.y-100 &&
						globalPos.y < lsCarts[i].frontPos.y+120) {
					
						// The sound plays only when a compartment is newly highlighted.
						if (lsCarts[i].mcFrontCompartment.scaleX < 1.4f){
							cratePop = true;
						}						
						
						lsCarts[i].mcFrontCompartment.scaleX = 1.4f;
						lsCarts[i].mcFrontCompartment.scaleY = 1.4f;
						currentPassengerCartIdx = i;
					}else{
						lsCarts[i].mcFrontCompartment.scaleX = 1;
						lsCarts[i].mcFrontCompartment.scaleY = 1;
					}
					
					if (lsCarts[i].backCompartmentVacant && lsCarts[i].mcFrontCompartment.scaleX != 1.4f && globalPos.x > lsCarts[i].backPos.x-120*iScaleF &&
						globalPos.x < lsCarts[i].backPos.x && globalPos.y > lsCarts[i].backPos.y-100 &&
						globalPos.y < lsCarts[i].backPos.y+120) {
						if (lsCarts[i].mcBackCompartment.scaleX < 1.4f){
							cratePop = true;
						}
						
						lsCarts[i].mcBackCompartment.scaleX = 1.4f;
						lsCarts[i].mcBackCompartment.scaleY = 1.4f;
						currentPassengerCartIdx = i;
					}else{
						lsCarts[i].mcBackCompartment.scaleX = 1;  
						lsCarts[i].mcBackCompartment.scaleY = 1;
					}
				}
			}			
			if (cratePop){
				audio.PlayOneShot (craneDrop);
			}
			
			lastMovePassengerPos.x = movePassenger.x;
			lastMovePassengerPos.y = movePassenger.y;
		}	

	/// <summary>
	/// Plays hangStart once, then holds hangLoop by resetting the label whenever it runs out, until
	/// the drag ends; if the clip is not in hangLoop after hangStart, hangStart replays.
	/// </summary>
	IEnumerator playHangAnimationToTrain(){
		while (isMovingPassenger){
			movePassenger.gotoAndPlay ("hangStart"); 
			while (movePassenger.currentLabel == "hangStart"){
				yield return null;
			}
			
			while (movePassenger.currentLabel == "hangLoop" && isMovingPassenger){
				yield return null;
				if (isMovingPassenger && movePassenger.currentLabel != "hangLoop"){
					movePassenger.setFrameLabel ("hangLoop");
				}
			}
		}
	}

	/// <summary>
	/// Same hang cycle for a rider being pulled off a cart, tied to isRemovingPassenger.
	/// </summary>
	IEnumerator playHangAnimationFromTrain(){
		while (isRemovingPassenger){
			removePassenger.gotoAndPlay ("hangStart"); 
			while (removePassenger.currentLabel == "hangStart"){
				yield return null;
			}
			
			while (removePassenger.currentLabel == "hangLoop" && isRemovingPassenger){
				yield return null;
				if (isRemovingPassenger && removePassenger.currentLabel != "hangLoop"){
					removePassenger.setFrameLabel ("hangLoop");
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the 1-based index of the symbol name, which is the compartment frame showing that
	/// passenger; an unknown name gives 7.
	/// </summary>
	int passengerNameToFrameNumber(string _name){
			int idx=0;
			for (idx=0;idx<passengerMcs.Length;idx++){
				if (passengerMcs[idx] == _name){
					break;
				}
			}
			
			return idx+1;
	}
	
	void startIdlePassengers(){
		for (int i = 0;i<numQueueingPassengers;i++){
			StartCoroutine(idlePassenger(i));
		}
	}
	
	/// <summary>
	/// Animates one queued passenger from its state. In the idle states it holds the idle label.
	/// When walking, it plays the walk start, loops the walk until pos.x stops changing between
	/// frames, then plays the walk end. Arriving at the waiting spot makes the passenger clickable;
	/// arriving at the desk plays giveTicket, readies the ticket man and starts the punch scene.
	/// </summary>
	IEnumerator idlePassenger(int _passengerIdx){
		lsPassengers[_passengerIdx].mcPassenger.setFrameLabel ("idle");
		lsPassengers[_passengerIdx].mcPassenger.play ();
		print ("idlePassenger " + lsPassengers[_passengerIdx].mcPassenger.getSymbolName() + " started");
		
		while (lsPassengers[_passengerIdx].passengerState == ePassengerState.idleQueue || 
			   lsPassengers[_passengerIdx].passengerState == ePassengerState.idleWaitTicket ||
		 	   lsPassengers[_passengerIdx].passengerState == ePassengerState.walkingQueue){
			if (lsPassengers[_passengerIdx].passengerState == ePassengerState.idleQueue || 
				lsPassengers[_passengerIdx].passengerState == ePassengerState.idleWaitTicket){
				
				if (lsPassengers[_passengerIdx].mcPassenger.currentLabel != "idle"){
					lsPassengers[_passengerIdx].mcPassenger.setFrameLabel ("idle");
				}
				yield return null;
			}
			if (lsPassengers[_passengerIdx].passengerState == ePassengerState.walkingQueue){
				print (" Starting Walksequence");
				lsPassengers[_passengerIdx].mcPassenger.setFrameLabel ("walkCycleStart"); 
				lsPassengers[_passengerIdx].mcPassenger.play ();
				while (lsPassengers[_passengerIdx].mcPassenger.currentLabel == "walkCycleStart") {
					yield return null;
				}
				
				float lastPosX = 0;
				lsPassengers[_passengerIdx].mcPassenger.setFrameLabel ("walkCycle");
				lsPassengers[_passengerIdx].mcPassenger.play ();
				
				// MoveTowards stops exactly on the slot, so an unchanged x means arrival; lastPosX
				// starts at 0, so the loop runs at least once unless x is 0.
				while (lsPassengers[_passengerIdx].pos.x != lastPosX){
					lastPosX = lsPassengers[_passengerIdx].pos.x;
					if (lsPassengers[_passengerIdx].mcPassenger.currentLabel != "walkCycle"){
						lsPassengers[_passengerIdx].mcPassenger.setFrameLabel ("walkCycle");
					}
					yield return null;
				}
				lsPassengers[_passengerIdx].mcPassenger.setFrameLabel ("walkCycleEnd");
				lsPassengers[_passengerIdx].mcPassenger.play ();
				while (lsPassengers[_passengerIdx].mcPassenger.currentLabel == "walkCycleEnd") {
					yield return null;
				}
				
				// old pos index opdateres
				if (lsPassengers[_passengerIdx].nextPosRefIdx < passengerPosRefs.Length-1){
					lsPassengers[_passengerIdx].nextPosRefIdx ++;
				}
				print (" Navn: " +lsPassengers[_passengerIdx].mcPassenger.name+ " nextPosRefIdx: "+lsPassengers[_passengerIdx].nextPosRefIdx);
				// Reached the ticket guy 
				if (lsPassengers[_passengerIdx].pos.x == passengerPosRefs[passengerPosRefs.Length-2].x){
					lsPassengers[_passengerIdx].passengerState = ePassengerState.idleWaitTicket;   
					lsPassengers[_passengerIdx].mcPassenger.addEventListener(MouseEvent.MOUSE_DOWN, eventWalkToTicketGuy);
				}else if (lsPassengers[_passengerIdx].pos.x == passengerPosRefs[passengerPosRefs.Length-1].x){
					print("Ticket guy reached");
					ticketGuyOccupied = true;
					lsPassengers[_passengerIdx].mcPassenger.setFrameLabel ("giveTicket"); 
					lsPassengers[_passengerIdx].mcPassenger.play ();
					ticketmanState = eTicketmanState.ready; 
					while (lsPassengers[_passengerIdx].mcPassenger.currentLabel == "giveTicket"){
						yield return null;
					}
					// One frame back holds the last pose of giveTicket instead of running into the
					// next label.
					lsPassengers[_passengerIdx].mcPassenger.gotoAndStop(lsPassengers[_passengerIdx].mcPassenger.currentFrame-1);
					lsPassengers[_passengerIdx].passengerState = ePassengerState.ticketCheck;
					StartCoroutine(punchTicketScene(_passengerIdx));
					yield break;
				}else{
					lsPassengers[_passengerIdx].passengerState = ePassengerState.idleQueue;
				}
				lsPassengers[_passengerIdx].mcPassenger.setFrameLabel ("idle");
			}
		}
		lsPassengers[_passengerIdx].mcPassenger.stop ();
	}
	
	//-------------------------------------------------------------------------------	
	void startMoveQueue(){
		for (int i=0;i<numQueueingPassengers;i++){
			if (lsPassengers[i].passengerState == ePassengerState.idleQueue || lsPassengers[i].passengerState == ePassengerState.idleWaitTicket){
				StartCoroutine(moveQueue(i)); 
			}
		}
		
	}
	
	/// <summary>
	/// Passengers behind the front one wait 0.5 + idx/2 seconds, so index 1 leaves after 1 s and
	/// index 2 after 1.5 s, which staggers the queue; then the first 4-unit step is taken.
	/// </summary>
	IEnumerator moveQueue(int _passengerIdx){
		if (lsPassengers[_passengerIdx].passengerState != ePassengerState.idleWaitTicket){
			yield return new WaitForSeconds (0.5f+_passengerIdx/2f);
		}
		
		lsPassengers[_passengerIdx].passengerState = ePassengerState.walkingQueue;
		lsPassengers[_passengerIdx].pos = Vector2.MoveTowards(lsPassengers[_passengerIdx].pos,passengerPosRefs[lsPassengers[_passengerIdx].nextPosRefIdx],4);

	}
	
	
	/// <summary>
	/// Steps walking passengers 4 units per frame toward their target slot and copies the position
	/// to the clip.
	/// </summary>
	void updatePassengerPositions(){
		for (int i = 0;i<numQueueingPassengers;i++){
			if (lsPassengers[i].passengerState == ePassengerState.walkingQueue){
				lsPassengers[i].pos = Vector2.MoveTowards(lsPassengers[i].pos,passengerPosRefs[lsPassengers[i].nextPosRefIdx],4);
				lsPassengers[i].mcPassenger.x = lsPassengers[i].pos.x;
				lsPassengers[i].mcPassenger.y = lsPassengers[i].pos.y;
			}
		}
	}
		
		
		/// <summary>
		/// Departure: cleared ends true and solved false, so Update shows stoplight frame 4. posRef
		/// is pushed to twice the stage width divided by scale (1024 px at scale 1 gives 2048), so
		/// the train drives off screen. The speed GUI is reset and slid up, and the cart drop-off
		/// listeners are removed.
		/// </summary>
		void greenLight() {
			entering = false; 
			solved=true;
			trainMoving = true;
			cleared=true;
			solved=false;
			posRef.x = (stage.stageWidth*2f)/scale;
			audio.clip = StoplightPress;
			audio.Play();
			speedGUI.setStartSpeed();			
			speedGUI.slideUp();
			for (int i=0;i<3;i++){
				lsCarts[i].mcCart.removeEventListener(MouseEvent.MOUSE_DOWN,eventPossibleDropOffDown);
				lsCarts[i].mcCart.removeEventListener(MouseEvent.MOUSE_UP,eventPossibleDropOffUp);
			}
		}
			
				
		//--------------------------------------------------------------------
		
		private void prevScreen(){
			Destroy(gameObject);
			contentHolder.removeAllChildren();
			Instantiate(LevelController.Instance.mainMenu);
		}
		
		
		/// <summary>
		/// Deferred while the quit menu is open. Otherwise it saves speed, control pose and
		/// locomotive to GameGlobals, advances the station, destroys this scene and the speed GUI,
		/// clears contentHolder and creates the steering scene.
		/// </summary>
		private void nextScreen() {
			if (LevelController.Instance.showingQuitMenu()){
				waitQuitMenu = true;
				return;
			}
			GameGlobals.Instance.passengerStationNumber++;
			GameGlobals.Instance.speed = speedGUI.getSpeed();
			GameGlobals.Instance.speedControlPos = speedGUI.getSpeedBtnPos();
			GameGlobals.Instance.speedControlRotation = speedGUI.getSpeedBtnRotation();
			GameGlobals.Instance.locomotive = locomotive;
			Destroy(gameObject);
			DestroyImmediate(GameObject.Find("speedGUI(Clone)"));
			contentHolder.removeAllChildren();
			System.GC.Collect();
			Instantiate(LevelController.Instance.steerTrain);
		}
		
		//--------------------------------------------------------------------


		// TOUCH INTERFACE *******************************************
		//--------------------------------------------------------------------
		// Update is called once per frame
		
		void Update() {		
			// Once the track passes 1.5 stage widths, music fades out at 0.5 per second; otherwise
			// it fades in to 0.5 while passengers are aboard, taking 1 s from silence.
			if (track.x >= stage.stageWidth*1.5f/scale && music[1].volume>0) {
				music[1].volume -= 0.5f * Time.deltaTime;
			}else if (GameGlobals.Instance.boardedPassengers && music[1].volume<0.5f){
				music[1].volume += 0.5f * Time.deltaTime;
			}
			
			// While a screen change is pending, nothing else runs.
			if (waitQuitMenu){
				if (!LevelController.Instance.showingQuitMenu()){
					waitQuitMenu=false;
					nextScreen();
				}
				return;
			}
			
			// trainJourney must run before rotateWheels, since rotateWheels updates oldPos.
			if (trainMoving) {trainJourney(); rotateWheels();}
			if (cleared){ 
				stopLight.gotoAndStop(4);
			}else if (solved) {  
				stopLight.gotoAndStop(3);
			} else {
				stopLight.gotoAndStop(2);
			}
			

			// Mouse-up fallback for releases that the clips' own MOUSE_UP listeners miss.
			if (Input.GetMouseButtonUp(0)){
				if (isRemovingPassenger){
					dropPassenger(removePassenger);
				}else if (isMovingPassenger){
					placePassengerInCart(movePassenger);
				}
			}
			
			updatePassengerPositions();
			updatePassengerMove();
			updateRemovingPassenger();
			updateClickHandMove();
			updateHelpHand45();
			
			// Arrow keys jump to the main menu or the next screen.
			if (Input.GetKeyUp (KeyCode.LeftArrow)) {prevScreen();}
			if (Input.GetKeyUp (KeyCode.RightArrow)) {nextScreen();}
		}
	}
