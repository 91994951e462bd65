/*
 * Runs a track-laying puzzle on a 5 by 4 grid of tiles inside gridHolder. As the pointer enters
 * and leaves tiles, their frame and rotation are turned into straight or curve shapes. On each
 * mouse release Update calls endCheck, whose checkRoute walks the tiles from the start cell and
 * records them in checkedRoute. When the walk joins the start and end cells, it locks the grid,
 * calls trainPath for the carts and starts changeTracks, which commits the tiles, collects them
 * into trackLayout, orders them with sortTrackLayout and builds a point list with calculateSpline.
 * Update then moves all four carts along those points and calls nextScreen once the locomotive
 * passes the last one. Cells are found both by gridHolder child index and by two-digit name, so
 * the child order built at start-up must be kept.
 */
using System;
using System.Collections;
using UnityEngine;
using pumpkin;
using pumpkin.display;
using pumpkin.events;
using pumpkin.geom;
using pumpkin.net;
using pumpkin.text;
using pumpkin.tweener;

/// <summary>
/// Arrays of length 4 are indexed by cart, the same way as train: 0 is the locomotive and 1 to 3
/// are the carriages.
/// </summary>
public class TopDown : MonoBehaviour
{
	
	//vars
	private enum eTrackType
	{
		/// <summary>
		/// getTrackLayoutElement returns this for a cell name it cannot find; sortTrackLayout's
		/// switch has no case for it, so such an entry leaves the walk position unchanged.
		/// </summary>
		undefined,
		straightHorizontal,
		straightVertical,
		/// <summary>
		/// changeTracks picks the curve type from rotation: 0 gives curveFirstQ, 90 curveForthQ,
		/// 180 curveThirdQ and 270 curveSecondQ. By the turns sortTrackLayout applies, these join
		/// the left and bottom, left and top, right and top, and right and bottom edges.
		/// </summary>
		curveFirstQ,
		curveSecondQ,
		curveThirdQ,
		curveForthQ
	}
	
	/// <summary>
	/// Travel direction in screen terms, where goingDown means increasing y. sortTrackLayout and
	/// calculateSpline carry it from tile to tile, starting with goingRight because the route
	/// enters the grid from the left.
	/// </summary>
	private enum eDirection
	{
		goingUp,
		goingDown,
		goingRight,
		goingLeft
	}
	
	/// <summary>
	/// One committed route tile. name is the cell's two-digit column-row name from createGrid, such
	/// as "21", and trackType is its shape and orientation.
	/// </summary>
	private struct layoutInfo
	{
		public string name;
		public eTrackType trackType;
	}
		
	/// <summary>
	/// One point of the path the carts follow. It is in contentHolder coordinates, because
	/// updateTrainPosition copies pos straight into each cart's x and y; rotation is the angle the
	/// cart takes on reaching the point.
	/// </summary>
	private struct splinePosition
	{
		public Vector2 pos;
		public float rotation;
	}
	
	/// <summary>
	/// Number of carts, counted from the locomotive, that checkRoute passes to trainPath on
	/// success. updateTrainPosition moves all four carts whatever this value is.
	/// </summary>
	public int numTrains = 1;
	
	//Audio
	public AudioClip trainStop;
	public AudioClip trainStart;
	public AudioClip trainRunning;
	public AudioClip StoplightPress;
	/// <summary>
	/// Set once the looping running sound has started, so Update does not restart it every frame.
	/// </summary>
	private bool sound1Running = false;
	public AudioClip alterTrain;
	/// <summary>
	/// Makes the stop sound play only once during the drive-in.
	/// </summary>
	private bool audioPlayed;
	
	/// <summary>
	/// True while Update drives the train in from the left; resetChallenge ignores the clear button
	/// until it turns false.
	/// </summary>
	private bool enteringScene = true;
	
	/// <summary>
	/// Added and fetched at the end of Start; bgClickListener relies on it being assigned by the
	/// time its wait ends.
	/// </summary>
	private BgElements bgElements;
	
	private Stage stage;
	private DisplayObjectContainer contentHolder;
	private DisplayObjectContainer gridHolder;
	private MovieClip[] train;
	private MovieClip locomotive;
	private MovieClip firstCart;
	private MovieClip secondCart;
	private MovieClip thirdCart;
	private float scale;
	/// <summary>
	/// Per-cart flag set by trainPath. Update checks only startTrain[0] before moving the train
	/// along the spline.
	/// </summary>
	private bool[] startTrain = new bool[4];
	/// <summary>
	/// Per-cart result of trainPath's distance test between the cart and its current route tile.
	/// </summary>
	private bool[] trainMoving = new bool[4];
	/// <summary>
	/// Route tile that trainPath took from checkedRoute at each cart's pathStep.
	/// </summary>
	private MovieClip[] currentTrainTrack = new MovieClip[4];
	private MovieClip helpStopLight;
	private MovieClip helpTrack;
	/// <summary>
	/// Read by showHelp after its delay; Update changes them as the stoplight state changes.
	/// </summary>
	private bool showHelpStopLight = false;
	private bool showHelpTrack = false;
	
	//Stoplight
	private MovieClip stopLight;
	
	//BG Elements
	private MovieClip topDownScene;
	private MovieClip panel;
	/// <summary>
	/// Hidden by checkRoute once a route is accepted, which also stops further clears.
	/// </summary>
	private MovieClip clearBtn;
	private MovieClip gridArea;
	/// <summary>
	/// Side graphics set to the startType and endType frames; their tree clips are handed to
	/// BgElements.
	/// </summary>
	private MovieClip leftGfx;
	private MovieClip rightGfx;
	
	//tracks
	private MovieClip startTrack;
	private MovieClip endTrack;
	private MovieClip trackType1;
	private MovieClip trackType2;
	private MovieClip trackType3;
	private MovieClip trackType4;
	private MovieClip trackType5;
	/// <summary>
	/// Cells found by checkRoute, in the order it reached them. Unused slots hold clips named
	/// "null". changeTracks, trackClicked and trainPath all read this array.
	/// </summary>
	private MovieClip[] checkedRoute;
	
	//draggable track vars
	private bool mouseMoving = false;
	/// <summary>
	/// Tile being edited by the current drag. trackEntered and trackLeft replace it, and calcTrack
	/// writes its new frame and rotation.
	/// </summary>
	private MovieClip currentTarget;
	/// <summary>
	/// Last route tile each cart was on. createStartFinish seeds it with startTrack so trainPath's
	/// first name comparison has a clip to use.
	/// </summary>
	private MovieClip[] oldTarget = new MovieClip[4];
	private float[] degPerCycle = new float[4];
	private float[] currentDeg = new float[4];
	/// <summary>
	/// Start angle trainPath sets, offset by buffer, when a cart is on a curve tile; clockWise and
	/// origin are set alongside it.
	/// </summary>
	private float[] startDeg = new float[4];
	private float speed = 100f;
	/// <summary>
	/// Global position of the tile corner shared by a curve's two joined edges, set by trainPath.
	/// </summary>
	private Vector2[] origin = new Vector2[4];
	private Vector2[] originTemp = new Vector2[4];
	private int[] betweenDir = new int[4];
	/// <summary>
	/// trainPath stores here a value chosen from the curve's rotation and betweenDir. It copies the
	/// value into betweenDir when the cart reaches the next tile or fails the distance test.
	/// </summary>
	private int[] oldbetweenDir = new int[4];
	private bool[] clockWise = new bool[4];
	private float[] rotation = new float[4];
	private bool[] corner = new bool[4];
	private bool[] straight = new bool[4];
	private bool[] cross = new bool[4];
	private bool[] betweenTracks = new bool[4];
	/// <summary>
	/// Route index trainPath last used for each cart; a step of -1 is stored as 0.
	/// </summary>
	private int[] pathStep = new int[4];
	private MovieClip track;
	private Vector2[] tempPos = new Vector2[4];
	/// <summary>
	/// Global positions of a cart and of its route tile, compared in trainPath. Update also reuses
	/// tempPos[0] for the locomotive's music fade check.
	/// </summary>
	private Vector2[] trackTempPos = new Vector2[4];
	
	/// <summary>
	/// Cell checkRoute is examining. Because it is a field and not a local, it still holds the
	/// deepest cell reached after a recursive checkRoute call returns.
	/// </summary>
	private MovieClip CurrentPos;
	/// <summary>
	/// gridHolder child index of that cell, equal to column * 4 + row as built by createGrid.
	/// </summary>
	private int currentIndex;
	/// <summary>
	/// Edge through which checkRoute's walk entered the current cell: upVisited means from above,
	/// downVisited from below, leftVisited from the left, rightVisited from the right. The walk
	/// does not leave through that edge.
	/// </summary>
	private bool downVisited, upVisited, leftVisited, rightVisited;
	/// <summary>
	/// Edge through which the drag entered the current tile. trackClicked or trackEntered sets it,
	/// and calcTrack consumes it.
	/// </summary>
	private bool enteredTop = false, enteredBot = false, enteredLeft = false, enteredRight = false;
	/// <summary>
	/// Edge through which the drag left the current tile. trackLeft sets it just before calcTrack
	/// combines it with the entry edge.
	/// </summary>
	private bool leaveTop = false, leaveBot = false, leaveLeft = false, leaveRight = false;
	
	/// <summary>
	/// Built by calculateSpline: one lead-in point, 20 points per route tile, and one run-out
	/// point.
	/// </summary>
	private splinePosition[] spline;
	private bool firstUpdate = true;
	/// <summary>
	/// Where each cart is on its way to its next spline point.
	/// </summary>
	private Vector2[] trainNextPoint = new Vector2[4];
	/// <summary>
	/// Next spline point each cart heads for; when the locomotive's index reaches spline.Length the
	/// scene ends.
	/// </summary>
	private int[] trainCurrentSplineIndex = new int[4];
	/// <summary>
	/// Count of live entries at the front of trackLayout. addTrackToLayout and
	/// removeTrackFromLayout keep it in step, and clearTrackLayout sets it to 0.
	/// </summary>
	private int numTrackElementsInRoute = 0;
	/// <summary>
	/// Committed route tiles, one entry per distinct cell name, so the 20 slots cover every grid
	/// cell. sortTrackLayout reorders the live entries into travel order.
	/// </summary>
	private layoutInfo[] trackLayout = new layoutInfo[20];
	/// <summary>
	/// Write position in spline while calculateSpline and addSplinePoints fill it.
	/// </summary>
	private int currentSplineIndex = 0;
	/// <summary>
	/// Set once the spline is built; until then Update does not move the train.
	/// </summary>
	private bool numTracksReady = false;
	
	//positions for validation
	private Vector2 trainStartPos = new Vector2(0, 0);
	/// <summary>
	/// Position of the top-left cell in gridHolder's parent space, saved by createGrid.
	/// calculateSpline starts its first point half a tile left of it.
	/// </summary>
	private Vector2 firstSplinePos = new Vector2(0, 0);
	private float splineStep;
	/// <summary>
	/// Distance between neighbouring spline points on straights, a twentieth of the tile width (or
	/// height for the vertical step). updateTrainPosition also uses half the horizontal step as its
	/// arrival radius.
	/// </summary>
	private float  splineStepHorizontal;
	private float  splineStepVertical;
	/// <summary>
	/// Size of one grid tile, taken from the first tile createGrid makes.
	/// </summary>
	private float tileWidth;
	private float tileHeight;
	
	/// <summary>
	/// While this is set, Update shows stoplight frame 3 and starts showHelp; resetChallenge clears
	/// it.
	/// </summary>
	private bool solved = false;
	/// <summary>
	/// Set by checkRoute when a full route is found. It blocks further route checks and resets, and
	/// Update shows stoplight frame 4.
	/// </summary>
	private bool cleared = false;
	/// <summary>
	/// Blocks all tile mouse handlers once a route is accepted; resetChallenge releases it.
	/// </summary>
	private bool lockGrid = false;
	
	/// <summary>
	/// Global x that Update compares with the locomotive to fade the music.
	/// </summary>
	private Vector2 endTempPos = new Vector2(0, 0);
	/// <summary>
	/// Start tile position in contentHolder space; it is assigned only in resetChallenge and stays
	/// (0, 0) until then.
	/// </summary>
	private Vector2 startTrackPos = new Vector2(0, 0);
	
	private AudioSource[] music;
	private bool waitQuitMenu = false;
	/// <summary>
	/// Each is 1, 2 or 3; the grid row used is the value minus 1.
	/// </summary>
	private int startType, endType;
	/// <summary>
	/// Set while checkRoute scans checkedRoute for a neighbour, and reset to false after each
	/// neighbour test.
	/// </summary>
	private bool alreadyExists;
	
	/// <summary>
	/// Next free slot in checkedRoute during a walk; endCheck resets it to 0.
	/// </summary>
	private int checkPos = 0;
	
	/// <summary>
	/// Rotation a tile had before a handler set it to 0, so that mouseX and mouseY are read in the
	/// tile's unrotated frame.
	/// </summary>
	private float oldrotation = 0;
	private float buffer;
	
