using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One instance of an animation sequence of its manager. While playing, it steps curFrame on at frameRate and
/// reports each frame it enters that is labelled sound_X or soundevent_X to its manager as the sound event X.
/// Its sprites go into the manager's mesh, its own mesh or its parent clip's mesh (meshGeneration).
/// </summary>
public class FlashMovieClip : FlashDisplayObject
{
	public enum eMeshGenerationType { none, ownMesh, includeInParent }	// none: the manager's mesh

	public string movieclipname;				// the name of its sequence
	public FlashAnimationManager.FlashAnimationSequence myseq;
	public float curFrame;						// 0-based; the sequence wraps it
	public bool playing = true;
	public float frameRate = 24;				// frames per second
	public int depth;							// larger is further behind among its siblings
	public FlashMovieClip mcparent;				// the clip on the parent object, if any
	public FlashMovieClip displayInMovieclip;	// for includeInParent: the clip whose mesh shows this one
	public bool includeChildMovieclips = true;
	public bool lockPosition = true, lockRotation = true, lockScale = true;	// the frames drive a nested clip's transform
	public float alpha = 1;
	public FlashSprite[] spriteChildren = new FlashSprite[0];
	public List<FlashDisplayObject> onTop = new List<FlashDisplayObject>();	// instances drawn above the frame's other sprites

	void OnEnable()
	{
		findMother();
		mcparent = transform.parent != null ? transform.parent.GetComponent<FlashMovieClip>() : null;
		List<FlashSprite> sprites = new List<FlashSprite>();
		for( int k=0; k<transform.childCount; k++ )
		{
			FlashSprite fs = transform.GetChild(k).GetComponent<FlashSprite>();
			if( fs != null ) sprites.Add(fs);
		}
		spriteChildren = sprites.ToArray();
		if( mother != null ) mother.registerMovieClip(this);
	}

	void Update()
	{
		if( !playing ) return;
		int from = (int)curFrame;
		curFrame += Time.deltaTime * frameRate;
		if( mother == null || myseq == null || myseq.frames.Length == 0 ) return;
		for( int f = from+1; f <= (int)curFrame; f++ )
		{
			string[] parts = myseq.frames[f % myseq.frames.Length].label.Split('_');
			if( (parts[0] == "sound" || parts[0] == "soundevent") && parts.Length > 1 ) mother.OnMovieClipSoundEvent(parts[1], this);
		}
	}

	public void setMySequence( FlashAnimationManager.FlashAnimationSequence seq )
	{
		myseq = seq;
	}

	/// <summary>Called before each mesh refresh; no sprite in this project is marked disableable, so there is nothing to do.</summary>
	public void disableAllDisableableSprites()
	{
	}

	public bool isSpriteOnTop( TPSpriteManager.TPSprite s )
	{
		foreach( FlashDisplayObject fdo in onTop )
		{
			if( fdo != null && fdo.instanceName == s.instanceName ) return true;
		}
		return false;
	}

	/// <summary>The clips on this object's direct children.</summary>
	public FlashMovieClip[] getChildren()
	{
		List<FlashMovieClip> children = new List<FlashMovieClip>();
		for( int k=0; k<transform.childCount; k++ )
		{
			FlashMovieClip mc = transform.GetChild(k).GetComponent<FlashMovieClip>();
			if( mc != null ) children.Add(mc);
		}
		return children.ToArray();
	}

	/// <summary>The sprite to queue for one of this clip's frame sprites: the frame's own.</summary>
	public TPSpriteManager.TPSprite spriteWasQueued( TPSpriteManager.TPSprite s, float[] masterTrans2D, Transform masterTrans )
	{
		return s;
	}
}
