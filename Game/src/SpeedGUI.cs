/*
 * Builds the driving HUD from a SWF movie clip inside the level's shared content holder and turns
 * mouse input on it into a train speed, a pull-down horn and a whistle. Start finds the child
 * clips and attaches MOUSE_DOWN and MOUSE_UP listeners to them. Update then follows the flags
 * those listeners set: it drags the horn and lets checkSpeed move the speed handle and compute the
 * speed. Update also watches for a mouse-up anywhere on screen, so releasing the button away from
 * a control still ends the drag. getSpeed and the handle accessors expose the result, and the
 * show, hide and slide methods move the panel between two stored heights.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.tweener;
using pumpkin.events;

public class SpeedGUI : MonoBehaviour
{
		
	public AudioClip trainRunning;
	public AudioClip trainWhistle;
	public AudioClip trainFlute;
	
	private Stage stage;
	private MovieClip intro;
	private DisplayObjectContainer contentHolder;
	private float scaledContentOffSet;
	private float scale;
	private DisplayObjectContainer ulHolder, ulMidHolder;
	private DisplayObjectContainer bgHolder;
	private MovieClip horn;
	private MovieClip btn_wistle, btn_speed, speedControl;
	private bool changingSpeed;
	private bool started;
	private float speedOrgPos;
	private float orgSpeedPos;
	private float speed = 300;
	private MovieClip driveGUI;
	private bool hornPressable = true;
	private MovieClip helperSpeed;
	private Vector2 guiHidePos;
	private Vector2 guiShowPos;
	
	void Start ()
	{
		contentHolder = LevelController.Instance.contentHolder;
		stage = LevelController.Instance.stage;
		scaledContentOffSet = LevelController.Instance.scaledContentOffSet;
		scale = LevelController.Instance.scale;
		
		driveGUI = new MovieClip("flas/loop_screen.swf:driving_gui");
		driveGUI.name = "driveGUI";
		contentHolder.addChild(driveGUI);
		LevelController.Instance.driveGUI = driveGUI;
		
		guiShowPos.x = driveGUI.x;
		guiShowPos.y = driveGUI.y;
		
		guiHidePos.x = guiShowPos.x;
		// The hide height is the show height plus half the stage width in content units. For
		// example, a stage width of 2048 at scale 2 pushes the panel down by 512.
		guiHidePos.y = guiShowPos.y + stage.stageWidth / 2f / scale;
		
		helperSpeed = driveGUI.getChildByName("FingerDragMc") as MovieClip;
		helperSpeed.gotoAndStop(1);
		helperSpeed.visible = false;
		helperSpeed.mouseEnabled = false;
		
		horn = driveGUI.getChildByName("draleTraMc") as MovieClip;
		horn.gotoAndStop(1);
		horn.mouseChildrenEnabled = false;
		// Places the horn 1.2 of its own widths to the left of a fixed x, reduced by the scaled
		// content offset.
		horn.x = 1364f - scaledContentOffSet - horn.width * 1.2f;
		horn.addEventListener(MouseEvent.MOUSE_DOWN, hornStart);
		horn.addEventListener(MouseEvent.MOUSE_UP, hornStop);
		
		// The rest height is recorded before the horn is lifted. The slideUp tween and the release
		// tweens all bring the horn back to this y.
		origHornPos = horn.y;
		
		// The horn starts 5.5 of its heights above its rest position, so slideUp animates it down
		// into place.
		horn.y -= horn.height * 5.5f;
		
		btn_wistle = driveGUI.getChildByName("wisBtnMc") as MovieClip;
		btn_wistle.gotoAndStop(1);
		btn_wistle.mouseChildrenEnabled = false;
		btn_wistle.addEventListener(MouseEvent.MOUSE_DOWN, wistleStart);
		
		speedControl = driveGUI.getChildByName("guiref") as MovieClip;
		btn_speed = driveGUI.getChildByName("handleMc") as MovieClip;
		
		speedOrgPos = speedControl.x;
		
		btn_speed.x = speedOrgPos;
		btn_speed.mouseChildrenEnabled = false;
		
		orgSpeedPos = btn_speed.x;
		
		btn_speed.addEventListener(MouseEvent.MOUSE_DOWN, speedControlStart);
		btn_speed.addEventListener(MouseEvent.MOUSE_UP, speedControlStop);
		
		LevelController.Instance.contentHolder = contentHolder;
	}
	
	public void showGUI ()
	{
		driveGUI.y = guiShowPos.y;
	}
	
	public void hideGUI ()
	{
		driveGUI.y = guiHidePos.y;
	}
	
	public void slideDown ()
	{
		// Clears any running slide first, so that slideDown and slideUp interrupting each other do
		// not tween y in opposite directions.
		Tweener.removeTweens(driveGUI);
		Tweener.addTween(driveGUI, Tweener.Hash("time", 1.5, "y", guiHidePos.y, "transition", "easeInSine"));
	}
	
	public void slideUp ()
	{		
		Tweener.removeTweens(driveGUI);
		Tweener.addTween(driveGUI, Tweener.Hash("time", 1.5f, "y", guiShowPos.y, "transition", "easeOutSine"));
		Tweener.addTween(horn, Tweener.Hash("time", 2.5f, "y", origHornPos, "transition", "easeOutSine"));
	}
	
	public void showTutorial ()
	{
		helperSpeed.visible = true;
		helperSpeed.play();
	}
	
	public void hideTutorial ()
	{
		
		helperSpeed.visible = false;
		helperSpeed.stop();
		helperSpeed.gotoAndStop(1);
	}
	
	private float origHornPos;
	private bool hornMoving;
	private bool hornPlayed;
	private float mouseStartPos;
	
	void hornStart(CEvent e)
	{
		if (hornPressable)
		{
			hornMoving = true;
			mouseStartPos = driveGUI.mouseY;
		}
	}
	
	void hornStop(CEvent e)
	{		
		hornMoving = false;
		// Further presses are ignored until the return tween finishes and activatehorn restores
		// hornPressable.
		hornPressable = false;
		Tweener.addTween(horn, Tweener.Hash("time", 0.5f, "y", origHornPos, "transition", "easeOutSine")).OnComplete(activatehorn);
		
	}
	
	void activatehorn ()
	{
		hornPressable = true;
	}
	
	void wistleStart(CEvent e)
	{
		btn_wistle.looping = false;
		btn_wistle.setFrameLabel("click");
		btn_wistle.play();
		
		// The whistle plays through this object's AudioSource, while the horn sound in Update
		// plays through LevelController's.
		audio.PlayOneShot(trainWhistle);
	}
	
	void speedControlStart(CEvent e)
	{
		changingSpeed = true;
		// Nothing shown here clears started, so getSpeed returns 0 until the handle is first
		// pressed.
		started = true;
		hideTutorial();
	}
	
	void speedControlStop(CEvent e)
	{
		changingSpeed = false;
	}
	
	void checkSpeed()
	{
		if (changingSpeed)
		{
			if (btn_speed.x > speedOrgPos - speedControl.width/2 && btn_speed.x < speedOrgPos + speedControl.width/2)
			{
				btn_speed.x = contentHolder.mouseX;
				// Speed comes from the raw mouse x before the handle is clamped. With a width of
				// 400, a handle 100 left of centre gives (200 − 100) × 1.75 = 175. The result is
				// then kept between 0 and width × 1.5, which is 600 here.
				speed = (speedControl.width/2 + btn_speed.x - speedOrgPos) * 1.75f;
				if (speed < 0)
					speed = 0;
				if (speed > speedControl.width * 1.5)
					speed = speedControl.width * 1.5f;
				btn_speed.rotation = (btn_speed.x-orgSpeedPos) * 0.1f;
				
					
				// Keeps the handle 8% of the track width inside each end. This keeps the outer
				// range test above true on the next frame, so dragging continues.
				if (btn_speed.x > speedOrgPos + speedControl.width/2 - speedControl.width*0.08f)
				{
					btn_speed.x = speedOrgPos + speedControl.width/2 - speedControl.width*0.08f;
					btn_speed.rotation = (btn_speed.x-orgSpeedPos) * 0.1f;
				}
				if (btn_speed.x < speedOrgPos - speedControl.width/2 + speedControl.width*0.08f)
				{
					btn_speed.x = speedOrgPos - speedControl.width/2 + speedControl.width*0.08f;
					btn_speed.rotation = (btn_speed.x - orgSpeedPos) * 0.1f;
				}
			}
		}
	}
	
	public float getSpeed ()
	{
		if (started == false)
			speed = 0;
		return speed;
	}
	
	public float getSpeedBtnPos ()
	{
		return btn_speed.x;
	}
	
	public float getSpeedBtnRotation ()
	{
		return btn_speed.rotation;
	}
	
	public void setSpeedBtnPos (float pos)
	{
		btn_speed.x = pos;
	}
	
	public void setSpeedBtnRotation (float rotation)
	{
		btn_speed.rotation = rotation;
	}
	
	public void setStartSpeed ()
	{
		speed = 0;
		// Parks the handle at the left stop and tilts it by 0.1 degree per unit of offset from
		// rest, matching checkSpeed.
		btn_speed.x = speedOrgPos - speedControl.width/2 + speedControl.width*0.08f;
		btn_speed.rotation = (btn_speed.x-orgSpeedPos) * 0.1f;
	}
	
	void Update ()
	{
		if (hornMoving)
		{
			// When the horn is out of range, this frame only snaps it back to rest or to 30% of
			// the stage height. Otherwise it follows the mouse, but only while the pointer is at
			// or below the point where it was pressed.
			if (horn.y < origHornPos)
				horn.y = origHornPos;
			else if (horn.y > stage.stageHeight * 0.3f / scale)
				horn.y = stage.stageHeight * 0.3f / scale;
			else if (driveGUI.mouseY - mouseStartPos >= 0)
				horn.y = driveGUI.mouseY - (mouseStartPos - origHornPos);
			
			// The sound plays once each time the horn is pulled past a twentieth of the stage
			// height. hornPlayed resets when the horn rises back above that line.
			if (horn.y > origHornPos + stage.stageHeight / 20f / scale)
			{
				if (!hornPlayed)
				{
					LevelController.Instance.audio.PlayOneShot(trainFlute);
					hornPlayed = true;
				}
			}else
				hornPlayed = false;
		}
		
		if (changingSpeed)
			checkSpeed();
		
		// Catches a release made anywhere on screen. A MOUSE_UP listener on the handle or horn
		// misses a release that happens off the control.
		if (Input.GetMouseButtonUp(0))
		{
			changingSpeed = false;
			if (hornMoving)
			{
				hornMoving = false;
				hornPressable = false;
				// Same return tween and lockout as hornStop.
				Tweener.addTween(horn, Tweener.Hash("time", 0.5f, "y", origHornPos, "transition", "easeOutSine")).OnComplete(activatehorn);			
			}
			checkSpeed();
		}
	}
}
