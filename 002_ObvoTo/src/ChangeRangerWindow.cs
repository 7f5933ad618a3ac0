/*
 * Lets the player swap the active ranger for one of the others shown in a list. SetRangerObjects
 * supplies the 3D models and name sprites. CEnter then fills the list slots through UpdateRanger,
 * and each slot's button calls SelectRanger. An available ranger, or one with a zero rent,
 * switches at once through OnRangerChanged. Otherwise the static crystalCost holds the rent and
 * TryBuyRanger fetches store listings to offer crystals, one ranger or all rangers. Enum
 * declaration order, rangerObjects, rangerNameSprites and rentPrices share one index, and Close
 * slides the listed models off the bottom of the screen.
 */
using System.Collections;
using UnityEngine;

using Text = UnityEngine.UI.Text;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

using ObvoTo.UI;

/// <summary>
/// A window for changing main character. Cappable of changing to specific character as well as buying that character using either crystals or an in-app purchase.
/// </summary>
internal class ChangeRangerWindow : ORWindow
{
    /* Variables */

    // Constants

    private const float scale = 0.6f;

    // List item components
    UnityEngine.UI.Image[]  nameImages;
    /// <summary>
    /// The per-slot arrays are filled in Awake from the list items in child order, so index c names
    /// the same slot in every one of them.
    /// </summary>
    UnityEngine.UI.Text[]   levelTexts;
    UnityEngine.GameObject[] crystalObjects;
    UnityEngine.UI.Text[]   infoTexts;
    UnityEngine.UI.Button[] selectButtons;

    // Personal data
    private PersonalManager personalManager;

    // 3D Ranger characters
    private UnityEngine.GameObject[] rangerObjects;
    /// <summary>
    /// Indexed by enum position, like rangerObjects, so the sprite for slot c comes from the
    /// ranger's position and not from the slot.
    /// </summary>
    private UnityEngine.Sprite[] rangerNameSprites;
    /// <summary>
    /// Maps each list slot to the ranger shown there. UpdateRanger rebuilds it on every entry, and
    /// SelectRanger and ExitRanger read it.
    /// </summary>
    private RangerType[] rangerTypes;
    /// <summary>
    /// The ranger on offer for purchase. SelectRanger sets it, and the buy window's listeners and
    /// purchase callbacks read it later.
    /// </summary>
    private RangerType buyRangerType;
    /// <summary>
    /// List slot c places its model at defaultPos[c], so there are four slots. The positions are
    /// converted once, at a fixed depth, from the main camera's pose when the window wakes.
    /// </summary>
    private Vector3[] defaultPos;
    /// <summary>
    /// Static, so every instance shares one cost, which CrystalCost exposes. It holds the rent of
    /// the ranger being bought, or 0 for a free switch.
    /// </summary>
    private static int crystalCost;

    /* Child windows */
    private BuyRangerWindow buyRangerWindow;
    /// <summary>
    /// Created the first time a ranger changes and reused after that.
    /// </summary>
    private RangerChangedWindow rangerChangedWindow;

    // Rent prices for each character
    private int[] rentPrices = new int[] { 100, 300, 400, 400, 500 };

    /* In/Out-App Purchasing */
    private static GameIAP gameIAP;
    /// <summary>
    /// Cached on the first purchase attempt and then shared by all instances.
    /// </summary>
    private static ObvoTo.IAP.IAPManager iapManager;
    /// <summary>
    /// The Waiting message's cancel button sets this flag, and the listing request loop polls it.
    /// </summary>
    private bool cancelRequest;
    private string rangerProductID;
    private static string allProductID;

    /* Functions */

    public RangerType SelectedRanger
    {
        get;
        set;
    }

    /// <summary>
    /// Read only inside IsRangerAvailable, where the default ranger always counts as available.
    /// </summary>
    public RangerType DefaultRanger
    {
        private get;
        set;
    }

    public static int CrystalCost
    {
        get
        {
            return crystalCost;
        }
    }

