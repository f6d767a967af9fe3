using UnityEngine;
using System.Collections.Generic;

/**
 * \brief Manage a shader that enables a color overlay on this object. This functionality can 
 * be used to enable a gameobject to "flash" with a color. Intended for uses such as flashing 
 * when the gameobject is hit.
 * */
[ExecuteInEditMode]
public class HitFlashShaderController : MonoBehaviour
{
	[Range(0, 1)]
	public float flashAmount;					// the flash amount applied to this object. This can be used
	// to enable the Flash color

	[SerializeField]
	private bool enableRendererWhitelist;		// if true, renderer whitelist will be enabled and added to the tintableRenderers array
	[SerializeField]
	private SpriteRenderer [] tintableRenderers;
	[SerializeField]
	[Tooltip("Renderer list is built only once, so changing this during Play mode will not do anything")]
	private SpriteRenderer [] rendererExceptions; // hardcoded list of renderer exceptions, they will never get flashed
    
	/// <summary>
	/// Shared loop counter for UpdateTint; BuildRendererList and IsInExceptionList shadow it with
	/// locals.
	/// </summary>
	private int    cntr;
	private float  finalAmount;
	private MaterialPropertyBlock block;
	private List<SpriteRenderer> childRenderers;	// cached childRenderers list
	private bool hasBuiltList;					// true if hasBuilt renderer list, false otherwise

	private void Start()
	{
		cntr = 0;
		finalAmount = 0.0f;
		block = new MaterialPropertyBlock();
		hasBuiltList = false;
		
		BuildRendererList();
	}

	private void LateUpdate()
	{
		UpdateTint();
	}

	/**
	 * \brief Build childRenderers list from this object in its hierarchy. renderers in the rendererExceptions 
	 * list and ones that do does not use this shader will not be included
	 * */
	private void BuildRendererList()
	{
		// Inactive children are included, so renderers enabled later still flash.
		SpriteRenderer [] sprs = GetComponentsInChildren<SpriteRenderer>(true);

		if (sprs == null || sprs.Length <= 0)
			return;	
		
		childRenderers = new List<SpriteRenderer>();
		for (int cntr = 0; cntr < sprs.Length; cntr++)
		{
			if (IsInExceptionList (sprs[cntr]))
				continue;

			// not use this shader
			if (sprs[cntr].sharedMaterial == null)
				continue;

			// not use this shader
			if (!sprs[cntr].sharedMaterial.HasProperty("_FlashAmount"))
				continue;

			childRenderers.Add(sprs[cntr]);
		}
		
		// Reads the parent's name, or this object's name when it has no parent.
		DKCLog.Debug ("childRenderer size for {0}: {1}", transform.parent != null ? transform.parent.name : name, childRenderers.Count);

		hasBuiltList = true;
	}

	private bool IsInExceptionList(SpriteRenderer r)
	{
		if (r == null)
			return false;

		if (rendererExceptions == null || rendererExceptions.Length <= 0)
			return false;

		for (int cntr = 0; cntr < rendererExceptions.Length; cntr++)
		{
			if (rendererExceptions[cntr] == r)
				return true;
		}

		return false;
	}

	private void UpdateTint()
	{
		finalAmount = Mathf.Clamp(flashAmount, 0.0f, 1.0f);

		// Whitelisted renderers are tinted even without the _FlashAmount check, and may also be in
		// the child list.
		if (tintableRenderers != null && enableRendererWhitelist)
		{
			for (cntr = 0; cntr < tintableRenderers.Length; cntr++)
			{
				if (tintableRenderers[cntr] == null)
					continue;

				if (block == null)
					block = new MaterialPropertyBlock();

				// Reading the renderer's block first keeps its other per-renderer overrides while
				// only the flash value changes.
				tintableRenderers[cntr].GetPropertyBlock (block);
				block.SetFloat ("_FlashAmount", finalAmount);
				tintableRenderers[cntr].SetPropertyBlock(block);
			}
		}

		// Runs every frame, also in edit mode via ExecuteInEditMode; values outside 0..1 set in
		// code are clamped.
		if (childRenderers == null || childRenderers.Count <= 0)
			return;	

		if (!hasBuiltList)
			return;

		for (cntr = 0; cntr < childRenderers.Count; cntr++)
		{
			if (childRenderers [cntr] == null)
				continue;

			if (block == null)
				block = new MaterialPropertyBlock();

			childRenderers [cntr].GetPropertyBlock (block);
			block.SetFloat ("_FlashAmount", finalAmount);
			childRenderers [cntr].SetPropertyBlock(block);
		}
	}
}
