/*
 * Allows a click only when gameSceneManager reports a selected object whose name appears in
 * ItemNames; the clicked object itself is not examined.
 */
using UnityEngine;
using System.Linq;

public class MiniGameSelectedItemClickCheck : MiniGameClickCheck
{
    public string[] ItemNames;

    public override bool Check(GameObject go)
    {
        if (gameSceneManager.instance.GetSelectOBJ() && ItemNames.Contains(gameSceneManager.instance.GetSelectOBJ().name))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
