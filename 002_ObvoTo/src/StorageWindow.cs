/*
 * Builds the storage window as a horizontal row of paged grid panels, 15 buttons to a page, with
 * one button per storage item and, optionally, per box from PersonalManager. On each enter, CEnter
 * calls UpdateStorage. It compares the new item count with the previous one and shrinks, destroys
 * or appends panels to match. UpdateStorageButton then fills every button's icon and quantity in
 * order. The SnapScroller's Snapped event drives the next and previous buttons, and a button press
 * maps back to its item and raises ItemSelected with that item's sprite. The three write-only
 * flags are read during the next UpdateStorage, so they should be set before the window enters.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ObvoTo.UI;

/// <summary>
/// 仓库相关窗口
/// </summary>
internal class StorageWindow : ORWindow
{
    /// <summary>
    /// Buttons per grid panel; UpdateStorage relies on every page but the last being full, and
    /// places pages 450 units apart horizontally.
    /// </summary>
    private const int ITEM_PER_PAGE = 15;

    public event UnityAction<Item, Sprite> ItemSelected;

    public bool RecoveryItemSelectable
    {
        set { recoveryItemSelectable = value; }
    }
    public bool ShowBox
    {
        set { showBox = value; }
    }
    public bool ResetScroll
    {
        set { resetScroll = value; }
    }

    private RectTransform contentPane;
    private GameObject nextObj;
    private GameObject prevObj;
    private Button shopButton;

    /// <summary>
    /// Kept between updates so UpdateStorage can compare its length with the new list, and so a
    /// global button index can be mapped back to its item.
    /// </summary>
    private Item[] items;        // 当前已显示的选项(slot用于对比变化)

    private SnapScroller scroller;
    private PersonalManager personalManager;

    private bool showBox = false;             // 是否显示箱子
    private bool recoveryItemSelectable = true;     // 是否可选择恢复道具
    private bool resetScroll = true;               // 更新列表的时候是否使scroll滚动到第一个
    private GameObject emptyMessageObject;

    private Sprite[] itemSprites;
    private Sprite[] boxSprites;

    protected override void Awake()
    {
        base.Awake();

        var content = GetContentTransform();
        contentPane = content.Find("Mask/ContentPane").GetComponent<RectTransform>();
        scroller = content.GetComponent<SnapScroller>();
        scroller.Snapped += OnSnapped;

        personalManager = PersonalManager.Instance;

        nextObj = content.Find("NextButton").gameObject;
        prevObj = content.Find("PreviousButton").gameObject;
        // Each button steps the scroller one page; OnSnapped then hides whichever button would
        // move past the first or last page.
        nextObj.GetComponent<Button>().onClick.AddListener(() => scroller.ScrollTo(scroller.Grid + 1));
        prevObj.GetComponent<Button>().onClick.AddListener(() => scroller.ScrollTo(scroller.Grid - 1));
        nextObj.SetActive(false);
        prevObj.SetActive(false);

        shopButton = content.Find("ShopButton").GetComponent<Button>();
        shopButton.onClick.AddListener(() =>
        {
            ShopMenu.BackToLevel = true;
            LoadingGate.Load("ShopMenu");
        });

        emptyMessageObject = content.Find("EmptyMessage").gameObject;
        emptyMessageObject.SetActive(false);
    }

    public void ShowShopButton(bool show)
    {
        shopButton.gameObject.SetActive(show);
    }

    public void AddOnShopClickedListener(UnityAction listener)
    {
        shopButton.onClick.AddListener(listener);
    }

    /// <summary>
    /// Example with three pages: grid 0 shows only next, grid 1 shows both, and grid 2 shows only
    /// previous; with one page, neither shows.
    /// </summary>
    private void OnSnapped(int grid)
    {
        nextObj.SetActive(grid < scroller.GridCount - 1);
        prevObj.SetActive(grid > 0);
    }

    /// <summary>
    /// The arrows stay hidden through the base enter transition and are restored by OnSnapped once
    /// the storage is rebuilt; the empty message shows only when the rebuild leaves no pages.
    /// </summary>
    protected override IEnumerator CEnter()
    {
        if (nextObj.activeSelf)
        {
            nextObj.SetActive(false);
        }
        if (prevObj.activeSelf)
        {
            prevObj.SetActive(false);
        }
        yield return StartCoroutine(base.CEnter());

        UpdateStorage();
        OnSnapped(scroller.Grid);

        if (scroller.GridCount == 0)
        {
            if (!emptyMessageObject.activeSelf)
            {
                emptyMessageObject.SetActive(true);
            }
        }
        else
        {
            if (emptyMessageObject.activeSelf)
            {
                emptyMessageObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Relies on ItemType ordering: every value from Life to Accel inclusive counts as a recovery
    /// item, and every other type is treated as a box.
    /// </summary>
    private bool IsRecoveryItem(ItemType type)
    {
        return type >= ItemType.Life && type <= ItemType.Accel;
    }

    /// <summary>
    /// idx is the global button index built by the page click handlers, which equals the position
    /// in items because buttons are filled in the same order.
    /// </summary>
    private void OnItemPressed(int idx)
    {
        if (ItemSelected != null)
        {
            var item = items[idx];
            var type = item.Type;
            if (IsRecoveryItem(type))
            {
                ItemSelected(item, itemSprites[PersonalManager.GetItemIndex(type)]);
            }
            else
            {
                ItemSelected(item, boxSprites[PersonalManager.GetBoxIndex(type)]);
            }
        }
    }

    private void UpdateStorage()
    {
        int oldGrid = scroller.Grid;

        var newItems = personalManager.GetStorageItems();

        // With boxes shown, the list becomes all storage items followed by all boxes, so boxes
        // always occupy the last buttons.
        if (showBox)
        {
            var items = newItems;
            var boxes = personalManager.GetStorageBoxes();
            newItems = new Item[items.Length + boxes.Length];
            int newIdx = 0;
            for (int i = 0; i < items.Length; i++)
            {
                newItems[newIdx++] = items[i];
            }
            for (int i = 0; i < boxes.Length; i++)
            {
                newItems[newIdx++] = boxes[i];
            }
        }

        int oldCount = items == null ? 0 : items.Length;
        int newCount = newItems.Length;
        if (oldCount != newCount)
        {
            int countDelta = newCount - oldCount;
            if (countDelta < 0)
            {
                // remove
                countDelta = -countDelta;

                // Removal walks panels from the last one backwards: a panel with more buttons than
                // remain to remove is shrunk, otherwise it is destroyed whole. Example: going from
                // 17 to 4 items gives a delta of 13; the 2-button last page is destroyed, leaving
                // 11, and then the 15-button page shrinks to 4.
                int lastPanelIdx = contentPane.childCount - 1;
                do
                {
                    var panel = contentPane.GetChild(lastPanelIdx).GetComponent<GridPanel>();
                    int panelBtnCount = panel.ButtonCount;

                    if (countDelta < panelBtnCount)
                    {
                        panelBtnCount = countDelta;
                        panel.ButtonCount -= panelBtnCount;
                        panel.UpdatePanel();
                    }
                    else
                    {
                        // DestroyImmediate, unlike the deferred Destroy, takes the panel out of
                        // contentPane at once, so the content size update and the later button
                        // walk no longer see it.
                        DestroyImmediate(panel.gameObject);
                        --lastPanelIdx;
                    }
                    countDelta -= panelBtnCount;
                } while (countDelta > 0);
            }
            else
            {
                // add
                int childCount = contentPane.childCount;

                int oldPanelLeft;
                // A remainder means the last page is only partly filled, so it is topped up toward
                // 15 before any new page is made.
                if ((oldPanelLeft = oldCount % ITEM_PER_PAGE) > 0)
                {
                    var panel = contentPane.GetChild(childCount - 1).GetComponent<GridPanel>();
                    int leftSpace = ITEM_PER_PAGE - panel.ButtonCount;
                    if (countDelta < leftSpace)
                    {
                        leftSpace = countDelta;
                    }
                    panel.ButtonCount += leftSpace;
                    panel.UpdatePanel();
                    countDelta -= leftSpace;
                }

                if (countDelta > 0)
                {
                    // Example: going from 20 to 40 items, the second page grows from 5 to 15
                    // buttons, leaving 10 to add; with two pages already present, the new page
                    // sits at x 900 and its buttons map to global indices 30 to 39.
                    int offset = childCount * ITEM_PER_PAGE;
                    int childPos = childCount * 450;
                    do
                    {
                        // add new page
                        var child = UIManager.CreateUI("StorageGridPanel");
                        child.transform.SetParent(contentPane, false);

                        var panel = child.GetComponent<GridPanel>();
                        panel.AnchoredPosition = new Vector2(childPos, 0);

                        int createButtonCount = countDelta > ITEM_PER_PAGE ? ITEM_PER_PAGE : countDelta;
                        countDelta -= createButtonCount;

                        panel.ButtonCount = createButtonCount;
                        panel.UpdatePanel();

                        // Copied per page so each click handler keeps its own start index, not the
                        // final value of offset.
                        int pageOffset = offset;
                        panel.GridClicked += idx =>
                        {
                            OnItemPressed(pageOffset + idx);
                        };

                        offset += ITEM_PER_PAGE;
                        childPos += 450;
                    } while (countDelta > 0);
                }
            }

            scroller.UpdateContentSize();
            scroller.ResetScroll();
        }
        else
        {
            scroller.ResetScroll();
        }

        // When resetScroll is off, the page shown before the update is restored, clamped to the
        // new last page: oldGrid 3 with two pages scrolls to grid 1, an x offset of minus one
        // GridSize.
        if (!resetScroll && oldGrid > 0)
        {
            int count = scroller.GridCount;
            if (oldGrid >= count)
            {
                oldGrid = count - 1;
            }
            scroller.SetScroll(new Vector2(-scroller.GridSize * oldGrid, 0));
        }
        items = newItems;

        UpdateStorageButton();
    }

    /// <summary>
    /// Assigns items to buttons in panel order, then button order, so the layout built by
    /// UpdateStorage must hold exactly one button per item. Recovery buttons are enabled only when
    /// recoveryItemSelectable is set; box buttons are always enabled.
    /// </summary>
    private void UpdateStorageButton()
    {
        if (itemSprites == null)
        {
            var itemNames = UIManager.GetItemTextureNames();
            itemSprites = new Sprite[itemNames.Length];
            for (int i = 0; i < itemSprites.Length; i++)
            {
                itemSprites[i] = UIManager.LoadUISprite("Menu/Item/" + itemNames[i]);
            }

            var boxNames = UIManager.GetBoxTextureNames();
            boxSprites = new Sprite[boxNames.Length];
            for (int i = 0; i < boxSprites.Length; i++)
            {
                boxSprites[i] = UIManager.LoadUISprite("Menu/Item/" + boxNames[i]);
            }
        }

        int itemIdx = 0;
        while (itemIdx < items.Length)
        {
            // 遍历每一页
            foreach (RectTransform gridPanel in contentPane)
            {
                var panel = gridPanel.GetComponent<GridPanel>();
                var buttons = panel.GetButtons();
                // 遍历每一页上的按钮
                foreach (var btn in buttons)
                {
                    var storageItem = items[itemIdx++];
                    var type = storageItem.Type;
                    Sprite sprite;
                    var b = btn.GetComponent<Button>();
                    if (IsRecoveryItem(type))
                    {
                        sprite = itemSprites[PersonalManager.GetItemIndex(type)];
                        b.enabled = recoveryItemSelectable;
                    }
                    else
                    {
                        sprite = boxSprites[PersonalManager.GetBoxIndex(type)];
                        b.enabled = true;
                    }
                    var buttonTransform = btn.transform;
                    // 对应item类型图片赋值
                    buttonTransform.Find("Icon").GetComponent<Image>().sprite = sprite;
                    // 显示道具数量
                    buttonTransform.Find("CountText").GetComponent<Text>().text = storageItem.Quantity.ToString();
                }
            }
        }
    }
}
