using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Base of FlashAnimationManager: the sprite atlas (sprite name to rectangle), the queue of sprites waiting
/// for a mesh, the 2D matrices that place them, and refreshMesh, which makes one quad per queued sprite.
/// Matrices are float[6] {a,b,c,d,tx,ty}: x' = a*x + c*y + tx, y' = b*x + d*y + ty, y up, 1 Flash pixel = 1 unit.
/// </summary>
public class TPSpriteManager : MonoBehaviour
{
	public TextAsset atlasData;			// the sprite atlas: <TextureAtlas width height><sprite n x y w h/>... (pixels, top-left origin)
	public int spritesAllocated;		// quads allocated in this object's own mesh

	/// <summary>One sprite of the atlas: its size in pixels and its corners in the texture.</summary>
	public class TPSpriteInfo
	{
		public string name;
		public float width, height;
		public Vector2 uvMin, uvMax;
	}

	/// <summary>One sprite instance of a frame (or a free sprite): what it shows and where.</summary>
	public class TPSprite
	{
		public enum eSpriteType { sprite = 0, subsequence = 1, refpoint = 2 }	// the numbers are the binary format's
		public eSpriteType spriteType;
		public string instanceName, infoName;
		public TPSpriteInfo info;				// null for refpoints and subsequences: nothing drawn
		public float alpha = 1;
		public Vector2 position;
		public float rotation;					// degrees, clockwise
		public Vector2 scale = new Vector2(1, 1);
		public Vector2 skew;
		public int z;
		public int framespan = 1;
		public FlashAnimationManager.FlashAnimationSequence subsequence;
		public float[] trans;					// matrix from position, rotation, scale, skew; null until calculateTransform
	}

	/// <summary>A queued sprite with the matrix and transform that place it in the mesh.</summary>
	public class TPSpriteWithTrans
	{
		public TPSprite sprite;
		public float[] trans;
		public Transform masterTrans;
		public float masterAlpha = 1;
	}

	Dictionary<string, TPSpriteInfo> atlas = new Dictionary<string, TPSpriteInfo>();
	List<TPSpriteWithTrans> spriteQueue = new List<TPSpriteWithTrans>();

	public void clearAllSprites()
	{
		spriteQueue.Clear();
	}

	/// <summary>Queues a sprite placed by its own matrix, then masterTrans2D; masterTrans (if any) takes it from that transform to the mesh's.</summary>
	public TPSpriteWithTrans putSpriteInList( TPSprite s, Transform masterTrans, float[] masterTrans2D = null )
	{
		calculateTransform(s);
		TPSpriteWithTrans tw = new TPSpriteWithTrans();
		tw.sprite = s;
		tw.trans = matrixMult(s.trans, masterTrans2D ?? getIdentity());
		tw.masterTrans = masterTrans;
		spriteQueue.Add(tw);
		return tw;
	}

	/// <summary>
	/// Builds target's mesh from the queue: one quad per queued sprite that has atlas info, in queue order (later
	/// ones draw over earlier ones). The mesh is made anew only when it has fewer quads allocated than needed;
	/// otherwise it is reused and its spare quads are collapsed to a point with no triangles.
	/// </summary>
	public void refreshMesh( GameObject target, ref int spritesAllocated )
	{
		List<TPSpriteWithTrans> shown = spriteQueue.FindAll(e => e.sprite.info != null);
		MeshFilter mf = target.GetComponent<MeshFilter>();
		Mesh mesh = mf.sharedMesh;
		if( mesh == null || shown.Count > spritesAllocated )
		{
			mesh = new Mesh();
			mf.mesh = mesh;
			spritesAllocated = shown.Count;
		}

		Vector3[] vertices = new Vector3[spritesAllocated*4];
		Vector2[] uv = new Vector2[spritesAllocated*4];
		Color[] colors = new Color[spritesAllocated*4];
		int[] triangles = new int[shown.Count*6];
		for( int i=0; i<shown.Count; i++ )
		{
			TPSpriteWithTrans tw = shown[i];
			TPSpriteInfo info = tw.sprite.info;
			// top-left corner at the sprite's origin, y up
			Vector2[] corners = { new Vector2(0, 0), new Vector2(info.width, 0), new Vector2(info.width, -info.height), new Vector2(0, -info.height) };
			Vector2[] uvs = { new Vector2(info.uvMin.x, info.uvMax.y), info.uvMax, new Vector2(info.uvMax.x, info.uvMin.y), info.uvMin };
			for( int k=0; k<4; k++ )
			{
				Vector3 p = applyMatrix(tw.trans, corners[k]);
				if( tw.masterTrans != null ) p = target.transform.InverseTransformPoint(tw.masterTrans.TransformPoint(p));
				vertices[i*4+k] = p;
				uv[i*4+k] = uvs[k];
				colors[i*4+k] = new Color(1, 1, 1, tw.sprite.alpha*tw.masterAlpha);
			}
			int[] quad = { 0, 1, 2, 0, 2, 3 };
			for( int k=0; k<6; k++ ) triangles[i*6+k] = i*4 + quad[k];
		}

		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.colors = colors;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
	}

