using UnityEngine;
public class SampleInfo : MonoBehaviour{
	void OnGUI (){
		// Make a label that can display text:
        GUILayout.Label("iTween can spin, shake, punch, move, handle audio, fade color and transparency \nand much more with each task needing only one line of code.");
        
		// Label and button sit on one row only between BeginHorizontal and EndHorizontal; the two
		// calls must stay paired every frame.
		GUILayout.BeginHorizontal();
        GUILayout.Label("iTween works with C#, JavaScript and Boo. For full documentation and examples visit:");
        
        // Make a button that can encourage the user to visit the iTween website:
        if(GUILayout.Button("http://itween.pixelplacement.com")){
            // Runs only on the frame the button reports a click.
            Application.OpenURL("http://itween.pixelplacement.com");
        }
        GUILayout.EndHorizontal();
    }
}
