/*
 * Swaps a board tile's sprite between a normal look and a playable look, and holds the tile's row
 * and column.
 */
using UnityEngine;

public class BoardTile : MonoBehaviour {

    public Sprite SpriteNormal;
    public Sprite SpritePlayable;

    SpriteRenderer spriteRenderer;

    public int Row;
    public int Column;

    /// <summary>
    /// Caches the renderer, which SetNormal and SetPlayable rely on.
    /// </summary>
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public void SetNormal()
    {
        spriteRenderer.sprite = SpriteNormal;
    }

    public void SetPlayable()
    {
        spriteRenderer.sprite = SpritePlayable;
    }
}
