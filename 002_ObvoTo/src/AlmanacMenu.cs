/*
 * Drives a two-tab encyclopedia screen. One tab lists enemies, each unlocked or not by a saved
 * bool array, and the other lists the squad, whose entries are never locked. Start caches the UI
 * references and the grid buttons, then opens the enemy tab. Each Show...Almanac call re-skins and
 * resizes the shared button grid for its tab and selects entry 0, and OnButtonClicked swaps the
 * displayed model and text. These calls share two fields, almanacId (the active tab) and lastIdx
 * (the shown entry), which together locate the model to hide on the next change.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlmanacMenu : ORMenu {
    /// <summary>
    /// Keys for the squad tab, in display order. Each name builds the sprite path, the prefab path
    /// and the name label, and its position must match the second row of entityDescriptions.
    /// </summary>
    private readonly string[] almanacRangerNames = new string[] {
        "Tako", "Own Blue", "Pinat", "Own Green", "Tarra", "Own Pink",
        "Jasteen", "Own Brown", "Towa", "Own Black", "OVO", "Cownsole",
    };
    /// <summary>
    /// Description text indexed as [tab][entry]. Row 0 follows the enemy order used by
    /// boredomStates and EnemyType, and row 1 follows almanacRangerNames. OnButtonClicked reads it
    /// with the same indices it uses for objects, so a new entry has to be added in both places.
    /// </summary>
    private readonly string[][] entityDescriptions = {
        new string[] {
            "Boredryo is the essence of boredom. It's weak but can attach itself and transform into a more powerful form.",
            "Boredryo can grow into Borepawn. With a pair of arms Borepawn can deal a greater damage compare to Boredryo.",
            "Boredoo is born when Boredryo blend with an impure magic power. Be careful with Boredoo's voodoo spell!",
            "When Boredryo gather together, they'll become Boretall. It's BIG and strong! Pay attention to its tail!",
            "Borecat comes with a cuteness of a cat. But don't be deceived, it's fast and deal damage quickly!",
            "Borelamp is born when Boredryo attach to a light bulb waste. Borelamp will cast a lightning stroke instead of lighting up your room!",
            "Awww... What a cute cat!! I want to hu.. - Look at those big paws!!",
            "Borerina is not as fast as borecat, but it can deal a bigger damage to you!",
            "If you were suddenly impaled by a pack of needle, try to check the cactus around you! One of them must be a Borectus!",
            "Boruaro is a more powerful form of Borectus with the power to attack you from a far distance! But it's big and purple, you can easily spot Boruaro.",
            "Borenemon looks like a normal anemone. It can't attack you directly, but it will poison the fish with the virus of boredom. Yeah, fish can be bored too!",
            "When a fish is infected by Borenemon poison, it will turn purple and Boredom powered! You must stop Borenemon or Borefish will keep coming at you!",
            "Boreclam is slow, but it's hard to be defeated since it has a high defense.",
            "When Boredryo penetrate a small creature like a bug, it will become uncontrollable. In Borebug case, it will explode!",
            "Rhinoceros Beetle is stronger than bug, but it will still uncontrollable when possessed with Boredryo. Watch out! Don't get hit!",
            "Just like Borenemon, Borehive poison all the bees inside the hive. But Borehive can run away from you in the battle, so focus on it first!",
            "Boree is a bee poisoned by Borehive. It's no longer looking for honey, but keep attacking you with all its power.",
            "Borefflesia emit a stinky odor anywhere it goes. The odor will cause harm for you, so stay away from the odor.",
            "Boretch is weak and can be defeated easily. But it can lit fire to other object, so kill it while you can.",
            "Borendle is slow and has small damage. But once the fire is lit on the top of its head, it will go berserk and cause fire.",
            "Boroaster will throw a pair of burnt French toast to you endlessly. It's still a mystery how it can get an unlimited supply of French toast.",
            "Boron can hardly move. But once it moves, it will cause a very great damage to the rangers.",
            "Don't underestimate Boreplug. It can electrify you from distance by casting lots of electric ball.",
            "Borebag is hard to deal with. You can cause no harm to Borebag when it's hiding inside the trash can.",
            "Catloop is quick and powerful. It's one of a very special type of Boredom: \"Boredom Loop\". Pay a really good attention to Catloop's Twin Fish Swords.",
            "Loopion was a hat of a famous Cowboy in Wild West. But since it's possessed by Boredryo, it becomes berserk and take a form of Scorpion to attack people.",
            "When trying to possess a cruise, Boredryo was sucked by the propeller and accidentally possessed it. It still became a powerful Boredom Loop, though.",
            "Big body, big power, big tusk. Eloophant is one of the strongest Boredom Loop! You need a great strategy to defeat Eloophant!",
            "Stovloop can only be damaged when it's not in fire. Once it starts to burn, you must not get near it.",
            "Beeloop is a secret Boredom Loop. If you let the Borehive live to long, it will poison the queen bee, that's how Beeloop is born.",
            "Borepavo has no interest with you. It won't attack you. It will only steal all items in the area, including ammos and crystals.",
            "If you see a golden Boredryo, defeat it first! It will drop a golden coin!",
            "Boractarius is not strong, but strangely defeating this Boredom will give you a LOT of experience points.",
            "Like Boractarius, Boramanita is not strong. But instead of a lot of experience points, Boramanita will drop a huge amount of Crystals.",
            "He is bored. Very bored. Then he decide to become a King. Then we have a Boredom King.",
        },
        new string[] {
            "Tako is a cheerful and lively yellow Cantatiotura. He really loves nature and often travels around the world in his spare time! Tako favorite food is melon and his favorite music genre is techno.",
            "Tako can transform into Own Blue, a super hero with the power of Dolphin. With 2 powerful discs as a weapon, Own Blue will make the world a better place to live!",
            "Pinat is not strong at fighting, but he is really smart. This blue Cantatiotura totally understand how nature works. He loves to read books and listens to classic music. Carrot is Pinat's most favorite food.",
            "With the power of calm and peaceful cricket, Pinat can transform into Own Green. After Pinat transform into Own Green, he becomes really strong. It's all thanks to his big brains that can truly understand how the transformation works.",
            "Tarra is the only female cantatiotura in the team. She is really kind to all of her friends, but easily become panic over little things. She really pay attention to her weight and only want to eat Strawberry. She loves to hear to Opera Music.",
            "Own Pink is blessed with the power of the birds in the sky. She can easily shoot all of the enemies in sight with her powerful arrow. With her super power, you can wipe all of the boredom in instant.",
            "Jasteen is totally a funny cantatiotura. He believes in strange stuffs, like the earth is square. But outside of that, he's actually pretty normal: he eats Banana (not stone) and listens to pop music.",
            "Fast like a dog! Own Brown can teleport between one boredom to another boredom and defeat them in instant! You'll never save the world this fast without the power of Own Brown!",
            "Towa is brave red cantatiotura. He is not afraid of anything in this world, except one thing: cockroach! Towa loves sports and rock music! He eats a lot of Dragon Fruit; actually he doesn't really like the taste of the fruit. But it sounds cool to eat a \"Dragon\" fruit, so he pretends to like it.",
            "Never underestimate the power of the Frog, Own Black is the strongest Own Super Squad! Even though he's a bit slow, but his attack is extremely powerful and affects a lot of enemies in one strike!",
            "Ovo is Own Super Squad's robot advisor. He is the one who gives Tako and friends the cownsole to transform into Own Super Squad.",
            "This is the legendary game console that can give power to transform into Own Super Squad.",
        },
    };
    /// <summary>
    /// Active tab: 0 for enemies, 1 for the squad. Starting at -1 keeps the first
    /// ShowBoredomAlmanac call from returning early.
    /// </summary>
    private int almanacId = -1;
    /// <summary>
    /// Index of the entry whose model is currently shown. It is -1 before any selection, right
    /// after a tab switch, and while a locked entry is selected.
    /// </summary>
    private int lastIdx = -1;

    private ScrollRect scroll;
    private RectTransform contentTransform;
    /// <summary>
    /// Grid buttons found under the scroll content. Both tabs reuse them, activating as many as
    /// they have entries and hiding the rest.
    /// </summary>
    private GameObject[] buttonObjects;
    private Image[] buttonImages;
    private Text titleText;
    private Text nameText;
    private Text descText;
    private RectTransform descTransform;
    /// <summary>
    /// Placeholder in the info panel, raised while a locked enemy is selected.
    /// </summary>
    private GameObject unknownObj;
    /// <summary>
    /// Display models per tab and entry. Each is created from a prefab on its first selection, then
    /// only hidden and shown again, never recreated.
    /// </summary>
    private DisplayModel[][] objects;

    private Sprite unknownSprite;
    /// <summary>
    /// Built on the first visit to the enemy tab. Locked entries hold unknownSprite.
    /// </summary>
    private Sprite[] boredomSprites;
    private Sprite[] rangerSprites;
    private Button backButton;
    private Transform menuTransform;
    /// <summary>
    /// Unlock flag per enemy, taken from PersonalManager. Its length sets how many enemy buttons
    /// are used.
    /// </summary>
    private bool[] boredomStates;

    /// <summary>
    /// Display names indexed by the integer value of EnemyType and read through GetBoredomName.
    /// </summary>
    private static readonly string[] boredomNames = new string[] {
            "Boredryo", "Borepawn", "Boredoo", "Boretall", "Borecat", "Borelamp", "Boreow",
            "Borerina", "Borectus", "Boruaro", "Borenemon", "Borefish", "Boreclam", "Borebug",
            "Borestinae", "Borehive", "Boree", "Borefflesia", "Boretch", "Borendle",
            "Boroaster", "Boron", "Boreplug", "Borebage", "Catloop", "Loopion", "Propelloop", "Eloophant",
            "Stovloop", "Beeloop", "Borepavo", "Boro", "Boractarius", "Boramanita", "Boredom King",
    };

    /// <summary>
    /// Transformed names indexed by the integer value of RangerType and read through
    /// GetRangerModeName.
    /// </summary>
    private static readonly string[] rangerModeNames = new string[] {
        "Own Blue", "Own Green", "Own Pink", "Own Brown", "Own Black",
    };

    private void Start() {
        SoundManager.PlayBGM("OtherMenu", true);
        menuTransform = transform;
        backButton = menuTransform.Find("BottomLeftPanel/BackButton").GetComponent<Button>();
        backButton.onClick.AddListener(ToMainMenu);
        Transform buttonPanel = menuTransform.Find("NavigationPanel/ButtonPanel");
        buttonPanel.Find("BoredomButton").GetComponent<Button>().onClick.AddListener(ShowBoredomAlmanac);
        buttonPanel.Find("RangerButton").GetComponent<Button>().onClick.AddListener(ShowRangerAlmanac);

        Transform contentPanel = menuTransform.Find("Content");
        Transform infoPanel = contentPanel.Find("InfoPanel");
        titleText = infoPanel.Find("TitleText").GetComponent<Text>();
        nameText = infoPanel.Find("NameText").GetComponent<Text>();
        descTransform = (RectTransform) infoPanel.Find("DescPanel/DescText");
        descText = descTransform.GetComponent<Text>();
        unknownObj = infoPanel.Find("UnknownImage").gameObject;

        PersonalManager pm = PersonalManager.Instance;

        // The unlock array is read once here, so the enemy model slots, sprites and button count
        // all follow its length at the moment the menu opens.
        boredomStates = pm.GetAlmanacEnemies();
        // Jagged model cache: row 0 for enemies and row 1 for the squad. Every slot stays null
        // until that entry is first selected.
        objects = new[] {
            new DisplayModel[boredomStates.Length],
            new DisplayModel[almanacRangerNames.Length]
        };

        scroll = contentPanel.Find("ContentPanel").GetComponent<ScrollRect>();
        Transform contentRoot = scroll.transform.Find("Content");
        contentTransform = (RectTransform) contentRoot;

        // The grid size comes from the number of child buttons in the scene. That number must be
        // at least the entry count of the larger tab, because the Show methods index buttonImages
        // up to that count.
        buttonObjects = new GameObject[contentRoot.childCount];
        buttonImages = new Image[buttonObjects.Length];
        int counter = 0;
        foreach (Transform child in contentRoot) {
            // Copies the counter so each lambda captures its own index. Capturing counter itself
            // would give every button the final count.
            int idx = counter;
            child.GetComponent<Button>().onClick.AddListener(() => OnButtonClicked(idx));
            buttonObjects[counter] = child.gameObject;
            buttonImages[counter] = child.Find("Icon").GetComponent<Image>();
            ++counter;
        }

        // Loaded before ShowBoredomAlmanac, because building the enemy sprites puts it in place of
        // locked entries.
        unknownSprite = UIManager.LoadUISprite("Menu/Almanac/unknown");
        ShowBoredomAlmanac();

        // Clears the NewAlmanac flag once the almanac has been opened.
        if (GameSettings.NewAlmanac) {
            GameSettings.NewAlmanac = false;
        }
    }

    private void ShowBoredomAlmanac() {
        // Already on this tab. Returning here keeps the current selection instead of resetting it
        // to entry 0.
        if (almanacId == 0)
            return;

        titleText.text = "Boredom Info";
        // The sprites are built only on the first visit, so unlock state is sampled then and
        // reused on later tab switches.
        if (boredomSprites == null) {
            int numSprites = boredomStates.Length;
            boredomSprites = new Sprite[numSprites];
            for (int i = 0; i < numSprites; ++i) {
                Sprite sp = boredomStates[i] ?
                    UIManager.LoadUISprite("Menu/Almanac/Boredoms/img" + UIManager.GetBoredomName((EnemyType) i)) : unknownSprite;
                boredomSprites[i] = sp;
            }
        }

        int num = boredomStates.Length;
        // Activates and re-skins one button per enemy. The next loop hides any buttons left over
        // from a longer tab.
        for (int i = 0; i < num; ++i) {
            Image img = buttonImages[i];
            img.sprite = boredomSprites[i];
            GameObject obj = buttonObjects[i];
            if (!obj.activeSelf) {
                obj.SetActive(true);
            }
        }

        for (int i = num; i < buttonObjects.Length; ++i) {
            GameObject obj = buttonObjects[i];
            if (obj.activeSelf) {
                obj.SetActive(false);
            }
        }

        // Stops any scrolling momentum left over from the other tab before the content is moved
        // back to the top.
        if (scroll.velocity != Vector2.zero) {
            scroll.velocity = Vector2.zero;
        }

        // Uses two buttons per row, each row 143 units tall, plus 15 units of padding. For
        // example, 35 entries give ceil(17.5) = 18 rows, and 15 + 143 * 18 = 2589.
        int scrollMinHeight = 15 + 143 * Mathf.CeilToInt(num / 2f);

        contentTransform.anchoredPosition = Vector2.zero;
        contentTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, scrollMinHeight);

        // Hides the previous tab's model using the old almanacId, which is why this step runs
        // before almanacId changes.
        if (lastIdx >= 0) {
            objects[almanacId][lastIdx].Visible = false;
        }
        almanacId = 0;
        // Clearing lastIdx makes the following OnButtonClicked(0) skip both its same-entry return
        // and its hide step. Otherwise it would index the new tab with the old entry.
        lastIdx = -1;

        OnButtonClicked(0);
    }

    private void ShowRangerAlmanac() {
        if (almanacId == 1)
            return;

        titleText.text = "Squad Info";
        int num = almanacRangerNames.Length;

        // Squad sprites load real images for every entry, since no squad entry is locked.
        if (rangerSprites == null) {
            rangerSprites = new Sprite[num];
            for (int i = 0; i < num; ++i) {
                Sprite sp = UIManager.LoadUISprite("Menu/Almanac/Rangers/img" + almanacRangerNames[i]);
                rangerSprites[i] = sp;
            }
        }

        for (int i = 0; i < num; ++i) {
            Image img = buttonImages[i];
            img.sprite = rangerSprites[i];
            GameObject obj = buttonObjects[i];
            if (!obj.activeSelf) {
                obj.SetActive(true);
            }
        }
        for (int i = num; i < buttonObjects.Length; ++i) {
            GameObject obj = buttonObjects[i];
            if (obj.activeSelf) {
                obj.SetActive(false);
            }
        }

        if (scroll.velocity != Vector2.zero) {
            scroll.velocity = Vector2.zero;
        }

        // Same layout formula as the enemy tab: 12 entries give 6 rows, and 15 + 143 * 6 = 873.
        int scrollMinHeight = 15 + 143 * Mathf.CeilToInt(num / 2f);

        contentTransform.anchoredPosition = Vector2.zero;
        contentTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, scrollMinHeight);

        // As in ShowBoredomAlmanac, the old tab's model is hidden before almanacId is overwritten.
        if (lastIdx >= 0)
            objects[almanacId][lastIdx].Visible = false;
        almanacId = 1;
        lastIdx = -1;

        OnButtonClicked(0);
    }

    /// <summary>
    /// Shows the model, name and description for entry idx of the active tab, or the locked
    /// placeholder. It relies on almanacId being set and on lastIdx naming the model that is
    /// currently visible.
    /// </summary>
    private void OnButtonClicked(int idx) {
        if (lastIdx >= 0) {
            // Reselecting the shown entry does nothing. A locked entry leaves lastIdx at -1, so
            // clicking it again reruns the locked branch.
            if (lastIdx == idx)
                return;
            else
                objects[almanacId][lastIdx].Visible = false;
        }
        else {
            // With no model shown, the placeholder may still be up from a locked entry. It is
            // cleared here and raised again below if the new entry is locked too.
            unknownObj.SetActive(false);
        }

        // Only enemies can be locked; every squad entry counts as unlocked.
        bool unlocked = almanacId == 0 ? boredomStates[idx] : true;
        if (unlocked) {
            // For enemies the key comes from UIManager.GetBoredomName, and for the squad from
            // almanacRangerNames. The key is both the prefab file name and the displayed name.
            string key = almanacId == 0 ? UIManager.GetBoredomName((EnemyType) idx) : almanacRangerNames[idx];
            if (objects[almanacId][idx] == null) {
                // Example: squad tab, entry 0 gives Prefabs/Almanac/Ranger/Tako.
                string path = "Prefabs/Almanac/" + (almanacId == 0 ? "Boredom" : "Ranger") + "/" + key;
                // Visible is set only on a cached model; a new instance is left as instantiated.
                GameObject prefab = (GameObject) Instantiate(Resources.Load(path));
                objects[almanacId][idx] = prefab.GetComponent<DisplayModel>();
            }
            else {
                objects[almanacId][idx].Visible = true;
            }
            nameText.text = key;
            descText.text = entityDescriptions[almanacId][idx] + "\n";
            // Resets the description's scroll offset, so a long text from the previous entry does
            // not leave it scrolled down.
            descTransform.anchoredPosition = Vector2.zero;
            lastIdx = idx;
        }
        else {
            unknownObj.SetActive(true);
            nameText.text = "?????";
            descText.text = "?????";
            // Leaving lastIdx at -1 makes the next click skip hiding a model, since none was shown
            // for this entry.
            lastIdx = -1;
        }
    }

    private void ToMainMenu() {
        LoadingGate.Load("MainMenu");
    }

    /// <summary>
    /// Handles the back key the same way as the back button, by loading the main menu.
    /// </summary>
    internal override bool OnBackPressed() {
        ToMainMenu();
        return true;
    }

    /// <summary>
    /// Throws IndexOutOfRangeException for EnemyType values past the end of boredomNames.
    /// </summary>
    public static string GetBoredomName(EnemyType type) {
        return boredomNames[(int) type];
    }

    /// <summary>
    /// Uses the enum member's own name as the display name.
    /// </summary>
    public static string GetRangerName(RangerType type) {
        return type.ToString();
    }

    /// <summary>
    /// Valid only for the first five RangerType values, since rangerModeNames holds five names.
    /// </summary>
    public static string GetRangerModeName(RangerType type) {
        return rangerModeNames[(int) type];
    }
}
