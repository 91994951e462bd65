/*
 * Moves one confetti clip down and spins it each frame while state is 1, and sends it back to the
 * top whenever it falls past y 800.
 */
using UnityEngine;
using pumpkin.events;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.text;
using pumpkin.tweener;

public class ConfettiScrap : MonoBehaviour 
{


	public MovieClip 					mc;
	
	private float 						speed;
	private float 						rotSpeed;
	private ConfettiShower 				spawner;
	private int 						state;
	
	
	void Start ()
	{
	
	}
	
	void Update () 
	{
		if (state == 1)
		{
			float delta = Time.deltaTime;
			
			mc.y += speed * delta;
			mc.rotation += rotSpeed * delta;
			
			if (mc.y > 800)
			{
				reset();
			}
		} 
	}


	public void init(int _typeId, ConfettiShower _spawner)
	{
		spawner = _spawner;
		
		mc = new MovieClip("flas/endScreen.swf:McConfetti" + _typeId);
				
		reset();

		state = 1;
	}
	

	private void reset()
	{
		// After the spawner stops (state 3), a scrap recycles only while a random draw in
		// 0..STOP_DURATION beats the time since the stop, so fewer return over time; e.g. 1.5 s
		// into a 3 s stop, about half do.
		if (spawner.state != 3||  UnityEngine.Random.Range(0f, spawner.STOP_DURATION) > Time.realtimeSinceStartup - spawner.stopTime)
		{
			mc.x = UnityEngine.Random.Range(0f,1364f);
			mc.y = -25;
			speed = UnityEngine.Random.Range(100f,200f);
			rotSpeed = UnityEngine.Random.Range(-90f,90f);
		}
		else
		{
			state = 2;
			
			mc.y = mc.y+100;
			spawner.mc.removeChild(mc);
			
		}
	}
	

	public void kill()
	{
	}
}
