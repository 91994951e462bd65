/*
 * On start, applies Main's frame rate, logs an analytics event and instantiates Main's main menu
 * prefab.
 */
using UnityEngine;

using pumpkin.events;
using pumpkin.display;
using pumpkin.text;
using pumpkin.utils;

public class IntroScreen : MonoBehaviour
{
	void Start ()
	{
		Application.targetFrameRate = Main.Instance.frameRate;
		STFAnalytics.LogEvent("IntroScreen started");
		
		Instantiate(Main.Instance.mainMenu);	
	}
	
	void Update ()
	{
	
	}
}
