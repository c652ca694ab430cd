/*
 * Loads and owns a creature's body model through addressable assets. Init picks the body asset for
 * the creature's evolution, and OnAssetLoaded instantiates it as a child and calls Init on its
 * BodyBehaviour. InitWorldAvatar is a second load path that needs no metadata. ValidateInit,
 * Replace and OnDestroy release the asset and destroy the body when the creature changes or goes
 * away. A single callback set through AddLoadedCallback hears about each new body object.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

public class CreatureController : MonoBehaviour
{
    public bool CreatureIsReady => Body != null;

    public BodyBehaviour Body { get; private set; }
    public CreatureMetadata MetaData { get; private set; }
    public CreatureGameData GameData { get; protected set; }

    AssetReference _bodyAssetReference;

    bool isForPhoto = false;
    private bool usedAddressables;

    /// <summary>
    /// ValidateInit returns true when this same metadata object is already set, and then nothing
    /// reloads. Missing ids or level 0 store the metadata but load no body.
    /// </summary>
    public virtual void Init(CreatureMetadata data, string skin, int statusbarIndex)
    {
        if (ValidateInit(data)) return;
        MetaData = data;

        if (string.IsNullOrEmpty(data.id) || string.IsNullOrEmpty(data.BodyId) || data.level == 0)
            return;
        
        int assetsCount = Database.Characters.GetCharacter(data.BodyId).bodyAssets.Count;
        
        usedAddressables = true;
        // The evolution picks a body asset, clamped to the list. For example, evolution 3 with two
        // assets uses index 1, and evolution 0 uses index 0.
        _bodyAssetReference = Database.Characters.GetCharacter(data.BodyId).bodyAssets[Mathf.Clamp(data.evolution-1, 0, assetsCount-1)];
        AddressableAssets.LoadCharacter(_bodyAssetReference, OnAssetLoaded);
    }

    protected void InitWorldAvatar(string id)
    {
        usedAddressables = true;
        _bodyAssetReference = Database.Characters.GetWorldAvatar(id).asset;
        AddressableAssets.LoadWorldAvatar(_bodyAssetReference, (handle) =>
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                var newBody = Instantiate(handle.Result as GameObject, transform);

                Body = newBody.GetComponent<BodyBehaviour>();
                Body.Init(null, null, null);
                Body.transform.localEulerAngles = Vector3.zero;
                _onLoaded?.Invoke(Body.gameObject);
            }
            else
            {
                Debug.LogError($"AssetReference {_bodyAssetReference.RuntimeKey} failed to load.");
            }
        });
    }

    private UnityAction<GameObject> _onLoaded;
    /// <summary>
    /// Only one callback is kept, and a later call replaces the earlier one.
    /// </summary>
    public void AddLoadedCallback(UnityAction<GameObject> onLoaded)
    {
        _onLoaded = onLoaded;
    }
    
    public void Replace(CreatureMetadata data, string lobbyAvatar)
    {
        if(usedAddressables)
        {
            // Both kinds are unloaded because either load path may have filled the reference.
            AddressableAssets.UnloadCharacter(_bodyAssetReference);
            AddressableAssets.UnloadWorldAvatar(_bodyAssetReference);
        }
        
        // Cleared so ValidateInit does not treat the same metadata object as already loaded.
        MetaData = null;
        
        if(Body != null)
            Destroy(Body.gameObject);

        if (string.IsNullOrEmpty(lobbyAvatar))
        {
            Init(data, "", -1);
        }
        else
        {
            InitWorldAvatar(lobbyAvatar);
        }
        
        // Particles spawn only if a body is already set when the load call returns.
        if (Body != null)
        {
            var particles = Instantiate(Database.Prefabs.switchLobbyChar);
            particles.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            particles.transform.position = transform.position + new Vector3(0, 1f, 0);
        }
    }
    
    /// <summary>
    /// Switching to different metadata destroys the old body and releases its asset. The result is
    /// true only when the data matches the stored metadata.
    /// </summary>
    private bool ValidateInit(CreatureMetadata data)
    {
        if (MetaData != null && MetaData != data)
        {
            if (Body != null)
                Destroy(Body.gameObject);
            if (usedAddressables)
                AddressableAssets.UnloadCharacter(_bodyAssetReference);
            usedAddressables = false;
        }
        return MetaData == data;
    }

    protected virtual void OnAssetLoaded(AsyncOperationHandle handle)
    {
        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            var body = handle.Result as Body;
            var newBody = Instantiate(body.prefab, transform);

            Body = newBody.GetComponent<BodyBehaviour>();
            Body.Init(MetaData, handle.Result as Body, null);
            Body.transform.localEulerAngles = new Vector3(0, 0, 0);

            if (_onLoaded != null)
            {
                _onLoaded?.Invoke(Body.gameObject);
            }

            // Outside combat, a boss body on TeamA is shrunk to a quarter.
            if (CombatManager.Instance == null && MetaData.Body.isBoss && GameData.Team == TeamType.TeamA)
            {
                Body.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
            }

            if (!isForPhoto && CombatManager.Instance != null)
            {
                // In combat the body drops from five units up and grows from zero to full scale
                // over one second.
                Body.transform.localPosition = new Vector3(0, 5, 0);
                Body.transform.localScale = Vector3.zero;
                LeanTween.scale(Body.gameObject, Vector3.one, 1.0f);
                LeanTween.moveLocal(Body.gameObject, new Vector3(0, 0f, 0f), 1.0f);
            }
        }
        else
        {
            Debug.LogError($"AssetReference {_bodyAssetReference.RuntimeKey} failed to load.");
        }
    }

    protected void SetExecutorParticleSize(CreatureMetadata meta, GameObject ob)
    {
        // Evolution 1 gives scale 1, 2 gives 1.5, 3 gives 2, and any other value or missing
        // metadata gives 1.
        float size = 1;

        switch (meta?.evolution ?? 1)
        {
            case 1:
                break;
            case 2:
                size = 1.5f;
                break;
            case 3:
                size = 2;
                break;
            default:
                size = 1;
                break;
        }

        ob.transform.localScale = new Vector3(size, size, size);
    }

    protected virtual void OnDestroy()
    {
        if(usedAddressables)
        {
            AddressableAssets.UnloadCharacter(_bodyAssetReference);
            AddressableAssets.UnloadWorldAvatar(_bodyAssetReference);
        }
    }
}