    // Awake method
    protected override void Awake()
    {
        // The camera pose at this moment fixes the slot positions, so moving the camera later does
        // not move the slots.
        base.Awake();
        UnityEngine.Camera camera = UnityEngine.Camera.main;
        defaultPos = new[]
        {
            camera.ViewportToWorldPoint(new Vector3(0.2290566f, 0.3796721f, 9.557055f)),
            camera.ViewportToWorldPoint(new Vector3(0.4123418f, 0.3796721f, 9.557055f)),
            camera.ViewportToWorldPoint(new Vector3(0.5956271f, 0.3796721f, 9.557055f)),
            camera.ViewportToWorldPoint(new Vector3(0.7709434f, 0.3796721f, 9.557055f))
        };

        // Cache necessary components in select listitems
        var selectList  = GetContentTransform();
        var count       = selectList.childCount;
        nameImages      = new UnityEngine.UI.Image[count];
        levelTexts      = new UnityEngine.UI.Text[count];
        infoTexts       = new UnityEngine.UI.Text[count];
        crystalObjects  = new UnityEngine.GameObject[count];
        selectButtons   = new UnityEngine.UI.Button[count];

        // c walks the list items in hierarchy order and serves as the index into every per-slot
        // array.
        int c = 0;
        foreach (UnityEngine.Transform listItem in selectList)
        {
            nameImages[c]       = listItem.Find("NameImage").GetComponent<UnityEngine.UI.Image>();
            levelTexts[c]       = listItem.Find("LevelText").GetComponent<UnityEngine.UI.Text>();
            infoTexts[c]        = listItem.Find("InfoPanel/InfoText").GetComponent<UnityEngine.UI.Text>();
            crystalObjects[c]   = listItem.Find("InfoPanel/CrystalIcon").gameObject;

            // The lambda captures a variable, not its value, and c keeps changing. Without this
            // per-item copy, every button would select index count.
            int idx = c;
            var selectButton = listItem.Find("SelectButton").GetComponent<UnityEngine.UI.Button>();
            selectButton.onClick.AddListener(() => SelectRanger(idx));
            selectButtons[c] = selectButton;

            c++;
        }

        personalManager = PersonalManager.Instance;
    }

    // Enter method wrapper
    protected override IEnumerator CEnter()
    {
        // Models are hidden before the base entrance runs and are placed again only once it has
        // finished.
        UIManager.GetCrystalCoinPanel().Show();

        foreach (var rangerObj in rangerObjects)
        {
            if (rangerObj.activeSelf)
                rangerObj.SetActive(false);
        }

        yield return StartCoroutine(base.CEnter());

        // Update ranger status
        if (rangerObjects != null)
            UpdateRanger();
    }

    /// <summary>
    /// Must run before the window is entered, with one entry per RangerType in enum order.
    /// rangerTypes is one entry shorter because the selected ranger is left out of the list.
    /// </summary>
    public void SetRangerObjects(UnityEngine.GameObject[] rangers, UnityEngine.Sprite[] nameSprites)
    {
        rangerObjects   = rangers;
        rangerNameSprites  = nameSprites;
        rangerTypes     = new RangerType[rangerObjects.Length - 1];
    }

    /// <summary>
    /// Replaces the default prices. The array is indexed by enum position, so it needs an entry for
    /// every RangerType.
    /// </summary>
    public void SetRentPrices(int[] prices)
    {
        rentPrices = prices;
    }

    /// <summary>
    /// Walks every RangerType in declaration order with two counters. t is the enum position into
    /// rangerObjects, rangerNameSprites and rentPrices, and c is the next free list slot. Example
    /// with five types and the second one selected: t=0 fills slot 0, t=1 is skipped, and t=2..4
    /// fill slots 1..3.
    /// </summary>
    private void UpdateRanger()
    {
        var types = System.Enum.GetValues(typeof(RangerType));
        int t = 0;
        int c = 0;
        var scaleVec = new Vector3(scale, scale, scale);

        foreach (RangerType type in types)
        {
            // Each ranger should be in order with System.Enum
            var rangerObj = rangerObjects[t];

            // Don't need to edit SelectedRanger since it won't be in ListView
            if (type == SelectedRanger)
            {
                if (rangerObj.activeSelf)
                    rangerObj.SetActive(false);
            }
            else
            {
                // Get level for character level
                var level = personalManager.GetLevel(type);
                var available = IsRangerAvailable(type);

                // Comply to order in Sprites
                nameImages[c].sprite = rangerNameSprites[t];
                levelTexts[c].text = "Lv." + level;
                if (available || rentPrices[t] == 0)
                {
                    this.infoTexts[c].text = UIManager.FormatNumber(rentPrices[t]);
                }
                else
                {
                    this.infoTexts[c].text = UIManager.FormatNumber(rentPrices[t]);
                }
                // The crystal icon shows only for rangers that still cost crystals to use.
                crystalObjects[c].SetActive(!available);

                var transform = rangerObj.transform;
                // Each listed model moves to its slot position, takes the fixed scale and is
                // shown.
                transform.position = defaultPos[c];
                transform.localScale = scaleVec;
                rangerObj.SetActive(true);

                // Records which ranger sits in slot c so that slot's button can resolve it.
                rangerTypes[c] = type;

                c++;
            }

            t++;
        }
    }

