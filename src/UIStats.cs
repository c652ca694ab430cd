/*
 * Passes the same selection and metadata to the five stat rows so all of them show matching
 * values.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStats : MonoBehaviour
{
    // Fields
    public UIStat health, damage, speed, karma, defense;
    
    // Methods
    public void Init(bool[] selected, CreatureMetadata data) 
    {
        health.Init(selected, data);
        damage.Init(selected, data);
        speed.Init(selected, data);
        karma.Init(selected, data);
        defense.Init(selected, data);
    }
}
