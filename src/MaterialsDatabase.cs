/*
 * Asset mapping string ids to character materials; a lookup returns the first pair with that id,
 * and the null-conditional makes an unknown id yield null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Materials Database", menuName = "Scriptable objects/Database/Materials", order = 0)]
public class MaterialsDatabase : ScriptableObject
{
    [Serializable]
    public class MaterialIdPair
    {
        public string id;
        public Material material;
    }

    [Serializable]
    public class Pallete
    {
        public List<MaterialIdPair> items;

        /// <summary>
        /// An integer id matches its decimal text.
        /// </summary>
        public Material GetMaterial(int id)
        {
            return GetMaterial(id.ToString());
        }

        public Material GetMaterial(string id)
        {
            return items.Find(i => i.id == id)?.material;
        }
    }

    public Pallete CharacterMaterials;
}