	private MovieClip currentCart;
	/// <summary>
	/// trainPath points all four of these at the same checkedRoute array.
	/// </summary>
	private MovieClip[] cart0Path;
	private MovieClip[] cart1Path;
	private MovieClip[] cart2Path;
	private MovieClip[] cart3Path;
	
	
	/// <summary>
	/// Builds the scene in a fixed order: UI clips, the tile grid with its start, end and challenge
	/// tiles, then the four carts placed left of the start tile, the route placeholders and
	/// BgElements. Train placement reads startTrack, so createGrid has to run before it.
	/// </summary>
	void Start()
	{
		// music[1] starts silent; Update fades it between 0 and 0.5 depending on how far right the
		// locomotive is.
		music = LevelController.Instance.music;
		music[1].Play();
		music[1].volume = 0;
		
		trainStartPos = new Vector2();
		firstSplinePos = new Vector2();
		numTrackElementsInRoute = 0;
		this.contentHolder = LevelController.Instance.contentHolder;
		this.scale = LevelController.Instance.scale;
		this.stage = LevelController.Instance.stage;
		
		//create UI Elements
		this.topDownScene = new MovieClip("flas/topDown.swf:trackPuzzleAll");
		topDownScene.stop();
		this.contentHolder.addChild(this.topDownScene);
		
		//clear panel
		panel = topDownScene.getChildByName("builBarMc") as MovieClip;
		panel.mouseEnabled = false;
		panel.visible = false;
		
		//clear button
		clearBtn = topDownScene.getChildByName("clearBtn") as MovieClip;
		// resetChallenge acts only after the drive-in is over and before a route has been
		// accepted.
		clearBtn.addEventListener(MouseEvent.MOUSE_DOWN, this.resetChallenge);
		
		//stoplight
		this.stopLight = topDownScene.getChildByName("stopLightMc") as MovieClip;
		// Frame 2 is the stoplight state Update keeps while neither solved nor cleared is set.
		this.stopLight.gotoAndStop(2);
		this.stopLight.mouseChildrenEnabled = false;
		
		//help elements for drag and drop
		helpTrack = topDownScene.getChildByName("FingerDragMc") as MovieClip;
		helpTrack.mouseEnabled = false;
		helpTrack.visible = false;
		helpStopLight = topDownScene.getChildByName("FingerStopMc") as MovieClip;
		helpStopLight.mouseEnabled = false;
						
		//trackTypes
		this.trackType1 = new MovieClip("flas/topDown.swf:trackTile");
		this.trackType1.gotoAndStop(1);
		this.trackType1.visible = false;
		
		//grid for tracks
		gridArea = topDownScene.getChildByName("earthMc") as MovieClip;
		Vector2 earthPos = this.topDownScene.localToGlobal(new Vector2(gridArea.x, gridArea.y));
		gridHolder = new DisplayObjectContainer();
		// Offsets gridHolder by 0.45 of a tile beyond earthPos: for a 100-wide tile that is 50 - 5
		// = 45. createGrid then adds a tenth of a tile to each cell, so column 0 sits 55 in.
		gridHolder.x = earthPos.x + (this.trackType1.width / 2f) - (this.trackType1.width / 20f);
		gridHolder.y = earthPos.y + (this.trackType1.height/2f) - (this.trackType1.height / 20f);
		this.contentHolder.addChild(this.gridHolder);
		this.createGrid();
		
		//train
		train = new MovieClip[4];
		this.train[0] = new MovieClip("flas/train_carriages_Tv.swf:locomotiveTv"); 
		this.train[1] = new MovieClip("flas/train_carriages_Tv.swf:dpl_carriagesTv"); 
		this.train[2] = new MovieClip("flas/train_carriages_Tv.swf:dpl_carriagesTv"); 
		this.train[3] = new MovieClip("flas/train_carriages_Tv.swf:dpl_carriagesTv"); 
		// Reference clips for the same carts under GameGlobals.Instance.locomotive, whose current
		// frames are copied below.
		MovieClip[] trainUniSWF = new MovieClip[4];
		trainUniSWF[0] = GameGlobals.Instance.locomotive;
		trainUniSWF[1] = GameGlobals.Instance.locomotive.getChildByName("firstCart") as MovieClip;
		trainUniSWF[2] = GameGlobals.Instance.locomotive.getChildByName("secondCart") as MovieClip;
		trainUniSWF[3] = GameGlobals.Instance.locomotive.getChildByName("thirdCart") as MovieClip;
				
		//set anims and frames for the train
		for(int i = 1; i < train.Length; i++){
			for(int j = 1; j <= train[i].getTotalFrames(); j++)
			{
				train[i].setFrame(j);
				train[i].stopAll();
				for(int k = 1; k < train[i].numChildren; k++)
				{
					MovieClip temp = train[i].getChildAt(k) as MovieClip;
					temp.setFrame(k);
					temp.stopAll();
					for(int l = 1; l <= temp.getTotalFrames(); l++)
					{
						temp.setFrame(l);
						temp.stopAll();
					}
				}
			}
		}
		
		//advance train cart frames depending on selected element in unity version
		for(int i = 0; i < train.Length; i++){
			// Copies the top frame from the reference clip. For carriages, frame 1 also copies the
			// front and back child frames, frame 2 additionally copies their inner content frames,
			// and frame 3 copies the cargo frame. The locomotive gets only its top frame.
			train[i].gotoAndStop(trainUniSWF[i].currentFrame);
			if(train[i].currentFrame == 1 && i > 0){
				MovieClip frontTvMc = train[i].getChildByName("frontTvMc") as MovieClip;
				MovieClip backTvMc = train[i].getChildByName("backTvMc") as MovieClip;
				MovieClip frontMc = trainUniSWF[i].getChildByName("frontMc") as MovieClip;
				MovieClip backMc = trainUniSWF[i].getChildByName("backMc") as MovieClip;
				frontTvMc.gotoAndStop(frontMc.currentFrame);
				backTvMc.gotoAndStop(backMc.currentFrame);
			}else if(train[i].currentFrame == 2 && i > 0){
				MovieClip frontTvMc = train[i].getChildByName("frontTvMc") as MovieClip;
				MovieClip backTvMc = train[i].getChildByName("backTvMc") as MovieClip;
				MovieClip contentTvMc = frontTvMc.getChildByName("contentTvMc") as MovieClip;
				MovieClip contentTvMc2 = backTvMc.getChildByName("contentTvMc") as MovieClip;
				
				MovieClip frontMc = trainUniSWF[i].getChildByName("frontMc") as MovieClip;
				MovieClip backMc = trainUniSWF[i].getChildByName("backMc") as MovieClip;
				MovieClip contentMc = frontMc.getChildByName("contentMc") as MovieClip;
				MovieClip contentMc2 = backMc.getChildByName("contentMc") as MovieClip;
				
				frontTvMc.gotoAndStop(frontMc.currentFrame);
				backTvMc.gotoAndStop(backMc.currentFrame);
				contentTvMc.gotoAndStop(contentMc.currentFrame);
				contentTvMc2.gotoAndStop(contentMc2.currentFrame);
			}else if(train[i].currentFrame == 3 && i > 0){
				MovieClip cargoTvMc = train[i].getChildByName("cargoTvMc") as MovieClip;
				MovieClip cargoMc = trainUniSWF[i].getChildByName("cargoMc") as MovieClip;
				cargoTvMc.gotoAndStop(cargoMc.currentFrame);
			}
		}
	
		this.train[0].name = "locomotive";
		this.train[1].name = "firstCart";
		this.train[2].name = "secondCart";
		this.train[3].name = "thirdCart";
		this.contentHolder.addChild(this.train[0]);
		this.contentHolder.addChild(this.train[1]);
		this.contentHolder.addChild(this.train[2]);
		this.contentHolder.addChild(this.train[3]);
		// Positions go from startTrack through global space into contentHolder space. The
		// locomotive starts two tile widths left of the start tile, and each carriage sits one
		// locomotive width behind the one before; with the start at x 10 and a 100-wide tile, the
		// locomotive starts at 10 - 200 = -190.
		Vector2 startGlobalPos = this.gridHolder.localToGlobal(new Vector2(this.startTrack.x, this.startTrack.y));
		// endTempPos is a global point half a stage width right of the end tile.
		this.endTempPos = this.gridHolder.localToGlobal(new Vector2(this.endTrack.x + stage.stageWidth * 0.5f, this.endTrack.y));
		Vector2 trainPos = this.contentHolder.globalToLocal(new Vector2(startGlobalPos.x, startGlobalPos.y));
		this.train[0].x = (trainPos.x - this.startTrack.width * 2);
		this.train[0].y = trainPos.y;
		this.train[1].x = this.train[0].x - this.train[0].width;
		this.train[1].y = this.train[0].y;
		this.train[2].x = this.train[1].x - this.train[0].width;
		this.train[2].y = this.train[0].y;
		this.train[3].x = this.train[2].x - this.train[0].width;
		this.train[3].y = this.train[0].y;
		
		//placeholders for the current route
		checkedRoute = new MovieClip[30];
		for(int i = 0; i < this.checkedRoute.Length; i++){
			checkedRoute[i] = new MovieClip("flas/topDown.swf:trackTile");
			checkedRoute[i].gotoAndStop(2);
			checkedRoute[i].name = "null";
		}

		// bgElements is assigned only here, after createGrid has already started bgClickListener;
		// that coroutine's wait lets Start finish first.
		this.gameObject.AddComponent("BgElements");
		bgElements = this.GetComponent<BgElements>();
		ELNERENAnalytics.LogEvent("TopDown started");
	}
	
	//Coroutine that shows the help finger after a delay
	private IEnumerator showHelp(){
		if(GameGlobals.instance.firstTimePlaying){
			yield return new WaitForSeconds(5);
		}else{
			yield return new WaitForSeconds(10);
		}
		if(showHelpTrack){
			if(this.showHelpTrack && !this.solved && !this.cleared){
				this.helpTrack.visible = true;
			}else if(showHelpStopLight){
				this.helpStopLight.visible = true;
			}
		}else{
			this.helpTrack.visible = false;
		}
	}
	
	/// <summary>
	/// Clear-button handler. It empties trackLayout and returns every grid tile to frame 0 at
	/// rotation 0, except the four start and end tiles and frames 5 to 8. It then refills
	/// checkedRoute, puts the train back at the start tile and clears the drag and result flags. It
	/// does nothing during the drive-in or after a route has been accepted.
	/// </summary>
	private void resetChallenge(CEvent e)
	{
		if(!this.cleared && !this.enteringScene)
		{
			clearTrackLayout();
			for(int i = 0; i < this.gridHolder.numChildren; i++)
			{
				MovieClip temp = gridHolder.getChildAt(i) as MovieClip;
				if(temp.name != "start" && temp.name != "end" && temp.name != "start2" && temp.name != "end2"){
					// Frames 5 to 8 are the fixed tiles createChallenge places; they are left as
					// they are.
					if(temp.getCurrentFrame() < 5 || temp.getCurrentFrame() > 8){
						temp.gotoAndStop(0);
						temp.rotation = 0;
					}
				}
			}
			
			for(int i = 0; i < this.checkedRoute.Length; i++){
				checkedRoute[i] = new MovieClip("flas/topDown.swf:trackTile");
				checkedRoute[i].gotoAndStop(2);
				checkedRoute[i].name = "null";
			}
			
			Vector2 startGlobalPos = this.gridHolder.localToGlobal(new Vector2(this.startTrack.x, this.startTrack.y));

			
			// Moves the music-fade point to a third of the stage width, divided by scale, right of
			// the end tile.
			this.endTempPos = this.gridHolder.localToGlobal(new Vector2(this.endTrack.x + (stage.stageWidth / 3f) / scale, this.endTrack.y));
			this.startTrackPos = this.contentHolder.globalToLocal(new Vector2(startGlobalPos.x, startGlobalPos.y));
			// startTrackPos is the start tile in contentHolder space. The locomotive is put a
			// quarter tile right of it, which already passes the drive-in limits checked in
			// Update.
			this.train[0].x = startTrackPos.x + this.startTrack.width / 4f;
			this.train[0].y = startTrackPos.y;
			this.train[1].x = this.train[0].x - this.train[0].width;
			this.train[1].y = this.train[0].y;
			this.train[2].x = this.train[1].x - this.train[0].width;
			this.train[2].y = this.train[0].y;
			this.train[3].x = this.train[2].x - this.train[0].width;
			this.train[3].y = this.train[0].y;
			this.train[0].rotation = 0;
			this.train[1].rotation = 0;
			this.train[2].rotation = 0;
			this.train[3].rotation = 0;
			
			enteredTop = false;
			enteredBot = false;
			enteredLeft = false;
			enteredRight = false;
			leaveTop = false;
			leaveBot = false;
			leaveLeft = false;
			leaveRight = false;
			mouseMoving = false;
			solved = false;
			cleared = false;
			lockGrid = false;
			// Clearing startTrain[0] stops Update from moving the train along the old spline.
			for(int i = 0; i < this.train.Length; i++)
			{
				this.startTrain[i] = false;
				this.train[i].rotation = 0;
				this.startTrain[i] = false; 
			}
		}
	}
	
	/// <summary>
	/// Builds the 20 grid tiles column by column, so child index is column * 4 + row and the name
	/// is column digit then row digit: column 2, row 1 is index 9, named "21". checkRoute and
	/// trackClicked rely on this: +1 and -1 step down and up within a column, and +4 and -4 step
	/// right and left. createStartFinish then adds the start and end tiles as children 20 and 21.
	/// </summary>
	private void createGrid()
	{
		for(int i = 0; i < 5; i++)
		{
			for(int j = 0; j < 4; j++)
			{
				MovieClip track = new MovieClip("flas/topDown.swf:trackTile");
				track.stopAll();
				// Cells are one tile apart plus a tenth-of-a-tile margin; with 100-wide tiles,
				// column 2 sits at x 210.
				track.x = i * track.width + (track.width / 10f);
				track.y = j * track.height + (track.height / 10f);
				track.addEventListener(MouseEvent.MOUSE_DOWN, this.trackClicked);
				track.addEventListener(MouseEvent.MOUSE_UP, this.trackReleased);
				track.addEventListener(MouseEvent.MOUSE_ENTER, this.trackEntered);
				track.addEventListener(MouseEvent.MOUSE_LEAVE, this.trackLeft);
				track.setFrame(1);
				track.mouseChildrenEnabled = false;
				track.name = i.ToString() + j.ToString();
				this.gridHolder.addChild(track);
				track.stopAll();
				
				// The first cell fixes firstSplinePos in gridHolder's parent space and records the
				// tile size that spline steps are scaled by.
				if(i == 0 && j == 0)
				{
					firstSplinePos.Set(track.x + this.gridHolder.x, track.y + this.gridHolder.y);
					tileWidth = track.width;
					tileHeight = track.height;
				}
			}
		}
		
		createStartFinish();
		createChallenge();
	}
	
