/* Controls all background animation */

using UnityEngine;
using System.Collections.Generic;

using pumpkin.events;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.text;
using pumpkin.tweener;

/// <summary>
/// Collects clickable background MovieClips by child-name pattern, then on mouse down plays a sound
/// and/or the clip's own animation, and on mouse up gives trees, flowers and the sun a
/// grow-then-shrink scale bounce. Clicks only do something after a find method has run, since
/// listeners are attached only to clips found so far.
/// </summary>
public class BgElements : MonoBehaviour {
	
	

	/// <summary>
	/// The sun and crane are single clips; the matching flags record whether a scan found them, so
	/// their listeners are only attached then.
	/// </summary>
	MovieClip sun;
	MovieClip crane;
	bool sunFound=false;
	bool craneFound= false;
	/// <summary>
	/// Shared by trees, flowers and the sun: set when a bounce starts and cleared only when the
	/// shrink tween ends, so at most one of them bounces at a time and tree clicks are ignored
	/// meanwhile.
	/// </summary>
	private bool tweening=false;
	
	
	/// <summary>
	/// Reassigned in Start from Resources, replacing any value set in the Inspector; a path that is
	/// not found leaves the field null.
	/// </summary>
	public AudioClip flowerClick;
	public AudioClip cloudClick;
	public AudioClip treeClick;
	public AudioClip sunClick;
	public AudioClip craneClick;
	public AudioClip goatClick;
	public AudioClip chickenClick;
	public AudioClip cowClick;
	public AudioClip sheepClick;
	
	/// <summary>
	/// Filled by the find methods and never cleared, so scanning the same parent twice adds its
	/// clips twice.
	/// </summary>
	private List<MovieClip> clouds = new List<MovieClip>();
	private List<MovieClip> trees = new List<MovieClip>();
	private List<MovieClip> flowers = new List<MovieClip>();
	private List<MovieClip> dyr = new List<MovieClip>();
	
	
	MovieClip currentParrent;
	void Start(){
		flowerClick = Resources.Load ("sound/efx/bg_flower") as AudioClip;
		sunClick = Resources.Load ("sound/efx/bg_sun") as AudioClip;
		cloudClick = Resources.Load ("sound/efx/bg_sky") as AudioClip;
		treeClick = Resources.Load ("sound/efx/bg_tree2") as AudioClip;
		craneClick = Resources.Load ("sound/efx/bg_crane") as AudioClip;
		goatClick = Resources.Load ("sound/efx/bg_goat") as AudioClip;
		chickenClick = Resources.Load ("sound/efx/bg_chicken") as AudioClip;
		cowClick = Resources.Load ("sound/efx/bg_cow") as AudioClip;
		sheepClick = Resources.Load ("sound/efx/bg_sheep") as AudioClip;
	}
	
	/// <summary>
	/// Scans only the direct children of m: names starting "sky" and ending "Mc" become clouds held
	/// on frame 1, and one starting "sol" and ending "Mc" becomes the sun, a later match replacing
	/// an earlier one.
	/// </summary>
	public void findCloudMcs(MovieClip m){
		for(int i=0; i < m.numChildren;i++){
			if(m.getChildAt(i).name.StartsWith("sky") &&  m.getChildAt(i).name.EndsWith("Mc")) 
			{
				MovieClip mc = m.getChildAt(i) as MovieClip;
				mc.gotoAndStop(1);
				clouds.Add(mc);
				
			}

			if(m.getChildAt(i).name.StartsWith("sol") &&  m.getChildAt(i).name.EndsWith("Mc")) 
			{
				sun = m.getChildAt(i) as MovieClip;
				sunFound =true;
			}
		}
		addListeners();	
	}
	
	/// <summary>
	/// Same kind of scan for trees, animals ("dyr...Mc") and the crane, which is matched by the
	/// "crainMc" prefix alone; all three are held on frame 1.
	/// </summary>
	public void findTreeMCs(MovieClip m){
		
		for(int i=0; i < m.numChildren;i++){
			if(m.getChildAt(i).name.StartsWith("duploTree") &&  m.getChildAt(i).name.EndsWith("Mc"))
			{	
				MovieClip mc = m.getChildAt(i) as MovieClip;
				mc.gotoAndStop(1);
				trees.Add(mc);
				
			}
			
			if(m.getChildAt(i).name.StartsWith("crainMc") ) 
			{
				crane = m.getChildAt(i) as MovieClip;
				crane.gotoAndStop(1);
				craneFound = true;
			}
				if(m.getChildAt(i).name.StartsWith("dyr") &&  m.getChildAt(i).name.EndsWith("Mc")){
                MovieClip mc = m.getChildAt(i) as MovieClip;   	
				mc.gotoAndStop(1);
				dyr.Add (mc);
			}
		}
		addListeners();

	}
	
