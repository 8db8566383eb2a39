// The engine's input and output for the start: typed commands become keys and mouse, and `show`
// prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Turns each typed line into simulated input and runs one engine frame per accepted command.
/// Between lines it keeps only which pane the mouse is over, so the cursor hears hover enter and
/// exit only on a change.
/// </summary>
public class Commands
{
    public Scene scene;
    /// <summary>
    /// The pane the last MoveMouse found under the pointer, or null. SlotAt hit-tests only this
    /// pane's slots, so a click reaches a slot only after the mouse has been moved onto it.
    /// </summary>
    GameObject hoveredPane;

    public Commands(Scene scene)
    {
        this.scene = scene;
    }

    // The arguments each command takes; a line with others is answered with one line, and the game goes on.
    const string number = @"-?\d+(\.\d+)?";
    /// <summary>
    /// Each pattern must match the whole argument string. So show takes no arguments, click takes
    /// exactly one digit (click 10 fails), and point takes a slot address, two numbers or one word
    /// as a name.
    /// </summary>
    static readonly Dictionary<string, string> forms = new Dictionary<string, string>
    {
        { "wait", @"\d+" }, { "key", @"\S+" }, { "hold", @"\S+ " + number }, { "scroll", number }, { "click", @"\d" },
        { "point", @"slot (left|middle|right|hotbar) \d+|" + number + " " + number + @"|\S+" }, { "show", "" }
    };

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    // Runs one command; returns what `show` prints, or an empty string.
    public string Execute(string line)
    {
        // Empty entries are dropped, so runs of spaces collapse. A blank line gives no words and
        // returns at once without running a frame.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        if (!forms.TryGetValue(words[0], out string form))
        {
            return "unknown command: " + line + "\n";
        }
        // Arguments are rejoined with single spaces, and the form is grouped before anchoring.
        // This makes every alternative of the point form match the whole string, not just its
        // start or its end.
        if (!Regex.IsMatch(string.Join(" ", words.Skip(1)), "^(" + form + ")$"))
        {
            return "bad arguments: " + line + "\n";
        }
        string output = "";
        switch (words[0])
        {
            case "wait":
                // The loop runs n minus one frames, and the frame after the switch makes n in all.
                // So wait 3 runs 2 here plus 1, while wait 0 and wait 1 each run a single frame.
                for (int i = 1; i < (int)Number(words[1]); i++)
                {
                    Engine.RunFrame();
                }
                break;
            case "key":
                Input.PressKey(words[1]);
                break;
            case "hold":
                Input.SetAxis(words[1], Number(words[2]));
                break;
            case "scroll":
                Input.SetAxis("Mouse ScrollWheel", Number(words[1]));
                break;
            case "click":
                // The digit picks the button: 0 is left, 1 is right, and 2 to 9 all count as
                // middle in Click.
                Click((int)Number(words[1]));
                break;
            case "point":
                Point(words);
                break;
            case "show":
                output = Show();
                break;
        }
        // Every accepted command ends with one frame, so the text that show returns was taken
        // before that frame ran.
        Engine.RunFrame();
        return output;
    }

    /// <summary>
    /// Presses the button through Input, then hands a pointer event straight to the slot under the
    /// stored mouse position. A slot that handles pointer down gets only that event. Off any slot,
    /// only the Input press happens.
    /// </summary>
    void Click(int button)
    {
        Input.PressMouseButton(button);
        Component slot = SlotAt(Input.mousePosition);
        PointerEventData data = new PointerEventData { button = button == 0 ? PointerEventData.InputButton.Left : button == 1 ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Middle };
        if (slot is IPointerDownHandler down)
        {
            down.OnPointerDown(data);
        }
        else if (slot is IPointerClickHandler click)
        {
            click.OnPointerClick(data);
        }
    }

