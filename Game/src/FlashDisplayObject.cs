using UnityEngine;

/// <summary>What a FlashMovieClip and a FlashSprite share: the manager that draws it, its instance name, and its mesh.</summary>
public class FlashDisplayObject : MonoBehaviour
{
	public FlashAnimationManager mother;		// the manager that draws this object
	public string instanceName;					// the instance name in its parent clip's frames
	public bool visible = true;
	public FlashMovieClip.eMeshGenerationType meshGeneration = FlashMovieClip.eMeshGenerationType.none;
	public int spritesAllocated;				// quads allocated in this object's own mesh

	/// <summary>The manager above this object in the scene tree, when none was given.</summary>
	protected void findMother()
	{
		for( Transform t = transform.parent; t != null && mother == null; t = t.parent )
		{
			mother = t.GetComponent<FlashAnimationManager>();
		}
	}
}