    private bool IsRangerAvailable(RangerType r)
    {
        // A ranger is usable without paying if it is the default or personal data marks it as
        // unlocked.
        return (r == this.DefaultRanger) || personalManager.IsRangerUnlocked(r);
    }

    // Ranger selected
    private void SelectRanger(int idx)
    {
        // Current player has already unlocked the selectedball? -> Select for free
        var selectedRanger = rangerTypes[idx];
        // Kept in a field because the buy flow continues in coroutines and callbacks after this
        // method returns.
        this.buyRangerType = selectedRanger;

        var available = IsRangerAvailable(selectedRanger);

        // Switch ranger regardless resulting crystals
        if (available || rentPrices[(int)selectedRanger] == 0)
        {
            // Indexing rentPrices by the enum value matches UpdateRanger's position t only while
            // RangerType values run 0, 1, 2… in declaration order. A free switch zeroes the shared
            // cost so the change message shows no price.
            crystalCost = 0;
            OnRangerChanged(selectedRanger);
        }
        else
        {
            // With the default rentPrices, a locked ranger of value 2 sets crystalCost to 400
            // before the buy offer opens.
            crystalCost = rentPrices[(int)selectedRanger];
            TryBuyRanger();
        }
    }

    /// <summary>
    /// The balance is checked against crystalCost, but OnUseRangerCrystal is called with no amount.
    /// </summary>
    private void UseCrystal(RangerType ranger)
    {
        var enough = personalManager.Crystals >= crystalCost;
        if (enough)
        {
            personalManager.OnUseRangerCrystal();
            OnRangerChanged(ranger);
        }
        else
        {
            // On a shortfall the cost is reset to match the ranger that is still selected, because
            // no switch took place.
            UpdateCrystalCost();
            UIManager.ShowMessage("You don't have enough crystals!", null);
        }
    }

    private void OnRangerChanged(RangerType toRanger)
    {
        // Update personal data
        var fromRanger = this.SelectedRanger;
        // The cost is copied before anything else so the message shows this change's price.
        var cost = crystalCost;
        this.SelectedRanger = toRanger;

        // Show ranger changed message
        if (rangerChangedWindow == null)
        {
            var window = UIManager.CreateUI("Window/RangerChangedWindow");
            rangerChangedWindow = window.GetComponent<RangerChangedWindow>();
            // Closing the change message also closes this window.
            rangerChangedWindow.AddWindowClosedListener(Close);
            UIManager.RegisterPopupWindow(rangerChangedWindow);
        }

        var from = fromRanger.ToString();
        var to = toRanger.ToString();

        // A zero cost selects the two-argument message, which carries no price.
        if (cost > 0)
        {
            rangerChangedWindow.SetMessage(from, to, UIManager.FormatNumber(cost));
        }
        else
        {
            rangerChangedWindow.SetMessage(from, to);
        }

        UIManager.ShowPopupWindow(rangerChangedWindow);
    }

    // Close method wrapper
    public override void Close()
    {
        base.Close();
        // Slides the listed models away, then hides the crystal panel that CEnter showed.
        ExitRanger();
        UIManager.GetCrystalCoinPanel().Hide();
    }

    // Exit all rangers from the stage
    private void ExitRanger()
    {
        // Only listed rangers move, since the selected one was never placed. rangerObjects is
        // indexed by the enum value stored in rangerTypes.
        for (int i = 0; i < rangerTypes.Length; i++)
        {
            var type = (int)rangerTypes[i];
            var rangerObj = rangerObjects[type];
            var transform = rangerObj.transform;
            var camera = UnityEngine.Camera.main;

            // Calculate target position
            var viewPortPos = camera.WorldToViewportPoint(transform.position);
            // Subtracting 1 from viewport y targets the same screen column one full screen height
            // lower. For example, y 0.38 becomes -0.62, just below the bottom edge.
            viewPortPos.y--;
            // ViewportToWorldPoint reads z as distance in front of the camera, and here it is set
            // to the world-z gap between camera and model.
            viewPortPos.z = transform.position.z - camera.transform.position.z;

            var startPos = transform.position;
            var exitPos = camera.ViewportToWorldPoint(viewPortPos);

            StartCoroutine(CExitRanger(transform, startPos, exitPos, ExitDur));
        }
    }

