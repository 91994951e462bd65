/*
 * Loads Flash-exported animation data, from either an XML asset or a binary asset, into named
 * sequences of frames of sprites, then rebuilds meshes from it on every Update. OnEnable and
 * refreshAll refresh atlas data, animation data, the movie clip list and the sprite list in that
 * order, so that parsing can resolve sprite info and clips can find their sequences by name.
 * refreshMeshes first queues every clip and sprite bound for the manager's shared mesh and builds
 * it with a single refreshMesh call. It then gives each own-mesh clip or sprite a cleared queue
 * and builds that mesh on its own GameObject. The sprite queue, clearAllSprites and refreshMesh
 * come from TPSpriteManager and are shared by every build, so each queue must be built before the
 * next clear.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using System.IO;
using System.Globalization;

[ExecuteInEditMode]
public partial class FlashAnimationManager : TPSpriteManager
{
   public static string version = "0.52";

   																//  the XML data that describes the animations
	public TextAsset animationxml;

	public TextAsset animationcomp;

	public string baseName; // used when refreshing
  
	public enum eDepthSortMode {
		byDepthValue,		//!<手动控制深度值
		byLocalZ,			//!<Z轴方向深度
	};
	/// <summary>
	/// Selects the comparer that getSortedScenetreeList uses on siblings: byDepthValue compares
	/// each clip's depth field, byLocalZ its local z. Both put the larger value first.
	/// </summary>
	public eDepthSortMode depthSortMode = eDepthSortMode.byDepthValue;

   /// <summary>
   /// Replaced as a whole by each XML or binary read. getSequence returns the first sequence with a
   /// matching name, so a later sequence with a duplicate name is never found.
   /// </summary>
   public List<FlashAnimationSequence> sequences = new List<FlashAnimationSequence>();                 // hold all the frame data read from the XML

   /// <summary>
   /// Once set, refreshAnimationData skips parsing while playing. In the editor it parses again on
   /// every call.
   /// </summary>
   private bool animationDataLoaded = false;												// have we read the data node?

   /// <summary>
   /// Filled by registerMovieClip and refreshMovieClipList. refreshMeshes iterates a copy of this
   /// list every frame.
   /// </summary>
   public List<FlashMovieClip> movieClips = new List<FlashMovieClip>();
   /// <summary>
   /// registerSprite adds only sprites with no parent clip. Sprites inside a clip are drawn through
   /// that clip's sequence instead.
   /// </summary>
   public List<FlashSprite> sprites = new List<FlashSprite>();									// all the sprites that may end up in the meshes

   void Awake()																					// called when object is created
   {
      Application.targetFrameRate = 60;
	  
	  // In play mode each child clip drops its mesh and its allocation count is set to zero, so
	  // the first refreshMesh builds from scratch.
	  if( Application.isPlaying )
	  {
		  FlashMovieClip[] mcs = GetComponentsInChildren<FlashMovieClip>();
		  foreach( FlashMovieClip mc in mcs )
		  {
			  if( mc.GetComponent<MeshFilter>() != null ) mc.GetComponent<MeshFilter>().mesh = null;
			  mc.spritesAllocated = 0;
		  }
		  
		  bool doHighRes = true;
          if (doHighRes&&renderer != null)
		  {
              string texturename = renderer.material.mainTexture.name;
			  // Drops the last 7 characters of the texture name and appends "texture_hirez"; a
			  // shorter name is kept whole.
			  if( texturename.Length >= 7 ) texturename = texturename.Substring(0, texturename.Length-7);
			  texturename = texturename+"texture_hirez";
			  
			  // Resources.Load yields null when no resource has that name, and the renderer then
			  // keeps its current material and texture.
			  Texture t = Resources.Load(texturename) as Texture;
			  if( t != null )
			  {
				// An instantiated copy of the material is assigned before its _MainTex is swapped.
				renderer.material = Instantiate(renderer.material) as Material;
				
				renderer.material.SetTexture("_MainTex", t);
			  }
		  }
          }
      }

	  void OnApplicationQuit()
	  {
		  // Performs the same reset as Awake: on quit each child clip's mesh is dropped and its
		  // allocation count is set to zero.
		  FlashMovieClip[] mcs = GetComponentsInChildren<FlashMovieClip>();
		  foreach( FlashMovieClip mc in mcs )
		  {
			  if( mc.GetComponent<MeshFilter>() != null ) mc.GetComponent<MeshFilter>().mesh = null;
			  mc.spritesAllocated = 0;
		  }
		 
	  }
	  
	  public string[] getMovieclipNameList()
	  {
		  List<string> names = new List<string>();
		  // A null sequence list returns null rather than an empty array, so callers must check
		  // for it.
		  if( sequences==null ) return null;
		  foreach( FlashAnimationSequence seq in sequences )
		  {
			  names.Add(seq.name);
		  }
		  return names.ToArray();
	  }
	  
	  static int compareMCByZDepth( FlashMovieClip x, FlashMovieClip y)
	  {
		// Sorts descending. With z values 5 and 2, the clip at 5 comes first.
		if( x.transform.localPosition.z < y.transform.localPosition.z ) return +1;
		else if( x.transform.localPosition.z > y.transform.localPosition.z ) return -1;
		
		return 0;
	  }
	  
	  static int compareMCByDepth( FlashMovieClip x, FlashMovieClip y)
	  {
	    // Sorts descending. A clip with depth 3 comes before a sibling with depth 1.
	    if( x.depth < y.depth ) return +1;
		else if( x.depth > y.depth ) return -1;
		
		return 0;
	  }
	   
    void refreshSpriteList()
    {
		// Walks backwards so that RemoveAt doesn't shift entries not yet visited. Unity's null
		// test also matches destroyed components.
		for( int k=sprites.Count-1; k>=0; k-- )
		  {
			  if( sprites[k]==null ) sprites.RemoveAt(k);
		  }
	}
	
	void refreshMovieClipList()
	{
		FlashMovieClip[] mcs = getSortedScenetreeList();
		
		foreach( FlashMovieClip m in mcs )
		{
			// Only clips without a cached sequence do the name lookup, and the lookup uses
			// movieclipname. Newly found clips are appended in scene-tree order.
			if( m.myseq == null ) m.setMySequence(getSequence(m.movieclipname));    //根据mc素材名 搜索序列
			if( movieClips.IndexOf(m) == -1) movieClips.Add(m);
		}
		
		for( int k=movieClips.Count-1; k>=0; k-- )
		{
			if( movieClips[k]==null ) movieClips.RemoveAt(k);
		}
	}
	
	/// <summary>
	/// Called with no arguments, it starts at this manager's transform, fills a new list and
	/// returns it. Recursive calls pass the list along and return null. Each node adds its own
	/// FlashMovieClip, then recurses into sorted children that have the component. For example,
	/// children at depths 1 and 3 give the depth-3 child and its whole subtree before the depth-1
	/// child. A child without a FlashMovieClip isn't descended into.
	/// </summary>
	FlashMovieClip[] getSortedScenetreeList( Transform target=null, List<FlashMovieClip> thelist=null)
	{
		if( thelist==null )
		{
			thelist = new List<FlashMovieClip>();
			getSortedScenetreeList(transform, thelist);
			return thelist.ToArray();
		}		
		
		FlashMovieClip m = target.GetComponent<FlashMovieClip>();
		if( m !=null ) thelist.Add(m);
		List<FlashMovieClip> sortedChildList = new List<FlashMovieClip>();
		for( int k=0; k<target.transform.childCount; k++ )
		{
			FlashMovieClip childm = (target.transform.GetChild(k)).GetComponent<FlashMovieClip>();
			if( childm!=null ) sortedChildList.Add(childm);
		}
		
		if( depthSortMode == eDepthSortMode.byLocalZ ) sortedChildList.Sort(compareMCByZDepth);
		else sortedChildList.Sort(compareMCByDepth);
		
		foreach(FlashMovieClip s in sortedChildList )
		{
			getSortedScenetreeList(s.transform, thelist);
		}
		
		return null;
	}
	
	public void registerSprite( FlashSprite fs )
	{
		// Duplicates are ignored, and sprites owned by a clip are never listed.
		if( fs.parentMC!=null ) return;
		if( sprites.IndexOf(fs) == -1 ) sprites.Add(fs);
	}
	
	public void registerMovieClip( FlashMovieClip fmc )
	{
		if( movieClips.IndexOf(fmc) == -1 ) movieClips.Add(fmc);
		// List.Remove drops only the first null entry on each call.
		movieClips.Remove(null);
	}
	
	void queueSpriteForManager( FlashSprite fs, float[] masterTrans2D=null, Transform masterTrans=null )
	{
		// The TPSprite is created lazily from spriteInfoName on first use and then reused. The
		// given transform, which may be null, is passed through to putSpriteInList.
		if( fs.sprite == null )
		{
			fs.sprite = new TPSpriteManager.TPSprite();
			fs.sprite.info = getSpriteInfo(fs.spriteInfoName);
		}
		
		putSpriteInList( fs.sprite, masterTrans );					// let the manager help with generating the mesh specific to this anim sprite
	}

   /// <summary>
   /// The editor and play branches choose shared-mesh items differently. In the editor only
   /// meshGeneration none is shared. In play mode everything except ownMesh and includeInParent is
   /// shared. Clips with an mcparent are skipped in every pass because their parent's sequence
   /// reaches them. includeInParent clips are queued when their display parent's sequence runs.
   /// </summary>
   public void refreshMeshes()
   {		
		clearAllSprites();																		// empty out sprite queue
        // Iterates a snapshot array, so clips registered during this build don't change the pass.
        FlashMovieClip[] mcs = movieClips.ToArray();
        foreach( FlashMovieClip mc in mcs )
        {
            mc.disableAllDisableableSprites();
        }

		if( !Application.isPlaying )											//  If we aren't playing, such as in the editor
		{
			clearAllSprites();		 //刷新列表

			foreach( FlashMovieClip mc in mcs )
			{
				if( mc==null) continue;
				if (mc.mcparent != null) continue;
				if (!mc.gameObject.activeInHierarchy) continue;
				if (mc.meshGeneration == FlashMovieClip.eMeshGenerationType.includeInParent) continue;
				if (mc.meshGeneration != FlashMovieClip.eMeshGenerationType.none) continue;
				if( mc.myseq==null ) mc.setMySequence(getSequence(mc.movieclipname));
				if( mc.myseq==null ) continue;
				mc.disableAllDisableableSprites();
				mc.myseq.setFrame((int)mc.curFrame);				//get the animation to update its parameters to the frame we want
				mc.myseq.includeChildren = mc.includeChildMovieclips;											
				// A shared-mesh clip starts from the identity matrix with its own transform as the
				// master transform.
				mc.myseq.queueSpritesForManager(mc, TPSpriteManager.getIdentity(), mc.transform);		//将对应序列的所有数据 放入容器中 
			}
		  
			foreach( FlashSprite s in sprites )
			{
				if( s==null) continue;
				if( !s.gameObject.activeInHierarchy ) continue;
				if( s.meshGeneration != FlashMovieClip.eMeshGenerationType.none ) continue;
				
				queueSpriteForManager(s, TPSpriteManager.getIdentity(), s.transform);
			}
		  
			// Every shared-mesh clip and sprite queued above ends up in one mesh on the manager's
			// object. The allocation count is passed by ref so that refreshMesh can update it.
			refreshMesh(gameObject, ref spritesAllocated);															// makes our mesh for us
			
			foreach( FlashMovieClip mc in mcs )
			{
				if( mc==null ) continue;
				if( !mc.gameObject.activeInHierarchy ) continue;
				if( mc.meshGeneration == FlashMovieClip.eMeshGenerationType.includeInParent ) continue;
				if( mc.meshGeneration == FlashMovieClip.eMeshGenerationType.none ) continue;
				if( mc.myseq==null ) 
				{
					mc.setMySequence(getSequence(mc.movieclipname));
					if( mc.myseq==null )
					{
						print("Object not valid: "+mc.name);
						continue;
					}
				}
				
				
			  	if( mc.mcparent != null ) continue;
				mc.disableAllDisableableSprites();
				// The queue is cleared before each own-mesh clip, so that sprites from the shared
				// pass or from the previous clip don't end up in this mesh.
				clearAllSprites();																				// empty out sprite queue
				mc.myseq.setFrame((int)mc.curFrame);												
				mc.myseq.includeChildren = mc.includeChildMovieclips;
				// No matrix or transform is passed, so queueSpritesForManager starts from its
				// identity default. The result is built onto the clip's own GameObject.
				mc.myseq.queueSpritesForManager(mc);																								// the sequence adds all its sprites to the manager
				refreshMesh(mc.gameObject, ref mc.spritesAllocated);																						// makes our mesh for us
			}
			
			foreach( FlashSprite s in sprites )
			{
				if( s==null) continue;
				if( !s.gameObject.activeInHierarchy ) continue;
				if( s.meshGeneration == FlashMovieClip.eMeshGenerationType.none ) continue;
				
				clearAllSprites();																				// empty out sprite queue
				// Own-mesh sprites are queued with a null transform and built on their own
				// GameObject.
				queueSpriteForManager(s, TPSpriteManager.getIdentity(), null);
				refreshMesh(s.gameObject, ref s.spritesAllocated);																						// makes our mesh for us
			}
		}
		else				// we are playing...
		{
		  	clearAllSprites();
		  
		  	// Play-mode shared pass: ownMesh and includeInParent clips are skipped here. The later
		  	// loop handles ownMesh clips.
		  	foreach( FlashMovieClip mc in mcs )
		  	{
				if( mc==null) continue;
				if (mc.mcparent != null) continue;
				if (!mc.gameObject.activeInHierarchy) continue;
				if (mc.meshGeneration == FlashMovieClip.eMeshGenerationType.ownMesh) continue;
				if (mc.meshGeneration == FlashMovieClip.eMeshGenerationType.includeInParent) continue;
				if( mc.myseq==null ) mc.setMySequence(getSequence(mc.movieclipname));
				if( mc.myseq==null ) continue;
				if (mc.mcparent != null) continue;
				mc.disableAllDisableableSprites();
			  	mc.myseq.setFrame((int)mc.curFrame);				//get the animation to update its parameters to the frame we want
				mc.myseq.includeChildren = mc.includeChildMovieclips;
			  	mc.myseq.queueSpritesForManager(mc, TPSpriteManager.getIdentity(), mc.transform);				// the sequence adds all its sprites to the manager
		  	}
		  
		  	foreach( FlashSprite s in sprites )
			{
				if( s==null) continue;
				if( !s.gameObject.activeInHierarchy ) continue;
				if( s.meshGeneration == FlashMovieClip.eMeshGenerationType.ownMesh ) continue;
				
				queueSpriteForManager(s, TPSpriteManager.getIdentity(), s.transform);
			}
		  	refreshMesh(gameObject, ref spritesAllocated);											// makes our mesh for us
		  
		  	foreach( FlashMovieClip mc in mcs )
		  	{
				if( mc==null ) continue;
				if( !mc.gameObject.activeInHierarchy ) continue;
				// Only ownMesh clips get a separate mesh in play mode. A clip whose sequence can't
				// be found is logged and skipped.
				if( mc.meshGeneration != FlashMovieClip.eMeshGenerationType.ownMesh ) continue;
				
				if( mc.myseq==null )
				{
					mc.setMySequence(getSequence(mc.movieclipname));
					if( mc.myseq==null )
					{
						Debug.Log("A movieclip was unexpectedly not there: "+mc.movieclipname);
						continue;
					}
				}
				if( mc.mcparent != null ) continue;
				clearAllSprites();																				// empty queue so we only have our sprites
				mc.disableAllDisableableSprites();
				mc.myseq.setFrame((int)mc.curFrame);												
				mc.myseq.includeChildren = mc.includeChildMovieclips;
				mc.myseq.queueSpritesForManager(mc);																								// the sequence adds all its sprites to the manager
				refreshMesh(mc.gameObject, ref mc.spritesAllocated);																						// makes our mesh for us
		  
		  	}
		  
		  	foreach( FlashSprite s in sprites )
			{
				if( s==null) continue;
				if( !s.gameObject.activeInHierarchy ) continue;
				// Builds each ownMesh sprite onto its own object after clearing the shared queue.
				if( s.meshGeneration != FlashMovieClip.eMeshGenerationType.ownMesh ) continue;
				
				clearAllSprites();
				queueSpriteForManager(s, TPSpriteManager.getIdentity(), null);
				refreshMesh(s.gameObject, ref s.spritesAllocated);																						// makes our mesh for us
			}
	  
		}
  }

    void Update()
    {
        // Because of ExecuteInEditMode, this rebuild also runs in the editor.
        refreshMeshes();
    }
	
	void OnEnable()
	{
	  	// The order matters: atlas data first, because parsing resolves sprite info through
	  	// getSpriteInfo. Animation data comes before the clip list, because clips look up their
	  	// sequences by name.
	  	clearAllSprites();
	  
		refreshAtlasData();
		refreshAnimationData();
	  	refreshMovieClipList();
		refreshSpriteList();
	}
	
	public void refreshAll()
	{
	  	clearAllSprites();
		refreshAtlasData();
		refreshAnimationData();
	  	refreshMovieClipList();
		refreshSpriteList();
	}
	//这个方法 大量调用
	public FlashAnimationSequence getSequence(string byname)
	{
		foreach( FlashAnimationSequence s in sequences )
		{
			if( s.name == byname ) return s;
		}
		
		return null;						// didn't find a matching sequence
	}


   //####################################################################################### Reading XML animation data section
   //这里开始解析xml场景数据
   public void refreshAnimationData( )
   {
	  if( animationDataLoaded && Application.isPlaying ) return;
	   
	  animationDataLoaded = true;
	   
	  float t = Time.realtimeSinceStartup;
	  // When both assets are set, the binary asset is read and the XML asset is ignored.
	  if( animationcomp != null )
	  {
	    Debug.Log("Using compressed!");
        ReadCompressedAnimation(animationcomp);
	    print("TIMING Parsed BINARY animation "+this.name+" time "+(Time.realtimeSinceStartup-t)+" isplaying: "+UnityEngine.Application.isPlaying);
	  }else
	  {
	    ReadXMLAnimation(true);
	    print("TIMING Parsed XML animation "+this.name+" time "+(Time.realtimeSinceStartup-t)+" isplaying: "+UnityEngine.Application.isPlaying);
	  }
   }

	public void ReadXMLAnimation( bool spanFrames )
	{
		float t = Time.realtimeSinceStartup;
		// The list is replaced before the null check, so with no XML asset the manager ends up
		// with no sequences.
		sequences = new List<FlashAnimationSequence>();												// this will hold the frame data, the manager will use this for running animations
		
		if( animationxml == null ) return;
		
		float t1 = Time.realtimeSinceStartup;
		FlashMovieClip[] mcs = getSortedScenetreeList();
		foreach( FlashMovieClip fmc in mcs )
		{
			// Cached sequences are cleared because the objects they point to are about to be
			// replaced.
			fmc.myseq = null;
		}
		
		XmlDocument doc = new XmlDocument();
		// With a null resolver, external DTDs and entities are not fetched during loading.
		doc.XmlResolver = null;
		doc.LoadXml(animationxml.text);
		
		float lastT = Time.realtimeSinceStartup;
		// Returns every element named sequence anywhere in the document, nested ones included.
		XmlNodeList nodel = doc.GetElementsByTagName("sequence");
		print("TIMING load xml time: "+(Time.realtimeSinceStartup-t));
		
		int numSprites = 0;
		List<TPSpriteManager.TPSprite> subsequenceSprites = new List<TPSpriteManager.TPSprite>();
		foreach (XmlNode seq in nodel )
		{
			FlashAnimationSequence newSequence = new FlashAnimationSequence(this);
			List<FlashAnimationFrame> thisSequenceFrames = new List<FlashAnimationFrame>();
			
			newSequence.name = seq.Attributes["name"].Value;
			
			XmlNodeList childNodes = seq.ChildNodes;
			foreach( XmlNode frameNode in childNodes )
			{
				// Only frame children are read; other child elements of a sequence are ignored.
				if( frameNode.Name != "frame" ) continue;
				
				FlashAnimationFrame newframe = new FlashAnimationFrame();
				// Frames are stored in document order, and getAnimFrame indexes by array position,
				// not by this number.
				newframe.flashframenum = int.Parse(frameNode.Attributes["num"].Value);
				// A missing label becomes an empty string, so getListOfSoundEvents can split every
				// label without a null check.
				newframe.label = frameNode.Attributes["label"] != null ? frameNode.Attributes["label"].Value : System.String.Empty;
				
				XmlNodeList thisFrameSprites = frameNode.ChildNodes;
				List<TPSpriteManager.TPSprite> spriteList = new List<TPSpriteManager.TPSprite>();
				foreach( XmlNode thissprite in thisFrameSprites )
				{
					TPSpriteManager.TPSprite animSprite = new TPSpriteManager.TPSprite();
					if( thissprite.Name == "subsequence" )
					{
						animSprite.spriteType = TPSpriteManager.TPSprite.eSpriteType.subsequence;
						animSprite.instanceName = thissprite.Attributes["name"].Value;
						// A subsequence sprite gets no atlas info. Its subsequence field is filled
						// later by matching this name against sequence names.
						subsequenceSprites.Add(animSprite);
					}
					else if( thissprite.Name == "sprite" )
					{
						animSprite.spriteType = TPSpriteManager.TPSprite.eSpriteType.sprite;
						string name = makeNameValid(thissprite.Attributes["spritename"].Value);
						animSprite.instanceName = thissprite.Attributes["instancename"].Value;
						animSprite.info = getSpriteInfo(name);
						animSprite.infoName = name;
						// Invariant culture makes numbers with a decimal point parse the same
						// under every locale.
						animSprite.alpha = float.Parse(thissprite.Attributes["alpha"].Value, CultureInfo.InvariantCulture);
					}
					else if( thissprite.Name == "refpoint" )
					{
						animSprite.spriteType = TPSpriteManager.TPSprite.eSpriteType.refpoint;
						animSprite.instanceName = thissprite.Attributes["name"].Value;
						animSprite.info = null;
					}
					
					animSprite.position.x = float.Parse(thissprite.Attributes["posx"].Value, CultureInfo.InvariantCulture);
					// posy is negated, which turns the export's downward y axis into Unity's
					// upward one. The binary reader doesn't negate posy.
					animSprite.position.y = -float.Parse(thissprite.Attributes["posy"].Value, CultureInfo.InvariantCulture);
					animSprite.rotation = float.Parse(thissprite.Attributes["angle"].Value, CultureInfo.InvariantCulture);
					animSprite.scale.x = float.Parse(thissprite.Attributes["scalex"].Value, CultureInfo.InvariantCulture);
					animSprite.scale.y = float.Parse(thissprite.Attributes["scaley"].Value, CultureInfo.InvariantCulture);
					animSprite.skew.x = float.Parse(thissprite.Attributes["skewx"].Value, CultureInfo.InvariantCulture);
					animSprite.skew.y = float.Parse(thissprite.Attributes["skewy"].Value, CultureInfo.InvariantCulture);
					animSprite.z = int.Parse(thissprite.Attributes["z"].Value);
					animSprite.framespan = int.Parse(thissprite.Attributes["framespan"].Value);

					spriteList.Add(animSprite);
					
					numSprites++;
				}
				
				newframe.sprites = spriteList.ToArray();
				
				thisSequenceFrames.Add(newframe);
			}
			newSequence.frames = thisSequenceFrames.ToArray();			
			
			// Sprites with framespan above 1 are copied into the following frames. Each is placed
			// before the first sprite whose z is not lower, and its framespan drops by one each
			// time. Example: z 2 with framespan 3 in frame 0, and frame 1 holds z 1 and 3. The
			// sprite is inserted at index 1 and its framespan becomes 2. It goes on to frame 2
			// with framespan 1 and stops there. The same TPSprite instance is shared by every
			// frame it spans.
			if( spanFrames )
			{
				lastT = Time.realtimeSinceStartup;
				List<TPSpriteManager.TPSprite> carriedSprites = new List<TPSpriteManager.TPSprite>();
				for( int k=0; k<newSequence.frames.Length; k++ )
				{
					FlashAnimationFrame thisf = newSequence.frames[k];
					List<TPSpriteManager.TPSprite> thisFrameList = new List<TPSpriteManager.TPSprite>();
					thisFrameList.AddRange(thisf.sprites);
					
					// handle the left-over sprites from the previous frame that have multiple frame spans
					foreach( TPSpriteManager.TPSprite s in carriedSprites )
					{
						int j=0;
						foreach( TPSpriteManager.TPSprite f in thisFrameList )
						{
							if( s.z > f.z ) j++;
							else break;
						}
					
						thisFrameList.Insert(j, s);		// insert: pushes everything after this point up an index      
						s.framespan--;
					}
					
					thisf.sprites = thisFrameList.ToArray();

					for( int j=carriedSprites.Count-1; j > 0; j-- )
					{
						TPSpriteManager.TPSprite check = carriedSprites[j];
						if( check.framespan == 1 )
						{
							carriedSprites.RemoveAt(j);
						}
					}
					// The carried list is rebuilt from the full current frame, including sprites
					// carried into it. A sprite keeps travelling while its decremented framespan
					// stays above 1.
					carriedSprites.Clear();

					foreach( TPSpriteManager.TPSprite s in thisf.sprites )
					{
						if( s.framespan > 1 ) carriedSprites.Add(s);
					}
				}
			}
			
			sequences.Add(newSequence);
			
			float t1a = Time.realtimeSinceStartup;
			
			// assign subsequences to their sprites
			foreach( TPSpriteManager.TPSprite s in subsequenceSprites )
			{
				// This runs after each sequence is added, so a reference to a sequence parsed
				// later is linked on a later pass. When names repeat, the last matching sequence
				// wins.
				foreach( FlashAnimationSequence sq in sequences )
				{
					if( sq.name == s.instanceName ) s.subsequence = sq;
				}
			}
		}
	}
	
   /// <summary>
   /// Reads, in order: a version int and a sequence count. For each sequence: a name, then a frame
   /// count. For each frame: a label, a frame number and a sprite count. For each sprite: a type,
   /// an info name, an instance name, seven floats (position, rotation, scale, skew), z, then
   /// framespan if version is at least 1 and alpha if version is at least 2. Strings use
   /// BinaryReader's length-prefixed format. Frame spanning is always applied here.
   /// </summary>
   private void ReadCompressedAnimation(TextAsset data)
   {
	   List<TPSpriteManager.TPSprite> subsequenceSprites = new List<TPSpriteManager.TPSprite>();
	   
	   Stream s = new MemoryStream(data.bytes);
	   BinaryReader r = new BinaryReader(s);
	   // This local shadows the static version field; it decides which optional sprite fields are
	   // present.
	   int version = r.ReadInt32();
	   
		int numSequences = r.ReadInt32();
		List<FlashAnimationSequence> tmpSequences = new List<FlashAnimationSequence>();
		for( int q=0; q<numSequences; q++ )
		{
			FlashAnimationSequence newsequence = new FlashAnimationSequence(this);
			newsequence.name = r.ReadString();
			
			int numframes = r.ReadInt32();
			List<FlashAnimationFrame> tmpFrames = new List<FlashAnimationFrame>();
			for( int w=0; w<numframes; w++ )
			{
				FlashAnimationFrame newframe = new FlashAnimationFrame();
				newframe.label = r.ReadString();
				newframe.flashframenum = r.ReadInt32();
				
				int numsprites = r.ReadInt32();
				List<TPSpriteManager.TPSprite> tmpSprites = new List<TPSpriteManager.TPSprite>();
				for( int e=0; e<numsprites; e++ )
				{
					TPSpriteManager.TPSprite thissprite = new TPSpriteManager.TPSprite();
					
					thissprite.spriteType = (TPSpriteManager.TPSprite.eSpriteType)r.ReadInt32();
						
					thissprite.infoName = r.ReadString();
					thissprite.instanceName = r.ReadString();
						
					thissprite.position = new Vector2(r.ReadSingle(), r.ReadSingle());
					thissprite.rotation = r.ReadSingle();
					thissprite.scale = new Vector2(r.ReadSingle(), r.ReadSingle());
					thissprite.skew = new Vector2(r.ReadSingle(), r.ReadSingle());
						
					thissprite.z = r.ReadInt32();
					thissprite.info = getSpriteInfo(thissprite.infoName);
						
					// Older data lacks these fields, so framespan defaults to 1 (no carrying) and
					// alpha to fully opaque.
					thissprite.framespan = ( version >= 1 ) ? r.ReadInt32() : 1;
					
					thissprite.alpha = ( version >= 2 ) ? r.ReadSingle() : 1.0f;
					
					tmpSprites.Add(thissprite);

					if( thissprite.spriteType == TPSpriteManager.TPSprite.eSpriteType.subsequence )
					{
						subsequenceSprites.Add(thissprite);
					}
				}
					
				newframe.sprites = tmpSprites.ToArray();
					
				tmpFrames.Add(newframe);
			}
				
			newsequence.frames = tmpFrames.ToArray();
				
			tmpSequences.Add(newsequence);

		   	// this next section accounts for frames being skipped in the parse/separate, step. It pushes sprites on their last active state
		   	// through the animation if they are on multiple frames.
		   	List<TPSpriteManager.TPSprite> carriedSprites = new List<TPSpriteManager.TPSprite>();
		   	for( int k=0; k<newsequence.frames.Length; k++ )
		   	{
				FlashAnimationFrame thisf = newsequence.frames[k];
				List<TPSpriteManager.TPSprite> thisFrameList = new List<TPSpriteManager.TPSprite>();
				thisFrameList.AddRange(thisf.sprites);
				
				// handle the left-over sprites from the previous frame that have multiple frame spans
				foreach( TPSpriteManager.TPSprite sprite in carriedSprites )
				{
				  	int j=0;
				  	foreach( TPSpriteManager.TPSprite f in thisFrameList )
				  	{
						if( sprite.z > f.z ) j++;
						else break;
				  	}
					
				  	thisFrameList.Insert(j, sprite);		// insert: pushes everything after this point up an index      
					sprite.framespan--;
				}
				
				thisf.sprites = thisFrameList.ToArray();

				for( int j=carriedSprites.Count-1; j > 0; j-- )
				{
					TPSpriteManager.TPSprite check = carriedSprites[j];
					if( check.framespan == 1 )
					{
						carriedSprites.RemoveAt(j);
					}
				}
				carriedSprites.Clear();

				foreach( TPSpriteManager.TPSprite sprite in thisf.sprites )
				{
					if( sprite.framespan > 1 ) carriedSprites.Add(sprite);
				}
		   	}
		}
		
		// The list is swapped only after a full parse, so a read that throws leaves the previous
		// sequences in place. Clips drop their cached sequences, which are now stale.
		sequences = tmpSequences;
		foreach( FlashMovieClip fmc in getSortedScenetreeList() ) fmc.myseq = null;
	   
		// assign subsequences to their sprites
		foreach( TPSpriteManager.TPSprite s1 in subsequenceSprites )
		{
		  	foreach( FlashAnimationSequence seq in sequences )
			{
			  	// Linking happens once, after every sequence is read, so forward references
			  	// resolve. The last sequence with a matching name wins.
			  	if( seq.name == s1.instanceName ) s1.subsequence = seq;
			}
	    }
   }
	
	//####################################################################################### Create & remove object section
	public FlashSprite createSprite( string spritename )
	{
	  	// Creates a child object with mesh components and a FlashSprite sharing the manager's
	  	// material. The new sprite isn't added to the sprites list here.
	  	GameObject o = new GameObject("spr_"+spritename);
		o.transform.parent = transform;
		o.transform.localScale = new Vector3( 1,1,1);
		o.AddComponent("MeshFilter");
	  	o.AddComponent("MeshRenderer");
		o.AddComponent(typeof(FlashSprite));
		
		FlashSprite s = o.GetComponent<FlashSprite>();
		s.spriteInfoName = spritename;
		s.sprite = new TPSpriteManager.TPSprite();
		s.sprite.info = getSpriteInfo(spritename);
		// A missing atlas entry is only logged, and the sprite is still returned with null info.
		if( s.sprite.info == null ) Debug.Log("ERROR ERROR... no sp??rite found");
		s.mother = this;
		
		MeshRenderer mr = o.GetComponent<MeshRenderer>();
		mr.sharedMaterial = renderer.sharedMaterial;
		
		return s;
	}
	
	/// <summary>
	/// Creates a child clip bound to a sequence by name. The sequence itself is resolved on the
	/// next lookup, because myseq is left null.
	/// </summary>
	public FlashMovieClip createMovieClip( string sequencename )
	{
	  	GameObject o = new GameObject("mc_"+sequencename);
		o.transform.parent = transform;
		o.transform.localScale = new Vector3( 1,1,1);
		o.AddComponent("MeshFilter");
	  	o.AddComponent("MeshRenderer");
		o.AddComponent(typeof(FlashMovieClip));
		
		FlashMovieClip mc = o.GetComponent<FlashMovieClip>();
		mc.movieclipname = sequencename;
		mc.mother = this;
		
		MeshRenderer mr = o.GetComponent<MeshRenderer>();
		mr.sharedMaterial = renderer.sharedMaterial;
		
		mc.myseq = null;
		
	    // Rebuilds every mesh at once, so the new clip's geometry and offsets take effect before
	    // the method returns.
	    mc.mother.refreshMeshes();//调整标轴和偏移
		// Toggling enabled off and on makes Unity call the component's OnDisable and OnEnable
		// again, now that movieclipname and mother are set.
		mc.enabled = false;
		mc.enabled = true;
		
		return mc;
	}
	
	/// <summary>
	/// Scans every frame of every sequence. A name appears once per labelled frame, so duplicates
	/// are kept.
	/// </summary>
	public string[] getListOfSoundEvents()
	{
		List<string> soundEventsList = new List<string>();
		
		foreach( FlashAnimationSequence seq in sequences )
		{
			foreach( FlashAnimationFrame frame in seq.frames )
			{
				// Labels of the form "sound_name" or "soundevent_name" produce "name"; any text
				// after a second underscore is dropped.
				string[] parts = frame.label.Split('_');
				if( (parts[0] == "sound" || parts[0] == "soundevent") && parts.Length > 1 )
				{
					soundEventsList.Add(parts[1]);
				}
			}
		}
		
		return soundEventsList.ToArray();
	}
	
	public void OnMovieClipSoundEvent( string soundEvent, FlashMovieClip fmc )
	{
		// Events are forwarded only to a FlashSoundEventHandler on this same object; without one
		// they are dropped.
		FlashSoundEventHandler seh = GetComponent<FlashSoundEventHandler>();
		if( seh != null )
		{
		  seh.SoundEventReceived(soundEvent, fmc);
		}
	}
}