    void Point(string[] words)
    {
        // Slot form: for a pane the index counts active slots in list order, and for the hotbar it
        // counts every slot. An index past the end prints a note to the console instead of
        // returning it, and the mouse stays where it is.
        if (words[1] == "slot")
        {
            List<Component> slots = Slots(words[2]);
            int index = (int)Number(words[3]);
            if (index >= slots.Count)
            {
                Console.WriteLine("no slot " + index + " in " + words[2]);
                return;
            }
            Rect(slots[index], out float x, out float y, out float w, out float h);
            // Aims at the centre of the 64-pixel slot: a slot with left 100 and bottom 200 gives
            // (132, 232).
            MoveMouse(new Vector3(x + w / 2, y + h / 2, 0));
        }
        else if (words.Length > 2)
        {
            MoveMouse(new Vector3(Number(words[1]), Number(words[2]), 0));
        }
        else
        {
            // Name form: picks the nearest match to the camera and aims at its box collider's
            // centre if it has one, else at its origin. The screen depth is dropped.
            Transform target = Nearest(words[1]);
            if (target == null)
            {
                Console.WriteLine("nothing named " + words[1] + " in view");
                return;
            }
            BoxCollider box = target.GetComponent<BoxCollider>();
            Vector3 screen = scene.game.mainCamera.WorldToScreenPoint(target.TransformPoint(box != null ? box.center : Vector3.zero));
            MoveMouse(new Vector3(screen.x, screen.y, 0));
        }
    }

    /// <summary>
    /// Names match without regard to case and with "(Clone)" removed, so campfire finds
    /// Campfire(Clone). No match gives null.
    /// </summary>
    Transform Nearest(string name)
    {
        Vector3 from = scene.game.mainCamera.transform.position;
        return Object.FindObjectsOfType<Transform>()
            .Where(t => t.name.Replace("(Clone)", "").Equals(name, StringComparison.OrdinalIgnoreCase))
            .OrderBy(t => Vector3.Distance(t.position, from)).FirstOrDefault();
    }

    // The pane's pointer enter and exit tell the cursor whether it hovers the UI, as the scene's event trigger does.
    void MoveMouse(Vector3 position)
    {
        Input.mousePosition = position;
        GameObject pane = null;
        // Edges count as inside. If panes overlap, the last match in Panes order (left, middle,
        // right, hotbar) wins.
        foreach (GameObject candidate in Panes())
        {
            Rect(candidate.transform, out float x, out float y, out float w, out float h);
            if (position.x >= x && position.x <= x + w && position.y >= y && position.y <= y + h)
            {
                pane = candidate;
            }
        }
        // Calls go out only on a change, so moving within a pane sends nothing. Moving straight
        // from one pane to another sends unhover for the old pane before hover for the new one.
        if (hoveredPane != pane)
        {
            if (hoveredPane != null)
            {
                scene.cursor.OnUnHoverItem(hoveredPane);
            }
            if (pane != null)
            {
                scene.cursor.OnHoverItem(pane);
            }
            hoveredPane = pane;
        }
    }

    IEnumerable<GameObject> Panes()
    {
        InventoryUIManager ui = scene.inventoryUIManager;
        // Only panes active in the hierarchy are returned, so a closed pane can neither catch the
        // mouse nor be hovered.
        return new[] { ui.paneLeft.gameObject, ui.paneMiddle.gameObject, ui.paneRight.gameObject, scene.hotbar.gameObject }.Where(p => p.activeInHierarchy);
    }

    UIPane Pane(string name)
    {
        InventoryUIManager ui = scene.inventoryUIManager;
        return name == "left" ? ui.paneLeft : name == "right" ? ui.paneRight : ui.paneMiddle;
    }

    List<Component> Slots(string pane)
    {
        if (pane == "hotbar")
        {
            return scene.hotbar.hotbarSlots.Cast<Component>().ToList();
        }
        return Pane(pane).containerUI.inventorySlots.Where(s => s.gameObject.activeSelf).Cast<Component>().ToList();
    }

