using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;

#endif


[ExecuteInEditMode]
public class TextGlow: BaseMeshEffect
{
	private static readonly List<UIVertex> 	s_tempVertices = new List<UIVertex>();
	private				 Vector2			xyCenter;
	private				 float				vecXLen;
	private				 float				vecYLen;
	private				 Vector2			vecUvX;
	private				 Vector2			vecUvY;
	private				 Vector2			vecX;
	private				 Vector2			vecY;
	private				 Vector4			tangent;
	
	[Range( 0, 10 )]
	[SerializeField] private float m_size	   = 2;
	[SerializeField] private Color m_glowColor = Color.black;

	protected override void Awake()
	{
		base.Awake();

		//	Falls back to an outline where the glow shader is unavailable
		Shader shader = Shader.Find("Custom/ui_font_default_glow_single");
		if( shader == null || shader.isSupported == false )
		{
			GetComponent<Text>().material	=	null;
			
			BetterOutline outline			=	gameObject.AddComponent<BetterOutline>();
			outline.effectColor				=	m_glowColor;
			outline.effectDistance			=	new Vector2( m_size * 2, m_size * 2 );
			Destroy( this );
		}

	}

	public override void ModifyMesh ( VertexHelper _vh )
	{
		_vh.GetUIVertexStream( s_tempVertices );
		
		const int TriangleVertexCount = 3;
		for( int i = 0; i <= s_tempVertices.Count - TriangleVertexCount; i += TriangleVertexCount )
		{
			UIVertex v1					= s_tempVertices[ i ];
			UIVertex v2					= s_tempVertices[ i + 1 ];
			UIVertex v3					= s_tempVertices[ i + 2 ];
			Vector2 p1					= new Vector2( v1.position.x, v1.position.y );
			Vector2 p2					= new Vector2( v2.position.x, v2.position.y );
			Vector2 p3					= new Vector2( v3.position.x, v3.position.y );
			Vector2 accurateX2YVec		= ( p2 - p1 ).normalized;
			Vector2 accurateY2ZVec		= ( p3 - p2 ).normalized;
			
			if( Mathf.Abs( Vector2.Dot( accurateX2YVec, Vector2.right ) )
			  > Mathf.Abs( Vector2.Dot( accurateY2ZVec, Vector2.right ) ) )
			{
				vecX					=	( p2 - p1 );
				vecY					=	( p3 - p2 );
				vecUvX					=	( v2.uv0 - v1.uv0 );
				vecUvY					=	( v3.uv0 - v2.uv0 );
			}
			else
			{
				vecX					=	( p3 - p2 );
				vecY					=	( p2 - p1 );
				vecUvX					=	( v3.uv0 - v2.uv0 );
				vecUvY					=	( v2.uv0 - v1.uv0 );
			}
			Vector2 uvLt				=	Min( ref v1.uv0, ref v2.uv0, ref v3.uv0 );
			Vector2 uvRb				=	Max( ref v1.uv0, ref v2.uv0, ref v3.uv0 );
			float ltx					=	Min( v1.position.x, v2.position.x, v3.position.x );
			float lty					=	Min( v1.position.y, v2.position.y, v3.position.y );
			float rbx					=	Max( v1.position.x, v2.position.x, v3.position.x );
			float rby					=	Max( v1.position.y, v2.position.y, v3.position.y );
			Vector2 ltPos				=	new Vector2( ltx, lty );
			Vector2 rbPos				=	new Vector2( rbx, rby );
			tangent						=	new Vector4( uvLt.x, uvLt.y, uvRb.x, uvRb.y );
			xyCenter					=	( ltPos + rbPos ) * 0.5f;
			vecXLen						=	vecX.magnitude;
			vecYLen						=	vecY.magnitude;
			
			ManipulateVertex( ref v1 );
			ManipulateVertex( ref v2 );
			ManipulateVertex( ref v3 );
			
			s_tempVertices[ i ]			=	v1;
			s_tempVertices[ i + 1 ]		=	v2;
			s_tempVertices[ i + 2 ]		=	v3;
		}
		_vh.Clear();
		_vh.AddUIVertexTriangleStream( s_tempVertices );
	}

	private void ManipulateVertex( ref UIVertex vertex )
	{
		float offsetX				=	( vertex.position.x > xyCenter.x ? m_size * 2 : -m_size * 2 );
		float offsetY				=	( vertex.position.y > xyCenter.y ? m_size * 2 : -m_size * 2 );
		float uvFlipX				=	( Vector2.Dot( vecX, Vector2.right ) > 0 ) ? 1 : -1;
		float uvFlipY				=	( Vector2.Dot( vecY, Vector2.up   ) > 0 ) ? 1 : -1;
		vertex.position				=	new Vector3( vertex.position.x + offsetX, vertex.position.y + offsetY, m_glowColor.a );
		Vector2 oldUv				=	vertex.uv0;
		vertex.uv0				   +=	( vecUvX / vecXLen * offsetX * uvFlipX + vecUvY / vecYLen * offsetY * uvFlipY );
		vertex.tangent				=	tangent;
		vertex.normal				=	new Vector3( m_glowColor.r, m_glowColor.g, m_glowColor.b );
		vertex.uv1					=	vertex.uv0 - oldUv;
		vertex.uv1.x				=	Mathf.Abs( vertex.uv1.x );
		vertex.uv1.y				=	Mathf.Abs( vertex.uv1.y );
	}

	private static float Min( float _a, float _b, float _c ) 
	{ 
		return Mathf.Min( _a, Mathf.Min( _b, _c ) ); 
	}
	
	private static float Max( float _a, float _b, float _c )
	{ 
		return Mathf.Max( _a, Mathf.Max( _b, _c ) ); 
	}
	
	private static Vector2 Min( ref Vector2 _a, ref Vector2 _b, ref Vector2 _c ) 
	{ 
		return new Vector2( Min( _a.x, _b.x, _c.x ), Min( _a.y, _b.y, _c.y ) ); 
	}
	
	private static Vector2 Max( ref Vector2 _a, ref Vector2 _b, ref Vector2 _c ) 
	{ 
		return new Vector2( Max( _a.x, _b.x, _c.x ), Max( _a.y, _b.y, _c.y ) ); 
	}
	
}
