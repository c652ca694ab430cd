/*
 * Asset holding one config contract, which AssignConfig replaces as a whole at runtime.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Config Database", menuName = "Scriptable objects/Database/Config", order = 0)]
public class ConfigDatabase : ScriptableObject
{
    public FileContracts.ConfigContract config;

    public void AssignConfig(FileContracts.ConfigContract newConfig)
    {
        config = newConfig;
    }
}
