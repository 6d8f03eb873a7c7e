/*
 * Holds the item the player has selected; instance is set in Awake, before the controllers' Start.
 */
using UnityEngine;

public class gameSceneManager : MonoBehaviour
{
    public static gameSceneManager instance;

    public GameObject selectOBJ;

    void Awake()
    {
        instance = this;
    }

    //没有选中物品时返回null
    public GameObject GetSelectOBJ()
    {
        return selectOBJ;
    }
}
