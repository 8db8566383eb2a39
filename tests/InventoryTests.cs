/*
 * Drives the inventory, hotbar, cursor, chest and item pickup through text commands on a freshly
 * started game. Each test then checks the screen text from Show() and the underlying Inventory
 * objects. Helpers build repeated key commands, flatten multi-line scripts into single commands,
 * find dropped ItemObjects, aim the pointer at a collider's centre on screen, and place a chest
 * before a test starts. As the tests show, key 1 adds a Leaf and key ` adds a Log.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class InventoryTests
{
    /// <summary>
    /// Builds one "key" command repeated the given number of times and joined by newlines, so
    /// Keys("1", 3) yields three "key 1" lines.
    /// </summary>
    static string Keys(string key, int times)
    {
        return string.Join("\n", Enumerable.Repeat("key " + key, times));
    }

    static void Do(Commands c, params string[] lines)
    {
        // Joining and re-splitting on newlines flattens arguments that themselves hold several
        // commands, such as Keys output, into one command per line, run in order.
        c.Run(string.Join("\n", lines).Split('\n'));
    }

    static ItemObject[] ItemObjects()
    {
        // An empty result is how the tests assert that nothing was dropped into the world.
        return Object.FindObjectsOfType<ItemObject>();
    }

    static void Point(Commands c, Component target)
    {
        // Takes the BoxCollider centre from local to world space and then to screen pixels, so the
        // point lands on the object itself rather than its pivot. The target must have a
        // BoxCollider.
        Vector3 at = c.Game().mainCamera.WorldToScreenPoint(target.transform.TransformPoint(target.GetComponent<BoxCollider>().center));
        c.Run("point " + at.x + " " + at.y);
    }

    static Commands WithChest()
    {
        // Key u starts a SmallChest ghost, the click at 960,480 places it, and the two waits let
        // it appear before the test goes on.
        Commands c = Play.Start();
        c.Run("key u", "point 960 480", "click 0", "wait 2");
        return c;
    }

    [Fact]
    public void KeysAddLogsAndLeavesStackingToFiveThenInTheNextSlot()
    {
        Commands c = Play.Start();
        // Six leaves fill slot 0 to its limit of 5 and spill one into slot 1. The log then takes
        // the first empty slot, 2, and tab opens the pane so Show lists the slots.
        Do(c, Keys("1", 6), "key `", "key tab");
        Assert.Contains("[0] Leaf x5 [1] Leaf x1 [2] Log x1 [3] - [4] -", c.Show());
    }

    [Fact]
    public void FullInventoryTakesOnlyWhatFitsThenNothingMore()
    {
        Commands c = Play.Start();
        // 23 logs fill slots 0–3 with 5 each and leave 3 in slot 4. A stack of 5 can then add only
        // 2, and AddItem returns that count added.
        Do(c, Keys("`", 23));
        Inventory inventory = c.Game().player.inventory;
        Assert.Equal(2, inventory.AddItem(new Item(0, 5)));
        // With every slot full, these further key presses add nothing, so the five full stacks
        // stay as they are.
        Do(c, "key `", "key 1", "key tab");
        Assert.Contains("[0] Log x5 [1] Log x5 [2] Log x5 [3] Log x5 [4] Log x5\n", c.Show());
    }

    [Fact]
    public void TabOpensTheInventoryPaneTitledSizedWithItsSlotsAndTabClosesIt()
    {
        Commands c = Play.Start();
        c.Run("key 1", "key tab");
        Assert.Contains("pane middle \"Inventory\" width 350 at x 0: [0] Leaf x1 [1] - [2] - [3] - [4] -\n", c.Show());
        // The pane's RectTransform height is checked as well, so the layout size is covered
        // alongside the text.
        Assert.Equal(99, ((RectTransform)c.scene.inventoryUIManager.paneMiddle.transform).sizeDelta.y);
        c.Run("key tab");
        Assert.DoesNotContain("pane", c.Show());
    }

    [Fact]
    public void LeftClickLiftsAStackLeavingAFaintPlaceholderAndPutsItOnAnotherSlot()
    {
        Commands c = Play.Start();
        // Slot 0 holds Leaf x3 and slot 1 a log. Clicking empty slot 2 with nothing held lifts
        // nothing, so the cursor stays empty.
        Do(c, Keys("1", 3), "key `", "key tab", "point slot middle 2", "click 0");
        Assert.Contains("cursor at (960.00, 527.50, 0.00) over PaneMiddle: empty", c.Show());
        // A left-click on slot 0 lifts the whole Leaf x3. The slot keeps a placeholder copy while
        // the cursor holds the stack.
        c.Run("point slot middle 0", "click 0");
        string screen = c.Show();
        Assert.Contains("[0] (Leaf x3 placeholder) [1] Log x1 [2] -", screen);
        Assert.Contains("holding Leaf x3", screen);
        // Putting the stack onto empty slot 2 moves it there and clears both the placeholder and
        // the cursor.
        c.Run("point slot middle 2", "click 0");
        screen = c.Show();
        Assert.Contains("[0] - [1] Log x1 [2] Leaf x3 [3] -", screen);
        Assert.Contains("PaneMiddle: empty", screen);
    }

    [Fact]
    public void PuttingOnALikeStackFillsItToFiveKeepingTheRestAndOnAnOtherStackSwaps()
    {
        Commands c = Play.Start();
        // The slots start as Leaf x5, Leaf x1, Log x1. Lifting the 5 and putting it on the 1 fills
        // slot 1 to 5 and leaves 1 on the cursor, since 5+1=6 is over the limit of 5.
        Do(c, Keys("1", 6), "key `", "key tab", "point slot middle 0", "click 0", "point slot middle 1", "click 0");
        string screen = c.Show();
        Assert.Contains("[1] Leaf x5 [2] Log x1", screen);
        Assert.Contains("holding Leaf x1", screen);
        // Putting Leaf x1 onto the unlike Log swaps them: the leaf goes down and the log comes up.
        c.Run("point slot middle 2", "click 0");
        screen = c.Show();
        Assert.Contains("[1] Leaf x5 [2] Leaf x1", screen);
        Assert.Contains("holding Log x1", screen);
        // Slot 0 was left empty by the first lift, so the log lands there.
        c.Run("point slot middle 0", "click 0");
        Assert.Contains("[0] Log x1 [1] Leaf x5 [2] Leaf x1 [3] -", c.Show());
    }

    [Fact]
    public void RightClickLiftsHalfRoundedUpAndPutsOneButNotOnAnOtherItem()
    {
        Commands c = Play.Start();
        // Five leaves fill slot 0 and the log goes to slot 1. A right-click on Leaf x5 lifts 3
        // (half, rounded up) and leaves 2.
        Do(c, Keys("1", 5), "key `", "key tab", "point slot middle 0", "click 1");
        string screen = c.Show();
        Assert.Contains("[0] Leaf x2 [1] Log x1", screen);
        Assert.Contains("holding Leaf x3", screen);
        // A right-click on the log slot while holding leaves does nothing. Each right-click on
        // empty slot 3 puts one leaf, so two clicks leave 2 there and 1 held.
        c.Run("point slot middle 1", "click 1", "point slot middle 3", "click 1", "click 1");
        screen = c.Show();
        Assert.Contains("[0] Leaf x2 [1] Log x1 [2] - [3] Leaf x2 [4] -", screen);
        Assert.Contains("holding Leaf x1", screen);
    }

    [Fact]
    public void EscapePutsTheHeldStackBackIntoItsSlot()
    {
        Commands c = Play.Start();
        // Escape returns a left-click lift to its source slot 1 even though the pointer is over
        // slot 3.
        Do(c, Keys("1", 5), "key `", "key tab", "point slot middle 1", "click 0", "point slot middle 3", "key escape");
        Assert.Contains("[0] Leaf x5 [1] Log x1 [2] - [3] - [4] -\n", c.Show());
        // A right-click half-lift (3 of 5) also merges back on escape, restoring Leaf x5. The
        // cursor ends empty and nothing is dropped into the world.
        c.Run("point slot middle 0", "click 1", "point slot middle 3", "key escape");
        string screen = c.Show();
        Assert.Contains("[0] Leaf x5 [1] Log x1 [2] - [3] - [4] -\n", screen);
        Assert.Contains("PaneMiddle: empty", screen);
        Assert.Empty(ItemObjects());
    }

    [Fact]
    public void ClickingOffTheScreenDropsOneOrAllAsItemObjectsByThePlayer()
    {
        Commands c = Play.Start();
        // Four leaves are lifted. A left-click at 960,580 drops nothing, as the empty ItemObject
        // list shows.
        Do(c, Keys("1", 4), "key tab", "point slot middle 0", "click 0", "point 960 580", "click 0");
        Assert.Empty(ItemObjects());
        // A right-click at 960,1000 drops exactly one leaf as an ItemObject and keeps the other 3
        // held.
        c.Run("point 960 1000", "click 1");
        Assert.Equal(1, ItemObjects().Single().item.instanceData.count);
        Assert.Contains("holding Leaf x3", c.Show());
        c.Run("click 0");
        // A left-click then drops the remaining 3, giving two objects of 1 and 3, both within 2
        // units of the player.
        Assert.Equal(new[] { 1, 3 }, ItemObjects().Select(o => o.item.instanceData.count).OrderBy(n => n));
        Vector3 player = c.Game().player.transform.position;
        Assert.All(ItemObjects(), o => Assert.True(Vector3.Distance(o.transform.position, player) < 2));
        string screen = c.Show();
        Assert.Contains("[0] - [1] -", screen);
        Assert.Contains(": empty", screen);
    }

    [Fact]
    public void ClickingAWorldLogOrAnItemObjectWithinReachPutsItInTheInventory()
    {
        Commands c = Play.Start();
        Player player = c.Game().player;
        // Chooses the world log nearest the player among the pickup targets named "Log".
        CanPickUp log = Object.FindObjectsOfType<CanPickUp>().Where(o => o.name.StartsWith("Log")).OrderBy(o => Vector3.Distance(o.transform.position, player.transform.position)).First();
        Point(c, log);
        c.Run("click 0");
        Inventory inventory = player.inventory;
        Assert.Equal("Log", inventory.GetItem(0).internalData.name);
        // A destroyed Unity object compares false, so this asserts the world log was removed once
        // it was picked up.
        Assert.False(log);
        // Two leaves go to slot 1, are lifted and dropped at 960,1000, the pane closes, and 30
        // frames pass before slot 1 is checked to be empty.
        Do(c, Keys("1", 2), "key tab", "point slot middle 1", "click 0", "point 960 1000", "click 0", "key tab", "wait 30");
        Assert.False(inventory.HasItem(1));
        // The point itemobject command aims at the dropped object, and clicking it brings both
        // leaves back into slot 1.
        c.Run("point itemobject", "click 0");
        Assert.Equal(2, inventory.GetItem(1).instanceData.count);
        Assert.Empty(ItemObjects());

        // AddItem returns how many it added, so looping until it returns 0 fills every slot.
        while (inventory.AddItem(new Item(0, 5)) > 0) { }
        CanPickUp full = Object.FindObjectsOfType<CanPickUp>().First();
        // OnLeftClick is called directly instead of through the pointer. With no room, the target
        // must still exist after a frame.
        full.OnLeftClick();
        c.Run("wait 1");
        Assert.True(full);
    }

    [Fact]
    public void PickingUpTakesWhatFitsLeavingTheRestAndNothingOutOfReach()
    {
        Commands c = Play.Start();
        // Five leaves are dropped as one object and the pane closes. Two leaves then refill slot 0
        // and 20 logs fill slots 1–4, so only 3 more leaves fit.
        Do(c, Keys("1", 5), "key tab", "point slot middle 0", "click 0", "point 960 1000", "click 0", "key tab", Keys("1", 2), Keys("`", 20));
        ItemObject leaves = ItemObjects().Single();
        Inventory inventory = c.Game().player.inventory;
        // Walking right for 20 frames and clicking leaves slot 0 at 2, so that first click takes
        // nothing.
        c.Run("hold Horizontal 1", "wait 20", "hold Horizontal 0");
        Point(c, leaves);
        c.Run("click 0");
        Assert.Equal(2, inventory.GetItem(0).instanceData.count);
        // After walking back, 3 of the 5 leaves fit (2+3=5) and the object keeps the other 2.
        c.Run("hold Horizontal -1", "wait 20", "hold Horizontal 0");
        Point(c, leaves);
        c.Run("click 0");
        Assert.Equal(5, inventory.GetItem(0).instanceData.count);
        Assert.Equal(2, ItemObjects().Single().item.instanceData.count);
    }

    [Fact]
    public void HotbarShowsTheFirstSlotsAndScrollSelectsWrapping()
    {
        Commands c = Play.Start();
        // After one scroll -1 the selection is slot 1. The next scroll -1 below moves it to slot
        // 2, so negative scroll steps forward.
        c.Run("key 1", "key `", "scroll -1");
        HotbarUI hotbar = c.scene.hotbar;
        Assert.Contains("hotbar: *1: Leaf x1 2: Log x1 3: - 4: - 5: -\n", c.Show());
        Assert.Equal("Leaf", hotbar.GetSelectedItem().internalData.name);
        Assert.True(hotbar.hotbarSlots[0].IsSelected());
        // Key 1 still adds to the leaf stack in slot 0 whichever hotbar slot is selected.
        c.Run("scroll -1", "key 1");
        Assert.Contains("hotbar: 1: Leaf x2 *2: Log x1 3: -", c.Show());
        Assert.Equal("Log", hotbar.GetSelectedItem().internalData.name);
        Assert.False(hotbar.hotbarSlots[0].IsSelected());
        // From slot 2, two scroll-ups go to slot 1 and then wrap to slot 5. Slot 5 is empty, so
        // the selected item reports IsNull.
        c.Run("scroll 1", "scroll 1");
        Assert.Contains("4: - *5: -", c.Show());
        Assert.True(hotbar.GetSelectedItem().IsNull());
        c.Run("scroll -1");
        Assert.Contains("hotbar: *1:", c.Show());
        // Opening and closing the pane leaves the selection on slot 1, and the hotbar still
        // mirrors the new leaf count of 3.
        c.Run("key tab", "key tab", "key 1");
        Assert.Contains("hotbar: *1: Leaf x3 2: Log x1 3: -", c.Show());
    }

    [Fact]
    public void ChestOpensBesideTheInventoryAndTakesItemsByCursorAndByClickStackingFirst()
    {
        Commands c = WithChest();
        // A right-click on the placed chest opens it. The inventory pane shifts to x -177.5 and
        // the 10-slot chest pane appears at +177.5.
        Do(c, Keys("1", 4), "key `", "point smallchest", "click 1");
        string screen = c.Show();
        Assert.Contains("pane middle \"Inventory\" width 350 at x -177.5:", screen);
        Assert.Contains("pane right \"Small Chest\" width 350 at x 177.5: [0] - [1] - [2] - [3] - [4] - [5] - [6] - [7] - [8] - [9] -\n", screen);
        // A right-click lifts 2 of the 4 leaves, and a left-click puts them into chest slot 4.
        c.Run("point slot middle 0", "click 1", "point slot right 4", "click 0");
        Assert.Contains("[3] - [4] Leaf x2 [5] -", c.Show());
        // Lifting the other 2 and left-clicking the chest object itself, not a slot, stacks them
        // onto the Leaf x2 in slot 4 instead of using empty slot 0.
        c.Run("point slot middle 0", "click 0", "point smallchest", "click 0");
        screen = c.Show();
        Assert.Contains("pane middle \"Inventory\" width 350 at x -177.5: [0] - [1] Log x1 [2] -", screen);
        Assert.Contains("[0] - [1] - [2] - [3] - [4] Leaf x4 [5] -", screen);
        Assert.Contains("hotbar: 1: - 2: Log x1 3: -", screen);
        Assert.Contains(": empty", screen);

        Inventory chest = Object.FindObjectsOfType<StorageContainer>().Single().GetComponent<Inventory>();
        Inventory inventory = c.Game().player.inventory;
        // Adds a log so inventory slot 1 holds Log x2 for the direct AddItem check.
        c.Run("key `");
        chest.AddItem(new Item(0, 1));
        // The chest's Log x1 in slot 0 takes both logs and reaches 3. The assertions show the
        // passed item no longer occupies inventory slot 1.
        Assert.Equal(2, chest.AddItem(inventory.GetItem(1)));
        Assert.Equal(3, chest.GetItem(0).instanceData.count);
        Assert.False(chest.HasItem(1));
        Assert.False(inventory.HasItem(1));
    }

    [Fact]
    public void PlacingIntoAChestStacksFirstAndKeepsWhatDoesNotFitOnTheCursor()
    {
        Commands c = WithChest();
        StorageContainer storage = Object.FindObjectsOfType<StorageContainer>().Single();
        Inventory chest = storage.GetComponent<Inventory>();
        // Nine full log stacks plus Leaf x3 in slot 9 leave room in the chest for only two more
        // leaves, all in slot 9.
        for (int i = 0; i < 9; i++)
        {
            chest.AddItem(new Item(0, 5));
        }
        chest.AddItem(new Item(1, 3));
        Do(c, Keys("1", 4), "key tab", "point slot middle 0", "click 0", "key tab");
        // Calls the cursor's chest click directly while it holds Leaf x4. Two go onto slot 9
        // (3+2=5) and two stay on the cursor.
        c.scene.cursor.OnLeftClick(storage);
        Assert.Equal(5, chest.GetItem(9).instanceData.count);
        Assert.Equal(2, c.scene.cursor.GetItem().instanceData.count);
    }

    [Fact]
    public void DropItemPutsAnItemObjectAtThePositionAndClearsItsSlot()
    {
        Commands c = Play.Start();
        c.Run("key 1", "key 1", "key `");
        Inventory inventory = c.Game().player.inventory;
        Vector3 position = new Vector3(20, 30, 20);
        // DropItem takes the Item in slot 0 and a world position. After 5 frames the object lies
        // within 0.5 of that position.
        c.Game().GetComponent<ItemObjectManager>().DropItem(inventory.GetItem(0), position);
        c.Run("wait 5");
        ItemObject dropped = ItemObjects().Single();
        Assert.True(Vector3.Distance(position, dropped.transform.position) < 0.5f);
        Assert.Equal(2, dropped.item.instanceData.count);
        Assert.False(inventory.HasItem(0));
        Assert.True(inventory.HasItem(1));

        // Five logs top slot 1 up to 5 and put the last one into the freed slot 0, so the
        // picked-up leaves land in slot 2.
        Do(c, Keys("`", 5));
        dropped.OnLeftClick();
        Assert.True(inventory.HasItem(0));
        Assert.Equal(2, inventory.GetItem(2).instanceData.count);
    }
}
