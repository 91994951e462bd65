/*
 * Shows the splash menu from a SWF movie clip, resets the shared game progress, and waits for the
 * play button to lead to the train-building level. Start adds the clip to the shared content
 * holder, slides the play button up from 400 units below, and hands the background clips to
 * BgElements after half a second. Releasing play slides the button back down, then after 1.5
 * seconds plays the menu timeline from frame 2. Update watches for the "done" label, and
 * nextScreen then hides any cross-promotion, clears the holder, destroys this object and loads the
 * next level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pumpkin.swf;
using pumpkin.display;
using pumpkin.events;
using pumpkin.geom;
using pumpkin.text;
using pumpkin.tweener;
using UnityEngine;

public class MainMenu : MonoBehaviour {
	
	public int test;
	
	public AudioClip btn_sound;
	
	BgElements bgElements;
	
	DisplayObjectContainer contentHolder;

	float scaledContentOffSet;
	
	public MovieClip menu;
	MovieClip bg;
	MovieClip play_btn;
	MovieClip text;
	
	Vector2 playOrgPos;
	Vector2 playStartPos;
	
	bool canClick;
	bool intro = true;
	// Use this for initialization
	void Start () {
		
		Resources.UnloadUnusedAssets();
		GC.Collect();
		
		GameGlobals.Instance.currentScene = 0;
		
		// init runs only while the passenger list is still null, and resetGame below calls Clear
		// on that list, so this step has to come first.
		if(GameGlobals.Instance.lsRemainingPassengerIdxs == null){
			GameGlobals.Instance.init();
		}
		
		contentHolder = LevelController.Instance.contentHolder;
		
		scaledContentOffSet = LevelController.Instance.scaledContentOffSet;
		
		menu = new MovieClip("flas/menuscreen.swf:McSplash");
		menu.stopAll();
		contentHolder.addChild(menu);
		
		MovieClip crainMc = menu.getChildByName("midBgMc").getChildByName("crainMc") as MovieClip;
		crainMc.stopAll();
		crainMc.gotoAndStop(1);
		
		text = menu.getChildByName("trainsLogo") as MovieClip;
		
		play_btn = menu.getChildByName("mcPlay") as MovieClip;
		play_btn.gotoAndStop(1);
		play_btn.addEventListener(MouseEvent.MOUSE_DOWN, onPlayDown);
		play_btn.addEventListener(MouseEvent.MOUSE_UP, onPlayUp);
		
		playOrgPos = new Vector2(play_btn.x, play_btn.y);
		// The start position is the same x, 400 units lower. For example, a button at y 300 starts
		// at 700, tweens up to 300, and tweens back to 700 on the way out.
		playStartPos = new Vector2(play_btn.x, play_btn.y+400);
		play_btn.y = playStartPos.y;
		
		resetGame();
		
		animateBtns();
		menu.gotoAndStop(1);
		
		gameObject.AddComponent("BgElements");
		bgElements = GetComponent<BgElements>();
		StartCoroutine(bgClickListener());
		 
		// Cleared by the first play release, so a second one starts no second outro.
		canClick = true;
		
        ELNERENAnalytics.LogEvent("MainMenu started");
	}
	
	IEnumerator bgClickListener(){
		yield return new WaitForSeconds(0.5f);
		MovieClip bgMc = menu.getChildByName("bgMc") as MovieClip;
		MovieClip midBg = menu.getChildByName("midBgMc") as MovieClip;
		
		bgElements.findCloudMcs(bgMc);
		bgElements.findTreeMCs(midBg);		
	}
	
	void resetGame() {
		GameGlobals.Instance.bridgeCompleted = false;
		GameGlobals.Instance.obstaclesCompleted = false;
		GameGlobals.Instance.topDownCompleted = false;
		GameGlobals.Instance.gotPassenger = false;
		GameGlobals.Instance.gotTipperCargo = false;
		GameGlobals.Instance.gotCargo = false;
		GameGlobals.Instance.passengerStationNumber = 1;
	
		GameGlobals.Instance.lsRemainingPassengerIdxs.Clear();
		
		GameGlobals.Instance.numPassengersOnBoard = 0;
		GameGlobals.Instance.currentNumPassengersOnBoard = 0;
	}
	
	void onPlayDown(CEvent e) {

		// Presses are ignored while a cross-promotion is active.
		if(CrossPromotionSettings.isActive) return;

		MovieClip target = e.currentTarget as MovieClip;
		target.gotoAndStop(2);
		
		audio.PlayOneShot(btn_sound);
	}
	
	void onPlayUp(CEvent e) {
		
		if(!canClick) return;
		// If a cross-promotion exists, the release is ignored while it is active and the promotion
		// is hidden otherwise. If none exists, crossPromoAllowed is cleared instead.
		if(LevelController.Instance.crossPromotionInstantiated){
			
			if(CrossPromotionSettings.isActive) return;

			crossPromotionController.Instance.hide(false);
		} else LevelController.Instance.crossPromoAllowed = false;
		
		MovieClip target = e.currentTarget as MovieClip;
		target.gotoAndStop(2);
		
		canClick = false;
		StartCoroutine(btnTween());
	}
	
	IEnumerator btnTween(){
		animateBtns();
		yield return new WaitForSeconds(1.5f);
        menu.gotoAndPlay(2);
	}
	
	void nextScreen() {
		if(LevelController.Instance.crossPromotionInstantiated) crossPromotionController.Instance.hide(true);
		contentHolder.removeAllChildren();
		Destroy(gameObject);
		GC.Collect();
		Application.LoadLevel("lvl_buildTrain");	
	}

	
	void animateBtns() {
		
		// intro is true only for the first call, from Start, so every later call animates out.
		// removeTweens stops an unfinished intro tween before the outro tween starts.
		if(intro){//animate in
			Tweener.addTween(play_btn, Tweener.Hash("time", 1.5, "y", playOrgPos.y, "transition", "easeOutSine"));
			intro = false;
		}else{//animate out
			
			Tweener.removeTweens(play_btn);
			Tweener.addTween(play_btn, Tweener.Hash("time", 1f, "y", playStartPos.y, "transition", "easeInSine"));
		}
		
	}
	
	void Update() {
		// The label stays "done" after stopAll, so this check repeats every frame. An open quit
		// menu only delays nextScreen until it closes.
		if(menu.currentLabel == "done") {
 			menu.stopAll();
			if (!LevelController.Instance.showingQuitMenu()){
					nextScreen();
			}			
		
		}
		
		
		// The right arrow key jumps straight to the next level, with no check of canClick or the
		// menu state.
		if(Input.GetKeyUp(KeyCode.RightArrow)){
			nextScreen();
		}
		
	}
}