    // Exit a ranger from stage
    private IEnumerator CExitRanger(UnityEngine.Transform rt, Vector3 startPos, Vector3 exitPos, float dur)
    {
        // Moves rt linearly from startPos to exitPos over dur seconds of UIHelper.DeltaTime, with
        // mod turning elapsed time into a fraction. Example: dur 0.5 gives mod 2, so the model is
        // halfway at 0.25 s. Lerp clamps the final overshoot at exitPos, and a dur of 0 skips the
        // loop entirely.
        float t = 0f;
        float mod = 1f / dur;

        while (t < dur)
        {
            // Yielding first means the first move happens on the next frame, after some time has
            // passed.
            yield return null;

            t += UIHelper.DeltaTime;
            float r = t * mod;

            // Vector.Lerp is already clamped so no need t to be clamped
            rt.position = Vector3.Lerp(startPos, exitPos, r);
        }
    }

    /// <summary>
    /// Static so callers can clear the shared cost without an instance.
    /// </summary>
    public static void ResetCrystalCost()
    {
        crystalCost = 0;
    }

    private void UpdateCrystalCost()
    {
        // Keeping an available ranger (the default or an unlocked one) costs nothing; a rented
        // ranger keeps its rent price as the current cost.
        if (IsRangerAvailable(SelectedRanger))
            ResetCrystalCost();
        else
            crystalCost = rentPrices[(int)SelectedRanger];
    }

    // Back button pressed
    public void OnBackPressed()
    {
        // Buy Ranger Window
        if (buyRangerWindow != null && buyRangerWindow.IsVisible)
        {
            buyRangerWindow.Close();
        }
        // Ranger Changed Window
        else if (rangerChangedWindow != null && rangerChangedWindow.IsVisible)
        {
            rangerChangedWindow.Close();
        }
        // Buy Crystal Window / This Window
        else
        {
            // With no child window open, back first closes the crystal panel's buy window if it
            // has one open, and closes this window only otherwise.
            var panel = UIManager.GetCrystalCoinPanel();
            if (!panel.IsShown || !panel.CloseBuyWindow())
                Close();
        }
    }

    // Disable method
    protected override void OnDisable()
    {
        // Models are hidden whenever the window is disabled, and null entries are skipped.
        if (rangerObjects != null)
        {
            foreach (var rangerObj in rangerObjects)
            {
                if (rangerObj != null)
                    rangerObj.SetActive(false);
            }
        }
    }

    // Destroy method
    protected override void OnDestroy()
    {
        // The lazily created buy window is destroyed along with this window.
        if (buyRangerWindow != null)
            Destroy(buyRangerWindow.gameObject);
    }

    // Buy Ranger Button Clicked
    private void TryBuyRanger()
    {
        // The IAP provider is looked up only once, and the static fields then serve every later
        // call and instance.
        if (gameIAP == null)
        {
            var iap = GameObject.FindObjectOfType<IAPProvider>();
            gameIAP = iap.GameIAP;
            iapManager = iap.IAPManager;
            allProductID = gameIAP.GetProductID(GameIAP.Durable.AllRangers);
        }

        StartCoroutine(CShowBuyRangerWindow());
    }

