using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

#region EXECUTE IN EDIT MODE
// Runs in edit mode as well, so the roof builds when the editor context menu runs the build.
[ExecuteInEditMode]
#endregion
public class RoofInstantiator : MonoBehaviour
{
#region Fields
    private EnvironmentConstructor environmentConstructor;
    private Transform facadeParent;
    private RoomUI roomUI;
    /// <summary>
    /// One cached roof per location index; roofs are built once and then toggled, never destroyed.
    /// </summary>
    private Dictionary<int, RoofData> roofDataDict = new Dictionary<int, RoofData>();
    private bool hasInitialized = false;
#endregion

#region Methods
    /// <summary>
    /// Called again on each rebuild; only the first call subscribes, while the references are
    /// refreshed every time.
    /// </summary>
    public void Initialize(EnvironmentConstructor eCon, Transform facadeParent, GameObject facadeObj, RoomUI roomUI)
    {
        // Listen to environment index changed, but only do it once.
        if (!hasInitialized)
        {
            EnvironmentManager.Instance.OnEnvironmentIndexChanged += OnEnvironmentIndexChanged;
        }

        environmentConstructor = eCon;
        this.facadeParent = facadeParent;
        this.roomUI = roomUI;

        InstantiateRoof(eCon.currentEnvironmentIndex, facadeObj);

        hasInitialized = true;
    }
    public void InstantiateRoof(int index, GameObject facadeObj = null)
    {
        // -1 marks no environment, and nothing can be built before Initialize supplies the
        // constructor.
        if (index == -1 || environmentConstructor == null)
            return;

        if (!roofDataDict.ContainsKey(index))
        {
            var data = environmentConstructor.EnvironmentData.Locations[index];
            var unpurchasedTemplate = Instantiate(
				data.RoofTemplate.UnpurchasedRoomTepmlate, 
				transform, 
				worldPositionStays: false);
    
			var purchasedTemplate = Instantiate(
				data.RoofTemplate.RoomTemplate, 
				transform, 
				worldPositionStays: false);
			
			unpurchasedTemplate.transform.localPosition = Vector3.zero;
            purchasedTemplate.transform.localPosition = Vector3.zero;
            
            var materials = new RoomMaterials();

            // Apply tint to roof objects
            materials.AddInTransform(unpurchasedTemplate);
            materials.AddInTransform(purchasedTemplate);
            Color tint = data.LocationTint;
            // The roof's first override color wins over the location tint regardless of location.
            if (data.RoofTemplate.LocationColorOverrides.Length > 0)
            {
                tint = data.RoofTemplate.LocationColorOverrides[0];
            }
            materials.SetTint(tint);

            // Only want to backup a few of the roof animators -- rooms will play at same time ever, so just keep
            // an eye on this in the long run, as a simple optimisation.
            var animators = GetComponentsInChildren<Animator>();
            for (int j = 0; j < animators.Length; j++)
            {
                animators[j].cullingMode = AnimatorCullingMode.CullCompletely;
            }
            
            // Instantiate facade
            var spawnedFacade = facadeObj;
            // The facade passed in is only used for the first location built; later locations
            // spawn their own under the facade parent.
            if (spawnedFacade == null && facadeParent != null)
            {
                spawnedFacade = Instantiate(
                    data.RoofTemplate.FacadeTemplate,
                    facadeParent,
                    worldPositionStays: false);
                spawnedFacade.transform.localPosition = Vector3.zero;
            }

			RoofData rData = new RoofData(unpurchasedTemplate, purchasedTemplate, spawnedFacade);

			roofDataDict.Add(index, rData);
        }

		// Hides all cached roofs so only the requested location is shown.
		foreach (var item in roofDataDict.Keys)
		{
            roofDataDict[item].RoomTemplateUnpurchased.SetActive(false);
            roofDataDict[item].RoomTemplate.SetActive(false);
            roofDataDict[item].FacadeTemplate.SetActive(false);
		}

        var generatorManager = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
        // Outside the player's own dungeon, the purchased roof always shows.
        if (!EnvironmentManager.IsInOwnDungeon)
        {
            roofDataDict[index].RoomTemplate.SetActive(true);
            roofDataDict[index].RoomTemplateUnpurchased.SetActive(false);
        }
        else if (IsGeneratorGroupUnlockedForIndex(index))
        {
			roofDataDict[index].RoomTemplate.SetActive(roomUI.IsPurchased);
            roofDataDict[index].RoomTemplateUnpurchased.SetActive(!roomUI.IsPurchased);
		}
        else
        {
            roofDataDict[index].RoomTemplate.SetActive(false);
            roofDataDict[index].RoomTemplateUnpurchased.SetActive(false);
        }

        roofDataDict[index].FacadeTemplate.SetActive(true);
    }

    bool IsRoofUnlockedForIndex(int index)
    {
        var generatorManager = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
        // index started at 0, so +1
        bool isLastTowerGroup = index + 1 <= generatorManager.GeneratorGroupsUnlocked;
        // This is to check if it "needs" to show the roof tile, when we're on a room tile, now just need a single group
        bool isOnCurrentGroup = generatorManager.GeneratorsUnlocked - (generatorManager.GeneratorGroupsUnlocked * 8) <= 0;

        // if on last tower group AND on a room tile AND generatorgroups are more than 1, roof tile is unlocked
        return isLastTowerGroup && isOnCurrentGroup && generatorManager.GeneratorGroupsUnlocked > 1;
    }

    bool IsGeneratorGroupUnlockedForIndex(int index)
    {
        var generatorManager = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
        // Uses <=, so index equal to the unlocked group count still counts as unlocked.
        return index <= generatorManager.GeneratorGroupsUnlocked;
    }

    private void OnEnvironmentIndexChanged()
    {
        int index = EnvironmentManager.CurrentEnvironmentIndex;
        InstantiateRoof(index);

        // We need to inform the roomUI that the environment has
        // changed so it can update properly, but also let the roof
        // instantiator know first.
        if (roomUI != null)
        {
            roomUI.OnEnvironmentIndexChangedOverride();
        }
    }

    class RoofData
    {
        public GameObject RoomTemplateUnpurchased;
        public GameObject RoomTemplate;
        public GameObject FacadeTemplate;

        public RoofData(GameObject RoomTemplateUnpurchased, GameObject RoomTemplate, GameObject FacadeTemplate)
        {
            this.RoomTemplateUnpurchased = RoomTemplateUnpurchased;
            this.RoomTemplate = RoomTemplate;
            this.FacadeTemplate = FacadeTemplate;
        }
    }
#endregion
}
