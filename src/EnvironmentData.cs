/*
 * Serializable layout data for building an environment: per-environment templates with spacing and
 * sort settings, per-location templates with tint and separator sprites, and per-room templates
 * with colour overrides, all filled in through the Unity inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class EnvironmentData
{
	public GameObject BaseRoomTemplate;
	public GameObject PurchasedTemplate;
	public GameObject UnPurchasedTemplate;
	public GameObject RaidLocatorsTemplate;
	public GameObject RoomSeperatorTemplate;
	public GameObject RoomRoofTemplate;
	public GameObject RoomDarkenatorTemplate;
	public GameObject RoofDarkenatorTemplate;
	/// <summary>
	/// The arrays start empty rather than null, so code reading a new instance can loop over them
	/// without a null check.
	/// </summary>
	public LocationData[] Locations = new LocationData[0];
	public RoomData[] Rooms = new RoomData[0];
	public float RoomSpacing = -420f;
	public int RoomSortOffset = 1000;
	public float DividerStartY = 275f;
}

[Serializable]
public class LocationData
{
	public GameObject TopEnvironmentTemplate;
	public Color LocationTint = new Color(1f, 1f, 1f, 1f);
	public Sprite RoomSeperatorImage;
	public Sprite EntranceSeparatorImage;
	[Tooltip("Not yet implemented")]
	public Sprite RoofSeparatorImage;
	public RoomData RoofTemplate;
}

[Serializable]
public class RoomData
{
	public GameObject RoomTemplate;
	public GameObject FacadeTemplate;
	public GameObject UnpurchasedRoomTepmlate;
	[Tooltip("Override the colours for each location (0 = EC, etc)")]
	public Color[] LocationColorOverrides = new Color[0];
}
