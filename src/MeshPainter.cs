/*
 * Recolours one material slot on the nearest Renderer on this object or its parents; an index
 * outside the slots changes nothing.
 */
using UnityEngine;

public class MeshPainter : MonoBehaviour
{
    private Renderer _renderer;

    private void Awake()
    {
        _renderer = GetComponentInParent<Renderer>();
    }

    public void PaintMesh(int materialIndex, Color color)
    {
        for (int i = 0; i < _renderer.materials.Length; i++)
        {
            if (i == materialIndex)
            {
                _renderer.materials[i].color = color;
            }
        }
    }
}
