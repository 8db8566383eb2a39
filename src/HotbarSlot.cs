/*
 * Shows one hotbar entry. AddItem fills the icon and stack count from an item, or clears the slot
 * through RemoveItem when the item is empty. The slot's own Image swaps between two sprites to
 * mark selection, and a flag kept alongside it lets IsSelected report what is drawn. Pointer
 * clicks are routed by mouse button to one handler each.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HotbarSlot : MonoBehaviour, IPointerClickHandler
{

    public Sprite selectedSprite;
    public Sprite unselectedSprite;

    public Image itemIcon;
    public Item item;

    public Text hotbarNumber;
    public Text itemCountText;

    /// <summary>
    /// Starts false, so Start shows the unselected sprite unless SetSelected ran first.
    /// </summary>
    bool isSelected;
    Color itemCountColor = Color.white;
    Color itemCountColorFull = Color.yellow;

    private void Start()
    {
        // A slot starts with the sprite of its selection state.
        if (this.isSelected)
        {
            this.SetSelected();
        }
        else
        {
            this.SetUnselected();
        }
    }

    public void AddItem(Item item)
    {

        // An empty item clears the slot instead, so callers can push every inventory entry through
        // this method, occupied or not.
        if (item.IsNull())
        {
            this.RemoveItem();
            return;
        }

        Debug.Log("(HotbarSlot) Updating hotbar slot: Adding");
        this.item = item;

        // The count is shown only for stackable items; a maxStackSize of 1 hides the number.
        itemCountText.enabled = (item.internalData.maxStackSize > 1);
        itemCountText.text = "" + item.instanceData.count;

        this.itemIcon.sprite = (Sprite)Resources.Load(item.internalData.spritePath, typeof(Sprite));

        // A full stack is drawn in yellow: with maxStackSize 64, a count of 63 stays white and 64
        // turns yellow.
        itemCountText.color = 
            (item.instanceData.count < item.internalData.maxStackSize) ? 
            itemCountColor : itemCountColorFull;

        this.itemIcon.enabled = true; // Show the actual item

    }

    public void RemoveItem()
    {
        Debug.Log("(HotbarSlot) Updating hotbar slot: Removing");
        this.item = default;

        itemCountText.enabled = false;

        this.itemIcon.sprite = null;
        this.itemIcon.enabled = false;

    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public void SetSelected()
    {
        this.isSelected = true;
        // Selection is drawn on this object's own Image, separate from the itemIcon image that
        // shows the item.
        GetComponent<Image>().sprite = this.selectedSprite;
    }

    public void SetUnselected()
    {
        this.isSelected = false;
        GetComponent<Image>().sprite = this.unselectedSprite;
    }

    public bool IsSelected()
    {
        return this.isSelected;
    }

    public bool HasItem()
    {
        return !item.IsNull();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("Click!");
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnLeftClick();
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            OnMiddleClick();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnRightClick();
        }
    }

    private void OnLeftClick()
    {
        Debug.Log("Left click");
    }

    private void OnRightClick()
    {
        Debug.Log("Right click");
    }

    private void OnMiddleClick()
    {
        Debug.Log("Middle click");
    }

}