	/// <summary>
	/// Picks start and end rows at random and adds the start and end tiles just outside the grid on
	/// those rows, plus a second pair one column further out. It also matches the side graphics and
	/// the help finger to the chosen rows.
	/// </summary>
	private void createStartFinish()
	{
		// Integer Random.Range excludes its upper bound, so both values are 1, 2 or 3. The row
		// used is the value minus 1, so row 3 is never a start or end row.
		startType = UnityEngine.Random.Range(1, 4);
		endType = UnityEngine.Random.Range(1,4);
		
		startTrack = new MovieClip("flas/topDown.swf:trackTile");
		endTrack = new MovieClip("flas/topDown.swf:trackTile");
		startTrack.mouseChildrenEnabled = false;
		endTrack.mouseChildrenEnabled = false;
		startTrack.gotoAndStop(2);
		startTrack.stopAll();
		MovieClip straightMc = startTrack.getChildByName("straightMc") as MovieClip;
		straightMc.setFrameLabel("stop");
		endTrack.gotoAndStop(2);
		endTrack.stopAll();
		straightMc = endTrack.getChildByName("straightMc") as MovieClip;
		straightMc.setFrameLabel("stop");
		
		startTrack.name = "start";
		endTrack.name = "end";
		
		this.gridHolder.addChild(startTrack);
		this.gridHolder.addChild(endTrack);
		
		// go start x cell to the left since map can shift
		startTrack.x = (-1) * startTrack.width + (startTrack.width / 10f);
		// go end x cell to the right since map can shift
		endTrack.x = 5 * endTrack.width + (endTrack.width / 15f);
		
		// Row 0, 1 or 2, with the same tenth-of-a-tile margin as the grid cells, so the start tile
		// lines up with that grid row.
		if(startType == 1)
		{
			startTrack.y = 0 * startTrack.height + (startTrack.height / 10f);
		}
		else if(startType == 2)
		{
			startTrack.y = 1 * startTrack.height + (startTrack.height / 10f);
		}
		else if(startType == 3)
		{
			startTrack.y = 2 * startTrack.height + (startTrack.height / 10f);
		}
		if(endType == 1)
		{
			endTrack.y = 0 * endTrack.height + (endTrack.height / 10f);
		}
		else if(endType == 2)
		{
			endTrack.y = 1 * endTrack.height + (endTrack.height / 10f);
		}
		else if(endType == 3)
		{
			endTrack.y = 2 * endTrack.height + (endTrack.height / 10f);
		}
		
		// Every cart's oldTarget starts as startTrack, so trainPath's first name comparison has a
		// clip to compare against.
		for(int i = 0; i < this.oldTarget.Length; i++)
		{
			this.oldTarget[i] = startTrack;
		}
		
		// A second straight on each side, at column -2 and column 6 on the same rows. These are
		// children 22 and 23 and, like start and end, are skipped by the resets.
		MovieClip startTrack2 = new MovieClip("flas/topDown.swf:trackTile");
		MovieClip endTrack2 = new MovieClip("flas/topDown.swf:trackTile");
		startTrack2.name = "start2";
		endTrack2.name = "end2";
		startTrack2.gotoAndStop(2);
		endTrack2.gotoAndStop(2);
		startTrack2.stopAll();
		endTrack2.stopAll();
		straightMc = startTrack2.getChildByName("straightMc") as MovieClip;
		straightMc.setFrameLabel("stop");
		
		straightMc = endTrack2.getChildByName("straightMc") as MovieClip;
		straightMc.setFrameLabel("stop");
		
		this.gridHolder.addChild(startTrack2);
		this.gridHolder.addChild(endTrack2);
		startTrack2.x = (-2) * startTrack.width + (startTrack.width / 10f);
		endTrack2.x = 6 * endTrack.width + (endTrack.width / 17f);
		startTrack2.y = this.startTrack.y;
		endTrack2.y = this.endTrack.y;
		
		// Puts the drag finger on the start row, half a tile above the start tile's y.
		this.helpTrack.y = this.startTrack.y - this.startTrack.width / 2f;
		
		this.contentHolder.addChild(this.helpTrack);
		this.contentHolder.addChild(this.helpStopLight);
		
		this.leftGfx = topDownScene.getChildByName("leftGfxMc") as MovieClip;
		this.leftGfx.stop();
		this.leftGfx.gotoAndStop(startType);
		this.rightGfx = topDownScene.getChildByName("rightGfxMc") as MovieClip;
		this.rightGfx.stop();
		this.rightGfx.gotoAndStop(endType);
		
		// findTreeMCs runs after a short wait, so bgElements, assigned at the end of Start, is set
		// by then.
		StartCoroutine(bgClickListener());
		
	}
	
	//Coroutine for click listener of the trees
	private IEnumerator bgClickListener(){
		yield return new WaitForSeconds(0.01f);
		bgElements.findTreeMCs(this.leftGfx);
		bgElements.findTreeMCs(this.rightGfx);
	}
	
	/// <summary>
	/// Picks one of seven layouts and sets the listed cells to a random frame from 5 to 8. Every
	/// index used lies between 4 and 15, so columns 0 and 4, which hold the start and end cells,
	/// stay free.
	/// </summary>
	private void createChallenge()
	{
		int challenge = UnityEngine.Random.Range(1, 8);
		if(challenge == 1)
		{
			MovieClip a = this.gridHolder.getChildAt(4) as MovieClip;
			a.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip b = this.gridHolder.getChildAt(5) as MovieClip;
			b.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip c = this.gridHolder.getChildAt(8) as MovieClip;
			c.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip e = this.gridHolder.getChildAt(9) as MovieClip;
			e.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip f = this.gridHolder.getChildAt(10) as MovieClip;
			f.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip g = this.gridHolder.getChildAt(12) as MovieClip;
			g.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip h = this.gridHolder.getChildAt(13) as MovieClip;
			h.gotoAndStop(UnityEngine.Random.Range(5,9));
		}else if(challenge == 2)
		{
			MovieClip a = this.gridHolder.getChildAt(5) as MovieClip;
			a.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip b = this.gridHolder.getChildAt(9) as MovieClip;
			b.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip c = this.gridHolder.getChildAt(10) as MovieClip;
			c.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip e = this.gridHolder.getChildAt(6) as MovieClip;
			e.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip f = this.gridHolder.getChildAt(13) as MovieClip;
			f.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip g = this.gridHolder.getChildAt(14) as MovieClip;
			g.gotoAndStop(UnityEngine.Random.Range(5,9));
		}else if(challenge == 3)
		{
			MovieClip a = this.gridHolder.getChildAt(15) as MovieClip;
			a.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip b = this.gridHolder.getChildAt(4) as MovieClip;
			b.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip c = this.gridHolder.getChildAt(5) as MovieClip;
			c.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip e = this.gridHolder.getChildAt(6) as MovieClip;
			e.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip f = this.gridHolder.getChildAt(14) as MovieClip;
			f.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip g = this.gridHolder.getChildAt(13) as MovieClip;
			g.gotoAndStop(UnityEngine.Random.Range(5,9));
		}else if(challenge == 4)
		{
			MovieClip a = this.gridHolder.getChildAt(6) as MovieClip;
			a.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip b = this.gridHolder.getChildAt(7) as MovieClip;
			b.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip c = this.gridHolder.getChildAt(9) as MovieClip;
			c.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip e = this.gridHolder.getChildAt(10) as MovieClip;
			e.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip f = this.gridHolder.getChildAt(11) as MovieClip;
			f.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip g = this.gridHolder.getChildAt(14) as MovieClip;
			g.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip h = this.gridHolder.getChildAt(15) as MovieClip;
			h.gotoAndStop(UnityEngine.Random.Range(5,9));
		}else if(challenge == 5)
		{
			MovieClip a = this.gridHolder.getChildAt(4) as MovieClip;
			a.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip b = this.gridHolder.getChildAt(5) as MovieClip;
			b.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip c = this.gridHolder.getChildAt(8) as MovieClip;
			c.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip e = this.gridHolder.getChildAt(12) as MovieClip;
			e.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip f = this.gridHolder.getChildAt(7) as MovieClip;
			f.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip g = this.gridHolder.getChildAt(11) as MovieClip;
			g.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip h = this.gridHolder.getChildAt(14) as MovieClip;
			h.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip i = this.gridHolder.getChildAt(15) as MovieClip;
			i.gotoAndStop(UnityEngine.Random.Range(5,9));
		}else if(challenge == 6)
		{
			MovieClip a = this.gridHolder.getChildAt(4) as MovieClip;
			a.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip b = this.gridHolder.getChildAt(6) as MovieClip;
			b.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip c = this.gridHolder.getChildAt(13) as MovieClip;
			c.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip e = this.gridHolder.getChildAt(15) as MovieClip;
			e.gotoAndStop(UnityEngine.Random.Range(5,9));
		}else if(challenge == 7)
		{
			MovieClip a = this.gridHolder.getChildAt(5) as MovieClip;
			a.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip b = this.gridHolder.getChildAt(6) as MovieClip;
			b.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip c = this.gridHolder.getChildAt(12) as MovieClip;
			c.gotoAndStop(UnityEngine.Random.Range(5,9));
			MovieClip e = this.gridHolder.getChildAt(15) as MovieClip;
			e.gotoAndStop(UnityEngine.Random.Range(5,9));
		}
	}
	
	/// <summary>
	/// Runs on each mouse release while the puzzle is open. It resets checkedRoute, seeds it with
	/// the start cell and walks the grid with checkRoute. If no route was accepted, it starts
	/// changeTracks to commit what the walk reached.
	/// </summary>
	private void endCheck(){
		for(int i = 0; i < this.checkedRoute.Length;i++){
			this.checkedRoute[i] = new MovieClip();
			this.checkedRoute[i].name = "null";
		}
		this.checkPos = 0;
		upVisited = false;
		downVisited = false;
		// The walk enters the start cell from its left edge, so leftVisited stops checkRoute from
		// stepping left out of it.
		leftVisited = true;
		rightVisited = false;
		// The start cell is column 0 at row startType - 1, which is child index startType - 1.
		if(this.startType == 1){
			MovieClip temp = this.gridHolder.getChildAt(0) as MovieClip;
			this.currentIndex = 0;
			this.checkedRoute[this.checkPos] = temp;
			this.checkPos++;
		}else if(this.startType == 2){
			MovieClip temp = this.gridHolder.getChildAt(1) as MovieClip;
			this.currentIndex = 1;
			this.checkedRoute[this.checkPos] = temp;
			this.checkPos++;
		}else if(this.startType == 3){
			MovieClip temp = this.gridHolder.getChildAt(2) as MovieClip;
			this.currentIndex = 2;
			this.checkedRoute[this.checkPos] = temp;
			this.checkPos++;
		}
		checkRoute();
		if(!solved && !cleared){
			StartCoroutine(changeTracks());
		}
	}
	
	/// <summary>
	/// Commits reached tiles one at a time, 0.1 seconds apart. Frames above 9 drop by 9, the tile's
	/// start animation plays and its shape goes into trackLayout. If a route has been accepted, it
	/// then clears every grid tile not on the route, orders trackLayout and builds the spline.
	/// </summary>
	private IEnumerator changeTracks(){
		layoutInfo currentLayoutInfo;
		for(int i = 0; i < checkedRoute.Length; i++){
			// Subtracting 9 maps 11 to 2 (straightMc), 12 to 3 (crossMc) and 13 to 4 (curveMc).
			// Frame 10 becomes 1 and is not added to the layout.
			if(this.checkedRoute[i].getCurrentFrame() > 9){
				this.checkedRoute[i].gotoAndStop(this.checkedRoute[i].getCurrentFrame() - 9);
				if(this.checkedRoute[i].getCurrentFrame() == 2){
					MovieClip straight = this.checkedRoute[i].getChildByName("straightMc") as MovieClip;
					straight.looping = false;
					straight.setFrameLabel("start");
					straight.play();
					currentLayoutInfo.name = this.checkedRoute[i].name;
					// Straights at 90 or 270 count as vertical; every other rotation counts as
					// horizontal.
					if(this.checkedRoute[i].rotation == 270 || this.checkedRoute[i].rotation == 90)
					{
						currentLayoutInfo.trackType = eTrackType.straightVertical;
					}else
					{
						currentLayoutInfo.trackType = eTrackType.straightHorizontal;
					}
					this.addTrackToLayout(this.checkedRoute[i], currentLayoutInfo);
				}else if(this.checkedRoute[i].getCurrentFrame() == 3){
					MovieClip cross = this.checkedRoute[i].getChildByName("crossMc") as MovieClip;
					cross.looping = false;
					cross.setFrameLabel("start");
					cross.play();
					currentLayoutInfo.name = this.checkedRoute[i].name;
					currentLayoutInfo.trackType = eTrackType.straightHorizontal;
					// A cross counts as vertical only at rotation 90.
					if(this.checkedRoute[i].rotation == 90){
						currentLayoutInfo.trackType = eTrackType.straightVertical;
					}
					this.addTrackToLayout(this.checkedRoute[i], currentLayoutInfo);
				}else if(this.checkedRoute[i].getCurrentFrame() == 4){
					MovieClip curve = this.checkedRoute[i].getChildByName("curveMc") as MovieClip;
					curve.looping = false;
					curve.setFrameLabel("start");
					curve.play();
					currentLayoutInfo.name = this.checkedRoute[i].name;
					currentLayoutInfo.trackType = eTrackType.curveFirstQ;
					if(this.checkedRoute[i].rotation == 0)
					{
						currentLayoutInfo.trackType = eTrackType.curveFirstQ;
					}else if(this.checkedRoute[i].rotation == 90)
					{
						currentLayoutInfo.trackType = eTrackType.curveForthQ;
					}else if(this.checkedRoute[i].rotation == 180)
					{
						currentLayoutInfo.trackType = eTrackType.curveThirdQ;
					}else if(this.checkedRoute[i].rotation == 270)
					{
						currentLayoutInfo.trackType = eTrackType.curveSecondQ;
					}
					this.addTrackToLayout(this.checkedRoute[i], currentLayoutInfo);
				}
				showHelpTrack = false;
				helpTrack.visible = false;
				yield return new WaitForSeconds(0.1f);
			}
		}
		bool resetTrack = true;
		// Runs only if a route has been accepted by the time all tiles are committed.
		if(solved || cleared){
			for(int i = 0; i < gridHolder.numChildren; i++){
				MovieClip temp = this.gridHolder.getChildAt(i) as MovieClip;
				resetTrack = true;
				// A tile survives if its name matches a route entry. Frames 5 to 8 are skipped
				// here and in the reset below, and the four start and end tiles are never reset.
				for(int j = 0; j < checkedRoute.Length; j++){
					if(temp.name == checkedRoute[j].name){
						if(temp.getCurrentFrame() < 5 || temp.getCurrentFrame() > 8){
							resetTrack = false;
						}
					}
				}
				
				if(resetTrack){
					if(temp.getCurrentFrame() < 5 || temp.getCurrentFrame() > 8){
						if(temp.name != "start" && temp.name != "end" && temp.name != "start2" && temp.name != "end2"){
							temp.gotoAndStop(1);
							removeTrackFromLayout(temp);
						}
					}
				}
			}
			
			// Each call redoes the same walk from column 0, using the live count that the removals
			// above have just lowered.
			for(int i = 0; i < numTrackElementsInRoute; i++){
				sortTrackLayout();
			}
			//Start validation of the spline
			calculateSpline();
			
			// Lets Update start moving the train along the new spline.
			numTracksReady = true;
		}
	}
	
