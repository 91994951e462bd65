using UnityEngine;
using System.Collections.Generic;

public partial class FlashAnimationManager : TPSpriteManager
{
	// Summary:
    //     Represents one animation sequence. Normally describes a single movieclip element, but may
    //     describe the whole scene based on the export from Flash.
    public class FlashAnimationSequence
    {
        public FlashAnimationManager mother;
        public string name;                 // each sequence has a name
        public FlashAnimationFrame[] frames;  // ... and an array of the actual frame data itself

        private int curFrameNum;
        public bool includeChildren = true;
        public FlashAnimationSequence( FlashAnimationManager fa )
        {
            mother = fa;
        }

        public void setFrame(int framenum)
        {
            curFrameNum = framenum;
        }

        public int getFrame()
        {
            return curFrameNum;
        }

        public FlashAnimationFrame getAnimFrame( int framenum )
        {
            return frames[framenum];
        }

        // This only gets called when calling per movieclip
        public void queueSpritesForManager(FlashMovieClip mcOwner, float[] masterTrans2D = null, Transform masterTrans = null)
        {
            // A null owner is allowed: the sequence is then queued with no per-clip overrides,
            // children or on-top handling.
            if( mcOwner && !mcOwner.visible ) return;

        // A null transform falls back to identity, so callers may omit it.
        if( masterTrans2D==null ) masterTrans2D = getIdentity();

        if( frames.Length == 0 ) return;
        // The frame index wraps modulo the frame count, so curFrame may run past the end; e.g. 7
        // with 5 frames shows frame 2. A negative frame number gives a negative index and throws.
        FlashAnimationFrame curframe = frames[ curFrameNum % frames.Length ];
		
        bool callMCSpriteNotif = false;
        // Without sprite children, sprites are queued straight from the shared frame data with no
        // per-instance callback.
        if( mcOwner!=null && mcOwner.spriteChildren.Length > 0)        // do mc's have a def? Then we need to callback when queuing its sprite
{
          callMCSpriteNotif = true;
        }
        
        foreach(TPSpriteManager.TPSprite s in curframe.sprites )
        {
            // Sprites listed on the owner's onTop list are skipped here and queued after the rest,
            // so they draw above the frame's other sprites.
            if( mcOwner!=null && mcOwner.isSpriteOnTop(s) ) continue;   // this sprite moved to the top list, so skip here and add it later
            
          if( s.subsequence != null )
          {
            if( includeChildren ) addSubsequence(s, masterTrans2D, masterTrans, mcOwner);
          }
          else
          { addSprite( callMCSpriteNotif, s, masterTrans2D, masterTrans, mcOwner ); }
        }
        
        if( mcOwner!=null )
        {
          foreach( FlashDisplayObject fdo in mcOwner.onTop )
          {
            if( fdo.GetType() == typeof(FlashMovieClip) )
            {
              FlashMovieClip fmc = (FlashMovieClip) fdo;
              
              foreach( TPSpriteManager.TPSprite s in curframe.sprites )
              {
                if( s.instanceName == fmc.instanceName ) addSubsequence(s, masterTrans2D, masterTrans, mcOwner);
              }
            }else
            if( fdo.GetType() == typeof(FlashSprite) )
            {
              FlashSprite fs = (FlashSprite) fdo;
              
              foreach( TPSpriteManager.TPSprite s in curframe.sprites )
              {
                if( s.instanceName == fs.instanceName ) addSprite( callMCSpriteNotif, s, masterTrans2D, masterTrans, mcOwner );
              }
            }
          }   // for each ondisplaylist sprite
        }   // if mcOwner != null

        // if owner is child of other movieclip, and a movieclip is toggled as follow parent on draw, add to parents mesh
        if( mcOwner != null )
        {
          List<FlashMovieClip> mcChildren = new List<FlashMovieClip>();
          FlashMovieClip[] childMCs = mcOwner.GetComponentsInChildren<FlashMovieClip>();
          foreach( FlashMovieClip mc1 in childMCs )
          {
            if( mc1.meshGeneration == FlashMovieClip.eMeshGenerationType.includeInParent )
            {
              mcChildren.Add(mc1);
            }
          }
          // Children are sorted with the same depth rule as the scene tree so included clips layer
          // consistently.
          mcChildren.Sort(compareMCByDepth);
          foreach( FlashMovieClip mc1 in mcChildren )
          {
            if( mc1.meshGeneration == FlashMovieClip.eMeshGenerationType.includeInParent )
            {
              bool isAChildOfCallingMC = false;
              Transform pt = mc1.transform.parent;
              // The walk stops at the first FlashMovieClip ancestor: a clip nested under another
              // clip belongs to that nearer clip's mesh, not to every ancestor.
              while( !isAChildOfCallingMC && pt != null )
              {
                if( pt == mcOwner.transform )
                {
                  isAChildOfCallingMC = true;
                  break;
                }else
                if( pt.gameObject.GetComponent<FlashMovieClip>() != null )
                {  // it is a child of another MC; we should be generating the mesh for that other MC
                  mc1.displayInMovieclip = null;
                  break;
                }
                pt = pt.parent;
              }
              
              if( mc1.displayInMovieclip == null )
              {
                FindParentDisplayMC(mc1);
                if( mc1.displayInMovieclip == null )
                {
                  Debug.LogWarning("FlashMovieclip "+name+" with meshgeneration set to IncludeInParent, has no applicable parent with FlashMovieClip component.");
                  continue;
                }
              }
              if( mc1.displayInMovieclip == mcOwner )
              {
                // The position is relative to the owner's world position, so masterTrans must be
                // non-null whenever included children exist.
                Vector2 pos = mc1.transform.position - masterTrans.position;
                // Negated to match the sign used for frame data rotation; Unity angles run
                // counter-clockwise.
                float rot = -(mc1.transform.rotation.eulerAngles.z - masterTrans.rotation.eulerAngles.z);
                
                Vector2 scale = mc1.transform.lossyScale;

                float[] mat = createTransformMatrix( pos, rot, scale );

                if( mc1.myseq == null )
                {
                  mc1.myseq = mother.getSequence(mc1.instanceName);
                }
                if( mc1.myseq != null )
                {
                  mc1.myseq.includeChildren = mc1.includeChildMovieclips;
                  mc1.myseq.setFrame( (int) mc1.curFrame );
                  mc1.myseq.queueSpritesForManager(mc1, mat, masterTrans);
                }else
                {
                  Debug.LogWarning("Object "+mc1.name+" has no sequence. Should be: "+mc1.instanceName );
                }
              }
            }
          }   // for each movieclip that has meshgeneration set to includeInParent
        }   // if mcOwner != null & gets children movieclips
        }
        
