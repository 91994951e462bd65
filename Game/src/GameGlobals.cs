/*
 * Holds progress and train state that scenes share, in one component that persists across loads.
 * The Instance getter creates a GameGlobals object on first use, and Awake keeps it alive through
 * level changes. Scenes read and write its flags, positions and the shared locomotive clip
 * directly.
 */
using UnityEngine;
using System.Collections.Generic;
using pumpkin.display;

public class GameGlobals : MonoBehaviour {
    public static GameGlobals instance;
    public bool firstTimePlaying = true;
    public int passengerStationNumber = 1;
    public float passengerScaleInTrain = 1;

    public int currentScene;

    public bool bridgeCompleted;
    public bool obstaclesCompleted;
    public bool topDownCompleted;
    public bool tipperCompleted;
    public bool passengersCompleted;

    public int numPassengersOnBoard;
    public int currentNumPassengersOnBoard;

    /// <summary>
    /// Stays null until init is called.
    /// </summary>
    public List<int> lsRemainingPassengerIdxs;

    public bool boardedPassengers;
    public bool atStation;
    public bool gotCargo;
    public bool gotTipperCargo;
    public bool gotPassenger;

    public MovieClip locomotive;
    public MovieClip firstCart, secondCart, thirdCart;

    public Vector2 locoPos;
    public Vector2 cartPos1, cartPos2, cartPos3;
    public MovieClip firstCargo, secondCargo, thirdCargo;
    public Vector2 cargoPos1, cargoPos2, cargoPos3;

    public float speed;

    public float speedControlPos;
    public float speedControlRotation;

    public static GameGlobals Instance {
        get {
            // instance is assigned only here, so code reading the public field directly gets null
            // until Instance has been read once.
            if (instance == null) {
                instance =
                  new GameObject("GameGlobals").AddComponent<GameGlobals>();
                
            }
            return instance;
        }
    }

    void Awake() {
        // Keeps the holding GameObject alive across Application.LoadLevel, such as the load of the
        // main menu.
        DontDestroyOnLoad(this);
    }

    // Use this for initialization
    void Start()
	{	
	}

    public void init()
    {
        lsRemainingPassengerIdxs = new List<int>();
    }

    // Update is called once per frame
    void Update()
	{	
	}
}