	/// <summary>
	/// Replaces the entry with the same cell name, so committing a tile again updates its type in
	/// place; otherwise it appends a new entry.
	/// </summary>
	private void addTrackToLayout(MovieClip _track, layoutInfo _layoutInfo)
	{
		for(int i = 0; i < this.trackLayout.Length; i++)
		{
			if(trackLayout[i].name == _track.name)
			{
				trackLayout[i] = _layoutInfo;
				return;
			}
		}
		
		// The post-increment writes the slot at the old count, then grows the count.
		trackLayout[this.numTrackElementsInRoute++] = _layoutInfo;
	}
	
	/// <summary>
	/// Finds the first entry with the tile's name, shifts later entries down one slot and lowers
	/// the count. A name not in the layout changes nothing. After the shift, the last slot keeps
	/// its old value.
	/// </summary>
	private void removeTrackFromLayout(MovieClip _track)
	{
		bool found = false;
		int endPos = 0;
		for(endPos = 0; endPos < this.trackLayout.Length; endPos++)
		{
			if(trackLayout[endPos].name == _track.name)
			{
				found = true;
				break;
			}
		}
		
		if(!found)
		{
			return;
		}
		
		for(int i = endPos; i < this.trackLayout.Length - 1; i++)
		{
			trackLayout[i] = trackLayout[i + 1];
		}
		
		this.numTrackElementsInRoute--;
	}
	
	/// <summary>
	/// Names become "xx", which no grid cell uses, and the count drops to 0; the trackType values
	/// are left as they were.
	/// </summary>
	private void clearTrackLayout()
	{
		for(int i = 0; i < this.trackLayout.Length; i++)
		{
			this.trackLayout[i].name = "xx";
		}
		
		numTrackElementsInRoute = 0;
	}
	
	/// <summary>
	/// Reorders the live entries of trackLayout into travel order by walking cell names from column
	/// 0; each entry's type and the current direction give the next cell. For example, from "01" a
	/// straightHorizontal leads to "11"; a curveFirstQ there turns goingDown and leads to "12"; a
	/// curveThirdQ there turns goingRight and leads to "22".
	/// </summary>
	private void sortTrackLayout()
	{
		TopDown.layoutInfo[] trackLayoutNew = new TopDown.layoutInfo[20];
		int newPos = 0;
		
		// Update grid cell positions
		int x = 0;
		int y = 0;
		//x and y need to point to the first tracklayout entry so that there will be no conflict with previous grid cell positions of the ongoing track
		string pos = "xx";
		for(int i = 0; i < 4; i++)
		{
			pos = "0" + i.ToString();
			//if pos is found first entry in trackLayout is found with this
			TopDown.layoutInfo trackLayoutElement = getTrackLayoutElement(pos);
			
			// The first column-0 entry that opens to the left picks the starting row. If none
			// does, pos stays "03" and y stays 0.
			if(trackLayoutElement.trackType == eTrackType.straightHorizontal ||
				trackLayoutElement.trackType == eTrackType.curveFirstQ ||
				trackLayoutElement.trackType == eTrackType.curveForthQ)
			{
				y = i;
				break;
			}
		}
		
		eDirection direction = eDirection.goingRight;
		TopDown.layoutInfo trackParts;
		trackParts.name = "xx";
		trackParts.trackType = eTrackType.curveFirstQ;
		
		// Takes exactly numTrackElementsInRoute steps. A name not in the layout gives an entry
		// named "undefined", which no case moves past, so x and y stay put for that step.
		for(int i = 0; i < numTrackElementsInRoute; i++)
		{
			//gets track element (including position of the elements so that the next two lines wil fill these empty lines with information)
			trackParts = getTrackLayoutElement(pos);
			trackLayoutNew[newPos++] = trackParts;
			
			switch(trackParts.trackType)
			{
				case eTrackType.curveFirstQ:
					if(direction == eDirection.goingRight)
					{
						direction = eDirection.goingDown;
						y = y + 1; //next y then can make use of the x and y positions set of direction
					}else
					{
						direction = eDirection.goingLeft;
						x = x - 1;
					}
					break;
				case eTrackType.curveSecondQ:
					if(direction == eDirection.goingLeft)
					{
						direction = eDirection.goingDown;
						y = y + 1;
					}else
					{
						direction = eDirection.goingRight;
						x = x + 1;
					}
					break;
				case eTrackType.curveThirdQ:
					if(direction == eDirection.goingLeft){
						direction = eDirection.goingUp;
						y = y - 1;
					}else{
						direction = eDirection.goingRight;
						x = x + 1;
					}
					break;
				case eTrackType.curveForthQ:
					if(direction == eDirection.goingRight){
						direction = eDirection.goingUp;
						y = y - 1;
					}else{
						direction = eDirection.goingLeft;
						x = x - 1;
					}
					break;
				case eTrackType.straightHorizontal:
					if(direction == eDirection.goingRight){
						x = x + 1;
					}else{
						x = x - 1;
					}
					break;
				case eTrackType.straightVertical:
					if(direction == eDirection.goingDown)
					{
						y = y + 1;
					}
					else
					{
						y = y - 1;
					}
					break;
			}
			
			// The two digits are joined in the same column-then-row order createGrid uses for tile
			// names.
			pos = x.ToString() + y.ToString();
		}
		
		// Only newPos entries are copied back; later slots keep their old values.
		for(int i = 0; i < newPos; i++)
		{
			this.trackLayout[i] = trackLayoutNew[i];
		}
	}
	
	/// <summary>
	/// Searches only the live entries and returns a copy of the match, or a default marked
	/// "undefined".
	/// </summary>
	private TopDown.layoutInfo getTrackLayoutElement(string _name){
		TopDown.layoutInfo trackLayoutInfo;
		trackLayoutInfo = new TopDown.layoutInfo();
		
		for(int i = 0; i < numTrackElementsInRoute; i++)
		{
			if(trackLayout[i].name == _name)
			{
				return trackLayout[i];
			}
		}
		
		trackLayoutInfo.name = "undefined";
		trackLayoutInfo.trackType = eTrackType.undefined;
		return trackLayoutInfo;
	}
	