        private void FindParentDisplayMC( FlashMovieClip mc )
        {
          bool found = false;
          for( Transform t = mc.transform.parent; t!=null && !found; t=t.parent )
          {
            FlashMovieClip tmc = t.gameObject.GetComponent<FlashMovieClip>();
            if( tmc != null )
            {
              found = true;
              mc.displayInMovieclip = tmc;
              break;
            }
          }
        }
        
        private void addSprite( bool callMCSpriteNotif, TPSpriteManager.TPSprite s, float[] masterTrans2D, Transform masterTrans, FlashMovieClip mcOwner )
        {
          if( callMCSpriteNotif )
          {
              // is it currently visible?
              if( mcOwner != null && mcOwner.spriteChildren != null )
              {
                foreach(FlashSprite fs in mcOwner.spriteChildren )
                {
                    if( fs==null ) continue;
                  // An instance hidden through its FlashSprite component is dropped for this frame
                  // only; the shared frame data is not changed.
                  if( fs.instanceName == s.instanceName && fs.visible == false ) return;
                }
              }
              // The owner may return a temporary replacement, so per-instance changes do not touch
              // the shared frame data.
              TPSpriteManager.TPSprite newsprite = mcOwner.spriteWasQueued( s, masterTrans2D, masterTrans );      // callback giving the mc the chance to change our sprite; creates a temporary replacement
              
              TPSpriteManager.TPSpriteWithTrans tw = mother.putSpriteInList( newsprite, masterTrans, masterTrans2D );
              
              if( mcOwner!=null )
                tw.masterAlpha *= mcOwner.alpha;
          }else   // owner not ready to get a callback... commit to queueing the sprite
          {
            TPSpriteManager.TPSpriteWithTrans tw = mother.putSpriteInList( s, masterTrans, masterTrans2D );
            
            if( mcOwner!=null )
              tw.masterAlpha *= mcOwner.alpha;
          }
        }
        
