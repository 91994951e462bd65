/*
 * Spawns confetti scraps into one shared container. After init sets state 1, Update adds a scrap
 * every 0.02 s, cycling type ids 0 to 4, until 250 exist and state becomes 2. stop sets state 3
 * and records the time that scraps compare against when deciding whether to retire.
 */
using UnityEngine;
using pumpkin.events;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.text;
using pumpkin.tweener;

public class ConfettiShower : MonoBehaviour 
{ 	
	public DisplayObjectContainer 		mc;
	private GameObject 					goConfettiScraps;
	private int 						MAX_NB_SCRAPS = 250;
	private float 						scrapDelay = 0.02f;
	private int 						nbScraps;
	private float 						timeSinceLastScrap;
	public float 						stopTime;
	public float 						STOP_DURATION;
	public int 							state;

	
	void Start ()
	{
		STOP_DURATION = 3;
		
		nbScraps = 0;
		timeSinceLastScrap = 0;
	}
	
	
	void Update () 
	{
		if (state == 1)
		{
			timeSinceLastScrap += Time.deltaTime;
			if (timeSinceLastScrap >= scrapDelay)
			{
				timeSinceLastScrap = 0;
				spawnScrap(nbScraps % 5);
				nbScraps++;
				
				if (nbScraps >= MAX_NB_SCRAPS)
				{
					state = 2;
				}
			}
		}
	
	}
	
	public void init()
	{
		mc = new DisplayObjectContainer();
		goConfettiScraps = new GameObject("goConfettiScrapsHolder");
		
		state = 1;
	}
	
	
	private void spawnScrap(int _typeId)
	{	
		// Every scrap component sits on this single holder object, so destroying it in kill
		// removes all scraps at once.
		ConfettiScrap scrap = goConfettiScraps.AddComponent("ConfettiScrap") as ConfettiScrap;
		scrap.init(_typeId, this);

		mc.addChild(scrap.mc);		
	}
	
	public void stop()
	{
		state = 3;
		stopTime = Time.realtimeSinceStartup;
	}
	
	
	public void kill()
	{
		Object.DestroyImmediate(goConfettiScraps);
	}
}
