/*
 * Spawns a sequence item's effect prefab at the position of the creature given to Setup, shifted
 * by the item's offset. Setup must run before Launch.
 */
using UnityEngine;

public class ZeeVfxReferenceSystem : MonoBehaviour
{
    public ZeeVfxSystem.ZeeVfxSequenceItem item;
    private Vector3 _position;
    private CombatCreatureController _ctrl;

    public void Setup(CombatCreatureController ctrl) {
        _ctrl = ctrl;
    }

    public void Launch() {
        if(item.effectPrefab == null)
        {
            return;
        }
        var instance = Instantiate(item.effectPrefab, _ctrl.transform.position + item.positionOffset, Quaternion.identity);
    }
}
