/*
 * Removes the bloom and depth-of-field components from the 3D camera. It then walks every
 * descendant of the transform found as "Field" and deactivates each object whose name is in a
 * fixed list. The camera step runs first. The tree walk is depth first and calls ReduceScenery on
 * each child before descending into it.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

public class SceneryReducer : IxteFen
{
    private static Dictionary<string, int> m_FindResult;

    public static void UpdateScenery()
    {
        ReduceCamera3D();
    
        Transform field = Finder.FindTransform(null, "Field");
        CheckChildren(field);        
    }

    /// <summary>
    /// Each component is checked for null before it is destroyed, so a camera that lacks either one
    /// is left as it is. Unity's Destroy removes a component at the end of the frame, not at once.
    /// </summary>
    private static void ReduceCamera3D()
    {
        GameObject cam3D = CameraManager.Instance.Camera3D.gameObject;
        if(cam3D != null)
        {
            Bloom bloom = cam3D.GetComponent<Bloom>();
            if(bloom != null)
            {
                GameObject.Destroy(bloom);
            }

            DepthOfField34 dof = cam3D.GetComponent<DepthOfField34>();
            if(dof != null)
            {
                GameObject.Destroy(dof);
            }
        }
    }

    private static void CheckChildren(Transform parent)
    {
        Transform child = null;
        for(int i = 0; i < parent.childCount; i++)
        {
            child = parent.GetChild(i);

            // Children of a deactivated object are still visited, because the loop reads
            // childCount whether or not the object is active.
            ReduceScenery(child.gameObject);

            if(child.childCount > 0)
            {
                CheckChildren(child);
            }
        }
    }

    /// <summary>
    /// Disable not necessary objects in scene
    /// </summary>
    private static void ReduceScenery(GameObject go)
    {
        // Names must match exactly. Both case groups deactivate the object, and any name not
        // listed is left untouched.
        switch (go.name)
        {
            case "BallGarage__MTGarageBall":
            case "Bike__MTGarageBike":
            case "BikeArma__MTGarageBikeArma":
            case "Car__MTGarageBike":
            case "CarArma__MTGarageBikeArma":
            case "GarageBed__ST_MTGarageBed":
            case "GarageFurniture01__MTGarageFurniture":
            case "GarageFurniture02__MTGarageFurniture":
            case "GarageFurniture03__MTGarageFurniture":
            case "GaragePaint__ST_MTGarageBenchProps":
            case "GaragePoster__ST_MTGaragePoster":
            case "GarageProps01__ST_MTGarageProps01":
            case "GarageProps04__ST_MTGarageProps04":
            case "Horse__MTGarageHorse":
            case "Lamp01__DC":
            case "Lamp02__DC":
            case "Object063":
            case "Object068":
            case "polySurface002":
            case "Radio__MTGarageBikeArma":

            case "Bed__MTGarageBed":
                go.SetActive(false);
                break;

            case "GarageFurniture04__MTGarageFurniture":
            case "Object067":
            case "Object069":
            case "Sphere002":
            go.SetActive(false);
            break;
        }
    }
}
