using UnityEngine;

[CreateAssetMenu(fileName = "ConnectionProfile", menuName = "Scriptable objects/ConnectionProfile", order = 1)]
public class ConnectionProfile : ScriptableObject
{
    /// <summary>
    /// Serialized backing field with a private setter, so the value can be set only on the asset or
    /// from inside this class.
    /// </summary>
    [field: SerializeField] // connection manager uses this value during CombatManager, should not be changed by the CI and will be ignored.
    public bool SkipNftRequirementLocally { get; private set; }

    [SerializeField]
    private bool IgnorePipelineModifications; //should prevent CI from modifying the ScriptableObject and will not allow the below values to change.

    [field: SerializeField] // App did not work properly when ProductionEnvironment was readonly, so just hiding it with these attriutes. Connection Manager and other places will lock it down themselves.
    public bool ProductionEnvironment { get; private set; }
    [field: SerializeField] // The UI manually shows the Server selector. ConnectionProfile property is set by the admin menu or by name. Admin logic changes the default value.
    public bool UseManualServerSelect { get; private set; }
    [field: SerializeField] // DefaultServer is what enum is loaded by default. This is changed by the new app/cloud.
    public CombatServerEnum DefaultServer { get; private set; }

    //Dev variable is set on the object. When building a build, we modify these variables as needed. Don't change values here, best to change values on the asset.
    public string stageFileBucket = "https://stage-files.example/";
    public string recoverPasswordPage;
    public string registerPage;
    public string gameServerStage;

    public string mainUrlStage = "https://api.stage.example/";
    public string websiteStage = "https://web.stage.example/";

    public string prodFileBucket = "https://files.example/";
    public string recoverPasswordPageProd;
    public string registerPageProd;
    public string gameServerProd;

    public string mainUrlProd = "https://api.example/";
    public string websiteProd = "https://web.example/";

    public int major;
    public int minor; 
    public int revision;
    public int package;
    public string extra;

    public string twitterUrl;
    public string discoordUrl;
    public string privacyPolicy;
    public string termsAndServices;

    public string gameServerLocalhost = "ws://localhost:9000";

    public string arcadeWebsiteUrl;
    public string arcadeTwitterUrl;
    public string arcadeDiscordUrl;


    public void SetDefaultServer(CombatServerEnum newTarget)
    {
        // When set, the asset keeps its values regardless of the target that was requested.
        if (IgnorePipelineModifications) return;
        DefaultServer = newTarget;
        // Prod turns off manual server selection and marks the environment as production. Every
        // other target does the reverse.
        if (newTarget == CombatServerEnum.Prod)
        {
            UseManualServerSelect = false;
            ProductionEnvironment = true;
        }
        else
        {
            UseManualServerSelect = true;
            ProductionEnvironment = false;
        }
    }

    /// <summary>
    /// Every server that is not Prod, including local and custom servers, uses the stage bucket and
    /// pages.
    /// </summary>
    public string GetBucketByServer(CombatServerEnum server)
    {
        return server == CombatServerEnum.Prod ? prodFileBucket : stageFileBucket;
    }

    public string GetRecoverPage(CombatServerEnum server)
    {
        return server == CombatServerEnum.Prod ? recoverPasswordPageProd : recoverPasswordPage;
    }

    public string GetRegisterPage(CombatServerEnum server)
    {
        return server == CombatServerEnum.Prod ? registerPageProd : registerPage;
    }

    public string GetWebsite(CombatServerEnum server)
    {
        return server == CombatServerEnum.Prod ? websiteProd : websiteStage;
    }

    public string GetGameServer(CombatServerEnum server)
    {
        switch (server)
        {
            case CombatServerEnum.Prod:
                return gameServerProd;
            case CombatServerEnum.CustomServer:
                // Swaps the host name in the localhost URL for the stored custom host while
                // keeping the scheme and port. An empty preference leaves no host.
                return gameServerLocalhost.Replace("localhost",PlayerPrefs.GetString("CUSTOM_SERVER"));
            case CombatServerEnum.Localhost:
                return gameServerLocalhost;
            case CombatServerEnum.Stage:
            // Unknown enum values fall back to stage.
            default:
                return gameServerStage;
        }
    }

    public string GetVersionForBuilds()
    {
        return $"{major}.{minor}.{revision}";
    }

    public string GetVersionForBackend()
    {
        // The backend version adds the package number to the three-part build version, for example
        // 1.4.2.17.
        return $"{major}.{minor}.{revision}.{package}";
    }

    public int GetPackageForBuilds()
    {
        return package;
    }

    public void IncreasePackageIndex()
    {
        package++;
    }
}