	/// <summary>
	/// Recursive walk from currentIndex. It first tests whether the current cell is the end cell
	/// and the route is closed. It then tries the cells below, above, right and left in that order,
	/// recursing into the first whose shape joins the current cell. currentIndex and the visited
	/// flags are not restored when a recursive call returns, so the caller's later neighbour tests
	/// run from wherever the walk stopped.
	/// </summary>
	private void checkRoute(){
		
		CurrentPos = this.gridHolder.getChildAt(currentIndex) as MovieClip;
		
		// The end cell is column 4 at row endType - 1, child index 15 + endType. It must open to
		// the right: a straight at 0 or 180, or a curve at 180 or 270.
		if(this.endType == 1 && this.currentIndex == 16 && !solved)
		{
			if((CurrentPos.getCurrentFrame() == 2 || CurrentPos.getCurrentFrame() == 11) && (CurrentPos.rotation == 0 || CurrentPos.rotation == 180)||
				(CurrentPos.getCurrentFrame() == 4 || CurrentPos.getCurrentFrame() == 13) && (CurrentPos.rotation == 270 || CurrentPos.rotation == 180))
			{
				// The start cell must then appear in the first 20 route slots and open to the
				// left: a straight at 0 or 180, or a curve at 0 or 90. Only the branch matching
				// startType can pass.
				for(int i = 0; i < 20; i++)
				{
					if(checkedRoute[i].name == "00" && startType == 1 && !lockGrid)
					{
						
						if((checkedRoute[i].getCurrentFrame() == 2 || checkedRoute [i].getCurrentFrame() == 11) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 180)||
							(checkedRoute[i].getCurrentFrame() == 4 || checkedRoute [i].getCurrentFrame() == 13)&& (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 90))
						{
							// On success this locks the grid, hides the clear button and plays
							// StoplightPress. It starts the first numTrains carts at route step 0,
							// writes the end cell into the next route slot and starts changeTracks
							// to commit the route.
							this.solved = true;
							this.clearBtn.visible = false;
							audio.loop = false;
							audio.clip = this.StoplightPress;
							audio.Play();
							this.cleared = true;
							this.solved = false;
							this.lockGrid = true;	
							for(int startcart = 0; startcart < numTrains; startcart++)
							{
								this.trainPath(startcart, -1);
							}
							this.lockGrid = true;
							this.checkedRoute[this.checkPos] = CurrentPos;

							StartCoroutine(changeTracks());
						}
					}else if(this.checkedRoute[i].name == "01" && startType == 2 && !lockGrid)
					{
						if((checkedRoute[i].getCurrentFrame() == 2 || checkedRoute [i].getCurrentFrame() == 11) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 180)||
							(checkedRoute[i].getCurrentFrame() == 4 || checkedRoute [i].getCurrentFrame() == 13) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 90))
						{
							this.solved = true;
							this.clearBtn.visible = false;
							audio.loop = false;
							audio.clip = this.StoplightPress;
							audio.Play();
							this.cleared = true;
							this.solved = false;
							this.lockGrid = true;	
							for(int startcart = 0; startcart < numTrains; startcart++)
							{
								this.trainPath(startcart, -1);
							}
							this.lockGrid = true;
							this.checkedRoute[this.checkPos] = CurrentPos;
							
							StartCoroutine(changeTracks());
						}
					}else if(this.checkedRoute[i].name == "02" && startType == 3 && !lockGrid)
					{
						if((checkedRoute[i].getCurrentFrame() == 2 || checkedRoute [i].getCurrentFrame() == 11) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 180)||
							(checkedRoute[i].getCurrentFrame() == 4 || checkedRoute [i].getCurrentFrame() == 13) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 90))
						{
							this.solved = true;
							this.clearBtn.visible = false;
							audio.loop = false;
							audio.clip = this.StoplightPress;
							audio.Play();
							this.cleared = true;
							this.solved = false;
							this.lockGrid = true;	
							for(int startcart = 0; startcart < numTrains; startcart++)
							{
								this.trainPath(startcart, -1);
							}
							this.lockGrid = true;
							this.checkedRoute[this.checkPos] = CurrentPos;
							
							StartCoroutine(changeTracks());
						}
					}
				}
			}
		}else if(this.endType == 2 && this.currentIndex == 17 && !solved)
		{
			if((CurrentPos.getCurrentFrame() == 2 || CurrentPos.getCurrentFrame() == 11) && (CurrentPos.rotation == 0 || CurrentPos.rotation == 180)||
				(CurrentPos.getCurrentFrame() == 4 || CurrentPos.getCurrentFrame() == 13) && (CurrentPos.rotation == 270 || CurrentPos.rotation == 180))
			{
				for(int i = 0; i < 20; i++)
				{
					if(this.checkedRoute[i].name == "00" && startType == 1 && !lockGrid)
					{
						if((checkedRoute[i].getCurrentFrame() == 2 || checkedRoute [i].getCurrentFrame() == 11) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 180)||
							(checkedRoute[i].getCurrentFrame() == 4 || checkedRoute [i].getCurrentFrame() == 13) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 90))
						{
							this.solved = true;
							this.clearBtn.visible = false;
							audio.loop = false;
							audio.clip = this.StoplightPress;
							audio.Play();
							this.cleared = true;
							this.solved = false;
							this.lockGrid = true;	
							for(int startcart = 0; startcart < numTrains; startcart++)
							{
								this.trainPath(startcart, -1);
							}
							this.lockGrid = true;
							this.checkedRoute[this.checkPos] = CurrentPos;
							StartCoroutine(changeTracks());
						}
					}else if(this.checkedRoute[i].name == "01" && startType == 2 && !lockGrid)
					{
						if((checkedRoute[i].getCurrentFrame() == 2 || checkedRoute [i].getCurrentFrame() == 11) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 180)||
							(checkedRoute[i].getCurrentFrame() == 4 || checkedRoute [i].getCurrentFrame() == 13) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 90))
						{
							this.solved = true;
							this.clearBtn.visible = false;
							audio.loop = false;
							audio.clip = this.StoplightPress;
							audio.Play();
							this.cleared = true;
							this.solved = false;
							this.lockGrid = true;	
							for(int startcart = 0; startcart < numTrains; startcart++)
							{
								this.trainPath(startcart, -1);
							}
							this.lockGrid = true;
							this.checkedRoute[this.checkPos] = CurrentPos;
							
							StartCoroutine(changeTracks());
						}
					}else if(this.checkedRoute[i].name == "02" && startType == 3 && !lockGrid)
					{
						if((checkedRoute[i].getCurrentFrame() == 2 || checkedRoute [i].getCurrentFrame() == 11) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 180)||
							(checkedRoute[i].getCurrentFrame() == 4 || checkedRoute [i].getCurrentFrame() == 13) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 90))
						{
							this.solved = true;
							this.clearBtn.visible = false;
							audio.loop = false;
							audio.clip = this.StoplightPress;
							audio.Play();
							this.cleared = true;
							this.solved = false;
							this.lockGrid = true;	
							for(int startcart = 0; startcart < numTrains; startcart++)
							{
								this.trainPath(startcart, -1);
							}
							this.lockGrid = true;
							this.checkedRoute[this.checkPos] = CurrentPos;
							StartCoroutine(changeTracks());
						}
					}
				}
			}
		}else if(this.endType == 3 && this.currentIndex == 18 && !solved)
		{
			if((CurrentPos.getCurrentFrame() == 2 || CurrentPos.getCurrentFrame() == 11) && (CurrentPos.rotation == 0 || CurrentPos.rotation == 180)||
				(CurrentPos.getCurrentFrame() == 4 || CurrentPos.getCurrentFrame() == 13) && (CurrentPos.rotation == 270 || CurrentPos.rotation == 180))
			{
				for(int i = 0; i < 20; i++)
				{
					if(this.checkedRoute[i].name == "00" && startType == 1 && !lockGrid)
					{
						if((checkedRoute[i].getCurrentFrame() == 2 || checkedRoute [i].getCurrentFrame() == 11) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 180)||
							(checkedRoute[i].getCurrentFrame() == 4 || checkedRoute [i].getCurrentFrame() == 13) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 90))
						{
							this.solved = true;
							this.clearBtn.visible = false;
							audio.loop = false;
							audio.clip = this.StoplightPress;
							audio.Play();
							this.cleared = true;
							this.solved = false;
							this.lockGrid = true;	
							for(int startcart = 0; startcart < numTrains; startcart++)
							{
								this.trainPath(startcart, -1);
							}
							this.lockGrid = true;
							this.checkedRoute[this.checkPos] = CurrentPos;
							StartCoroutine(changeTracks());
						}
					}else if(this.checkedRoute[i].name == "01" && startType == 2 && !lockGrid)
					{
						if((checkedRoute[i].getCurrentFrame() == 2 || checkedRoute [i].getCurrentFrame() == 11) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 180)||
							(checkedRoute[i].getCurrentFrame() == 4 || checkedRoute [i].getCurrentFrame() == 13) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 90))
						{
							this.solved = true;
							this.clearBtn.visible = false;
							audio.loop = false;
							audio.clip = this.StoplightPress;
							audio.Play();
							this.cleared = true;
							this.solved = false;
							this.lockGrid = true;	
							for(int startcart = 0; startcart < numTrains; startcart++)
							{
								this.trainPath(startcart, -1);
							}
							this.lockGrid = true;
							this.checkedRoute[this.checkPos] = CurrentPos;
							StartCoroutine(changeTracks());
						}
					}else if(this.checkedRoute[i].name == "02" && startType == 3 && !lockGrid)
					{
						if((checkedRoute[i].getCurrentFrame() == 2 || checkedRoute [i].getCurrentFrame() == 11) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 180)||
							(checkedRoute[i].getCurrentFrame() == 4 || checkedRoute [i].getCurrentFrame() == 13) && (checkedRoute[i].rotation == 0 || checkedRoute[i].rotation == 90))
						{
							this.solved = true;
							this.clearBtn.visible = false;
							this.cleared = true;
							audio.loop = false;
							audio.clip = this.StoplightPress;
							audio.Play();
							this.solved = false;
							this.lockGrid = true;	
							for(int startcart = 0; startcart < numTrains; startcart++)
							{
								this.trainPath(startcart, -1);
							}
							this.lockGrid = true;
							this.checkedRoute[this.checkPos] = CurrentPos;
							StartCoroutine(changeTracks());
						}
					}
				}
			}
		}
		
		// Cell below; the (index + 1) % 4 test keeps the walk from wrapping off the bottom row
		// into the next column.
		if(this.currentIndex + 1 < this.gridHolder.numChildren - 2 && (this.currentIndex + 1) % 4 != 0){
			MovieClip nextpos1 = this.gridHolder.getChildAt(currentIndex + 1) as MovieClip;
			for(int i = 0; i < 20; i++){
				// A cell already in checkedRoute blocks the move unless it is a cross (frame 3 or
				// 12), which may be passed twice.
				if(this.checkedRoute[i].name == nextpos1.name && nextpos1.getCurrentFrame() != 3 && nextpos1.getCurrentFrame() != 12)
				{
					this.alreadyExists = true;
				}
			}
			// Empty cells (frame 1) and frames 5 to 8 are never entered, and downVisited stops the
			// walk from leaving through the edge it came in by.
			if(!alreadyExists && nextpos1.getCurrentFrame() != 1 && !downVisited)
			{
				if(nextpos1.getCurrentFrame() < 5 || nextpos1.getCurrentFrame() > 8){
					// The current cell must open downward: a curve at 0 or 270, a vertical
					// straight, or a cross entered from above.
					if((CurrentPos.getCurrentFrame() == 4 || CurrentPos.getCurrentFrame() == 13) && (CurrentPos.rotation == 0 || CurrentPos.rotation == 270)||
						((CurrentPos.getCurrentFrame() == 2 || CurrentPos.getCurrentFrame() == 11) && (CurrentPos.rotation == 90 || CurrentPos.rotation == 270)||
						(CurrentPos.getCurrentFrame() == 3 || CurrentPos.getCurrentFrame() == 12) && upVisited))
					{
						// The next cell must open upward: a curve at 90 or 180, a vertical
						// straight, or a cross.
						if((nextpos1.getCurrentFrame() == 4 || nextpos1.getCurrentFrame() == 13) && (nextpos1.rotation == 90 || nextpos1.rotation == 180)||
						((nextpos1.getCurrentFrame() == 2 || nextpos1.getCurrentFrame() == 11) && (nextpos1.rotation == 90 || nextpos1.rotation == 270)||
						(nextpos1.getCurrentFrame() == 3 || nextpos1.getCurrentFrame() == 12)))
						{
							// Records the current cell, then moves; upVisited tells the next call
							// that the cell was entered from above.
							this.checkedRoute[this.checkPos] = CurrentPos;
							this.checkPos++;
							this.currentIndex = this.currentIndex + 1;
							upVisited = true;
							downVisited = false;
							leftVisited = false;
							rightVisited = false;
							checkRoute();
						}
					}
				}
			}
			this.alreadyExists = false;
		}else if(this.currentIndex + 1 > this.gridHolder.numChildren - 1 && (this.currentIndex + 1) % 4 == 0)
		{
			downVisited = false;
		}
		
		// Cell above, the mirror of the test below: the current cell must open upward and the next
		// cell downward. Moving up sets downVisited.
		if(this.currentIndex - 1 >= 0 && (this.currentIndex - 1) % 4 != 3){
			MovieClip nextpos2 = this.gridHolder.getChildAt(currentIndex - 1) as MovieClip;
			for(int i = 0; i < 20; i++){
				if(this.checkedRoute[i].name == nextpos2.name && nextpos2.getCurrentFrame() != 3 && nextpos2.getCurrentFrame() != 12)
				{
					this.alreadyExists = true;
				}
			}
			if(!alreadyExists && nextpos2.getCurrentFrame() != 1 && !upVisited)
			{
				if(nextpos2.getCurrentFrame() < 5 || nextpos2.getCurrentFrame() > 8){
					if((CurrentPos.getCurrentFrame() == 4 || CurrentPos.getCurrentFrame() == 13) && (CurrentPos.rotation == 180 || CurrentPos.rotation == 90)||
						((CurrentPos.getCurrentFrame() == 2 || CurrentPos.getCurrentFrame() == 11) && (CurrentPos.rotation == 90 || CurrentPos.rotation == 270)||
						(CurrentPos.getCurrentFrame() == 3 || CurrentPos.getCurrentFrame() == 12) && downVisited))
					{
						if((nextpos2.getCurrentFrame() == 4 || nextpos2.getCurrentFrame() == 13) && (nextpos2.rotation == 0 || nextpos2.rotation == 270)||
						((nextpos2.getCurrentFrame() == 2 || nextpos2.getCurrentFrame() == 11) && (nextpos2.rotation == 90 || nextpos2.rotation == 270)||
						(nextpos2.getCurrentFrame() == 3 || nextpos2.getCurrentFrame() == 12)))
						{
							this.checkedRoute[this.checkPos] = CurrentPos;
							this.checkPos++;
							this.currentIndex = this.currentIndex - 1;
							upVisited = false;
							downVisited = true;
							leftVisited = false;
							rightVisited = false;
							checkRoute();
						}
					}
				}
			}
			this.alreadyExists = false;
		}else if(this.currentIndex - 1 < 0 && (this.currentIndex - 1) % 4 == 3)
		{
			upVisited = false;
		}
		
		
		// Cell to the right, four indices on. The current cell must open right: a curve at 180 or
		// 270, a horizontal straight, or a cross entered from the left. The next cell must open
		// left: a curve at 0 or 90, a horizontal straight, or a cross. Moving sets leftVisited.
		if(this.currentIndex + 4 < this.gridHolder.numChildren - 2){
			MovieClip nextpos3 = this.gridHolder.getChildAt(currentIndex + 4) as MovieClip;
			for(int i = 0; i < 20; i++){
				if(this.checkedRoute[i].name == nextpos3.name && nextpos3.getCurrentFrame() != 3 && nextpos3.getCurrentFrame() != 12)
				{
					this.alreadyExists = true;
				}
			}
			if(!alreadyExists && nextpos3.getCurrentFrame() != 1 && !rightVisited)
			{
				if(nextpos3.getCurrentFrame() < 5 || nextpos3.getCurrentFrame() > 8){
					if((CurrentPos.getCurrentFrame() == 4 || CurrentPos.getCurrentFrame() == 13) && (CurrentPos.rotation == 180 || CurrentPos.rotation == 270)||
						((CurrentPos.getCurrentFrame() == 2 || CurrentPos.getCurrentFrame() == 11) && (CurrentPos.rotation == 0 || CurrentPos.rotation == 180)||
						(CurrentPos.getCurrentFrame() == 3 || CurrentPos.getCurrentFrame() == 12) && leftVisited))
					{
						if((nextpos3.getCurrentFrame() == 4 || nextpos3.getCurrentFrame() == 13) && (nextpos3.rotation == 0 || nextpos3.rotation == 90)||
						((nextpos3.getCurrentFrame() == 2 || nextpos3.getCurrentFrame() == 11) && (nextpos3.rotation == 0 || nextpos3.rotation == 180)||
						(nextpos3.getCurrentFrame() == 3 || nextpos3.getCurrentFrame() == 12)))
						{
							this.checkedRoute[this.checkPos] = CurrentPos;
							this.checkPos++;
							this.currentIndex = this.currentIndex + 4;
							upVisited = false;
							downVisited = false;
							leftVisited = true;
							rightVisited = false;
							checkRoute();
						}
					}
				}
			}
			this.alreadyExists = false;
		}
				
		
		// Cell to the left, four indices back, with the opposite edge rules; moving sets
		// rightVisited.
		if(this.currentIndex - 4 >= 0){
			MovieClip nextpos4 = this.gridHolder.getChildAt(currentIndex - 4) as MovieClip;
			for(int i = 0; i < 20; i++){
				if(this.checkedRoute[i].name == nextpos4.name && nextpos4.getCurrentFrame() != 3 && nextpos4.getCurrentFrame() != 12)
				{
					this.alreadyExists = true;
				}
			}
			if(!alreadyExists && nextpos4.getCurrentFrame() != 1 && !leftVisited)
			{
				if(nextpos4.getCurrentFrame() < 5 || nextpos4.getCurrentFrame() > 8){
					if((CurrentPos.getCurrentFrame() == 4 || CurrentPos.getCurrentFrame() == 13) && (CurrentPos.rotation == 0 || CurrentPos.rotation == 90)||
						((CurrentPos.getCurrentFrame() == 2 || CurrentPos.getCurrentFrame() == 11) && (CurrentPos.rotation == 0 || CurrentPos.rotation == 180)||
						(CurrentPos.getCurrentFrame() == 3 || CurrentPos.getCurrentFrame() == 12) && rightVisited))
					{
						if((nextpos4.getCurrentFrame() == 4 || nextpos4.getCurrentFrame() == 13) && (nextpos4.rotation == 180 || nextpos4.rotation == 270)||
						((nextpos4.getCurrentFrame() == 2 || nextpos4.getCurrentFrame() == 11) && (nextpos4.rotation == 0 || nextpos4.rotation == 180)||
						(nextpos4.getCurrentFrame() == 3 || nextpos4.getCurrentFrame() == 12)))
						{
							this.checkedRoute[this.checkPos] = CurrentPos;
							this.checkPos++;
							this.currentIndex = this.currentIndex - 4;
							upVisited = false;
							downVisited = false;
							leftVisited = false;
							rightVisited = true;
							checkRoute();
						}
					}
				}
			}
			this.alreadyExists = false;
		}else if(this.currentIndex - 4 < 0)
		{
			leftVisited = false;
		}else if(this.currentIndex + 4 >= this.gridHolder.numChildren - 1)
		{
			leftVisited = false;
		}
		
		// After the neighbour tests, CurrentPos is appended while checkPos is below
		// gridHolder.numChildren - 2.
		if(checkPos < this.gridHolder.numChildren - 2)
		{
			this.checkedRoute[this.checkPos] = CurrentPos;
			this.checkPos++;
		}
	}
	
	/// <summary>
	/// Mouse-down on a tile while the grid is unlocked. It first looks for a neighbour holding
	/// track that opens toward this tile. If it finds one, it records the edge facing that
	/// neighbour as the entry edge and marks an empty tile as frame 10. Otherwise the pressed point
	/// picks the entry edge. calcTrack uses that edge when the pointer leaves the tile.
	/// </summary>
	private void trackClicked(CEvent e){
		if(!this.lockGrid)
		{
			audio.PlayOneShot(this.alterTrain);
			MovieClip clickedTile = e.currentTarget as MovieClip;
			this.oldrotation = clickedTile.rotation;
				
			bool goalCheck = false;
			bool rotationCheck = false;
			for(int i = 0; i < this.gridHolder.numChildren; i++)
			{
				if(this.gridHolder.getChildAt(i).name == clickedTile.name){
				
					// The start cell (index startType - 1) is treated as entered from the left.
					if(i == 0 && startType == 1 || i == 1 && startType == 2 || i == 2 && startType == 3){
						clickedTile.rotation = 0;
						rotationCheck = false;
						this.enteredLeft = true;
						rotationCheck = true;
						if(clickedTile.getCurrentFrame() == 1){
							clickedTile.gotoAndStop(10);
						}
						// continue skips the neighbour tests for the start cell.
						continue;
					}
						
					// The neighbour at i+1 is the cell below, unless i is on the bottom row, and the
					// tile is turned to face it (270, entered from the bottom).
					if(i + 1 <= this.gridHolder.numChildren - 2 && (i + 1) % 4 != 0)
					{
						MovieClip nextpos1 = this.gridHolder.getChildAt(i + 1) as MovieClip;
						for(int j = 0; j < this.checkedRoute.Length; j++)
						{
							if(this.checkedRoute[j].name == nextpos1.name)
							{
								goalCheck = true;
							}
						}
						if(nextpos1.getCurrentFrame() != 0)
						{
							if(nextpos1.getCurrentFrame() < 5 || nextpos1.getCurrentFrame() > 8)
							{
								if(nextpos1.getCurrentFrame() == 4 || nextpos1.getCurrentFrame() == 13)
								{
									if(nextpos1.rotation == 90)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 270;
										enteredTop = false;
										enteredBot = true;
										enteredLeft = false;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}else if(nextpos1.rotation == 180)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 270;
										enteredTop = false;
										enteredBot = true;
										enteredLeft = false;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}
								}else if(nextpos1.getCurrentFrame() == 2 || nextpos1.getCurrentFrame() == 11)
								{
									if(nextpos1.rotation == 90)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 270;
										enteredTop = false;
										enteredBot = true;
										enteredLeft = false;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}else if(nextpos1.rotation == 270)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 0;
										clickedTile.rotation = 270;
										enteredTop = false;
										enteredBot = true;
										enteredLeft = false;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}
								}else if(nextpos1.getCurrentFrame() == 3 || nextpos1.getCurrentFrame() == 12)
								{
									clickedTile.rotation = 0;
									clickedTile.rotation = 270;
									enteredTop = false;
									enteredBot = true;
									enteredLeft = false;
									enteredRight = false;
									rotationCheck = true;
									if(clickedTile.getCurrentFrame() == 1){
										clickedTile.gotoAndStop(10);
									}
								}
							}
						}
					}
					// Cell above, tested only if the cell below was not in checkedRoute. A
					// neighbour open downward makes this tile entered from the top.
					if(i - 1 >= 0 && (i - 1) % 4 != 3 && !goalCheck)
					{
						MovieClip nextpos2 = this.gridHolder.getChildAt(i - 1) as MovieClip;
						for(int j = 0; j < this.checkedRoute.Length; j++)
						{
							if(this.checkedRoute[j].name == nextpos2.name)
							{
								goalCheck = true;
							}
						}
						if(nextpos2.getCurrentFrame() != 0)
						{
							if(nextpos2.getCurrentFrame() < 5 || nextpos2.getCurrentFrame() > 8)
							{							
								if(nextpos2.getCurrentFrame() == 4 || nextpos2.getCurrentFrame() == 13)
								{
									if(nextpos2.rotation == 0)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 90;
										enteredTop = true;
										enteredBot = false;
										enteredLeft = false;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}else if(nextpos2.rotation == 270)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 90;
										enteredTop = true;
										enteredBot = false;
										enteredLeft = false;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}
								}else if(nextpos2.getCurrentFrame() == 2 || nextpos2.getCurrentFrame() == 11)
								{
									if(nextpos2.rotation == 90)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 90;
										enteredTop = true;
										enteredBot = false;
										enteredLeft = false;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}else if(nextpos2.rotation == 270)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 90;
										enteredTop = true;
										enteredBot = false;
										enteredLeft = false;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}
								}else if(nextpos2.getCurrentFrame() == 3 || nextpos2.getCurrentFrame() == 12)
								{
									clickedTile.rotation = 0;
									clickedTile.rotation = 90;
									enteredTop = true;
									enteredBot = false;
									enteredLeft = false;
									enteredRight = false;
									rotationCheck = true;
									if(clickedTile.getCurrentFrame() == 1){
										clickedTile.gotoAndStop(10);
									}
								}
							}
						}
					}
					
					// Cell to the left: a neighbour open to the right makes this tile entered from
					// the left.
					if(i - 4 >= 0 && !goalCheck)
					{
						MovieClip nextpos3 = this.gridHolder.getChildAt(i - 4) as MovieClip;
						if(nextpos3.getCurrentFrame() != 0)
						{
							if(nextpos3.getCurrentFrame() < 5 || nextpos3.getCurrentFrame() > 8)
							{
								for(int j = 0; j < this.checkedRoute.Length; j++)
								{
									if(this.checkedRoute[j].name == nextpos3.name)
									{
										goalCheck = true;
									}
								}
								if(nextpos3.getCurrentFrame() == 4 || nextpos3.getCurrentFrame() == 13)
								{
									if(nextpos3.rotation == 180)
									{
										clickedTile.rotation = 0;
										enteredTop = false;
										enteredBot = false;
										enteredLeft = true;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}else if(nextpos3.rotation == 270)
									{
										clickedTile.rotation = 0;
										enteredTop = false;
										enteredBot = false;
										enteredLeft = true;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}
								}else if(nextpos3.getCurrentFrame() == 2 || nextpos3.getCurrentFrame() == 11)
								{
									if(nextpos3.rotation == 0)
									{
										clickedTile.rotation = 0;
										enteredTop = false;
										enteredBot = false;
										enteredLeft = true;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
												clickedTile.gotoAndStop(10);
										}
									}else if(nextpos3.rotation == 180)
									{
										clickedTile.rotation = 0;
										enteredTop = false;
										enteredBot = false;
										enteredLeft = true;
										enteredRight = false;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}
								}else if(nextpos3.getCurrentFrame() == 3 || nextpos3.getCurrentFrame() == 12)
								{
									clickedTile.rotation = 0;
									enteredTop = false;
									enteredBot = false;
									enteredLeft = true;
									enteredRight = false;
									rotationCheck = true;
									if(clickedTile.getCurrentFrame() == 1){
										clickedTile.gotoAndStop(10);
									}
								}
							}
						}
					}
					// Cell to the right: a neighbour open to the left makes this tile entered from
					// the right.
					if(i + 4 < this.gridHolder.numChildren - 1 && !goalCheck)
					{
						MovieClip nextpos4 = this.gridHolder.getChildAt(i + 4) as MovieClip;
						for(int j = 0; j < this.checkedRoute.Length; j++)
						{
							if(this.checkedRoute[j].name == nextpos4.name)
							{
								goalCheck = true;
							}
						}
						if(nextpos4.getCurrentFrame() != 0)
						{
							if(nextpos4.getCurrentFrame() < 5 || nextpos4.getCurrentFrame() > 8)
							{
								if(nextpos4.getCurrentFrame() == 4 || nextpos4.getCurrentFrame() == 13)
								{
									if(nextpos4.rotation == 0)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 180;
										enteredTop = false;
										enteredBot = false;
										enteredLeft = false;
										enteredRight = true;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}else if(nextpos4.rotation == 90)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 180;
										enteredTop = false;
										enteredBot = false;
										enteredLeft = false;
										enteredRight = true;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}
								}else if(nextpos4.getCurrentFrame() == 2 || nextpos4.getCurrentFrame() == 11)
								{
									if(nextpos4.rotation == 0)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 180;
										enteredTop = false;
										enteredBot = false;
										enteredLeft = false;
										enteredRight = true;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}else if(nextpos4.rotation == 180)
									{
										clickedTile.rotation = 0;
										clickedTile.rotation = 180;
										enteredTop = false;
										enteredBot = false;
										enteredLeft = false;
										enteredRight = true;
										rotationCheck = true;
										if(clickedTile.getCurrentFrame() == 1){
											clickedTile.gotoAndStop(10);
										}
									}
								}else if(nextpos4.getCurrentFrame() == 3 || nextpos4.getCurrentFrame() == 12)
								{
									clickedTile.rotation = 0;
									clickedTile.rotation = 180;
									enteredTop = false;
									enteredBot = false;
									enteredLeft = false;
									enteredRight = true;
									rotationCheck = true;
									if(clickedTile.getCurrentFrame() == 1){
										clickedTile.gotoAndStop(10);
									}
								}
							}
						}
					}
				}
			}
			
			// Rotations set during the neighbour scan are undone here. The scan leaves behind the
			// entry flag, rotationCheck and, for an empty tile, frame 10.
			clickedTile.rotation = oldrotation;
			// With no matching neighbour, the pressed point decides the entry edge. Positive
			// mouseX counts as the right side, positive mouseY as the bottom, and the larger
			// magnitude picks the edge. For example, mouseX 10 and mouseY -30 give the top edge
			// and rotation 90. The rotations used are 0 for left, 90 for top, 180 for right and
			// 270 for bottom.
			if(!rotationCheck)
			{
				currentTarget = clickedTile;
				oldrotation = currentTarget.rotation;
				currentTarget.rotation = 0;
				mouseMoving = true;
				if(clickedTile.mouseX > 0 )
				{
					if(clickedTile.mouseY > 0)
					{
						if(Mathf.Abs(clickedTile.mouseX) > Mathf.Abs(clickedTile.mouseY))
						{
							enteredRight = true;
							if(currentTarget.getCurrentFrame() < 5 || currentTarget.getCurrentFrame() > 8){
								if(currentTarget.getCurrentFrame() == 1)
								{
									currentTarget.gotoAndStop(10);
								}
								currentTarget.rotation = 180;
							}
						}else if(Mathf.Abs(clickedTile.mouseX) <= Mathf.Abs(clickedTile.mouseY))
						{
							enteredBot = true;
							if(currentTarget.getCurrentFrame() < 5 || currentTarget.getCurrentFrame() > 8){
								if(currentTarget.getCurrentFrame() == 1)
								{
									currentTarget.gotoAndStop(10);
								}
								currentTarget.rotation = 270;
							}
						}
					}else if(clickedTile.mouseY <= 0)
					{
						if(Mathf.Abs(clickedTile.mouseX) > Mathf.Abs(clickedTile.mouseY))
						{
							enteredRight = true;
							if(currentTarget.getCurrentFrame() < 5 || currentTarget.getCurrentFrame() > 8){
								if(currentTarget.getCurrentFrame() == 1)
								{
									currentTarget.gotoAndStop(10);
								}
								currentTarget.rotation = 180;
							}
						}else if(Mathf.Abs(clickedTile.mouseX) <= Mathf.Abs(clickedTile.mouseY))
						{
							enteredTop = true;
							if(currentTarget.getCurrentFrame() < 5 || currentTarget.getCurrentFrame() > 8){
								if(currentTarget.getCurrentFrame() == 1)
								{
									currentTarget.gotoAndStop(10);
								}
								currentTarget.rotation = 90;
							}
						}
					}
				}else if(clickedTile.mouseX <= 0)
				{
					if(clickedTile.mouseY > 0)
					{
						if(Mathf.Abs(clickedTile.mouseX) > Mathf.Abs(clickedTile.mouseY))
						{
							enteredLeft = true;
							if(currentTarget.getCurrentFrame() < 5 || currentTarget.getCurrentFrame() > 8){
								if(currentTarget.getCurrentFrame() == 1)
								{
									currentTarget.gotoAndStop(10);
								}
								currentTarget.rotation = 0;
							}
						}else if(Mathf.Abs(clickedTile.mouseX) <= Mathf.Abs(clickedTile.mouseY))
						{
							enteredBot = true;
							if(currentTarget.getCurrentFrame() < 5 || currentTarget.getCurrentFrame() > 8){
								if(currentTarget.getCurrentFrame() == 1)
								{
									currentTarget.gotoAndStop(10);
								}
								currentTarget.rotation = 270;
							}
						}
					}else if(clickedTile.mouseY <= 0)
					{
						if(Mathf.Abs(clickedTile.mouseX) > Mathf.Abs(clickedTile.mouseY))
						{
							enteredLeft = true;
							if(currentTarget.getCurrentFrame() < 5 || currentTarget.getCurrentFrame() > 8){
								if(currentTarget.getCurrentFrame() == 1)
								{
									currentTarget.gotoAndStop(10);
								}
								currentTarget.rotation = 0;
							}
						}else if(Mathf.Abs(clickedTile.mouseX) <= Mathf.Abs(clickedTile.mouseY))
						{
							enteredTop = true;
							if(currentTarget.getCurrentFrame() < 5 || currentTarget.getCurrentFrame() > 8){
								if(currentTarget.getCurrentFrame() == 1)
								{
									currentTarget.gotoAndStop(10);
								}
								currentTarget.rotation = 90;
							}
						}
					}
				}
			
				
				// Only empty or frame-10 tiles keep the new rotation; any other tile gets its old
				// rotation back.
				if(currentTarget.getCurrentFrame() != 1 && currentTarget.getCurrentFrame() != 10)
				{
					currentTarget.rotation = oldrotation;
				}
			}
		}
	}
	
	/// <summary>
	/// Ends a drag by clearing the edge flags and mouseMoving, so trackEntered and trackLeft ignore
	/// further movement.
	/// </summary>
	private void trackReleased(CEvent e){
		if(!this.lockGrid)
		{
			audio.PlayOneShot(this.alterTrain);
			this.enteredTop = false;
			this.enteredBot = false;
			this.enteredLeft = false;
			this.enteredRight = false;
			this.leaveTop = false;
			this.leaveBot = false;
			this.leaveLeft = false;
			this.leaveRight = false;
			this.mouseMoving = false;
		}
	}
	
	/// <summary>
	/// While dragging, entering a tile makes it currentTarget and records the entry edge by the
	/// same quadrant rule as trackClicked. Empty and frame-10 tiles become frame 10, turned to face
	/// that edge.
	/// </summary>
	private void trackEntered(CEvent e){
		if(!this.lockGrid && this.mouseMoving)
		{
			audio.PlayOneShot(this.alterTrain);
			MovieClip temp = e.currentTarget as MovieClip;
			this.currentTarget = temp;
			this.oldrotation = currentTarget.rotation;
			currentTarget.rotation = 0;
			if(currentTarget.getCurrentFrame() < 5 || currentTarget.getCurrentFrame() > 8){
				if(temp.mouseX > 0 )
				{
					if(temp.mouseY > 0)
					{
						if(Mathf.Abs(temp.mouseX) > Mathf.Abs(temp.mouseY))
						{
							this.enteredRight = true;
							if(currentTarget.getCurrentFrame() == 1 || currentTarget.getCurrentFrame() == 10)
							{
								currentTarget.rotation = 180;
								currentTarget.gotoAndStop(10);
							}
						}else if(Mathf.Abs(temp.mouseX) <= Mathf.Abs(temp.mouseY))
						{
							this.enteredBot = true;
							if(currentTarget.getCurrentFrame() == 1 || currentTarget.getCurrentFrame() == 10)
							{
								currentTarget.rotation = 270;
								currentTarget.gotoAndStop(10);
							}
						}
					}else if(temp.mouseY <= 0)
					{
						if(Mathf.Abs(temp.mouseX) > Mathf.Abs(temp.mouseY))
						{
							this.enteredRight = true;
							if(currentTarget.getCurrentFrame() == 1 || currentTarget.getCurrentFrame() == 10)
							{
								currentTarget.rotation = 180;
								currentTarget.gotoAndStop(10);
							}
						}else if(Mathf.Abs(temp.mouseX) <= Mathf.Abs(temp.mouseY))
						{
							this.enteredTop = true;
							if(currentTarget.getCurrentFrame() == 1 || currentTarget.getCurrentFrame() == 10)
							{
								currentTarget.rotation = 90;
								currentTarget.gotoAndStop(10);
							}
						}
					}
				}else if(temp.mouseX <= 0)
				{
					if(temp.mouseY > 0)
					{
						if(Mathf.Abs(temp.mouseX) > Mathf.Abs(temp.mouseY))
						{
							this.enteredLeft = true;
							if(currentTarget.getCurrentFrame() == 1 || currentTarget.getCurrentFrame() == 10)
							{
								currentTarget.rotation = 0;
								currentTarget.gotoAndStop(10);
							}
						}else if(Mathf.Abs(temp.mouseX) <= Mathf.Abs(temp.mouseY))
						{
							this.enteredBot = true;
							if(currentTarget.getCurrentFrame() == 1 || currentTarget.getCurrentFrame() == 10)
							{
								currentTarget.rotation = 270;
								currentTarget.gotoAndStop(10);
							}
						}
					}else if(temp.mouseY <= 0)
					{
						if(Mathf.Abs(temp.mouseX) > Mathf.Abs(temp.mouseY))
						{
							this.enteredLeft = true;
							if(currentTarget.getCurrentFrame() == 1 || currentTarget.getCurrentFrame() == 10)
							{
								currentTarget.rotation = 0;
								currentTarget.gotoAndStop(10);
							}
						}else if(Mathf.Abs(temp.mouseX) <= Mathf.Abs(temp.mouseY))
						{
							this.enteredTop = true;
							if(currentTarget.getCurrentFrame() == 1 || currentTarget.getCurrentFrame() == 10)
							{
								currentTarget.rotation = 90;
								currentTarget.gotoAndStop(10);
							}
						}
					}
				}
			}
			if(currentTarget.getCurrentFrame() != 1 && currentTarget.getCurrentFrame() != 10)
			{
				currentTarget.rotation = oldrotation;
			}
		}
	}
	
	/// <summary>
	/// While dragging, leaving a tile records the exit edge by the same quadrant rule; calcTrack
	/// then turns the entry and exit edges into a tile shape.
	/// </summary>
	private void trackLeft(CEvent e){
		if(!this.lockGrid && this.mouseMoving)
		{
			MovieClip temp = e.currentTarget as MovieClip;
			this.currentTarget = temp;
			this.oldrotation = this.currentTarget.rotation;
			this.currentTarget.rotation = 0;
			
			if(temp.mouseX > 0 )
			{
				if(temp.mouseY > 0)
				{
					if(Mathf.Abs(temp.mouseX) > Mathf.Abs(temp.mouseY))
					{
						this.leaveRight = true;
					}else if(Mathf.Abs(temp.mouseX) <= Mathf.Abs(temp.mouseY))
					{
						this.leaveBot = true;
					}
				}else if(temp.mouseY <= 0)
				{
					if(Mathf.Abs(temp.mouseX) > Mathf.Abs(temp.mouseY))
					{
						this.leaveRight = true;
					}else if(Mathf.Abs(temp.mouseX) <= Mathf.Abs(temp.mouseY))
					{
						this.leaveTop = true;
					}
				}
			}else if(temp.mouseX <= 0)
			{
				if(temp.mouseY > 0)
				{
					if(Mathf.Abs(temp.mouseX) > Mathf.Abs(temp.mouseY))
					{
						this.leaveLeft = true;
					}else if(Mathf.Abs(temp.mouseX) <= Mathf.Abs(temp.mouseY))
					{
						this.leaveBot = true;
					}
				}if(temp.mouseY <= 0)
				{
					if(Mathf.Abs(temp.mouseX) > Mathf.Abs(temp.mouseY))
					{
						this.leaveLeft = true;
					}else if(Mathf.Abs(temp.mouseX) <= Mathf.Abs(temp.mouseY))
					{
						this.leaveTop = true;
					}
				}
			}
			
			if(currentTarget.getCurrentFrame() != 1 && currentTarget.getCurrentFrame() != 10)
			{
				currentTarget.rotation = oldrotation;
			}
			this.calcTrack();
		}
	}
	
	//complicated but necessary to obtain the whishfull track
	private void calcTrack(){
		// Combines the entry and exit edges on currentTarget, skipping frames 5 to 8. Same edge: a
		// frame-10 tile is turned back to face it. Opposite edges: frame 11 at 90 or 270 for top
		// and bottom, 0 or 180 for left and right. Adjacent edges: frame 13, turned so its joined
		// edges match; for example, in from the left and out at the bottom gives rotation 0.
		if(currentTarget.getCurrentFrame() < 5 || currentTarget.getCurrentFrame() > 8){
			if(this.enteredTop)
			{
				if(this.leaveTop)
				{
					if(this.currentTarget.currentFrame == 10)
					{
						this.currentTarget.rotation = 90;
					}
				}else if(this.leaveBot)
				{
					currentTarget.gotoAndStop(11);
					this.currentTarget.rotation = 90;
				}else if(this.leaveLeft)
				{
					currentTarget.gotoAndStop(13);
					this.currentTarget.rotation = 90;
				}else if(this.leaveRight)
				{
					currentTarget.gotoAndStop(13);
					this.currentTarget.rotation = 180;
				}
			}else if(this.enteredBot)
			{
				if(this.leaveTop)
				{
					currentTarget.gotoAndStop(11);
					this.currentTarget.rotation = 270;
				}else if(this.leaveBot)
				{
					if(this.currentTarget.currentFrame == 10)
					{
						this.currentTarget.rotation = 270;
					}
				}else if(this.leaveLeft)
				{
					currentTarget.gotoAndStop(13);
					this.currentTarget.rotation = 0;
				}else if(this.leaveRight)
				{
					currentTarget.gotoAndStop(13);
					this.currentTarget.rotation = 270;
				}
			}else if(this.enteredLeft)
			{
				if(this.leaveTop)
				{
					currentTarget.gotoAndStop(13);
					this.currentTarget.rotation = 90;
				}else if(this.leaveBot)
				{
					currentTarget.gotoAndStop(13);
					this.currentTarget.rotation = 0;
				}else if(this.leaveLeft)
				{
					if(this.currentTarget.currentFrame == 10)
					{
						this.currentTarget.rotation = 0;
					}
				}else if(this.leaveRight)
				{
					currentTarget.gotoAndStop(11);
					this.currentTarget.rotation = 0;
				}
			}else if(this.enteredRight)
			{
				if(this.leaveTop)
				{
					currentTarget.gotoAndStop(13);
					this.currentTarget.rotation = 180;
				}else if(this.leaveBot)
				{
					currentTarget.gotoAndStop(13);
					this.currentTarget.rotation = 270;
				}else if(this.leaveLeft)
				{
					currentTarget.gotoAndStop(11);
					this.currentTarget.rotation = 180;
				}else if(this.leaveRight)
				{
					if(this.currentTarget.currentFrame == 10)
					{
						this.currentTarget.rotation = 180;
					}
				}
			}
		}
		
		// All edge flags are cleared, so the next tile needs a fresh entry edge from trackEntered.
		this.enteredTop = false;
		this.enteredBot = false;
		this.enteredLeft = false;
		this.enteredRight = false;
		leaveTop = false;
		leaveBot = false;
		leaveLeft = false;
		leaveRight = false;
	}
	/// <summary>
	/// Places a cart on route step step, where -1 means the first step. It compares the cart's
	/// global position with its route tile's. Close enough counts as moving onto the tile and sets
	/// the per-cart curve, straight or cross state; otherwise the cart is marked between tiles.
	/// startTrain is set in the between-tiles case and for tiles at frame 2, 3 or 4, but not when
	/// the step holds a "null" placeholder.
	/// </summary>
	private void trainPath(int cart, int step)
	{
		// All four cart paths refer to the same checkedRoute array, so the branch on cart below
		// reads the same entry for every cart.
		this.cart0Path = this.checkedRoute;
		this.cart1Path = this.checkedRoute;
		this.cart2Path = this.checkedRoute;
		this.cart3Path = this.checkedRoute;
		
		if(step == -1)
		{
			step = 0;
		}
		this.pathStep[cart] = step;
		
		currentCart = this.train[cart];
		
		if(cart == 0)
		{
			this.currentTrainTrack[cart] = this.cart0Path[step];
		}else if(cart == 1)
		{
			this.currentTrainTrack[cart] = this.cart1Path[step];
		}else if(cart == 2)
		{
			this.currentTrainTrack[cart] = this.cart2Path[step];
		}else if(cart == 3)
		{
			this.currentTrainTrack[cart] = this.cart3Path[step];
		}
		
			tempPos[cart] = this.contentHolder.localToGlobal(new Vector2(this.currentCart.x, this.currentCart.y));
			
			trackTempPos[cart] = this.gridHolder.localToGlobal(new Vector2(this.currentTrainTrack[cart].x, this.currentTrainTrack[cart].y));
			
			// The test radius is half the tile height plus buffer, scaled. With a 100-high tile,
			// scale 0.5 and buffer b, a cart within (50 + b) * 0.5 global units counts as on the
			// tile.
			if(Vector2.Distance(tempPos[cart], trackTempPos[cart]) <= (this.currentTrainTrack[cart].height / 2 + buffer) * this.scale){
				this.trainMoving[cart] = true;
			}
			else if(this.cart0Path[step].name == "null"){
				Debug.Log("entering goal - cart: " + cart);
				this.trainMoving[cart] = false;
				this.betweenTracks[cart] = true;
				this.betweenDir[cart] = 0;
			}else{
				this.betweenTracks[cart] = true;
				this.trainMoving[cart] = false;
				this.startTrain[cart] = true;
				this.betweenDir[cart] = this.oldbetweenDir[cart];
			}
		
		if(trainMoving[cart]){
			// Reaching a new tile resets the curve angle and hands over the direction value stored
			// on the previous curve.
			if(this.currentTrainTrack[cart].name != this.oldTarget[cart].name)
			{
				this.currentDeg[cart] = 0;
				this.oldTarget[cart] = this.currentTrainTrack[cart];
				this.betweenDir[cart] = this.oldbetweenDir[cart];
			}
			// For a curve, origin is the tile corner between the two edges it joins, in global
			// space; for rotation 0 that is the bottom-left corner. betweenDir chooses between the
			// two start angles and the turning sense.
			if(this.currentTrainTrack[cart].getCurrentFrame() == 4)
			{
				if(this.currentTrainTrack[cart].rotation == 0)
				{
					if(this.betweenDir[cart] == 0){
						this.startDeg[cart] = 270 + this.buffer;
						this.oldbetweenDir[cart] = 1;
						this.clockWise[cart] = true;
					}else{
						this.startDeg[cart] = 180 - this.buffer;
						this.oldbetweenDir[cart] = 2;
						this.clockWise[cart] = false;
					}
					this.origin[cart] = this.gridHolder.localToGlobal(new Vector2(this.currentTrainTrack[cart].x - this.currentTrainTrack[cart].width / 2f,
					                                                    this.currentTrainTrack[cart].y + this.currentTrainTrack[cart].height / 2f));
				}else if(this.currentTrainTrack[cart].rotation == 90)
				{
					if(this.betweenDir[cart] == 1){
						this.startDeg[cart] = 0 + this.buffer;
						this.oldbetweenDir[cart] = 2;
						this.clockWise[cart] = true;
					}else{
						this.startDeg[cart] = 270 - this.buffer;
						this.oldbetweenDir[cart] = 3;
						this.clockWise[cart] = false;
					}
					this.origin[cart] = this.gridHolder.localToGlobal(new Vector2(this.currentTrainTrack[cart].x - this.currentTrainTrack[cart].width / 2f,
					                                                    this.currentTrainTrack[cart].y - this.currentTrainTrack[cart].height / 2f));
				}else if(this.currentTrainTrack[cart].rotation == 180)
				{
					if(this.betweenDir[cart] == 1){
						this.startDeg[cart] = 0 - this.buffer;
						this.oldbetweenDir[cart] = 0;
						this.clockWise[cart] = false;
					}else{
						this.startDeg[cart] = 90 + this.buffer;
						this.oldbetweenDir[cart] = 3;
						this.clockWise[cart] = true;
					}
					this.origin[cart] = this.gridHolder.localToGlobal(new Vector2(this.currentTrainTrack[cart].x + this.currentTrainTrack[cart].width / 2f,
					                                                    this.currentTrainTrack[cart].y - this.currentTrainTrack[cart].height / 2f));
				}else if(this.currentTrainTrack[cart].rotation == 270)
				{
					if(this.betweenDir[cart] == 3){
						this.startDeg[cart] = 180 + this.buffer;
						this.oldbetweenDir[cart] = 0;
						this.clockWise[cart] = true;
					}else{
						this.startDeg[cart] = 90 - this.buffer;
						this.oldbetweenDir[cart] = 1;
						this.clockWise[cart] = false;
					}
					this.origin[cart] = this.gridHolder.localToGlobal(new Vector2(this.currentTrainTrack[cart].x + this.currentTrainTrack[cart].width / 2f,
					                                                    this.currentTrainTrack[cart].y + this.currentTrainTrack[cart].height / 2f));
				}
				this.corner[cart] = true;
				this.startTrain[cart] = true;	
			}else if (this.currentTrainTrack[cart].getCurrentFrame() == 2)
			{	
				straight[cart] = true;
				this.startTrain[cart] = true;
			}else if(this.currentTrainTrack[cart].getCurrentFrame() == 3)
			{
				cross[cart] = true;
				this.startTrain[cart] = true;
			}
		}
	}
	
	/// <summary>
	/// Goes back to the buildTrain prefab. Destroy takes effect at the end of the frame, so the
	/// lines after it still run.
	/// </summary>
	private void prevScreen() 
	{
		Destroy(this.gameObject);
		this.contentHolder.removeAllChildren();
		Instantiate(LevelController.Instance.buildTrain);
	}
	
	/// <summary>
	/// Moves on to steerTrain and marks the top-down stage completed. While the quit menu is open,
	/// it only sets waitQuitMenu, and Update retries once the menu closes.
	/// </summary>
	private void nextScreen() 
	{
		if (LevelController.Instance.showingQuitMenu())
		{
			waitQuitMenu = true;
			return;
		}
		GameGlobals.Instance.topDownCompleted = true;
		Destroy(this.gameObject);
		this.contentHolder.removeAllChildren();
		GC.Collect();
		Instantiate(LevelController.Instance.steerTrain);
	}
	
	/// <summary>
	/// Each frame this fades the music, waits out the quit menu and drives the train in. It also
	/// mirrors solved and cleared on the stoplight, moves the train along the spline once started,
	/// and handles mouse and arrow-key input.
	/// </summary>
	void Update()
	{
		tempPos[0] = this.contentHolder.localToGlobal(new Vector2(this.train[0].x, this.train[0].y));
		// music[1] fades down at 0.5 per second once the locomotive's global x is within a tile
		// width of endTempPos, and fades up toward 0.5 otherwise; from 0 it takes about a second
		// to reach 0.5.
		if(tempPos[0].x >= this.endTempPos.x - this.startTrack.width)
		{
			if(music[1].volume > 0.0)
			{
				music[1].volume = music[1].volume - (0.5f * Time.deltaTime);
			}
		}
		
				
		if(tempPos[0].x < this.endTempPos.x - this.startTrack.width)
		{
			if(music[1].volume < 0.5)
			{
				music[1].volume = music[1].volume + (0.5f * Time.deltaTime);
			}
		}
		
		// While the quit menu blocks nextScreen, nothing else in Update runs.
		if(this.waitQuitMenu)
		{
			if(!LevelController.Instance.showingQuitMenu())
			{
				this.waitQuitMenu = false;
				this.nextScreen();
			}
			return;
		}
		
		if(enteringScene){
			// Drive-in: 100 units per second until the locomotive is one tile width right of
			// startTrackPos, then 50 per second until one and a half widths, playing the stop
			// sound once. After that, the help timer starts unless solved is set.
			if(this.train[0].x < startTrackPos.x + startTrack.width * 1.5)
			{
				if(this.train[0].x > startTrackPos.x + startTrack.width)
				{
					this.train[0].x = this.train[0].x + 50 * Time.deltaTime;
					this.train[1].x = this.train[1].x + 50 * Time.deltaTime;
					this.train[2].x = this.train[2].x + 50 * Time.deltaTime;
					this.train[3].x = this.train[3].x + 50 * Time.deltaTime;
					audio.Stop();
					if(!this.audioPlayed){
						LevelController.Instance.audio.PlayOneShot(this.trainStop);
						this.audioPlayed = true;
					}
				}else{
					this.train[0].x = this.train[0].x + 100 * Time.deltaTime;
					this.train[1].x = this.train[1].x + 100 * Time.deltaTime;
					this.train[2].x = this.train[2].x + 100 * Time.deltaTime;
					this.train[3].x = this.train[3].x + 100 * Time.deltaTime;
					
					if(!this.sound1Running && !audio.isPlaying){
						audio.clip = trainRunning;
						audio.loop = true;
						audio.Play();
						sound1Running = true;
					}
				}
			}else{
				this.enteringScene = false;
				if(!this.solved)
				{
					showHelpTrack = true;
					StartCoroutine(showHelp());
				}
			}
		}
		
		// Stoplight frame 4 once cleared, 3 while solved, 2 otherwise.
		if(this.cleared){
			this.stopLight.gotoAndStop(4);
			this.showHelpStopLight = false;
			this.helpStopLight.visible = false;
		}else if(this.solved){
			this.stopLight.gotoAndStop(3);
			this.showHelpStopLight = true;
			this.showHelpTrack = false;
			StartCoroutine(showHelp());
		}else{
			this.stopLight.gotoAndStop(2);
			this.showHelpStopLight = false;
			this.helpStopLight.visible = false;
		}
		
		// Only cart 0's flag starts the spline movement, and only after changeTracks has set
		// numTracksReady.
		if(startTrain[0])
		{
			if(this.numTracksReady)
			{
				this.updateTrainPosition();
			}
			
			if(!sound1Running && !audio.isPlaying){
				audio.clip = trainRunning;
				audio.loop = true;
				audio.Play();
				this.sound1Running = true;
			}
		}
		
		// Each mouse release in an open puzzle re-runs endCheck over the whole grid. Arrow keys
		// are read only on frames with no mouse button change.
		if(Input.GetMouseButtonUp(0))
		{
			if(!this.cleared && !this.solved){
				mouseMoving = false;
				endCheck();
			}
		}else if(Input.GetMouseButtonDown(0))
		{
			if(!this.cleared && !this.solved){
				mouseMoving = true;
			}
		}else if(Input.GetKeyUp(KeyCode.LeftArrow))
		{
			this.prevScreen();
		}else if(Input.GetKeyUp(KeyCode.RightArrow))
		{
			this.nextScreen();
		}
	}
	
	/// <summary>
	/// Turns the ordered trackLayout into spline points. It starts half a tile left of the first
	/// cell at the locomotive's current y, follows the direction through each tile, adds 20 points
	/// per tile with addSplinePoints, and ends with one extra point. For example, 6 route tiles
	/// give 6 * 20 + 2 = 122 points.
	/// </summary>
	private void calculateSpline()
	{
		Vector2 factor = new Vector2(0,0);
		eDirection direction = eDirection.goingRight;
		this.spline = new splinePosition[numTrackElementsInRoute * 20 + 2];
		//spline start point left of the first grid cell
		this.spline[0].pos.Set(firstSplinePos.x - this.tileWidth / 2, this.train[0].y);
		this.spline[0].rotation = 0;
		//start spline index here
		this.currentSplineIndex = 1;
		
		for(int i = 0; i < this.numTrackElementsInRoute; i++)
		{
			switch(this.trackLayout[i].trackType)
			{
				case eTrackType.straightHorizontal:
					break;
				case eTrackType.straightVertical:
					break;
				case eTrackType.curveFirstQ:
					// A curve changes direction only when entered from one of its two open sides;
					// any other entry keeps the direction as it was.
					if(direction == eDirection.goingRight)
					{
						direction = eDirection.goingDown;
					}else if(direction == eDirection.goingUp)
					{
						direction = eDirection.goingLeft;
					}
					break;
				case eTrackType.curveSecondQ:
					if(direction == eDirection.goingLeft)
					{
						direction = eDirection.goingDown;
					}else if(direction == eDirection.goingUp)
					{
						direction = eDirection.goingRight;
					}
					break;
				case eTrackType.curveThirdQ:
					if(direction == eDirection.goingLeft)
					{
						direction = eDirection.goingUp;
					}else if(direction == eDirection.goingDown)
					{
						direction = eDirection.goingRight;
					}
					break;	
				case eTrackType.curveForthQ:
					if(direction == eDirection.goingRight)
					{
						direction = eDirection.goingUp;
					}else if(direction == eDirection.goingDown)
					{
						direction = eDirection.goingLeft;
					}
					break;
			}
			
			//gets the direction of movement on the canvas after the track element - meaning left and right are already taken into account -> x up is positive x direction
			factor = getDirectionFactor(this.trackLayout[i].trackType, direction);
			//addSplinePoints sets the curved trainposition into the spline array (with global position) and return a new track curve input position = output position of last track element(beginning = 0 and end = width)
			addSplinePoints(this.trackLayout[i].trackType, factor, direction);
		}
		
		//spline should end 400 units to the right so it does not bounce back
		this.spline[currentSplineIndex].rotation = this.spline[currentSplineIndex - 1].rotation;
		this.spline[currentSplineIndex].pos.x = this.spline[currentSplineIndex - 1].pos.x + 400;
		this.spline[currentSplineIndex].pos.y = this.spline[currentSplineIndex - 1].pos.y;
		
		//reset spline index to 0
		this.currentSplineIndex = 0;
		// Makes updateTrainPosition resync every cart to its current position and restart from
		// index 0.
		this.firstUpdate = true;
	}
	
	/// <summary>
	/// Appends 20 points for one tile, starting from the last point written. Straights step a
	/// twentieth of a tile along the direction factor. Curves turn 4.5 degrees per point, 90 in
	/// all, and step each axis by the factor times |cos| or |sin| of that rotation.
	/// </summary>
	private void addSplinePoints(eTrackType _trackType,  Vector2 _directionFactor, eDirection _direction)
	{
		float degperframe = 4.5f;
		this.splineStepHorizontal = this.tileWidth/20;
		this.splineStepVertical = this.tileHeight/20;
		float diameterX = this.tileWidth / 25.33f;
		float diameterY = this.tileHeight / 25.35f;
		 			
		splinePosition pos;
		pos = new splinePosition();
		pos.pos.Set(0, 0);
		pos.rotation = 0;
		// Continues from the previous point, so each tile starts where the last one ended; the
		// values set just above are replaced.
		pos = this.spline[currentSplineIndex - 1];
		
		if(_trackType == eTrackType.straightHorizontal)
		{
			for(int i = 0; i < 20; i++)
			{
				pos.pos = pos.pos + (_directionFactor * this.splineStepHorizontal);
				// A factor.x of 1 gives rotation 0 and -1 gives 180.
				pos.rotation = (1 - _directionFactor.x) * 90;
				this.spline[currentSplineIndex++] = pos;
			}
		}else if (_trackType == eTrackType.straightVertical)
		{
			for(int i = 0; i < 20; i++)
			{
				pos.pos = pos.pos + (_directionFactor * this.splineStepVertical);
				// Going down (factor.y 1) gives 90; going up gives -90.
				pos.rotation = (_directionFactor.y * 90) % 360;	
				this.spline[currentSplineIndex++] = pos;
			}
		}else
		{
			for(int i = 0; i < 20; i++)
			{
				if(_direction == eDirection.goingDown)
				{
					if(_trackType == eTrackType.curveFirstQ)
					{
						pos.rotation = pos.rotation + degperframe;	
					}else
					{
						pos.rotation = pos.rotation - degperframe;
					}
				}else if(_direction == eDirection.goingUp)
				{
					if(_trackType == eTrackType.curveThirdQ)
					{
						pos.rotation = pos.rotation + degperframe;	
					}else
					{
						pos.rotation = pos.rotation - degperframe;
					}
				}else if(_direction == eDirection.goingRight)
				{
					if(_trackType == eTrackType.curveSecondQ)
					{
						pos.rotation = pos.rotation + degperframe;	
					}else
					{
						pos.rotation = pos.rotation - degperframe;
					}
				}else if(_direction == eDirection.goingLeft)
				{
					if(_trackType == eTrackType.curveForthQ)
					{
						pos.rotation = pos.rotation + degperframe;	
					}else
					{
						pos.rotation = pos.rotation - degperframe;
					}
				}
	
				// Going right into a curveFirstQ, the factor is (1, 1) and the rotation climbs
				// from 4.5 to 90. The x steps shrink from about diameterX while the y steps grow
				// toward diameterY; with a 100-wide tile, diameterX is about 3.95.
				pos.pos.x = pos.pos.x + _directionFactor.x * Mathf.Abs(Mathf.Cos(pos.rotation * Mathf.PI / 180) * diameterX);
				pos.pos.y = pos.pos.y + _directionFactor.y * Mathf.Abs(Mathf.Sin(pos.rotation * Mathf.PI / 180) * diameterY);
				this.spline[currentSplineIndex++] = pos;
			}
		}
	}

	/// <summary>
	/// Returns the sign of movement on each axis for a tile, given the direction after it:
	/// straights move on one axis, curves on both. For example, a curveSecondQ leaving goingRight
	/// was entered going up, so it gives (1, -1).
	/// </summary>
	private Vector2 getDirectionFactor(eTrackType _trackType, eDirection _direction)
	{
		Vector2 factor = new Vector2(0,0);
		
		switch(_direction)
		{
			case eDirection.goingRight:
				if(_trackType == eTrackType.curveSecondQ)
				{
					factor.Set(1, -1);
				}else if(_trackType == eTrackType.curveThirdQ){
					factor.Set(1, 1);
				}else{
					factor.Set(1, 0);
				}		
				break;
			case eDirection.goingLeft:
				if(_trackType == eTrackType.curveFirstQ){
					factor.Set(-1, -1);
				}else if(_trackType == eTrackType.curveForthQ)
				{
					factor.Set(-1, 1);
				}else{
					factor.Set(-1, 0);
				}
				break;
			case eDirection.goingDown:
				if(_trackType == eTrackType.curveFirstQ)
				{
					factor.Set(1, 1);
				}else if(_trackType == eTrackType.curveSecondQ)
				{
					factor.Set(-1, 1);
				}else
				{
					factor.Set(0, 1);
				}
				break;
			case eDirection.goingUp:
				if(_trackType == eTrackType.curveThirdQ)
				{
					factor.Set(-1, -1);
				}else if(_trackType == eTrackType.curveForthQ)
				{
					factor.Set(1, -1);
				}else
				{
					factor.Set(0, -1);
				}
				break;
		}
		
		return factor;
	}
	
	/// <summary>
	/// Moves every cart toward its next spline point by at most 4 units per call, not scaled by
	/// frame time, and sets its rotation to that point's rotation. A cart moves on to the next
	/// point once within half a horizontal spline step. Carts start from wherever they stand, so
	/// those further back reach each point later.
	/// </summary>
	private void updateTrainPosition()
	{
		if(this.firstUpdate)
		{
			// The first call after a spline is built syncs each cart's tracking point to its
			// on-screen position.
			for(int i = 0; i < 4; i++)
			{
				this.trainNextPoint[i].Set(this.train[i].x, this.train[i].y);
				this.trainCurrentSplineIndex[i] = 0;
			}
			
			this.firstUpdate = false;
		}
		
		for(int i = 0; i < 4; i++)
		{	
			this.trainNextPoint[i] = Vector2.MoveTowards(this.trainNextPoint[i], spline[this.trainCurrentSplineIndex[i]].pos, 4f);
			this.train[i].x = this.trainNextPoint[i].x;
			this.train[i].y = this.trainNextPoint[i].y;
			this.train[i].rotation = this.spline[this.trainCurrentSplineIndex[i]].rotation;
			
			if(Vector2.Distance(this.trainNextPoint[i], this.spline[this.trainCurrentSplineIndex[i]].pos) <= this.splineStepHorizontal/2)
			{
				this.trainCurrentSplineIndex[i]++;
			}	
		}
		
		// The locomotive passing the last point ends the scene through nextScreen.
		if(this.trainCurrentSplineIndex[0] == this.spline.Length)
		{
			this.nextScreen();
		}
	}
	
}
