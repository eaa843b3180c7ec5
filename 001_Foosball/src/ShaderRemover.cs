/*
 * Walks every descendant of the transform found as "Game". For each one that has a renderer, it
 * replaces any shader in a listed set with the single Fenmetra/TextureOnly shader. Objects without
 * a renderer are skipped, but their children are still searched.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

public class ShaderRemover : IxteFen
{
    #region PRIVATE FIELDS

    private static Dictionary<string, int> m_FindResult;

    #endregion

    #region MANAGERS

    public static void UpdateShaders()
    {
        Transform game = Finder.FindTransform(null, "Game");
        CheckChildren(game);
    }

    private static void CheckChildren(Transform parent)
    {
        Transform child = null;
        for(int i = 0; i < parent.childCount; i++)
        {
            child = parent.GetChild(i);
            if(child.renderer != null)
            {
                ChangeShader(child);
            }
            if(child.childCount > 0)
            {
                CheckChildren(child);
            }
        }
    }

    /// <summary>
    /// Uses renderer.material, which in Unity gives the renderer its own material instance, so
    /// other objects sharing the material keep their shader. Only that main material is checked,
    /// and any shader name not listed is left as it is.
    /// </summary>
    private static void ChangeShader(Transform tr)
    {
        switch(tr.renderer.material.shader.name)
        {
            case "Fenmetra/Self-Illumin/Diffuse":
            case "Specular":
            case "Bumped Specular":
            case "Transparent/Bumped Specular":
            case "Reflective/Specular":
            case "Reflective/Bumped Specular":
            case "Diffuse":
            case "Transparent/Cutout/Bumped Diffuse NoCulling":
            case "Self-Illumin/Bumped Specular":
            {
                tr.renderer.material.shader = Shader.Find("Fenmetra/TextureOnly");
                break;
            }

            default:
            {
                break;
            }
        } 
    }

    #endregion
}
