/*
 * Base for clickable world objects: subclasses handle left and right clicks. Hovering tints the
 * renderer's material with highlightColor, and unhovering restores the colour saved before.
 */
using UnityEngine;

public abstract class Interactable : ChunkObject
{
    public Color highlightColor = Color.yellow;
    private Color unhighlightedColor;
    /// <summary>
    /// Stops a second hover from saving the highlight colour as the original, and a second unhover
    /// from restoring it twice.
    /// </summary>
    private bool highlighted = false;

    public abstract void OnLeftClick();

    public abstract void OnRightClick();

    public virtual void OnMouseHover()
    {
        HighlightObject();
    }

    public virtual void OnMouseUnHover()
    {
        UnHighlightObject();
    }

    protected virtual void HighlightObject()
    {
        Renderer rend = GetComponent<Renderer>();
        if (rend != null && !highlighted)
        {
            unhighlightedColor = rend.material.color;
            rend.material.color = highlightColor;
            highlighted = true;
        }
    }

    protected virtual void UnHighlightObject()
    {
        Renderer rend = GetComponent<Renderer>();
        if (rend != null && highlighted)
        {
            rend.material.color = unhighlightedColor;
            highlighted = false;
        }
    }

    // Opens this object's inventory beside the player's.
    public void OpenInventory()
    {
        game.inventoryUIManager.OpenInventory(GetComponent<Inventory>());
    }
}
