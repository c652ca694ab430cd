/*
 * Registers this object in ObjectTargetRegistry under Id. Static items register in Start with
 * their set Id, and dynamic items register only through RegisterWithId. Both are skipped while the
 * registry Instance is null.
 */
using UnityEngine;



public class ObjectTargetItem : MonoBehaviour
{

    private bool notDynamic => !DynamicRegister;
    public bool DynamicRegister;

    public string Id;

    public JobTargetCamera targetCamera;

    /// <summary>
    /// Has no effect unless DynamicRegister is set. The id is stored even if the registry is not
    /// yet available.
    /// </summary>
    public void RegisterWithId(string id)
    {
        if (DynamicRegister)
        {
            Id = id;
            if (ObjectTargetRegistry.Instance != null) ObjectTargetRegistry.Instance.RegisterElement(Id, this);
        }
    }

    public void Start()
    {
        if (!DynamicRegister && ObjectTargetRegistry.Instance != null) ObjectTargetRegistry.Instance.RegisterElement(Id, this);
    }

    /// <summary>
    /// Removes the entry under this Id only while it still holds this object.
    /// </summary>
    private void OnDestroy()
    {
        if (ObjectTargetRegistry.Instance != null) ObjectTargetRegistry.Instance.UnregisterElement(Id, this);
    }
}
