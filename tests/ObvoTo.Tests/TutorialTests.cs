using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

/// <summary>
/// The tutorial level (J6): TutorialGameplay's scripted lessons played through as the player would, up to the main menu.
/// </summary>
public class TutorialTests : LevelScene
{
    [Fact]
    public void TheScriptedLessonsArePlayedThroughToTheMainMenuAndTheTutorialIsMarkedFinished()
    {
        GameManager gm = Tutorial();
        OwnRanger ranger = gm.Character;
        // The first punch's clip, whose length the punch lesson waits out (the stand-in's clips have none of their own).
        ranger.RangerAnimation["Combo0"].length = 0.3f;
        Transform control = gm.PlayGUI.transform.Find("Control");
        Text mission = gm.PlayGUI.transform.Find("HUD/MissionPanel/Text").GetComponent<Text>();
        Joystick move = control.Find("MoveJoystick").GetComponent<Joystick>(), gun = gm.PlayGUI.GunJoystick;
        RepeatAdapter fire = gun.GetComponent<RepeatAdapter>();
        RepeatButton punch = control.Find("AttackButton").GetComponent<RepeatButton>();
        var press = new PointerEventData { position = new Vector2(100, 0) };
        bool Shown(string path) => control.Find(path).gameObject.activeInHierarchy;
        // The player taps through the chat and does what the mission panel asks. The hits that land (physics, which
        // the stand-in hasn't) are dealt here: kills, the special bar filling, the special's blow on the king.
        EngineLoop.Run(5000, () =>
        {
            if (loaded != null) return true;
            Input.mouseButtonsDown[0] = !Input.mouseButtonsDown[0];
            string m = mission.text;
            Collectible ammo = Object.FindObjectOfType<Collectible>();
            if (m.Contains("[     ] Walk around")) move.OnPointerDown(press);
            else if (ammo != null) move.OnDrag(new PointerEventData { position = Flat(ammo.Position - ranger.Position) }); // to the ammo
            else move.OnPointerUp(press);
            if (m.Contains("[     ] Jump!") && Shown("JumpButton")) Control(gm, "JumpButton").onClick.Invoke();
            else if (m.Contains("[     ] Dash!") && ranger.IsGrounded) Control(gm, "DashButton").onClick.Invoke();
            if (m.Contains("[     ] Defeat Boredoms!") && Shown("AttackButton")) punch.OnPointerDown(press);
            else punch.OnPointerUp(press);
            if (m.Contains("[     ] Shoot them!") && Shown("BottomRightPanel"))
            {
                if (!ranger.UsingGun) Control(gm, "BottomRightPanel/SwapWeaponButton").onClick.Invoke();
                else if (ranger.Ammo > 0) { gun.OnPointerDown(press); fire.OnPointerDown(press); }
            }
            BoredomKing king = Object.FindObjectOfType<BoredomKing>();
            if (king == null && (ranger.Attacking || ranger.UsingGun && ranger.Ammo == 0)) Kill(gm, 99);
            else if (m.Contains("[     ] Defeat Boredom King") && king != null)
            {
                if (!ranger.RangerMode) ranger.OnComboHit(ranger.Position, king.gameObject);
                if (Shown("HenshinButton")) Control(gm, "HenshinButton").onClick.Invoke();
                if (ranger.SpecialCount > 0) king.GetComponent<Damageable>().ApplyDamage(ranger, 100000, AttackType.Knockback);
            }
            return false;
        });
        Assert.Equal("MainMenu", loaded);
        Assert.True(GameSettings.TutorialFinished);
        Assert.True(pm.IsAlmanacUnlocked(EnemyType.BoredomKing));
        Assert.Empty(EngineLoop.errors);
    }

    [Fact]
    public void LeavingThroughThePauseWindowAlsoMarksTheTutorialFinished()
    {
        GameManager gm = Tutorial();
        EngineLoop.Run(60);
        Back();
        EngineLoop.Run(30);
        Object.FindObjectOfType<ORWindow>().transform.Find("Content/BackButton").GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(300, () => loaded != null);
        Assert.Equal("MainMenu", loaded);
        Assert.True(GameSettings.TutorialFinished);
    }

    static Vector2 Flat(Vector3 v) { return new Vector2(v.x, v.z); }

    /// <summary>The tutorial scene, as the first run or the main menu's tutorial button loads it.</summary>
    GameManager Tutorial()
    {
        GameManager.Tutorial = true;
        Scene("SpecialLevel", "BoredomBorders/A", "BoredomBorders/B", "BoredomBorders/C", "BoredomBorders/D").tag = "SpecialLevel";
        Scene("OtherSpawn", "A").tag = "OtherSpawn";
        Tako("TakoTutorial", typeof(RangerTakoTutorial), typeof(TutorialTako), "Normal/FaceTako", typeof(MeshRenderer));
        Add(Prefab("Prefabs/TutorialTako"), "FaceTako", typeof(MeshRenderer), "ArmaTakoScene/Base/Body2/Body1/SholdR/ArmR/HandR/fbxCownsole",
            typeof(Rigidbody), ".", typeof(Animation));
        Add(Prefab("Prefabs/Enemy/TutorialEnemy"), "ChatHUD", ".", typeof(Animation), typeof(Rigidbody), typeof(NavMeshAgent), typeof(CapsuleCollider),
            typeof(TutorialEnemy));
        Enemy("Boss/BoredomKing", typeof(BoredomKing), typeof(BoredomKingDamageable), "BoomFX");
        foreach (string fx in new[] { "DeadFX", "DefeatedFX" }) Add(Prefab("Prefabs/Particle/Enemy/BoredomKing" + fx), ".", typeof(ParticleSystem));
        // The scene loads behind the closed loading gate, which holds time still until it opens.
        Time.timeScale = 0f;
        GameManager gm = Level();
        EngineLoop.Frame();
        Time.timeScale = 1f;
        return gm;
    }

}
