/*
 * Lazily created, process-wide registry holding two lists of hit areas, ordinary and override,
 * which callers add to and remove from by reference.
 */
using System.Collections.Generic;


public class HitAreaRegistry
{
	private HitAreaRegistry()
	{
		OverrideHitAreas = new List<HitArea>();
		HitAreas = new List<HitArea>();
	}

	public List<HitArea> OverrideHitAreas { get; private set; }
	public List<HitArea> HitAreas { get; private set; }
	
	public static HitAreaRegistry Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new HitAreaRegistry();
			}
		
			return s_instance;
		}
	}
	
	/// <summary>
	/// List.Add keeps duplicates and Remove drops only the first match, so each Register needs its
	/// own Deregister.
	/// </summary>
	public void Register(HitArea touchable)
	{
		HitAreas.Add(touchable);
	}
	
	public void Deregister(HitArea touchable)
	{
		HitAreas.Remove(touchable);
	}

	public void RegisterOverrideHitArea(HitArea touchable)
	{
		OverrideHitAreas.Add(touchable);
	}
	
	public void DeregisterOverrideHitArea(HitArea touchable)
	{
		OverrideHitAreas.Remove(touchable);
	}

	public void ClearOverrides()
	{
		OverrideHitAreas.Clear();
	}
	
	static HitAreaRegistry s_instance = null;
}
