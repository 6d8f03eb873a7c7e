/*
 * In edit mode, every frame, gives each baseGuizi under this object (inactive ones included) a
 * save key and records its current active state as DefaultValue.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AutoSetKeys : MonoBehaviour
{
    public int LevelInGame = 0;

    private void Update()
    {
        var i = 1;


        foreach (var item in transform.GetComponentsInChildren<baseGuizi>(true))
        {
            // Numbering starts at 1 in hierarchy order, so with LevelInGame 2 under an object
            // named Room the keys read g2_Room_1, g2_Room_2.
            item.saveOpenInfoKey = $"g{LevelInGame}_{transform.name}_{i++}";
            item.DefaultValue = item.gameObject.activeSelf;
        }
    }
}
