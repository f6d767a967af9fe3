/*
 * Outlines UI text by placing twelve offset copies of the glyph mesh, tinted with effectColor,
 * beneath the original. ModifyMesh copies the mesh vertices into a pooled list. Each
 * ApplyShadowZeroAlloc pass offsets and recolours the newest block and appends an untouched copy
 * of it, so the real glyphs end up last and draw on top. The list goes back to the pool only after
 * the mesh has been rebuilt from it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Outlined text.
/// </summary>
/// Improved Outline text component version
/// - uses ListPool for the vertex buffer
[RequireComponent(typeof(UnityEngine.UI.Text))]
[AddComponentMenu("UI/ToJ Effects/Better Outline", 0)]
public class BetterOutline : Shadow
{
	protected BetterOutline(){}

	public override void ModifyMesh(VertexHelper vh) 
	{
		if (!this.IsActive())
			return;

		List<UIVertex> verts = MelriLor.UI.ListPool<UIVertex>.Get();

		vh.GetUIVertexStream(verts);

		// After the twelve passes the list holds 13 times this count: 6 vertices become 78, and
		// the first 72 are outline.
		var neededCapacity = verts.Count;
		var start = 0;
		var end = 0;
		// Eight neighbour directions, each scaled by 0.707; an effectDistance of (2,2) moves a
		// diagonal copy by about (1.41, 1.41).
		for (var i = -1; i <= 1; i++)
		{
		    for (var j = -1; j <= 1; j++)
		    {
		        if (i == 0 && j == 0)
		            continue;
		        start = end;
		        end = verts.Count;
				ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, i * effectDistance.x * 0.707f, j * effectDistance.y * 0.707f);
		    }
		}
		
		start = end;
		end = verts.Count;
		ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, 0);
		
		start = end;
		end = verts.Count;
		ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, 0);
		
		start = end;
		end = verts.Count;
		ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, 0, -effectDistance.y);
		
		start = end;
		end = verts.Count;
		ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, 0, effectDistance.y);

		var component = base.GetComponent<Text>();
		if(component != null)
		{
			if (component.material.shader == Shader.Find("Text Effects/Fancy Text"))
			{
			    // Only the outline vertices lose their uv1, because they sit before the last
			    // neededCapacity entries.
			    for (var i = 0; i < verts.Count - neededCapacity; i++)
			    {
			        var vert = verts[i];
			        vert.uv1 = new Vector2(0, 0);
			        verts[i] = vert;
			    }
			}
		}else{
			var smartComponent = base.GetComponent<MelriLor.UI.SmartText>();
			if(smartComponent != null)
			{
				if (smartComponent.material.shader == Shader.Find("Text Effects/Fancy Text"))
				{
				    for (var i = 0; i < verts.Count - neededCapacity; i++)
				    {
				        var vert = verts[i];
				        vert.uv1 = new Vector2(0, 0);
				        verts[i] = vert;
				    }
				}
			}
		}

		vh.Clear();
		vh.AddUIVertexTriangleStream(verts);

		MelriLor.UI.ListPool<UIVertex>.Release( verts );
	}
}