    Component SlotAt(Vector3 position)
    {
        if (hoveredPane == null)
        {
            return null;
        }
        // The hovered pane's name maps back to a slot list by dropping "Pane" and lowering the
        // case, so PaneLeft becomes left. The first slot that contains the point is returned.
        foreach (Component slot in Slots(hoveredPane == scene.hotbar.gameObject ? "hotbar" : hoveredPane.name.Replace("Pane", "").ToLower()))
        {
            Rect(slot, out float x, out float y, out float w, out float h);
            if (position.x >= x && position.x <= x + w && position.y >= y && position.y <= y + h)
            {
                return slot;
            }
        }
        return null;
    }

    // Screen rectangle (left, bottom, width, height): panes sit centred, the hotbar at the bottom centre,
    // slots in rows from the pane's top left inside its padding.
    void Rect(Transform t, out float x, out float y, out float w, out float h)
    {
        Vector2 size = ((RectTransform)t).sizeDelta;
        w = size.x;
        h = size.y;
        // Positions assume a 1920 by 1080 screen with the parent centred at (960, 540). A pane 400
        // wide at local x -300 has its left edge at 960 - 300 - 200 = 460.
        x = 960 + t.localPosition.x - w / 2;
        y = t.gameObject == scene.hotbar.gameObject ? 0 : 540 + t.localPosition.y - h / 2;
    }

    /// <summary>
    /// Starts from the parent's rectangle and adds the slot's layout offset. It ends with a fixed
    /// 64 by 64 size, which replaces the parent's size written by the inner Rect call.
    /// </summary>
    void Rect(Component slot, out float x, out float y, out float w, out float h)
    {
        if (slot is HotbarSlot)
        {
            Rect(slot.transform.parent, out x, out y, out w, out h);
            int i = Array.IndexOf(scene.hotbar.hotbarSlots, slot);
            // Hotbar slots sit in one row, 5 pixels in and 69 apart (64 plus 5 of spacing). Slot 2
            // is at x + 143, y + 5.
            x += 5 + i * 69;
            y += 5;
        }
        else
        {
            ContainerUI ui = slot.transform.parent.parent.GetComponent<ContainerUI>();
            Rect(ui.transform, out x, out y, out w, out h);
            int i = ui.inventorySlots.IndexOf((InventorySlot)slot);
            // Rows fill left to right from the top. With the defaults (5 per row, size 64, spacing
            // 5, left padding 5, top padding 30), slot 7 is in column 2 of row 1. So x += 5 + 2 *
            // 69 = 143, and y += h - 30 - 128 - 5 = h - 163, the bottom of that row.
            x += ui.paddingLeft + i % ui.numItemsPerRow * (ui.itemSpriteSize + ui.spacingX);
            y += h - ui.paddingTop - (i / ui.numItemsPerRow + 1) * ui.itemSpriteSize - i / ui.numItemsPerRow * ui.spacingY;
        }
        w = h = 64;
    }

    static string SlotText(Image icon, Text count, Item item)
    {
        // A disabled icon marks an empty slot, and the item is read only when the icon shows.
        if (!icon.enabled)
        {
            return "-";
        }
        string text = item.internalData.name + " x" + count.text;
        return icon.color.a < 1 ? "(" + text + " placeholder)" : text;
    }

    bool OnScreen(Vector3 position)
    {
        Vector3 screen = scene.game.mainCamera.WorldToScreenPoint(position);
        return screen.z > 0 && screen.x >= 0 && screen.x <= 1920 && screen.y >= 0 && screen.y <= 1080;
    }

