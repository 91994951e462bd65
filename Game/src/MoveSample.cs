/*
 * Moves its GameObject 2 units along x and back, endlessly, via iTween.
 */
using UnityEngine;
public class MoveSample : MonoBehaviour{
	void Start (){
		iTween.MoveBy (gameObject, iTween.Hash ("x", 2, "easeType", "easeInOutExpo", "loopType", "pingPong", "delay", .1));
	}
}