	/// <summary>
	/// Unlike the other scans, flowers are not stopped on frame 1 here.
	/// </summary>
	public void findFlowersMCs(MovieClip m){
		
		for(int i=0; i < m.numChildren;i++){
			if(m.getChildAt(i).name.StartsWith("flower") &&  m.getChildAt(i).name.EndsWith("Mc")) flowers.Add(m.getChildAt(i) as MovieClip);
		}
		addListeners();
	}
	
	/// <summary>
	/// Walks all four lists plus the sun and crane when found, registering the down and up handlers
	/// on each; the crane gets only the down handler, so releasing it starts no bounce.
	/// </summary>
	private void addListeners(){
		
		for(int i=0;i < clouds.Count;i++){
			clouds[i].mouseEnabled=true;
			clouds[i].addEventListener(MouseEvent.MOUSE_DOWN, bgClick);
			clouds[i].addEventListener(MouseEvent.MOUSE_UP, bgClickUP);
		}
		
		for(int i=0;i < trees.Count;i++){
			trees[i].mouseEnabled=true;
			trees[i].addEventListener(MouseEvent.MOUSE_DOWN, bgClick);
			trees[i].addEventListener(MouseEvent.MOUSE_UP, bgClickUP);

		}
		
		for(int i=0; i < flowers.Count;i++){
			flowers[i].mouseEnabled=true;
			flowers[i].addEventListener(MouseEvent.MOUSE_DOWN, bgClick);
			flowers[i].addEventListener(MouseEvent.MOUSE_UP, bgClickUP);

		}
		for(int i=0; i < dyr.Count;i++){
			dyr[i].mouseEnabled=true;
			dyr[i].addEventListener(MouseEvent.MOUSE_DOWN, bgClick);
			dyr[i].addEventListener(MouseEvent.MOUSE_UP, bgClickUP);

		}
		if(sunFound){
			sun.mouseEnabled=true;	
			sun.addEventListener(MouseEvent.MOUSE_DOWN, bgClick);
			sun.addEventListener(MouseEvent.MOUSE_UP, bgClickUP);
		}
		if(craneFound){
			crane.mouseEnabled=true;
			crane.addEventListener(MouseEvent.MOUSE_DOWN, bgClick);
		}
	}
	
	/// <summary>
	/// Dispatches on the clicked clip's name, first match wins. Setting looping to false makes an
	/// animation run once; the isPlaying check lets a click during playback replay the sound
	/// without restarting the animation, except for the crane, whose sound only plays when it
	/// starts.
	/// </summary>
	private void bgClick(CEvent e){
		/*
		 * Toggle cross promotion campaign
		 */
		if (CrossPromotionSettings.isActive) return;
		
		MovieClip mc =e.currentTarget as MovieClip;
		if (mc.name.StartsWith ("sky") && mc.name.EndsWith ("Mc")) 
		{
			LevelController.Instance.audio.PlayOneShot(cloudClick);
			mc.looping =false;
			if (!mc.isPlaying){
				mc.gotoAndPlay (1);
				}
		} 
		else if (mc.name.StartsWith ("duploTree") && mc.name.EndsWith ("Mc") && !tweening) {
			LevelController.Instance.audio.PlayOneShot(treeClick);
			mc.looping = false;
			if (!mc.isPlaying) {
				// Jumps to the "click" label before playing, so the animation starts there rather
				// than at frame 1.
				mc.setFrameLabel("click");
				mc.play ( );
			}
		} 
		else if(mc.name.StartsWith ("dyr") && mc.name.EndsWith ("Mc")){
			// The sound is picked by substring; a "dyr...Mc" clip containing none of these names
			// animates silently.
			if(mc.name.Contains("Sheep")){
				LevelController.Instance.audio.PlayOneShot(sheepClick);
			}else if(mc.name.Contains("Cow")){
				LevelController.Instance.audio.PlayOneShot(cowClick);
				}
			else if (mc.name.Contains("Goat")){
				LevelController.Instance.audio.PlayOneShot(goatClick);	
				}
			else if (mc.name.Contains("Chicken")){
				LevelController.Instance.audio.PlayOneShot(chickenClick);
				}
			mc.looping = false;
			if (!mc.isPlaying) {
				mc.setFrameLabel("click");
				mc.play ();
			}
				
		}
		else if (mc.name.StartsWith ("flower") && mc.name.EndsWith ("Mc")) {
			// Flowers and the sun only get a sound on press; their visual response is the bounce
			// in bgClickUP.
			LevelController.Instance.audio.PlayOneShot(flowerClick);
		} 
		else if (mc.name.StartsWith ("sol") && mc.name.EndsWith ("Mc")) {
			LevelController.Instance.audio.PlayOneShot(sunClick);
		} 
		else if (mc.name.StartsWith ("crain") && mc.name.EndsWith ("Mc")) {
			mc.looping = false;
			if (!mc.isPlaying) {
				mc.gotoAndPlay (1);
				LevelController.Instance.audio.PlayOneShot(craneClick);
			}
		}
		

	}
	