    public string Show()
    {
        Game game = scene.game;
        StringBuilder s = new StringBuilder();
        // HUD objects are found by name on every call. If one is missing, Find returns null and
        // the read throws.
        Slider Bar(string name) => GameObject.Find(name).GetComponent<Slider>();
        s.AppendLine("== screen, frame " + Time.frameCount + " ==");
        s.AppendLine("HUD: " + GameObject.Find("HealthLabel").GetComponent<Text>().text + " | health " + Bar("HealthBar").value.ToString("0.0") + " | stamina " + Bar("StaminaBar").value.ToString("0.0")
            + " | warmth " + Bar("WarmthBar").value.ToString("0.0") + " | food " + Bar("FoodBar").value.ToString("0.0"));
        TimeController time = game.timeController;
        s.AppendLine("time: " + time.GetTime() + " of " + time.ticksInCycle + (time.IsDay() ? " (day)" : " (night)") + ", sun at " + time.sunLight.transform.rotation.eulerAngles.x.ToString("0.0")
            + " deg, temperature " + game.GetComponent<TemperatureController>().temperature.ToString("0.0") + ", wind direction " + game.GetComponent<WeatherController>().windDirection.ToString("0.00"));
        if (game.player != null)
        {
            Vector3 p = game.player.transform.position;
            s.AppendLine("player: " + game.player.name + " at " + p + ", chunk " + (game.world != null ? game.world.GetChunkCoordFromVector3(p).Key : "-")
                + ", world temperature " + (game.world != null ? game.world.temperature.ToString("0.0") : "-") + ", wet " + game.player.wetTimer.ToString("0.0"));
        }
        foreach (string name in new[] { "left", "middle", "right" })
        {
            UIPane pane = Pane(name);
            if (pane.IsEnabled())
            {
                ContainerUI ui = pane.containerUI;
                s.Append("pane " + name + " \"" + ui.titleText.text + "\" width " + pane.GetUIWidth() + " at x " + pane.transform.localPosition.x + ":");
                foreach (InventorySlot slot in ui.inventorySlots.Where(slot => slot.gameObject.activeSelf))
                {
                    s.Append(" [" + ui.inventorySlots.IndexOf(slot) + "] " + SlotText(slot.itemIcon, slot.itemCountText, slot.item));
                }
                s.AppendLine();
            }
        }
        if (scene.hotbar.hotbarSlots != null)
        {
            s.Append("hotbar:");
            foreach (HotbarSlot slot in scene.hotbar.hotbarSlots)
            {
                // A slot counts as selected when its image shows the selectedSprite instance, and
                // it is marked with a star before its number.
                bool selected = slot.GetComponent<Image>().sprite == slot.selectedSprite;
                s.Append(" " + (selected ? "*" : "") + slot.hotbarNumber.text + ": " + SlotText(slot.itemIcon, slot.itemCountText, slot.item));
            }
            s.AppendLine();
        }
        s.AppendLine("cursor at " + Input.mousePosition + (hoveredPane != null ? " over " + hoveredPane.name : "") + ": "
            + (scene.cursor.icon.enabled ? "holding " + scene.cursor.GetItem().internalData.name + " x" + scene.cursor.itemCountText.text : "empty"));
        if (game.player != null)
        {
            s.Append("in view:");
            Vector3 from = game.player.transform.position;
            // Lists at most 12 on-screen interactables, nearest the player first.
            // ChildInteractable parts, such as the campfire logs, are left out.
            foreach (Interactable i in Object.FindObjectsOfType<Interactable>().Where(i => !(i is ChildInteractable) && OnScreen(i.transform.position)).OrderBy(i => Vector3.Distance(i.transform.position, from)).Take(12))
            {
                Vector3 screen = game.mainCamera.WorldToScreenPoint(i.transform.position);
                Material m = i.GetComponent<Renderer>().material;
                // A placement ghost is recognised by its shader name and prints valid when its
                // integer property equals 1. Highlighted means the material colour equals
                // highlightColor, as Interactable sets on hover.
                s.Append(" " + i.name + " at " + screen.x.ToString("0") + "," + screen.y.ToString("0") + " (" + Vector3.Distance(i.transform.position, from).ToString("0.0") + " away"
                    + (m.shader.name == "Shader Graphs/PlacementShader" ? ", ghost " + (m.GetInt("Boolean_23949A52") == 1 ? "valid" : "invalid") : "")
                    + (m.color == i.highlightColor ? ", highlighted" : "") + (i is FireSource f ? (f.IsActivated() ? ", lit" : ", out") : "")
                    + (i is ItemObject io ? ", " + io.item.internalData.name + " x" + io.item.instanceData.count + (io.itemNameBox.activeSelf ? ", label " + io.itemNameText.text : "") : "") + ");");
            }
            s.AppendLine();
        }
        return s.ToString();
    }
}
