/*
 * Holds two groups of code: 2D geometry that measures shapes and clips them to an axis-aligned
 * rectangle, and image decoders that write decoded pixels into a Unity Texture2D. Quad and
 * Triangle first test their corners against Bounds2D outcodes to accept or reject quickly, and
 * only otherwise hand a Polygon to Polygon.Clip, which cuts it against the four rectangle sides in
 * turn. DecoderFactory picks a decoder by file extension; a caller then calls SaveStream once and
 * Save for each frame. GifDecoder keeps the stream, its position, loop counters and disposal state
 * between Save calls, so those calls must follow SaveStream and run in order on the same stream.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Four corners in order around the outline; Triangles, Area and Center all treat FirstCorner and
/// ThirdCorner as opposite corners.
/// </summary>
internal sealed class Quad
{
	internal Vector2 FirstCorner;
	
	internal Vector2 SecondCorner;
	
	internal Vector2 ThirdCorner;
	
	internal Vector2 FourthCorner;
	
	internal Quad( Vector2 firstCorner, Vector2 secondCorner, Vector2 thirdCorner, Vector2 fourthCorner )
	{
		this.FirstCorner = firstCorner;
		this.SecondCorner = secondCorner;
		this.ThirdCorner = thirdCorner;
		this.FourthCorner = fourthCorner;
	}
	
	/// <summary>
	/// Midpoint of the FirstCorner–ThirdCorner diagonal, which is the true centre only for a
	/// parallelogram. Example: corners (0,0),(2,0),(2,2),(0,2) give (0,0) + (2,2)*0.5 = (1,1).
	/// </summary>
	internal Vector2 Center()
	{
		return FirstCorner + (ThirdCorner - FirstCorner) * 0.5f;
	}
	
	/// <summary>
	/// Adds the areas of the two triangles from Triangles, so it is the enclosed area when the
	/// corners form a convex outline in order. Example: the 2×2 square splits into two triangles of
	/// area 2, total 4.
	/// </summary>
	internal float Area()
	{
		float result = 0;
		Triangle[] triangles = Triangles();
		foreach( Triangle tri in triangles )
		{
			result += tri.Area();
		}
		return result;
	}
	
	internal Triangle[] Triangles()
	{
		Triangle[] result = new Triangle[2]{ new Triangle( FirstCorner, SecondCorner, ThirdCorner ),
											 new Triangle( FirstCorner, ThirdCorner, FourthCorner ) };
		return result;
	}
	
	/// <summary>
	/// All outcodes zero means every corner is inside or on the border, so the unclipped polygon is
	/// returned; a non-zero AND means every corner lies beyond the same side, so null is returned.
	/// Example with region (0,0)-(1,1): corners all with x &lt; 0 each carry LeftFlag 1, the AND is
	/// 1, result null. Only the remaining cases pay for the full clip, whose result may have fewer
	/// than three vertices.
	/// </summary>
	internal Polygon ClipTo( Bounds2D region )
	{
		int firstOutcode = region.OutcodeOf( FirstCorner );
		int secondOutcode = region.OutcodeOf( SecondCorner );
		int thirdOutcode = region.OutcodeOf( ThirdCorner );
		int fourthOutcode = region.OutcodeOf( FourthCorner );
		
		if( firstOutcode == 0 && secondOutcode == 0 && thirdOutcode == 0 && fourthOutcode == 0 )
		{
			return ToPolygon();
		}
		
		if( (firstOutcode & secondOutcode & thirdOutcode & fourthOutcode) > 0 )
		{
			return null;
		}
		
		return ToPolygon().Clip( region );
	}
	
	/// <summary>
	/// Builds a new array of the corner values, so changing the returned polygon leaves the quad
	/// unchanged.
	/// </summary>
	internal Polygon ToPolygon()
	{
		Vector2[] verts = new Vector2[4]{ FirstCorner, SecondCorner, ThirdCorner, FourthCorner };
		return new Polygon( verts );
	}
	
	/// <summary>
	/// Writes the outline as a line list: two points per edge, four edges, closing back to
	/// FirstCorner, so eight entries are appended.
	/// </summary>
	internal void AppendEdges( ref List<Vector2> poly )
	{
		poly.Add( FirstCorner );
		poly.Add( SecondCorner );
		poly.Add( SecondCorner );
		poly.Add( ThirdCorner );
		poly.Add( ThirdCorner );
		poly.Add( FourthCorner );
		poly.Add( FourthCorner );
		poly.Add( FirstCorner );
	}
}

/// <summary>
/// Closed outline given by Vertices in order; the constructor stores the caller's array itself, so
/// later writes to that array show through.
/// </summary>
internal sealed class Polygon
{	
	internal Vector2[] Vertices = null;
	
	internal Polygon()
	{
	}
	
	internal Polygon( Vector2[] verts )
	{
		this.Vertices = verts;
	}
	
	/// <summary>
	/// At least three vertices are required; the methods below return zero, null, an empty polygon
	/// or nothing when this check fails.
	/// </summary>
	internal bool IsValid()
	{
		return (Vertices != null) && !(Vertices.Length < 3);
	}
	
	/// <summary>
	/// Plain mean of the vertices, not the area centroid; the two agree for triangles. Example:
	/// (0,0),(3,0),(0,3) sum to (3,3), times 1/3 gives (1,1).
	/// </summary>
	internal Vector2 Centroid()
	{
		Vector2 result = new Vector2( 0.0f, 0.0f );
		if( IsValid() )
		{
			for( int i = 0; i < Vertices.Length; i++ )
			{
				result += Vertices[i];
			}
			result *= 1.0f / Vertices.Length;
		}
		return result;
	}
	
	/// <summary>
	/// Newell's method on the vertices lifted to z = 0. With every z zero the x and y sums stay
	/// zero, so the result is (0,0,1) for counter-clockwise order, (0,0,-1) for clockwise, and the
	/// zero vector for a degenerate outline. Example: (0,0),(1,0),(1,1),(0,1) adds 0, 0,
	/// (1-0)*(1+1) = 2 and 0 to z, normalized to 1.
	/// </summary>
	internal Vector3 Normal()
	{
		Vector3 result = new Vector3( 0.0f, 0.0f, 0.0f );
		if( IsValid() )
		{
			for( int i = 0; i < Vertices.Length; i++ )
			{
				Vector3 current = Vertices[i];
				Vector3 next = Vertices[(i+1)%Vertices.Length];
				
				result.x += (current.y - next.y) * (current.z + next.z);
				result.y += (current.z - next.z) * (current.x + next.x);
				result.z += (current.x - next.x) * (current.y + next.y);
			}
		}
		return result.normalized;
	}
	
	/// <summary>
	/// Sums the fan triangles from Triangulate, so the value is the enclosed area only for convex
	/// outlines.
	/// </summary>
	internal float Area()
	{
		if( IsValid() )
		{
			float result = 0.0f;
			Triangle[] triangles = Triangulate();
			if( triangles == null )
			{
				return 0.0f;
			}
			
			foreach( Triangle tri in triangles )
			{
				result += tri.Area();
			}
			return result;
		}
		return 0.0f;
	}
	
	/// <summary>
	/// Fan from Vertices[0]: n vertices give n-2 triangles. Example: a pentagon gives (v0,v1,v2),
	/// (v0,v2,v3), (v0,v3,v4).
	/// </summary>
	internal Triangle[] Triangulate()
	{
		if( IsValid() )
		{
			Triangle[] result = new Triangle[Vertices.Length-2];
			for( int i = 0; i < Vertices.Length-2; i++ )
			{
				result[i] = new Triangle( Vertices[0], Vertices[i+1], Vertices[i+2] );
			}
			return result;
		}
		return null;
	}
	
	/// <summary>
	/// Cuts the outline against one rectangle side per pass, feeding each pass's output into the
	/// next. The original Vertices array is only read; each pass stores a fresh array in current.
	/// Invalid input yields a Polygon whose Vertices is null, not a null reference.
	/// </summary>
	internal Polygon Clip( Bounds2D region )
	{
		if( IsValid() )
		{
			// One segment object is reused for every edge; its points are set before each Clip
			// call and read back after it.
			ScreenSegment seg = new ScreenSegment( Vector2.zero, Vector2.zero );
			
			Polygon current = new Polygon( Vertices );
			
			// i runs 0 to 3, so 1 << i selects the ClipEdges values 1, 2, 4 and 8 in turn.
			for( int i = 0; i < 4; i++ )
			{
				List<Vector2> points = new List<Vector2>();
				for( int j = 0; j < current.Vertices.Length; j++ )
				{
					seg.PointA = current.Vertices[j];
					seg.PointB = current.Vertices[(j+1)%current.Vertices.Length];
					
					ClipResult clipResult = seg.Clip( region, (ClipEdges)(1 << i) );
					
					// Each edge adds seg.PointB when kept whole or cut at its end, both of seg's
					// points when cut at its start, and nothing for any other result. Because each
					// edge adds its end point, the list stays a closed ring without repeating its
					// first point.
					if( clipResult == ClipResult.None || clipResult == ClipResult.ClippedEnd )
					{
						points.Add( seg.PointB );
					}
					else if( clipResult == ClipResult.ClippedStart )
					{
						points.Add( seg.PointA );
						points.Add( seg.PointB );
					}
				}
				// A pass that keeps no points leaves an empty array, later passes add nothing, and
				// the result fails IsValid.
				current.Vertices = points.ToArray();
			}
			return current;
		}
		return new Polygon();
	}
	
	/// <summary>
	/// Two points per edge, ending with the edge from the last vertex back to the first.
	/// </summary>
	internal void AppendEdges( ref List<Vector2> list )
	{
		if( IsValid() )
		{
			for( int i = 0; i < Vertices.Length; i++ )
			{
				list.Add( Vertices[i] );
				list.Add( Vertices[(i+1)%Vertices.Length] );
			}
		}
	}
	
	public override string ToString()
	{
		if( IsValid() )
		{
			string result = "ConvexPolygon: num=" + Vertices.Length + " points={";
			for( int i = 0; i < Vertices.Length; i++ )
			{
				result += "\n        [" + i + "]=" + Vertices[i].x + "," + Vertices[i].y + "";
			}
			return result;
		}
		return "ConvexPolygon: invalid";
	}
}

/// <summary>
/// Matches the extension exactly, including the leading dot and letter case, so ".jpeg" or ".PNG"
/// give ImageFormat.Unknown and a null decoder; the out value is set on every path.
/// </summary>
internal static class DecoderFactory
{
	public static IImageDecoder CreateDecoder( string extension, out AdContent.ImageFormat type )
	{
		if( extension == ".jpg" )
		{
			type = AdContent.ImageFormat.JPG;
			return new TextureDecoder();
		}
		else if( extension == ".png" )
		{
			type = AdContent.ImageFormat.PNG;
			return new PngDecoder();
		}
		else if( extension == ".gif" )
		{
			type = AdContent.ImageFormat.GIF;
			return new GifDecoder();
		}
		
		type = AdContent.ImageFormat.Unknown;
		return null;
	}
}

/// <summary>
/// Axis-aligned rectangle; the methods assume Min is not greater than Max on either axis.
/// </summary>
internal sealed class Bounds2D
{
	internal Vector2 Min;
	internal Vector2 Max;
	
	internal Bounds2D( Vector2 min, Vector2 max )
	{
		this.Min = min;
		this.Max = max;
	}
	
	/// <summary>
	/// One bit per side, so a point's position fits in one int and several points can be compared
	/// with AND.
	/// </summary>
	internal static readonly int LeftFlag = 1;
	
	internal static readonly int RightFlag = 2;
	
	internal static readonly int BottomFlag = 4;
	
	internal static readonly int TopFlag = 8;
	
	internal float Area()
	{
		Vector2 diff = Max - Min;
		return diff.x * diff.y;
	}
	
	/// <summary>
	/// Comparisons are strict, so border points count as inside (code 0). Example: with Min (0,0)
	/// and Max (10,5), the point (-1,7) is left and above, giving 1 | 8 = 9.
	/// </summary>
	internal int OutcodeOf( Vector2 v )
	{
		int result = 0;
		if( v.x < Min.x ) result |= LeftFlag;
		if( v.x > Max.x ) result |= RightFlag;
		if( v.y < Min.y ) result |= BottomFlag;
		if( v.y > Max.y ) result |= TopFlag;
		return result;
	}
	
	/// <summary>
	/// Shrinks this rectangle in place to its overlap with rect and returns true, or returns false
	/// and leaves it unchanged when both its corners lie beyond one side of rect. Rectangles that
	/// only touch pass and give a zero-width or zero-height result. Example: (0,0)-(4,4) against
	/// (2,2)-(10,10) gives outcodes 5 and 0, AND 0, result (2,2)-(4,4).
	/// </summary>
	internal bool Intersect( Bounds2D rect )
	{
		int minOutcode = rect.OutcodeOf( Min );
		int maxOutcode = rect.OutcodeOf( Max );
		if( (minOutcode & maxOutcode) > 0 )
		{
			return false;
		}
		
		Min.x = Mathf.Max( Min.x, rect.Min.x );
		Min.y = Mathf.Max( Min.y, rect.Min.y );
		Max.x = Mathf.Min( Max.x, rect.Max.x );
		Max.y = Mathf.Min( Max.y, rect.Max.y );
		return true;
	}
}

internal sealed partial class GifDecoder : IImageDecoder
{
    /// <summary>
    /// Set by SaveStream; Save continues from the current position and seeks back to frameSeekPos
    /// to loop, so the stream must support Seek, Position and Length.
    /// </summary>
    private Stream stream;
    private GifHeaderSegment headerSegment;
    private GifLogicalScreenSegment logicalScreenSegment;
    /// <summary>
    /// Loop limit: -1 until known, then the NETSCAPE loop count, or 1 when a graphic control
    /// extension comes before any loop count. At the end of the data, -1 or a reached positive
    /// limit ends playback; 0 makes it repeat without end.
    /// </summary>
    private int reqFrame;
    /// <summary>
    /// Number of the current pass through the animation, starting at 1 and raised on each rewind;
    /// it does not count frames.
    /// </summary>
    private int currentFrame;
    /// <summary>
    /// Offset of the block that ended the header scan; each new pass starts reading here.
    /// </summary>
    private long frameSeekPos;
    /// <summary>
    /// Set when the data ends with no pass left; with a positive limit, later Save calls then
    /// return -1 without reading.
    /// </summary>
    private bool lastFrame;
    private Color32[] globalColorTable;
    /// <summary>
    /// Disposal method of the most recent frame; Save applies it just before drawing the following
    /// frame.
    /// </summary>
    private DisposalMethod disposalMethod;
    /// <summary>
    /// Whole-texture snapshot for RestoreToPrevious, taken after frames whose disposal is
    /// DoNotDispose or Unspecified; null until then.
    /// </summary>
    private Color32[] lastFrameTexture;
    private string errorMessage = string.Empty;
    
    public GifDecoder()
    {}
    
    /// <summary>
    /// Logical screen size; reads 0 until SaveStream has parsed the screen descriptor, since the
    /// segment is a default struct.
    /// </summary>
    public int Width
    {
        get { return logicalScreenSegment.canvasWidth; }
    }
    
    public int Height
    {
        get { return logicalScreenSegment.canvasHeight; }
    }
    
    /// <summary>
    /// True for a positive or zero limit; SaveStream leaves it false when its scan meets neither a
    /// loop count nor a graphic control extension.
    /// </summary>
    public bool HasMore
    {
        get { return reqFrame >= 0; }
    }
    
    public int LoopCountValue()
    {
        return reqFrame;
    }
    
    public string Error
    {
        get { return errorMessage; }
    }
    
    /// <summary>
    /// Resets playback state, checks signature and version, reads the screen descriptor and
    /// optional global color table, then walks extension blocks up to the first graphic control
    /// extension and seeks back onto its introducer so Save starts there. A wrong signature returns
    /// false with Error unchanged; parsing exceptions are stored in Error and return false.
    /// </summary>
    public bool SaveStream( Stream stream )
    {
        try
        {
            this.stream = stream;
            reqFrame = -1;
            currentFrame = 1;
            lastFrame = false;
            disposalMethod = DisposalMethod.RestoreToBackground;
            
            headerSegment = new GifHeaderSegment( this.stream );
            if( headerSegment.signature != "GIF" || (headerSegment.version != "87a" && headerSegment.version != "89a" && headerSegment.version != "89b") )
            {
                return false;
            }
            
            logicalScreenSegment = new GifLogicalScreenSegment( this.stream );
            
            if( logicalScreenSegment.hasTable() )
            {
                globalColorTable = new Color32[logicalScreenSegment.tableLength()];
                for(int i = 0; i < logicalScreenSegment.tableLength(); i++ )
                {
                    // C# evaluates arguments left to right, so the three reads take red, green and
                    // blue in file order; alpha is fixed at 255.
                    globalColorTable[i] = new Color32( (byte)this.stream.ReadByte(), (byte)this.stream.ReadByte(), (byte)this.stream.ReadByte(), (byte)255 );
                }
            }
            
            GifBlockType currentByte = (GifBlockType)this.stream.ReadByte();
            frameSeekPos = this.stream.Position;
            
            while( currentByte == GifBlockType.Beginning )
            {
                GifBlockType label = (GifBlockType)this.stream.ReadByte();
                if( label == GifBlockType.ApplicationExtension )
                {
                    GifApplicationExtensionSegment appExt = new GifApplicationExtensionSegment( this.stream );
                    reqFrame = appExt.loopCount;
                }
                else if( label == GifBlockType.Comment )
                {
                    GifCommentExtensionSegment commentExt = new GifCommentExtensionSegment( this.stream );
                }
                else if( label == GifBlockType.GraphicsControl )
                {
                    if( reqFrame == -1 )
                    {
                        reqFrame = 1;
                    }
                    break;
                }
                
                currentByte = (GifBlockType)this.stream.ReadByte();
                frameSeekPos = this.stream.Position;
            }
            // Steps back onto the byte that ended the scan, since frameSeekPos was taken just
            // after reading it, so Save's first ReadByte sees it again.
            frameSeekPos--;
            this.stream.Seek(frameSeekPos,SeekOrigin.Begin);
        }
        catch( Exception e )
        {
            errorMessage = "Gif error: " + e.Message;
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Decodes the next frame into tex and returns its delay in milliseconds, 0 when a non-image
    /// block ended the search without drawing, or -1 when no pass is left. Example with reqFrame 2:
    /// the first end of data rewinds and sets currentFrame to 2, the second sets lastFrame and
    /// returns -1, so the frames play twice. Exceptions from LZW decoding are not caught here.
    /// </summary>
    public int Save( Texture2D tex )
    {
        if( lastFrame && reqFrame > 0 && currentFrame == reqFrame )
        {
            return -1;
        }
        
        GifBlockType currentByte = (GifBlockType)this.stream.ReadByte();
        
        // seek back to last available position if end of file reached.
        if( currentByte == GifBlockType.End || this.stream.Position == this.stream.Length )
        {
            // A limit of 0 never satisfies this test, so the stream is always rewound.
            if( reqFrame < 0 || (reqFrame > 0 && currentFrame >= reqFrame) )
            {
                lastFrame = true;
                return -1;
            }
            
            this.stream.Seek( frameSeekPos, SeekOrigin.Begin );
            currentByte = (GifBlockType)this.stream.ReadByte();
            currentFrame++;
        }
        
        // A local table in the image descriptor replaces the global one for this frame only.
        Color32[] colorTable = globalColorTable;
        // -1 means no transparent index; a short holds that and every byte index.
        short trans = -1;
        int delay = 0;
        // Saved before the extensions below overwrite the field, so the previous frame's method is
        // the one applied before drawing.
        DisposalMethod previousDisposalMethod = disposalMethod;
        
        // Consumes extension blocks until an image separator; the trailer or ReadByte's -1 at end
        // of stream also stops it.
        while( currentByte != GifBlockType.Separator && currentByte != GifBlockType.End && (int)currentByte >= 0 )
        {
            GifBlockType label = (GifBlockType)this.stream.ReadByte();
            switch( label )
            {
                case GifBlockType.ApplicationExtension:
                    GifApplicationExtensionSegment appExt = new GifApplicationExtensionSegment( this.stream );
                    reqFrame = appExt.loopCount;
                    break;
                case GifBlockType.Comment:
                    GifCommentExtensionSegment commentExt = new GifCommentExtensionSegment( this.stream );
                    break;
                case GifBlockType.GraphicsControl:
                    GifGraphicControlExtension gce = new GifGraphicControlExtension( this.stream );
                    delay = gce.delayTime;
                    if( delay > 0 )
                    {
                        delay *= 10; // gif delay is in 1/100 sec. const. delay is in 1/1000
                    }
                    if( gce.hasTransparentIndex() )
                    {
                        trans = gce.transparentIndex;
                    }
                    disposalMethod = gce.getDisposalMethod();
                    break;
                case GifBlockType.PlainText:
                    GifPlainTextExtension pte = new GifPlainTextExtension( this.stream );
                    break;
            }
            currentByte = (GifBlockType)this.stream.ReadByte();
        }
        
        if( currentByte != GifBlockType.Separator )
        {
            return 0;
        }
        
        GifImageDescriptor descriptor = new GifImageDescriptor(this.stream);
        if( descriptor.hasTable() )
        {
            colorTable = new Color32[descriptor.tableLength()];
            for(int i = 0; i < descriptor.tableLength(); i++ )
            {
                colorTable[i] = new Color32( (byte)this.stream.ReadByte(), (byte)this.stream.ReadByte(), (byte)this.stream.ReadByte(), (byte)255 );
            }
        }
        
        // read image data.
        byte lzwMinimumCodeSize = (byte)this.stream.ReadByte();
        // The LZW data is stored as sub-blocks; readDataBlock joins them before decoding.
        byte[] cd = readDataBlock( this.stream );
        byte[] imgData = parseLZWImageData( lzwMinimumCodeSize, descriptor, cd );
        
        // Order matters: the previous frame's disposal clears or restores first, the new pixels
        // are drawn over that, then finishFrame snapshots and uploads.
        disposeFrame( tex, previousDisposalMethod, descriptor, trans );
        renderFrame( tex, imgData, descriptor, colorTable, trans );
        finishFrame( tex, disposalMethod );
        return delay;
    }
    
    /// <summary>
    /// Reads sub-blocks, each a length byte and that many bytes, until a zero length or end of
    /// stream, and returns their bytes joined. Example: 3,a,b,c,2,d,e,0 returns a,b,c,d,e.
    /// </summary>
    private static byte[] readDataBlock( Stream stream )
    {
        byte[] cd = new byte[0];
        for( int b = stream.ReadByte(); b > 0; b = stream.ReadByte() )
        {
            byte[] tmp = new byte[b+cd.Length];
            cd.CopyTo( tmp, 0 );
            stream.Read(tmp,cd.Length,b);
            cd = tmp;
        }
        return cd;
    }
    
    /// <summary>
    /// Entries 0 to start-1 hold their own single byte, then two empty entries take the clear code
    /// (start) and end code (start+1). Example: start 4 gives six entries, with 4 and 5 reserved.
    /// </summary>
    private List<byte[]> getInitialCodeTable( int start )
    {
        List<byte[]> codeTable = new List<byte[]>();
        for(int i = 0; i < start; i++ )
        {
            codeTable.Add( new byte[]{(byte)i} );
        }
        
        codeTable.Add( new byte[0] );   // cc
        codeTable.Add( new byte[0] );   // eoi
        
        return codeTable;
    }
    
    /// <summary>
    /// Decodes variable-width LZW codes into one palette index per pixel. Codes start at
    /// lzwMinimumCodeSize+1 bits and widen as the table fills, up to 12 bits; the table stops
    /// growing at 4096 entries. Decoding ends at the end code or when data runs out; indices beyond
    /// width*height are counted but not stored.
    /// </summary>
    private byte[] parseLZWImageData( byte lzwMinimumCodeSize, GifImageDescriptor descriptor, byte[] data )
    {
        // codeLength holds the clear code and maxCode the end code. Example: minimum size 8 gives
        // 256 and 257, with 9-bit codes at first.
        int codeLength = 1 << lzwMinimumCodeSize;
        int maxCode = codeLength + 1;
        byte currentCodeLength = (byte)(lzwMinimumCodeSize+1);
        int currentCodeBit = 0;
        int currentDataByte = 0;
        int currentPixel = 0;
        List<byte[]> codeTable = getInitialCodeTable( codeLength );
        byte[] result = new byte[descriptor.width*descriptor.height];
        ushort oldCode = 0;
        ushort curCode = 0;
        
        while( currentDataByte < data.Length )
        {
            oldCode = curCode;
            curCode = readLZWCode(currentCodeLength,data,ref currentDataByte,ref currentCodeBit);
            
            // Resets table and width; since curCode then holds the clear code, the next code adds
            // no entry.
            if( curCode == codeLength )
            {
                codeTable = getInitialCodeTable( codeLength );
                currentCodeLength = (byte)(lzwMinimumCodeSize+1);
            }
            else
            {
                if( curCode == maxCode )
                {
                    break;
                }
                
                // A known code adds the previous code's string plus this code's first byte, except
                // right after a clear code.
                if( curCode < codeTable.Count )
                {
                    if( oldCode != codeLength && codeTable.Count < 4096 )   // oldCode != cc
                    {
                        byte[] entry = new byte[codeTable[oldCode].Length+1];
                        codeTable[oldCode].CopyTo( entry, 0 );
                        entry[codeTable[oldCode].Length] = codeTable[curCode][0];
                        codeTable.Add( entry );
                    }
                }
                else
                {
                    // An unknown code must be the next free one, whose string is the previous
                    // string plus its own first byte; a larger code or an empty previous string
                    // throws.
                    if( curCode != codeTable.Count || codeTable[oldCode].Length == 0 )
                    {
                        throw new Exception("GifImage::parseLZWImageData: Damaged code stream.");
                    }
                    byte[] arr = new byte[codeTable[oldCode].Length+1];
                    codeTable[oldCode].CopyTo( arr, 0 );
                    arr[codeTable[oldCode].Length] = codeTable[oldCode][0];
                    codeTable.Add( arr );
                }
                
                byte[] tmp = codeTable[curCode];
                for( int i = 0; i < tmp.Length; i++ )
                {
                    if( currentPixel < result.Length )
                    {
                        // Interlaced images store rows in four passes; pixelIndex maps the
                        // sequential position to its display position.
                        if( descriptor.interlaceFlag() )
                        {
                            result[pixelIndex(currentPixel,descriptor.width,descriptor.height)] = tmp[i];
                        }
                        else
                        {
                            result[currentPixel] = tmp[i];
                        }
                    }
                    currentPixel++;
                }
                
                // Example: minimum size 2 starts at 3 bits with 6 entries; after two more entries
                // the count is 8 = 1<<3 and codes become 4 bits.
                if( codeTable.Count == (1<<currentCodeLength) && currentCodeLength < 12 )
                {
                    currentCodeLength++;
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// Assembles a code least significant bit first, starting at bit currentBit of
    /// data[currentByte], and advances both positions. Example: byte 0b10101100 read with 3 bits
    /// from bit 0 gives bits 0,0,1, so code 4, and the next code starts at bit 3. If data runs out,
    /// the bits read so far are returned.
    /// </summary>
    private ushort readLZWCode(byte bits, byte[] data, ref int currentByte, ref int currentBit)
    {
        ushort result = 0;
        for( int i = 0; i < bits && currentByte < data.Length; i++ )
        {
            if( (data[currentByte] & (byte)(1 << (currentBit))) != 0 )
            {
                result |= (ushort)(1 << i);
            }
            
            currentBit = (currentBit+1)%8;
            if( currentBit == 0 )
            {
                currentByte++;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Writes the frame's indices into its rectangle, flipping rows because GIF lists rows top
    /// first while texture row 0 is at the bottom. Indices equal to trans, beyond the color table
    /// or outside the texture leave the pixel as it was, so earlier frames show through.
    /// </summary>
    private void renderFrame( Texture2D tex, byte[] imgData, GifImageDescriptor descriptor, Color32[] colorTable, short trans )
    {
        Color32[] currentColors = tex.GetPixels32();
        int imgi = 0;
        // Example: canvas height 10, frame top 2 and height 3 give offset 5, so the frame's first
        // GIF row (i = 2) lands on texture row 7, canvas row 2 from the top.
        int rowOffset = Height - descriptor.top - descriptor.height;
        for( int i = descriptor.height - 1; i >= 0; i-- )
        {
            for( int j = descriptor.left; j < descriptor.left + descriptor.width; j++ )
            {
                int row = i + rowOffset;
                if( imgData[imgi] != trans && colorTable != null && imgData[imgi] < colorTable.Length &&
                    row >= 0 && row < tex.height && j < tex.width )
                {
                    currentColors[row*tex.width+j] = colorTable[imgData[imgi]];
                }
                imgi++;
            }
        }
        
        tex.SetPixels32( currentColors );
    }
    
    /// <summary>
    /// Pass one holds every eighth row from 0, pass two every eighth from 4, pass three every
    /// fourth from 2, pass four every second from 1; each step subtracts the rows of the pass
    /// before. Example with 10 rows: decoded rows 0 to 4 go to 0, 8, 4, 2, 6, and rows 5 on fill 1,
    /// 3, 5, 7, 9.
    /// </summary>
    private int pixelIndex( int sample, ushort samplesPerRow, ushort renderedRows )
    {
        int rowNum = sample/samplesPerRow;
        int posInRow = sample%samplesPerRow;
        
        if( rowNum*8 < renderedRows )
        {
            return (rowNum*8)*samplesPerRow+posInRow;
        }
        
        rowNum-= (int)Mathf.Ceil( renderedRows/8.0f );
        if( rowNum*8+4 < renderedRows )
        {
            return (rowNum*8+4)*samplesPerRow+posInRow;
        }
        
        rowNum-= (int)Mathf.Ceil( (renderedRows-4.0f)/8.0f );
        if( rowNum*4+2 < renderedRows )
        {
            return (rowNum*4+2)*samplesPerRow+posInRow;
        }
        
        rowNum-= (int)Mathf.Ceil( (renderedRows-2.0f)/4.0f );
        if( rowNum*2+1 < renderedRows )
        {
            return (rowNum*2+1)*samplesPerRow+posInRow;
        }
        
        return sample;
    }
    
    /// <summary>
    /// RestoreToBackground fills the incoming frame's rectangle with the global background color,
    /// or transparent black when the background index equals that frame's transparent index, and
    /// needs a global table. RestoreToPrevious restores the whole last snapshot if one exists.
    /// DoNotDispose, Unspecified and codes 4 to 7 leave the texture untouched.
    /// </summary>
    private void disposeFrame( Texture2D tex, DisposalMethod method, GifImageDescriptor descriptor, short trans )
    {
        if( method == DisposalMethod.DoNotDispose || method == DisposalMethod.Unspecified )
        {
            return;
        }
        
        if( method == DisposalMethod.RestoreToBackground && globalColorTable != null && logicalScreenSegment.backgroundColorIndex < globalColorTable.Length )
        {
            Color32 clearColor = new Color32( (byte)0, (byte)0, (byte)0, (byte)0 );
            Color32[] currentColors = tex.GetPixels32();
            int rowOffset = Height - descriptor.top - descriptor.height;
            for( int i = descriptor.height - 1; i >= 0; i-- )
            {
                for( int j = descriptor.left; j < descriptor.left + descriptor.width; j++ )
                {
                    int row = i + rowOffset;
                    if( row < 0 || row >= tex.height || j >= tex.width )
                    {
                        continue;
                    }
                    if( trans >= 0 && logicalScreenSegment.backgroundColorIndex == trans )
                    {
                        currentColors[(i+rowOffset)*tex.width+j] = clearColor;
                    }
                    else
                    {
                        currentColors[(i+rowOffset)*tex.width+j] = globalColorTable[logicalScreenSegment.backgroundColorIndex];
                    }
                }
            }
            tex.SetPixels32( currentColors );
        }
        else if( method == DisposalMethod.RestoreToPrevious && lastFrameTexture != null )
        {
            tex.SetPixels32( lastFrameTexture );
        }
    }
    
    /// <summary>
    /// Snapshots only frames whose disposal keeps them, then Apply uploads the pixel changes.
    /// </summary>
    private void finishFrame( Texture2D tex, DisposalMethod method )
    {
        if( method == DisposalMethod.DoNotDispose || method == DisposalMethod.Unspecified )
        {
            lastFrameTexture = tex.GetPixels32();
        }
        tex.Apply();
    }
    
    private struct GifHeaderSegment
    {
        public string signature;
        public string version;
        
        public GifHeaderSegment( Stream fs )
        {
            byte[] temp = new byte[3];
            fs.Read(temp,0,3);
            signature = System.Text.Encoding.ASCII.GetString(temp);
            fs.Read(temp, 0, 3);
            version = System.Text.Encoding.ASCII.GetString(temp);
        }
    }
    
    /// <summary>
    /// Seven bytes: 16-bit width and height, packed flags, background color index and aspect ratio.
    /// </summary>
    private struct GifLogicalScreenSegment
    {
        public ushort canvasWidth;
        public ushort canvasHeight;
        public byte packedFields;
        public byte backgroundColorIndex;
        public byte pixelAspectRatio;

        public GifLogicalScreenSegment( Stream fs )
        {
            byte[] temp = new byte[2];
            fs.Read(temp,0,2);
            canvasWidth = BitConverter.ToUInt16(temp,0);    
            fs.Read(temp,0,2);
            canvasHeight = BitConverter.ToUInt16(temp,0);
            packedFields = (byte)fs.ReadByte();
            backgroundColorIndex = (byte)fs.ReadByte();
            pixelAspectRatio = (byte)fs.ReadByte();
        }

        public bool hasTable()
        {
            return ((packedFields&(1<<7)) != 0);
        }
        
        public byte colorResolution()
        {
            return (byte)((packedFields&112)+1);
        }
        
        /// <summary>
        /// The low three bits N give 2^(N+1) entries. Example: N = 7 gives 256, N = 0 gives 2.
        /// </summary>
        public int tableLength()
        {
            byte tmp = (byte)((packedFields&7)+1);
            return 1<<tmp;
        }
    }
    
    /// <summary>
    /// Consumes the sub-blocks so the stream moves past the comment.
    /// </summary>
    private struct GifCommentExtensionSegment
    {
        public string comment;
        
        public GifCommentExtensionSegment( Stream stream )
        {
            byte[] data = readDataBlock(stream);
            comment = System.Text.Encoding.ASCII.GetString(data);
        }
    }
    
    /// <summary>
    /// Skips the block size byte and reads an eight-byte identifier and three-byte code. For
    /// NETSCAPE it reads four bytes, the loop count being the last two, then the terminator; other
    /// data is skipped sub-block by sub-block.
    /// </summary>
    private struct GifApplicationExtensionSegment
    {
        public string identifier;
        public string authenticationCode;
        public ushort loopCount;
        
        public GifApplicationExtensionSegment( Stream fs )
        {
            loopCount = 0;
            fs.ReadByte();
            byte[] temp = new byte[8];
            fs.Read(temp,0,8);
            identifier = System.Text.Encoding.ASCII.GetString(temp);
            fs.Read(temp,0,3);
            authenticationCode = System.Text.Encoding.ASCII.GetString(temp,0,3);
            
            if( identifier == "NETSCAPE" )
            {
                fs.Read(temp,0,4);
                loopCount = BitConverter.ToUInt16(temp,2);
                fs.ReadByte();
            }
            else
            {
                readDataBlock( fs );
            }
        }
    }
    
    /// <summary>
    /// Skips the fixed part, whose size is its first byte, then consumes the text sub-blocks.
    /// </summary>
    private struct GifPlainTextExtension
    {
        public string text;
        
        public GifPlainTextExtension( Stream fs )
        {
            byte len = (byte)fs.ReadByte();
            fs.Seek(len,SeekOrigin.Current);
            byte[] temp = readDataBlock(fs);
            text = System.Text.Encoding.ASCII.GetString(temp);
        }
    }

    /// <summary>
    /// Frame position and size on the canvas, then flags: bit 7 local table, bit 6 interlace, low
    /// three bits table size.
    /// </summary>
    private struct GifImageDescriptor
    {
        public ushort left;
        public ushort top;
        public ushort width;
        public ushort height;
        public byte packedFields;
        
        public GifImageDescriptor( Stream fs )
        {
            byte[] temp = new byte[2];
            fs.Read(temp,0,2);
            left = BitConverter.ToUInt16(temp,0);
            fs.Read(temp,0,2);
            top = BitConverter.ToUInt16(temp,0);
            fs.Read(temp,0,2);
            width = BitConverter.ToUInt16(temp,0);
            fs.Read(temp,0,2);
            height = BitConverter.ToUInt16(temp,0);
            packedFields = (byte)fs.ReadByte();
        }
        
        public bool hasTable()
        {
            return ((packedFields&(1<<7)) != 0);
        }

        public bool interlaceFlag()
        {
            return ((packedFields&(1<<6)) != 0);
        }
        
        public int tableLength()
        {
            byte tmp = (byte)((packedFields&7)+1);
            return 1<<tmp;
        }
    }

    private partial struct GifGraphicControlExtension
    {
        public byte blockSize;
		public byte packedFields;
		public ushort delayTime;
        public byte transparentIndex;
        
        // Packed fields: 3 reserved bits, 3 bits of disposal method, user input flag, transparent
        // color flag.
        public bool hasTransparentIndex()
        {
            return (packedFields & 1) != 0;
        }

        /// <summary>
        /// Values 4 to 7 match no named DisposalMethod member.
        /// </summary>
        public DisposalMethod getDisposalMethod()
        {
            return (DisposalMethod)((packedFields >> 2) & 7);
        }

        /// <summary>
        /// Reads block size, packed byte, two-byte delay in hundredths of a second, transparent
        /// index and the block terminator.
        /// </summary>
        public GifGraphicControlExtension( Stream stream )
        {
            blockSize = (byte)stream.ReadByte();
            packedFields = (byte)stream.ReadByte();
            byte[] temp = new byte[2];
            stream.Read(temp,0,2);
            delayTime = BitConverter.ToUInt16(temp,0);
            transparentIndex = (byte)stream.ReadByte();
            stream.ReadByte();
        }
    }

    public struct GifFrameData
    {
        public ushort delay;
        public ushort left;
        public ushort top;
        public ushort width;
        public ushort height;
        
        public Color32[] colors;
    }
    
    /// <summary>
    /// Extension labels follow the 0x21 introducer; ReadByte's -1 casts to a value outside these
    /// members.
    /// </summary>
    private enum GifBlockType
    {
        Beginning = 0x21,
        Comment = 0xfe,
        ApplicationExtension = 0xff,
        PlainText = 0x01,
        GraphicsControl = 0xf9,
        Separator = 0x2c,
        End = 0x3b,
    }
    
    private enum DisposalMethod
    {
        Unspecified = 0,
        DoNotDispose = 1,
        RestoreToBackground = 2,
        RestoreToPrevious = 3,
    }
}

/// <summary>
/// Equality and hashing depend on vertex order.
/// </summary>
internal sealed class Triangle
{
	internal Vector2 FirstVertex;
	internal Vector2 SecondVertex;
	internal Vector2 ThirdVertex;
	
	internal Triangle( Vector2 p1, Vector2 p2, Vector2 p3 )
	{
		this.FirstVertex = p1;
		this.SecondVertex = p2;
		this.ThirdVertex = p3;
	}
	
	/// <summary>
	/// Heron's formula from side lengths, so winding does not matter. Example: sides 3, 4, 5 give s
	/// = 6 and sqrt(6*3*2*1) = 6.
	/// </summary>
	internal float Area()
	{
		float d1 = Vector2.Distance( FirstVertex, SecondVertex );
		float d2 = Vector2.Distance( FirstVertex, ThirdVertex );
		float d3 = Vector2.Distance( SecondVertex, ThirdVertex );
		float s = (d1+d2+d3)/2.0f;
		return Mathf.Sqrt(s*(s-d1)*(s-d2)*(s-d3));
	}
	
	/// <summary>
	/// Uses the == operator, so the same triangle listed from another starting vertex is not equal.
	/// </summary>
	public override bool Equals (object obj)
	{
		return obj is Triangle && this == (Triangle)obj;
	}
	
	public override int GetHashCode()
	{
		string tmp = FirstVertex.ToString();
		tmp += SecondVertex.ToString();
		tmp += ThirdVertex.ToString();
		return tmp.GetHashCode ();
	}
	
	/// <summary>
	/// Same outcode shortcuts as Quad.ClipTo, including the null result when all vertices lie
	/// beyond one side.
	/// </summary>
	internal Polygon ClipTo( Bounds2D region )
	{
		int p1Outcode = region.OutcodeOf( FirstVertex );
		int p2Outcode = region.OutcodeOf( SecondVertex );
		int p3Outcode = region.OutcodeOf( ThirdVertex );
		
		if( p1Outcode == 0 && p2Outcode == 0 && p3Outcode == 0 )
		{
			return ToPolygon();
		}
		
		if( (p1Outcode & p2Outcode & p3Outcode) > 0 )
		{
			return null;
		}
		
		return ToPolygon().Clip( region );
	}
	
	internal Polygon ToPolygon()
	{
		Vector2[] verts = new Vector2[3]{ FirstVertex, SecondVertex, ThirdVertex };
		return new Polygon( verts );
	}
	
	internal void AppendEdges( ref List<Vector2> list )
	{
		list.Add( FirstVertex );
		list.Add( SecondVertex );
		list.Add( SecondVertex );
		list.Add( ThirdVertex );
		list.Add( ThirdVertex );
		list.Add( FirstVertex );
	}
	
	/// <summary>
	/// Solves point = FirstVertex + u*(ThirdVertex-FirstVertex) + v*(SecondVertex-FirstVertex);
	/// border points count as inside. Example: triangle (0,0),(1,0),(0,1) and point (0.25,0.25)
	/// give u = v = 0.25, sum 0.5, so true. Needs non-collinear vertices, since the denominator is
	/// zero for collinear ones.
	/// </summary>
	internal bool Contains( Vector2 point )
	{
		// Compute vectors        
		Vector3 v0 = (Vector3)(ThirdVertex - FirstVertex);
		Vector3 v1 = (Vector3)(SecondVertex - FirstVertex);
		Vector3 v2 = (Vector3)(point - FirstVertex);
		
		// Compute dot products
		float dot00 = Vector3.Dot(v0, v0);
		float dot01 = Vector3.Dot(v0, v1);
		float dot02 = Vector3.Dot(v0, v2);
		float dot11 = Vector3.Dot(v1, v1);
		float dot12 = Vector3.Dot(v1, v2);
		
		// Compute barycentric coordinates
		float invDenom = 1.0f / (dot00 * dot11 - dot01 * dot01);
		float u = (dot11 * dot02 - dot01 * dot12) * invDenom;
		float v = (dot00 * dot12 - dot01 * dot02) * invDenom;
		
		// Check if point is in triangle
		return (u >= 0) && (v >= 0) && (u + v <= 1);
	}

	public override string ToString()
	{
		string result = base.ToString();
		result += " _v1=" + FirstVertex.x + "," + FirstVertex.y + "";
		result += " _v2=" + SecondVertex.x + "," + SecondVertex.y + "";
		result += " _v3=" + ThirdVertex.x + "," + ThirdVertex.y + "";
		return result;
	}

	/// <summary>
	/// Object casts keep the null checks from calling this operator again; Unity's Vector2 ==
	/// treats nearly equal vectors as equal.
	/// </summary>
	public static bool operator == ( Triangle a, Triangle b )
	{
		if( (object)a == null || (object)b == null ) return (object)a == (object)b;
		return (a.FirstVertex == b.FirstVertex) && (a.SecondVertex == b.SecondVertex) && (a.ThirdVertex == b.ThirdVertex);
	}
	
	public static bool operator != ( Triangle a, Triangle b )
	{
		return !(a == b);
	}
}

/// <summary>
/// Decodes a whole image through Texture2D.LoadImage into its own texture, then copies it in one
/// Save call.
/// </summary>
internal sealed class TextureDecoder : IImageDecoder
{
	/// <summary>
	/// Created 0×0; LoadImage resizes it to the decoded image.
	/// </summary>
	protected Texture2D Texture = new Texture2D( 0, 0 );
	private string errorMessage = string.Empty;
	public TextureDecoder()
	{}
	
	public int Width
	{
		get { return Texture.width; }
	}
	
	public int Height
	{
		get { return Texture.height; }
	}
	
	public bool HasMore
	{
		get { return false; }
	}
	
	public string Error
	{
		get { return errorMessage; }
	}
	
	/// <summary>
	/// Reads the whole stream into one buffer sized by Length; exceptions are stored in Error and
	/// return false.
	/// </summary>
	public bool SaveStream( Stream stream )
	{
		byte[] buf;
		bool result;
		try
		{
			buf = new byte[stream.Length];
			stream.Read( buf, 0, (int)stream.Length );
			result = Texture.LoadImage( buf );
		}
		catch( Exception e )
		{
			errorMessage = "Png error: " + e.Message;
			result = false;
		}

		return result;
	}
	
	/// <summary>
	/// tex must be at least as wide and tall as the image, since rows use tex.width as stride. Both
	/// textures share Unity's bottom-up row order, so no flip is needed; the result is always -1.
	/// </summary>
	public int Save( Texture2D tex )
	{
		Color[] currentColors = Texture.GetPixels();
		Color[] colors = tex.GetPixels();
		
		for( int row = 0; row < Height; row++ )
		{
			for( int col = 0; col < Width; col++ )
			{
				colors[row*tex.width+col] = currentColors[row*Width+col];
			}
		}
		
		tex.SetPixels( colors );
		
		return -1;
	}
}

/// <summary>
/// Width, Height and Save use the reader created in SaveStream, so they need a SaveStream that
/// returned true.
/// </summary>
internal sealed class PngDecoder : IImageDecoder
{
	protected Hjg.Pngcs.PngReader Reader;
	private string errorMessage = string.Empty;
	public PngDecoder()
	{}
	
	public int Width
	{
		get { return Reader.ImgInfo.Cols; }
	}
	
	public int Height
	{
		get { return Reader.ImgInfo.Rows; }
	}
	
	public bool HasMore
	{
		get { return false; }
	}
	
	public string Error
	{
		get { return errorMessage; }
	}
	
	public bool SaveStream( Stream stream )
	{
		try
		{
			Reader = new Hjg.Pngcs.PngReader(stream);
		}
		catch( Exception e )
		{
			errorMessage = "Jpg error:  " + e.Message;
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Converts each PNG row, read top first, to float colors written at row Height-1-row, since
	/// texture row 0 is at the bottom. Pixels outside the image keep tex's colors because the
	/// buffer starts from tex.GetPixels.
	/// </summary>
	public int Save( Texture2D tex )
	{
		Hjg.Pngcs.ImageInfo imi = Reader.ImgInfo; 
		Hjg.Pngcs.Chunks.PngChunkPLTE pal = Reader.GetMetadata().GetPLTE();
		Hjg.Pngcs.Chunks.PngChunkTRNS trns = Reader.GetMetadata().GetTRNS();
		Color[] colors = tex.GetPixels();
		int[] rgb = null;
		
		for( int row = 0; row < Height; row++ )
		{
			Hjg.Pngcs.ImageLine info = Reader.ReadRowInt(row);
			if( imi.Packed ) info = info.unpackToNewImageLine();
			
			if( imi.Indexed )
			{
				// apply palette
				rgb = Hjg.Pngcs.ImageLineHelper.Palette2rgb(info ,pal, trns, rgb);
			}
			
			for( int col = 0; col < Width; col++ )
			{
				Color color = colors[row*tex.width+col];
				if( imi.Indexed )
				{
					// Palette entries are 8-bit, whatever the index depth.
					int channels = rgb.Length/Width;
					// channels is the values per pixel in the palette row: 1 or 2 are treated as
					// gray, 3 or 4 as RGB, and an even count carries alpha last.
					if( channels == 1 || channels == 2 )
					{
						color.r = rgb[col*channels]/255f;
						color.g = rgb[col*channels]/255f;
						color.b = rgb[col*channels]/255f;
					}
					else
					{
						color.r = rgb[col*channels]/255f;
						color.g = rgb[col*channels+1]/255f;
						color.b = rgb[col*channels+2]/255f;
					}
					if( channels == 2 || channels == 4 )
					{
						color.a = rgb[col*channels+channels-1]/255f;
					}
					else
					{
						color.a = 1.0f;
					}
				}
				else
				{
					// Samples are divided by the largest value for the bit depth. Example: at 8
					// bits 128 becomes 128/255 ≈ 0.502; at 16 bits 65535 becomes 1.
					if( imi.Channels == 1 || imi.Channels == 2 )
					{
						color.r = info.Scanline[col*imi.Channels]/(float)((1<<imi.BitDepth)-1);
						color.g = info.Scanline[col*imi.Channels]/(float)((1<<imi.BitDepth)-1);
						color.b = info.Scanline[col*imi.Channels]/(float)((1<<imi.BitDepth)-1);
					}
					else
					{
						color.r = info.Scanline[col*imi.Channels]/(float)((1<<imi.BitDepth)-1);
						color.g = info.Scanline[col*imi.Channels+1]/(float)((1<<imi.BitDepth)-1);
						color.b = info.Scanline[col*imi.Channels+2]/(float)((1<<imi.BitDepth)-1);
					}
					if( imi.Alpha )
					{
						color.a = info.Scanline[col*imi.Channels+imi.Channels-1]/(float)((1<<imi.BitDepth)-1);
					}
					else
					{
						color.a = 1.0f;
					}
				}

				colors[(Height-1-row)*tex.width+col] = color;
			}
		}
		
		tex.SetPixels( colors );
		
		return -1;
	}
}
