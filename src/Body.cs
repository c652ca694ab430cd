/*
 * Holds a character prefab plus attribute slots, where each slot lists visual variants and each
 * variant stores one mesh per rarity. GetAttributeMesh walks slot, then variant, then rarity to
 * pick one mesh.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Body", menuName = "Scriptable objects/Characters/Body", order = 0)]
public class Body : ScriptableObject
{
    public GameObject prefab;
    public AttributeType[] attributes = new AttributeType[4];

    public Mesh GetAttributeMesh(int index, int visualIndex, int rarity)
    {
        // A slot or variant index past the end returns null instead of throwing. For example,
        // index 4 with the default four slots gives null.
        if (attributes.Length <= index)
        {
            return null;
        }

        AttributeType type = attributes[index];

        if (type.items.Count <= visualIndex)
        {
            return null;
        }

        return type.items[visualIndex].mesh[rarity];
    }

    [System.Serializable]
    public class AttributeType
    {
        public List<Attribute> items;
    }

    [System.Serializable]
    public class Attribute
    {
        public string id;
        public Mesh[] mesh = new Mesh[4];
    }
}