	void bgClickUP(CEvent e){
		/*
		 * Toggle cross promotion campaign
		 */
		if (CrossPromotionSettings.isActive) return;
		
		
		MovieClip mc =e.currentTarget as MovieClip;
		
		// Records the clip's size at release, before the scale is reset below; bgBackToNormal uses
		// it as the size to shrink back to.
		OrigSize sender = new OrigSize(mc);
		
		if( mc.name.StartsWith ("duploTree") && mc.name.EndsWith ("Mc") && !tweening){
			// Scale is forced to 1 first, so the target is always 1.5 times that; removeTweens
			// drops any pending tween on the clip before the new one starts.
			mc.scaleX =1;
			mc.scaleY =1;
			tweening=true;
			Tweener.removeTweens(mc);
		
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleY", 1.5f*mc.scaleY, "transition", "easeOutSine"));
			// Only this tween gets the completion callback, which passes the recorded OrigSize to
			// bgBackToNormal after 0.3 seconds.
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleX", 1.5f*mc.scaleY, "transition", "easeOutSine")).OnComplete(bgBackToNormal, sender);
		}else if( mc.name.StartsWith ("flower") && mc.name.EndsWith ("Mc") && !tweening){
			mc.scaleX =1;
			mc.scaleY =1;
			tweening=true;
			Tweener.removeTweens(mc);
		
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleY", 1.5f*mc.scaleY, "transition", "easeOutSine"));
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleX", 1.5f*mc.scaleY, "transition", "easeOutSine")).OnComplete(bgBackToNormal, sender);
		}else if( mc.name.StartsWith ("sol") && mc.name.EndsWith ("Mc") && !tweening){
			tweening=true;
			mc.scaleX =1;
			mc.scaleY =1;
			Tweener.removeTweens(mc);
			
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleY", 1.5f * mc.scaleY, "transition", "easeOutSine"));
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleX", 1.5f *mc.scaleY, "transition", "easeOutSine")).OnComplete(bgBackToNormal, sender);
		}
	
	}
	/*
	 * This object is to save the original width, height of the object - makes it possible to have objects of different 
	 * sizes handled by teh same code
	 *
	 */
	class OrigSize{
		public MovieClip mc;
		public float origWidth;
		public float origheight;
		public OrigSize(MovieClip _mc){
			this.mc =_mc;
			origWidth = _mc.width;
			origheight = _mc.height;
		}
	}
	/// <summary>
	/// Shrinks the clip back toward its recorded size by scaling in proportion. Example: released
	/// at scale 1 with height 100, the clip grows to scale 1.5 and height 150, so the target is
	/// 100/150*1.5 = 1.
	/// </summary>
	void bgBackToNormal(object m){
		
		OrigSize sender = m as OrigSize;
		MovieClip mc = sender.mc;
		Tweener.removeTweens(mc);
		if( mc.name.StartsWith ("duploTree") && mc.name.EndsWith ("Mc")){
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleY", sender.origheight/mc.height*mc.scaleY, "transition", "easeOutSine"));
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleX", sender.origheight/mc.height*mc.scaleY, "transition", "easeOutSine")).OnComplete(tweenEnd);
		}else if( mc.name.StartsWith ("flower") && mc.name.EndsWith ("Mc")){
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleY", sender.origheight/mc.height*mc.scaleY, "transition", "easeOutBounce"));
			// Flowers scale x from the recorded width, while trees and the sun derive both axes
			// from the height.
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleX", sender.origWidth/mc.width*mc.scaleX, "transition", "easeOutBounce")).OnComplete(tweenEnd);
		}else if( mc.name.StartsWith ("sol") && mc.name.EndsWith ("Mc")){
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleY", sender.origheight/mc.height*mc.scaleY, "transition", "easeOutBounce"));
			Tweener.addTween(mc, Tweener.Hash("time", .3f, "scaleX", sender.origheight/mc.height*mc.scaleY, "transition", "easeOutBounce")).OnComplete(tweenEnd);
		}
	}
	
	/// <summary>
	/// Runs after the shrink tween, releasing the shared guard so the next tree, flower or sun
	/// bounce can start.
	/// </summary>
	private void tweenEnd(){
		tweening = false;
	}
	private void Update () {	
		
	}
}