        // queues the sprites of its subsequence
        private void addSubsequence( TPSpriteManager.TPSprite s, float[] masterTrans2D, Transform masterTrans, FlashMovieClip mcOwner )
        {
          float[] sTrans2D = new float[6];
          // Computes s.trans from the sprite's position, rotation and scale; the child's matrix is
          // then combined with the parent's.
          mother.calculateTransform( s );
          sTrans2D = TPSpriteManager.matrixMult(s.trans, masterTrans2D);
          
          //line up movieclip children with scenetree children
          FlashMovieClip submc = null;
          if( mcOwner != null && mcOwner.getChildren() != null )
          {
            foreach( FlashMovieClip mc in mcOwner.getChildren() )
            {
                if( mc.mcparent==null ) continue;
              if( mc.mcparent == mcOwner && mc.instanceName == s.subsequence.name )
              {
                submc = mc;
                break;
              }
            }
          }
          
          // Only a clip that is a direct scene-tree child of the owner can override the animation;
          // subsequences reached only by name use the frame data as it is.
          if( submc!=null && submc.mcparent == mcOwner )    // this should make sure its a scenetree child (nested) and not a subsequence child (non-nested)
          {
            if( submc.gameObject.activeSelf == false ) return;
            
            // With a lock, the animation drives the transform. Without one, the transform
            // overwrites the shared frame data and clears the cached matrix so it is rebuilt from
            // the edited values.
            if( submc.lockPosition )
            {
              submc.transform.localPosition = new Vector3( s.position.x, s.position.y, 0 );
            }else
            {
              s.trans = null;
              s.position.x = submc.transform.localPosition.x;
              s.position.y = submc.transform.localPosition.y;
            }
            
            if(submc.lockRotation)
            {
              submc.transform.localRotation = Quaternion.Euler(0, 0, -s.rotation);
            }else
            {
              s.trans = null;
              s.rotation = -submc.transform.localRotation.eulerAngles.z;
            }
            
            if( submc.lockScale )
            {
              submc.transform.localScale = new Vector3(s.scale.x, s.scale.y, 1 );
            }else
            {
              s.trans = null;
              s.scale = (Vector2)submc.transform.localScale;
            }
            
            s.subsequence.includeChildren = submc.includeChildMovieclips;
            s.subsequence.setFrame( (int) submc.curFrame );
          }
          
          // submc may be null here, in which case the subsequence is queued with the frame's own
          // values and no owner.
          s.subsequence.queueSpritesForManager( submc, sTrans2D, masterTrans );
        }
        
        // queues the sprites of its subsequence
        private void addSubsequenceB( TPSpriteManager.TPSprite s, float[] masterTrans2D, Transform masterTrans, FlashMovieClip fmchild, FlashMovieClip mcOwner )
        {       // use when mc children aren't children in the scene tree - linked by mc name instead
          float[] sTrans2D = new float[6];
          mother.calculateTransform( s );
          sTrans2D = TPSpriteManager.matrixMult(s.trans, masterTrans2D);
          
              if(fmchild.lockPosition)
              {
                fmchild.transform.localPosition = new Vector3( s.position.x, s.position.y, 0 );
              }else
              {
                s.trans = null;
                s.position.x = fmchild.transform.localPosition.x;
                s.position.y = fmchild.transform.localPosition.y;
              }
              if(fmchild.lockRotation)
              {
                fmchild.transform.localRotation = Quaternion.Euler(0, 0, -s.rotation);
              }else
              {
                s.trans = null;
                // Unlike addSubsequence, the rotation is not negated here.
                s.rotation = fmchild.transform.localRotation.eulerAngles.z;
              }
              if( fmchild.lockScale==true )
              {
                fmchild.transform.localScale = new Vector3(s.scale.x, s.scale.y, 1 );
              }else
              {
                s.trans = null;
                s.scale = (Vector2)fmchild.transform.localScale;
              }
            
            s.subsequence.includeChildren = fmchild.includeChildMovieclips;
            s.subsequence.setFrame( (int) fmchild.curFrame );
          s.subsequence.queueSpritesForManager( fmchild, sTrans2D, masterTrans );
        }
	}
	
	// summary:     Represents all of the information for a single frame, for a single 
	//              sequence (instance of a single movieclip)
	public class FlashAnimationFrame
	{
		public int flashframenum;                 // the frame number this frame would show up in Flash industry-standard
		public TPSpriteManager.TPSprite[] sprites;          // an array of all of the sprites that belong to this frame of the sequence
		public string label;					// an optional string that can be set per-frame
	}
}
