using UnityEngine;

/// <summary>
/// A sprite of the atlas in the scene tree: free-standing (drawn by the manager), or under a FlashMovieClip, where
/// it stands for the clip's frame sprite of the same instance name (visible false hides that sprite).
/// </summary>
public class FlashSprite : FlashDisplayObject
{
	public TPSpriteManager.TPSprite sprite;
	public string spriteInfoName;				// the atlas name of the sprite
	public FlashMovieClip parentMC;				// the clip this sprite belongs to, if it is under one

	void OnEnable()
	{
		findMother();
		parentMC = transform.parent != null ? transform.parent.GetComponent<FlashMovieClip>() : null;
		if( mother != null ) mother.registerSprite(this);
	}
}
