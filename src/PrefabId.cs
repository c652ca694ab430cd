using UnityEngine;

public class PrefabId : MonoBehaviour
{
    public string Id
    {
        get { return this.prefabId; }
    }

    private string prefabId;
    public void AsignId(string id)
    {
        this.prefabId = id;
    }

    // Called when a particle effect is done
    public void OnParticleSystemStopped()
    {
        Pooling.ReturnObject(this.gameObject);
    }
}