	public TPSpriteInfo getSpriteInfo( string name )
	{
		TPSpriteInfo info;
		if( name != null && atlas.TryGetValue(name, out info) ) return info;
		return null;
	}

	/// <summary>Reads atlasData: each sprite's rectangle, and its UVs from the atlas's declared size (so a hi-res texture maps the same).</summary>
	public void refreshAtlasData()
	{
		atlas = new Dictionary<string, TPSpriteInfo>();
		if( atlasData == null ) return;

		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(atlasData.text);
		XmlElement root = doc.DocumentElement;
		float w = float.Parse(root.GetAttribute("width"), System.Globalization.CultureInfo.InvariantCulture);
		float h = float.Parse(root.GetAttribute("height"), System.Globalization.CultureInfo.InvariantCulture);
		foreach( XmlNode n in root.GetElementsByTagName("sprite") )
		{
			XmlElement e = (XmlElement)n;
			TPSpriteInfo info = new TPSpriteInfo();
			string name = e.GetAttribute("n");
			if( name.EndsWith(".png") ) name = name.Substring(0, name.Length-4);
			info.name = makeNameValid(name);
			float x = float.Parse(e.GetAttribute("x"), System.Globalization.CultureInfo.InvariantCulture);
			float y = float.Parse(e.GetAttribute("y"), System.Globalization.CultureInfo.InvariantCulture);
			info.width = float.Parse(e.GetAttribute("w"), System.Globalization.CultureInfo.InvariantCulture);
			info.height = float.Parse(e.GetAttribute("h"), System.Globalization.CultureInfo.InvariantCulture);
			// texture v runs bottom-up, atlas y top-down
			info.uvMin = new Vector2(x/w, 1 - (y+info.height)/h);
			info.uvMax = new Vector2((x+info.width)/w, 1 - y/h);
			atlas[info.name] = info;
		}
	}

	/// <summary>A Flash library name as an atlas key: path separators, colons and spaces become '_'.</summary>
	public static string makeNameValid( string name )
	{
		return name.Replace('/', '_').Replace('\\', '_').Replace(':', '_').Replace(' ', '_');
	}

	//####################################################################################### 2D matrices
	public static float[] getIdentity()
	{
		return new float[] { 1, 0, 0, 1, 0, 0 };
	}

	/// <summary>The matrix that applies m, then p (a child's matrix, then its parent's).</summary>
	public static float[] matrixMult( float[] m, float[] p )
	{
		return new float[] {
			p[0]*m[0] + p[2]*m[1],
			p[1]*m[0] + p[3]*m[1],
			p[0]*m[2] + p[2]*m[3],
			p[1]*m[2] + p[3]*m[3],
			p[0]*m[4] + p[2]*m[5] + p[4],
			p[1]*m[4] + p[3]*m[5] + p[5] };
	}

	/// <summary>Scale (and skew), then rotate by rot degrees clockwise, then move to pos.</summary>
	public static float[] createTransformMatrix( Vector2 pos, float rot, Vector2 scale, Vector2 skew = default(Vector2) )
	{
		float rx = (rot + skew.x) * Mathf.PI / 180, ry = (rot + skew.y) * Mathf.PI / 180;
		return new float[] { scale.x*Mathf.Cos(ry), -scale.x*Mathf.Sin(ry), scale.y*Mathf.Sin(rx), scale.y*Mathf.Cos(rx), pos.x, pos.y };
	}

	static Vector2 applyMatrix( float[] m, Vector2 p )
	{
		return new Vector2(m[0]*p.x + m[2]*p.y + m[4], m[1]*p.x + m[3]*p.y + m[5]);
	}

	/// <summary>Works out s.trans from the sprite's values, unless it is already there.</summary>
	public void calculateTransform( TPSprite s )
	{
		if( s.trans == null ) s.trans = createTransformMatrix(s.position, s.rotation, s.scale, s.skew);
	}
}