    // method helper
    private IEnumerator CShowBuyRangerWindow()
    {
        // Reset so that a cancel from an earlier request does not end this one.
        cancelRequest = false;

        // The message's cancel callback sets cancelRequest, and the loop below checks it every
        // frame.
        UIManager.ShowMessage("Waiting...", CancelRequest);

        // Try to get product listing(URL/Local)
        iapManager.RequestProductListings();
        while (iapManager.Requesting)
        {
            yield return null;

            // Closed during processing
            if (cancelRequest)
                yield break;
        }

        // Reached only when the request finished without being cancelled.
        UIManager.HidePopup();

        if (iapManager.Success)
        {
            // Casting buyRangerType to GameIAP.Durable relies on the two enums sharing numeric
            // values.
            rangerProductID = gameIAP.GetProductID((GameIAP.Durable)buyRangerType);
            // The window and its listeners are built only once. The listeners read buyRangerType
            // and rangerProductID when they fire, so later offers use the current values.
            if (buyRangerWindow == null)
            {
                var window = UIManager.CreateUI("Window/BuyRangerWindow");
                buyRangerWindow = window.GetComponent<BuyRangerWindow>();
                buyRangerWindow.AddOnUseCrystalListener(() =>
                {
                    buyRangerWindow.SetVisible(false);
                    UseCrystal(buyRangerType);
                });
                buyRangerWindow.AddOnBuyRangerListener(() => TryBuyRanger(rangerProductID));
                buyRangerWindow.AddOnBuyAllListener(() => TryBuyRanger(allProductID));
                // Closing the offer restores crystalCost to match the ranger that is still
                // selected.
                buyRangerWindow.AddWindowClosedListener(UpdateCrystalCost);
                UIManager.RegisterPopupWindow(buyRangerWindow);
            }

            var details = gameIAP.GetDetails(rangerProductID);
            var allDetails = gameIAP.GetDetails(allProductID);

            var rangerName = UIManager.GetRangerName(buyRangerType);
            string rangerTitle, rangerPrice;
            // Missing store details fall back to a built-in title and a "???" price, and the
            // all-rangers offer does the same below.
            if (details == null)
            {
                rangerTitle = "Unlock " + rangerName;
                rangerPrice = "???";
            }
            else
            {
                rangerTitle = details.Title;
                rangerPrice = details.Price;
                rangerTitle = rangerTitle.Replace("(Own Super Squad)", string.Empty);
            }

            string allRangerTitle, allRangerPrice;
            if (allDetails == null)
            {
                allRangerTitle = "Unlock All Characters";
                allRangerPrice = "???";
            }
            else
            {
                allRangerTitle = allDetails.Title;
                allRangerPrice = allDetails.Price;
                allRangerTitle = allRangerTitle.Replace("(Own Super Squad)", string.Empty);
            }

            buyRangerWindow.SetOffer(rangerName, rangerTitle, rangerPrice, allRangerTitle, allRangerPrice);

            UIManager.ShowPopupWindow(buyRangerWindow);
        }
        // Not connected to Google Play/Mini Store cannot show UI
        else
        {
            // Without store listings, the crystal payment is tried directly, using the crystalCost
            // set in SelectRanger.
            UseCrystal(buyRangerType);
        }
    }

    private void TryBuyRanger(string productID)
    {
        StartCoroutine(CBuyRanger(productID));
    }

    /// <summary>
    /// Purchases one product, waits on the same Requesting flag used for listings, then reports the
    /// outcome. After a failure message, the offer is shown again.
    /// </summary>
    private IEnumerator CBuyRanger(string productID)
    {
        iapManager.PurchaseProduct(productID);

        // Wait for transaction response
        while (iapManager.Requesting)
            yield return null;

        buyRangerWindow.SetVisible(false);

        if (iapManager.Success)
        {
            // Comparing with allProductID only picks the success text, and both paths then switch
            // to buyRangerType.
            if (productID.Equals(allProductID))
            {
                UIManager.ShowMessage("Purchase Success",
                    "All characters have been unlocked.\nYou can now change default character to any character\non any level for free.\nThank You.",
                    OnBuyRangerSucceeded);
            }
            else
            {
                // Show success UI, unlock ranger
                var name = UIManager.GetRangerName(buyRangerType);
                UIManager.ShowMessage("Purchase Success",
                    name + " has been unlocked.\nYou can now change default character to " + name + "\non any level for free.\nThank You.",
                    OnBuyRangerSucceeded);
            }
        }
        else
        {
            UIManager.ShowMessage("Purchase Failed.\nPlease try again later.", () =>
            {
                UIManager.ShowPopupWindow(buyRangerWindow);
            });
        }
    }

    private void OnBuyRangerSucceeded()
    {
        // The ranger was paid with money, so the cost is zeroed and the change message shows no
        // crystal price.
        crystalCost = 0;
        OnRangerChanged(buyRangerType);
    }

    private void CancelRequest()
    {
        this.cancelRequest = true;
    }
}
