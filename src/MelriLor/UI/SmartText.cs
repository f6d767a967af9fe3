/*
 * Draws rich text with inline images as a UI graphic. A SmartTextGenerator turns the text, the
 * generation settings and the image set into glyph quads and image rects, measured in pixels.
 * OnPopulateMesh scales the glyph quads into local units and adds them to the graphic's own mesh.
 * It sends the image quads to the shared SubmeshVertexHelper, with one submesh per distinct
 * texture, and they are drawn by a hidden child CanvasRenderer that has one material per submesh.
 * Property setters mark vertices and layout dirty only on a real change. A second generator
 * answers layout queries, so measuring never disturbs the output cached for drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Scripting.APIUpdating;

namespace MelriLor.UI
{
	[AddComponentMenu("MelriLor UI/SmartText", 10)]
	public class SmartText : MaskableGraphic, ILayoutElement
	{
		/// <summary>
		/// Passed to the generator on every populate and every preferred-size query, so it resolves
		/// the images named in the text.
		/// </summary>
		[SerializeField] private InlineImageSet m_imageSet;
		
		/// <summary>
		/// Drawing cache, filled by OnPopulateMesh and read back through Verts and Images.
		/// </summary>
		private SmartTextGenerator m_textCache;
		/// <summary>
		/// Layout-only cache, used by preferredWidth and preferredHeight.
		/// </summary>
		private SmartTextGenerator m_textCacheForLayout;

		/// <summary>
		/// Set for the whole of OnPopulateMesh, so a font texture rebuild caused by this
		/// component's own generation does not invalidate the cache it is filling.
		/// </summary>
		[NonSerialized]
		protected bool m_DisableFontTextureRebuiltCallback = false;

		/// <summary>
		/// Created on demand by InlineImageRenderer, and cleared in OnDisable.
		/// </summary>
		[SerializeField]
		private CanvasRenderer m_inlineImageRenderer;
		/// <summary>
		/// Set by SetMaterialDirty and when the set of inline textures changes.
		/// UpdateInlineMaterials clears it once the per-texture materials are rebuilt.
		/// </summary>
		private bool m_inlineImagesMaterialDirty;
		/// <summary>
		/// Stencil value the inline materials were last built with. A change in m_StencilValue
		/// forces a rebuild even when the dirty flag is clear.
		/// </summary>
		private int m_inlineStencil;

		[SerializeField] private FontData m_fontData = FontData.defaultFontData;
		[SerializeField]
		[TextArea(3, 10)]
		[Tooltip("Supported Rich Text Tags: i:italic b:bold s=[float]:scale c=#[HEX]:color img=[key]:image")]
		protected string m_text = String.Empty;
		
		/// <summary>
		/// Scratch quad reused for every glyph and image quad. Its contents hold only until the
		/// next quad is written into it.
		/// </summary>
		private readonly UnityEngine.UIVertex[] m_TempVerts = new UnityEngine.UIVertex[4];
		/// <summary>
		/// Distinct textures of the current inline images. Position i is both the submesh index and
		/// the material slot on the inline renderer.
		/// </summary>
		private List<UnityEngine.Texture> m_inlineTextures = ListPool<UnityEngine.Texture>.Get();
		
		/// <summary>
		/// Scratch set shared by every instance and emptied at the start of each
		/// InitializeInlineImageTextureList call.
		/// </summary>
		private static HashSet<Texture> s_tempTextureSet = new HashSet<Texture>();
		
		protected SmartText()
		{
			// Makes the Graphic base call OnPopulateMesh(VertexHelper) rather than the legacy mesh
			// path.
			useLegacyMeshGeneration = false;
		}
		
		public SmartTextGenerator cachedSmartTextGenerator
		{
			// Created on first access. The text's length at that moment is passed only when the
			// text is non-empty, and the same instance is then kept.
			get { return m_textCache ?? (m_textCache = m_text.Length != 0 ? new SmartTextGenerator(m_text.Length) : new SmartTextGenerator()); }
		}

		public SmartTextGenerator cachedSmartTextGeneratorForLayout
		{
			get { return m_textCacheForLayout ?? (m_textCacheForLayout = new SmartTextGenerator()); }
		}
		
		public override Texture mainTexture
		{
			get
			{
				// The font atlas wins, then the assigned material's texture, then the Graphic
				// default.
				if (font != null && font.material != null && font.material.mainTexture != null)
					return font.material.mainTexture;
				if (m_Material != null)
					return m_Material.mainTexture;
				return base.mainTexture;
			}
		}
		
		
		public void FontTextureChanged()
		{
			// Only invoke if we are not destroyed.
			if (!this)
			{
				// A destroyed component unregisters itself here, so the tracker stops calling it.
				FontUpdateTracker.UntrackText(this);
				return;
			}

			if (m_DisableFontTextureRebuiltCallback)
				return;

			// The cache is invalidated even while the component is inactive, so a later populate
			// cannot reuse output built against the old font texture.
			cachedSmartTextGenerator.Invalidate();

			if (!IsActive())
				return;

			// During a canvas rebuild the geometry is regenerated at once. At other times the
			// whole graphic is queued for rebuild.
			if (CanvasUpdateRegistry.IsRebuildingGraphics() || CanvasUpdateRegistry.IsRebuildingLayout())
				UpdateGeometry();
			else
				SetAllDirty();
		}
		
		public Font font
		{
			get { return m_fontData.font; }
			set
			{
				if (m_fontData.font == value)
					return;

				// Moves the font-change registration from the old font to the new one.
				FontUpdateTracker.UntrackText(this);

				m_fontData.font = value;

				FontUpdateTracker.TrackText(this);

				SetAllDirty();
			}
		}

		public InlineImageSet imageSet
		{
			get
			{
				return m_imageSet;
			}
			set
			{
				if (m_imageSet == value)
					return;

				m_imageSet = value;

				// Images affect layout, vertices and materials, so everything is marked dirty.
				SetAllDirty();
			}
		}

		/// <summary>
		/// The text value of the label
		/// </summary>
		public virtual string text
		{
			get
			{
				return m_text;
			}
			set
			{
				// Null and empty are both stored as "". Clearing the text marks only the vertices
				// dirty, while a new non-empty value marks layout dirty too.
				if (String.IsNullOrEmpty(value))
				{
					if (String.IsNullOrEmpty(m_text))
						return; //If the field is already empty and the value is null, don't set dirty

					m_text = "";

					SetVerticesDirty();
				}
				else if (m_text != value)
				{
					m_text = value;

					SetVerticesDirty();
					SetLayoutDirty();
				}
			}
		}

		/// <summary>
		/// This and the font-data setters below all return early on an equal value and otherwise
		/// mark vertices and layout dirty.
		/// </summary>
		public bool supportRichText
		{
			get
			{
				return m_fontData.richText;
			}
			set
			{
				if (m_fontData.richText == value)
					return;

				m_fontData.richText = value;

				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public bool resizeTextForBestFit
		{
			get
			{
				return m_fontData.bestFit;
			}
			set
			{
				if (m_fontData.bestFit == value)
					return;
				m_fontData.bestFit = value;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}
		
		public int resizeTextMinSize
		{
			get
			{
				return m_fontData.minSize;
			}
			set
			{
				if (m_fontData.minSize == value)
					return;

				m_fontData.minSize = value;

				SetVerticesDirty();
				SetLayoutDirty();
			}
		}
		
		public int resizeTextMaxSize
		{
			get
			{
				return m_fontData.maxSize;
			}
			set
			{
				if (m_fontData.maxSize == value)
					return;

				m_fontData.maxSize = value;

				SetVerticesDirty();
				SetLayoutDirty();
			}
		}
		
		public TextAnchor alignment
		{
			get
			{
				return m_fontData.alignment;
			}
			set
			{
				if (m_fontData.alignment == value)
					return;

				m_fontData.alignment = value;

				SetVerticesDirty();
				SetLayoutDirty();
			}
		}
		
		public int fontSize
		{
			get
			{
				return m_fontData.fontSize;
			}
			set
			{
				if (m_fontData.fontSize == value)
					return;

				m_fontData.fontSize = value;

				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public HorizontalWrapMode horizontalOverflow
		{
			get
			{
				return m_fontData.horizontalOverflow;
			}
			set
			{
				if (m_fontData.horizontalOverflow == value)
					return;

				m_fontData.horizontalOverflow = value;

				SetVerticesDirty();
				SetLayoutDirty();
			}
		}
		
		public VerticalWrapMode verticalOverflow
		{
			get
			{
				return m_fontData.verticalOverflow;
			}
			set
			{
				if (m_fontData.verticalOverflow == value)
					return;

				m_fontData.verticalOverflow = value;

				SetVerticesDirty();
				SetLayoutDirty();
			}
		}
		
		public float lineSpacing
		{
			get
			{
				return m_fontData.lineSpacing;
			}
			set
			{
				if (m_fontData.lineSpacing == value)
					return;

				m_fontData.lineSpacing = value;

				SetVerticesDirty();
				SetLayoutDirty();
			}
		}
		
		public FontStyle fontStyle
		{
			get
			{
				return m_fontData.fontStyle;
			}
			set
			{
				if (m_fontData.fontStyle == value)
					return;

				m_fontData.fontStyle = value;

				SetVerticesDirty();
				SetLayoutDirty();
			}
		}
		
		public float pixelsPerUnit
		{
			get
			{
				// Worked cases. With no canvas the value is 1. A dynamic font on a canvas with
				// scaleFactor 2 gives 2, so size 14 is generated at 28 pixels. A static font with
				// an atlas size of 32 and a requested size of 16 gives 2. A size of zero or less
				// gives 1, which avoids dividing by zero.
				var localCanvas = canvas;
				if (!localCanvas)
					return 1;
				// For dynamic fonts, ensure we use one pixel per pixel on the screen.
				if (!font || font.dynamic)
					return localCanvas.scaleFactor;
				if (m_fontData.fontSize <= 0 || font.fontSize <= 0)
					return 1;
				return font.fontSize / (float)m_fontData.fontSize;
			}
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();

			cachedSmartTextGenerator.Invalidate();

			FontUpdateTracker.TrackText(this);
			
			// The hidden inline-image renderer follows the graphic's cull state for as long as the
			// component is enabled.
			onCullStateChanged.AddListener (CullInlineImages);
		}

		protected override void OnDisable()
		{
			FontUpdateTracker.UntrackText(this);

			// The inline renderer is separate from the graphic's own renderer, so its mesh is
			// cleared here explicitly.
			if (m_inlineImageRenderer != null)
				m_inlineImageRenderer.Clear();

			onCullStateChanged.RemoveListener (CullInlineImages);
			
			base.OnDisable();
		}
		
		protected override void UpdateGeometry()
		{
			// Without a font no geometry is rebuilt, which matches the early return in
			// OnPopulateMesh.
			if (font != null)
			{
				base.UpdateGeometry();
			}
		}

		/// <summary>
		/// Convenience function to populate the generation settings
		/// </summary>
		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			var settings = new TextGenerationSettings();

			// Extents go from units to pixels. For example, a 100 by 50 rect with pixelsPerUnit 2
			// gives 200 by 100.
			settings.generationExtents = extents * pixelsPerUnit;
			// Sizes are scaled only for dynamic fonts, with truncation. For example, size 15 at
			// 1.5 gives 22.5, so 22 is used.
			if (font != null && font.dynamic)
			{
				settings.fontSize = (int)(m_fontData.fontSize * pixelsPerUnit);
				settings.resizeTextMinSize = (int)(m_fontData.minSize * pixelsPerUnit);
				settings.resizeTextMaxSize = (int)(m_fontData.maxSize * pixelsPerUnit);
			}

			// get the text alignment anchor point for the text in local space
			settings.textAnchor = m_fontData.alignment;
			settings.alignByGeometry = m_fontData.alignByGeometry;
			settings.color = color;
			settings.font = font;
			settings.pivot = rectTransform.pivot;
			settings.richText = m_fontData.richText;
			settings.lineSpacing = m_fontData.lineSpacing;
			settings.fontStyle = m_fontData.fontStyle;
			settings.resizeTextForBestFit = m_fontData.bestFit;
			// Bounds are not computed by the generator.
			settings.updateBounds = false;
			settings.horizontalOverflow = m_fontData.horizontalOverflow;
			settings.verticalOverflow = m_fontData.verticalOverflow;

			return settings;
		}

		/// <summary>
		/// Utility function to see what the pivot is for a particular alignment
		/// </summary>

		static public Vector2 GetTextAnchorPivot(TextAnchor anchor)
		{
			// Gives the normalised corner or edge point of an alignment. Values outside the nine
			// cases map to (0, 0).
			switch (anchor)
			{
				case TextAnchor.LowerLeft: return new Vector2(0f, 0f);
				case TextAnchor.LowerCenter: return new Vector2(0.5f, 0f);
				case TextAnchor.LowerRight: return new Vector2(1f, 0f);
				case TextAnchor.MiddleLeft: return new Vector2(0f, 0.5f);
				case TextAnchor.MiddleCenter: return new Vector2(0.5f, 0.5f);
				case TextAnchor.MiddleRight: return new Vector2(1f, 0.5f);
				case TextAnchor.UpperLeft: return new Vector2(0f, 1f);
				case TextAnchor.UpperCenter: return new Vector2(0.5f, 1f);
				case TextAnchor.UpperRight: return new Vector2(1f, 1f);
				default: return Vector2.zero;
			}
		}
		
		void CopyVertexPosition(UIVertex src, out UIVertex dst, float unitsPerPixel)
		{
			// Generator positions are in pixels, and unitsPerPixel brings them back to local
			// units.
			dst = src;
			dst.position *= unitsPerPixel;
		}

		void CopyVertexPosition(UIVertex src, out UIVertex dst, float unitsPerPixel, Vector2 roundingOffset)
		{
			dst = src;
			dst.position *= unitsPerPixel;
			
			dst.position.x += roundingOffset.x;
			dst.position.y += roundingOffset.y;
		}
		
		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			if (font == null)
				return;
			
			// We don't care if we the font Texture changes while we are doing our Update.
			// The end result of cachedSmartTextGenerator will be valid for this instance.
			m_DisableFontTextureRebuiltCallback = true;

			Vector2 extents = rectTransform.rect.size;
			
			var settings = GetGenerationSettings(extents);
			cachedSmartTextGenerator.Populate(m_text, settings, m_imageSet);

			Rect rect = rectTransform.rect;
			Vector2 pivot = GetTextAnchorPivot(alignment);
			
			Vector2 roundingOffset = Vector2.zero;
			
			// Chooses the rect edge the text is aligned to: the right edge for right alignment and
			// the left edge otherwise, then the bottom edge for lower alignment and the top edge
			// otherwise.
			roundingOffset.x = ((pivot.x == 1) ? rect.xMax : rect.xMin);
			roundingOffset.y = ((pivot.y == 0) ? rect.yMin : rect.yMax);
			
			// The offset is how far that edge moves when snapped to the pixel grid. For example,
			// xMin -50.3 snapping to -50 gives 0.3. Every vertex is shifted by it, so the text
			// lands on whole pixels.
			roundingOffset = PixelAdjustPoint(roundingOffset) - roundingOffset;

			IList<UIVertex> verts = cachedSmartTextGenerator.Verts;
			
			// Turns pixels into units. For example, pixelsPerUnit 2 makes each pixel 0.5 units.
			float unitsPerPixel = 1 / pixelsPerUnit;
			int vertCount = verts.Count;
			
			toFill.Clear();
			// A zero offset takes the branch that skips the per-vertex addition. Both branches
			// otherwise build the same quads.
			if (roundingOffset != Vector2.zero)
			{
				// Each glyph is four consecutive vertices, added to the main mesh as one quad.
				for (int i = 0; i < vertCount; i += 4)
				{
					CopyVertexPosition(verts[i], out m_TempVerts[0], unitsPerPixel, roundingOffset);
					
					CopyVertexPosition(verts[i+1], out m_TempVerts[1], unitsPerPixel, roundingOffset);
					
					CopyVertexPosition(verts[i+2], out m_TempVerts[2], unitsPerPixel, roundingOffset);
					
					CopyVertexPosition(verts[i+3], out m_TempVerts[3], unitsPerPixel, roundingOffset);
					
					toFill.AddUIVertexQuad(m_TempVerts);
				}

				IList<SmartTextGenerator.ImageRect> imageRects = cachedSmartTextGenerator.Images;
				// Must run before any AddInlineImage call, because it fixes the texture order that
				// GetSubmeshIndex searches.
				InitializeInlineImageTextureList(imageRects);
				
				int imageRectCount = imageRects.Count;
				for (int i = 0; i < imageRectCount; i++)
				{
					SmartTextGenerator.ImageRect imageRect = imageRects[i];

					AddInlineImage(imageRect, unitsPerPixel, roundingOffset);
				}
				
				// Applies the submesh modifiers, hands the image mesh to the inline renderer and
				// refreshes its materials.
				FinalizeInlineImages();
				
			}
			else
			{
				for (int i = 0; i < vertCount; i += 4)
				{
					CopyVertexPosition(verts[i], out m_TempVerts[0], unitsPerPixel);

					CopyVertexPosition(verts[i+1], out m_TempVerts[1], unitsPerPixel);

					CopyVertexPosition(verts[i+2], out m_TempVerts[2], unitsPerPixel);

					CopyVertexPosition(verts[i+3], out m_TempVerts[3], unitsPerPixel);

					toFill.AddUIVertexQuad(m_TempVerts);
				}

				IList<SmartTextGenerator.ImageRect> imageRects = cachedSmartTextGenerator.Images;
				InitializeInlineImageTextureList(imageRects);
				
				int imageRectCount = imageRects.Count;
				for (int i = 0; i < imageRectCount; i++)
				{
					SmartTextGenerator.ImageRect imageRect = imageRects[i];
					AddInlineImage( imageRect, unitsPerPixel );
				}
				
				FinalizeInlineImages();
				
			}
			

			// Font texture changes are handled again from here on.
			m_DisableFontTextureRebuiltCallback = false;
		}
		
		// ILayoutElement Interface
		
		public virtual void CalculateLayoutInputHorizontal() {}
		public virtual void CalculateLayoutInputVertical() {}
		
		/// <summary>
		/// Min size 0 and flexible size -1 leave only the preferred sizes to drive layout.
		/// </summary>
		public virtual float minWidth
		{
			get
			{
				return 0;
			}
		}
		
		public virtual float preferredWidth
		{
			get
			{
				// Zero extents measure the text unconstrained, and the result is divided back from
				// pixels to units.
				var settings = GetGenerationSettings(Vector2.zero);
				return cachedSmartTextGeneratorForLayout.GetPreferredWidth(m_text, settings, m_imageSet) / pixelsPerUnit;
			}
		}
		
		public virtual float flexibleWidth
		{
			get
			{
				return -1;
			}
		}
		
		public virtual float minHeight
		{
			get
			{
				return 0;
			}
		}
		
		public virtual float preferredHeight
		{
			get
			{
				// The current width is kept and the height left open, so the measured height
				// reflects line wrapping at that width.
				var settings = GetGenerationSettings(new Vector2(rectTransform.rect.size.x, 0.0f));
				return cachedSmartTextGeneratorForLayout.GetPreferredHeight(m_text, settings, m_imageSet) / pixelsPerUnit;
			}
		}
		
		public virtual float flexibleHeight
		{
			get
			{
				return -1;
			}
		}
		
		public virtual int layoutPriority
		{
			get
			{
				return 0;
			}
		}
		
		// Inline Images
		
		public CanvasRenderer InlineImageRenderer
		{
			get
			{
				// Creates a child object, hidden in the hierarchy, that holds a CanvasRenderer.
				// Parenting with worldPositionStays false keeps its local transform at identity,
				// so its mesh shares the text's local space.
				if (m_inlineImageRenderer == null)
				{
					// create the game object
					GameObject renderObject = new GameObject("inlineImages");

					// set up the object's transform
					renderObject.transform.SetParent(transform, false);
					renderObject.hideFlags = HideFlags.HideInHierarchy;

					// add the renderer
					m_inlineImageRenderer = renderObject.AddComponent<CanvasRenderer>();
				}

				return m_inlineImageRenderer;
			}
		}

		public override void SetMaterialDirty()
		{
			// An inactive graphic marks neither the inline materials nor its own material dirty.
			if (!IsActive())
				return;

			m_inlineImagesMaterialDirty = true;

			base.SetMaterialDirty();
		}

		protected override void UpdateMaterial()
		{
			if (!IsActive())
				return;
			
			base.UpdateMaterial();
			
			// The inline materials are refreshed after the base material, because
			// getInlineImageMaterial reads the material and mask material.
			UpdateInlineMaterials();
		}
		
		private void CullInlineImages(bool cull)
		{
			// Reading InlineImageRenderer creates the child object if it does not exist yet.
			if (InlineImageRenderer != null)
				InlineImageRenderer.cull = cull;
		}

		private void UpdateInlineMaterials()
		{
			if (m_inlineImageRenderer == null)
				return;

			// Rebuilds only when the texture list or material was marked dirty, or the stencil
			// value changed.
			if (!m_inlineImagesMaterialDirty && m_inlineStencil == m_StencilValue)
				return;
			
			int inlineImageCount = m_inlineTextures.Count;
			// One material slot per distinct texture. Slot i matches m_inlineTextures[i] and
			// submesh i.
			m_inlineImageRenderer.materialCount = inlineImageCount;
			m_inlineStencil = m_StencilValue;

			if (inlineImageCount > 0)
			{
				List<Component> components = ListPool<Component>.Get();
				GetComponents(typeof(IMaterialModifier), components);
				components.Remove(this); // hack to avoid evaluating this twice
				for (int i = 0; i < inlineImageCount; i++)
				{
					m_inlineImageRenderer.SetMaterial(getInlineImageMaterial(m_inlineTextures[i], components), i);
				}
				ListPool<Component>.Release(components);
			}
			
			m_inlineImagesMaterialDirty = false;
		}

		private Material getInlineImageMaterial(Texture texture, List<Component> components)
		{
			// An unmasked graphic (stencil 0) starts from its plain material, and a masked one
			// from its mask material. If that is null, a modified copy of the material is used.
			Material mat = (m_StencilValue == 0) ? material : m_MaskMaterial;
			if(mat == null)
				mat = GetModifiedMaterial(material);
			// The chosen material is passed with the image texture to SharedMaterial.Get. Every
			// other IMaterialModifier on the object then modifies the result, in component order.
			Material newmat = SharedMaterial.Get(mat, texture);
		
			for (int j = 0; j < components.Count; j++)
				newmat = ((IMaterialModifier)components[j]).GetModifiedMaterial(newmat);

			return newmat;
		}
		
		private void InitializeInlineImageTextureList( IList<SmartTextGenerator.ImageRect> imageRects)
		{
			// Collects the distinct textures. For example, images on textures A, B, A give two
			// submeshes.
			s_tempTextureSet.Clear();
			int inlineImageCount = imageRects.Count;
			for (int i = 0; i < inlineImageCount; i++)
			{
				s_tempTextureSet.Add(imageRects[i].Image.texture);
			}
			
			// Resets the shared helper to one submesh per distinct texture before any image quad
			// is added.
			SubmeshVertexHelper.SharedInstance.Clear(s_tempTextureSet.Count);

			// If the texture set is unchanged, the existing order and materials are kept.
			// Otherwise the list is rebuilt in the set's order and the materials are marked for
			// rebuild.
			if (s_tempTextureSet.SetEquals(m_inlineTextures))
				return;
			
			// recompile the list of textures used for inline images and force an inline image material update
			m_inlineTextures.Clear();
			m_inlineTextures.AddRange(s_tempTextureSet);
			m_inlineImagesMaterialDirty = true;
		}

		private int GetSubmeshIndex(Texture texture)
		{
			// Linear search, because submesh index i is the position of the texture in
			// m_inlineTextures.
			int sharedInlineTextureCount = m_inlineTextures.Count;
			for (int i = 0; i < sharedInlineTextureCount; i++)
			{
				if (m_inlineTextures[i] == texture)
					return i;
			}

			// this should never happen because InitializeInlineImageTextureList is called before any vertices
			// are added, so if you hit this you probably have a bug somewhere
			return -1;
		}
		
		private void AddInlineImage( SmartTextGenerator.ImageRect imageRect, float scale )
		{
			int submeshIndex = GetSubmeshIndex(imageRect.Image.texture);

			// The image offset and size are in pixels and are scaled into units. For example,
			// offset (10, 20), size (16, 16) and scale 0.5 give corners (5, 10) to (13, 18).
			Vector2 offset = imageRect.MeshInfo.Offset * scale;
			Vector2 size = imageRect.MeshInfo.Size * scale;

			// Corners go top-left, top-right, bottom-right, bottom-left, and the UVs below follow
			// the same order.
			m_TempVerts[0].position.Set(offset.x, offset.y + size.y, 0f);
			m_TempVerts[1].position = offset + size;
			m_TempVerts[2].position.Set(offset.x + size.x, offset.y, 0f);
			m_TempVerts[3].position = offset;

			m_TempVerts[0].uv0.Set(imageRect.MeshInfo.MinUV.x, imageRect.MeshInfo.MaxUV.y);
			m_TempVerts[1].uv0 = imageRect.MeshInfo.MaxUV;
			m_TempVerts[2].uv0.Set(imageRect.MeshInfo.MaxUV.x, imageRect.MeshInfo.MinUV.y);
			m_TempVerts[3].uv0 = imageRect.MeshInfo.MinUV;

			// uv1.x carries the image's character index on all four corners.
			m_TempVerts[0].uv1.Set(imageRect.CharIndex, 0);
			m_TempVerts[1].uv1.Set(imageRect.CharIndex, 0);
			m_TempVerts[2].uv1.Set(imageRect.CharIndex, 0);
			m_TempVerts[3].uv1.Set(imageRect.CharIndex, 0);
			
			m_TempVerts[0].color = imageRect.MeshInfo.Color;
			m_TempVerts[1].color = imageRect.MeshInfo.Color;
			m_TempVerts[2].color = imageRect.MeshInfo.Color;
			m_TempVerts[3].color = imageRect.MeshInfo.Color;

			// The quad is added to the submesh of its texture, not to the main text mesh.
			SubmeshVertexHelper.SharedInstance.AddUIVertexQuad(m_TempVerts, submeshIndex);
		}
		
		private void AddInlineImage( SmartTextGenerator.ImageRect imageRect, float scale, Vector2 roundingOffset )
		{
			int submeshIndex = GetSubmeshIndex(imageRect.Image.texture);

			// The rounding offset is added after scaling, the same way CopyVertexPosition applies
			// it to glyph vertices, so images stay aligned with the text.
			Vector2 offset = imageRect.MeshInfo.Offset * scale + roundingOffset;
			Vector2 size = imageRect.MeshInfo.Size * scale;

			m_TempVerts[0].position.Set(offset.x, offset.y + size.y, 0f);
			m_TempVerts[1].position = offset + size;
			m_TempVerts[2].position.Set(offset.x + size.x, offset.y, 0f);
			m_TempVerts[3].position = offset;

			m_TempVerts[0].uv0.Set(imageRect.MeshInfo.MinUV.x, imageRect.MeshInfo.MaxUV.y);
			m_TempVerts[1].uv0 = imageRect.MeshInfo.MaxUV;
			m_TempVerts[2].uv0.Set(imageRect.MeshInfo.MaxUV.x, imageRect.MeshInfo.MinUV.y);
			m_TempVerts[3].uv0 = imageRect.MeshInfo.MinUV;

			m_TempVerts[0].uv1.Set(imageRect.CharIndex, 0);
			m_TempVerts[1].uv1.Set(imageRect.CharIndex, 0);
			m_TempVerts[2].uv1.Set(imageRect.CharIndex, 0);
			m_TempVerts[3].uv1.Set(imageRect.CharIndex, 0);
			
			m_TempVerts[0].color = imageRect.MeshInfo.Color;
			m_TempVerts[1].color = imageRect.MeshInfo.Color;
			m_TempVerts[2].color = imageRect.MeshInfo.Color;
			m_TempVerts[3].color = imageRect.MeshInfo.Color;

			SubmeshVertexHelper.SharedInstance.AddUIVertexQuad(m_TempVerts, submeshIndex);
		}
		
		private void FinalizeInlineImages()
		{
			// let inline image modifiers (ie: gradients) do their thing
			var components = ListPool<Component>.Get();
			// Lets every ISubMeshModifier on the object change the image submeshes before they are
			// turned into a mesh.
			GetComponents(typeof(ISubMeshModifier), components);
			for (int i = 0; i < components.Count; ++i)
			{
				((ISubMeshModifier)components[i]).ModifySubMesh(SubmeshVertexHelper.SharedInstance);
			}
			ListPool<Component>.Release(components);
			
			// finalize the in-line image mesh
			SubmeshVertexHelper.SharedInstance.FillMesh(workerMesh);
			// The image submeshes are written into the Graphic worker mesh and set on the inline
			// renderer. UpdateInlineMaterials then matches their materials to the texture list.
			InlineImageRenderer.SetMesh(workerMesh);

			UpdateInlineMaterials();
		}
	}
}
