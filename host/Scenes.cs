// The host's part of the game's scenes, which are not written: what the game's code needs of them and no more. Each
// build step makes the objects the code finds by name (GameObject.Find, GameWorld.Find) with the game's components on
// them, fills the fields and lists the editor fills, joins the handlers the editor wires and gives labels their locale
// ids. Nothing drawn or decorative. Program.RegisterScenes registers these steps; the tests load scenes through it.
using System;
using System.Collections.Generic;
using System.Reflection;
using FrontEnd.DWU;
using GalriVo.DWU;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using ValvaRel;
using LocaleText = GalriVo.Utility.LocaleText;

public static class Scenes
{
    static readonly string[] Widgets =
    {
        "UI/SceneMask", "UI/RoleSkill_Player/Top", "UI/RoleSkill_Enemy/Top", "UI/GridIndicator", "UI/HintUI",
        "UI/EffectRoot", "UI/WaveMessage", "UI/RoundMessage", "UI/SettingButton", "UI/SceneBackground1",
        "UI/SceneBackground2", "UI/PlayerAbility/PlayerAbilityProgress", "UI/PlayerAbility/PlayerAbilityResImage",
        "UI/PlayerAbility/PlayerAbilityResProgress", "UI/PlayerAbility/PlayerAbilityDescription",
        "UI/PlayerAbility/PlayerAbilityButton", "UI/EnemyAbility/EnemyAbilityProgress",
        "UI/EnemyAbility/EnemyAbilityTurnProgress", "UI/EnemyAbility/EnemyAbilityButton",
        "UI/EnemyAbility/EnemyAbilityDescription", "UI/Player1", "UI/Enemy1", "UI/LastAbilityID", "Pool",
        "DevGameplayMenu/StageContent", "DevGameplayMenu/StagePath", "DevGameplayMenu/StageName",
        "DevGameplayMenu/LocaleList", "DevGameplayMenu/ReloadLocaleButton", "DevGameplayMenu/ReloadStageListButton",
        "DevGameplayMenu/NextWaveButton", "DevGameplayMenu/WinButton", "DevGameplayMenu/LoseButton", "DevGameplayMenu/KeepWave",
    };
    static readonly Type[] Dialogs =
    {
        typeof(ConfirmCancelDialog), typeof(ConfirmDialog), typeof(VictoryDialog), typeof(ObjectiveDialog),
        typeof(SettingDialog), typeof(DefeatedDialog),
    };

    /// <summary>A pack's start scene: the level's UI, dialogs, board and characters, the developer menu and the
    /// visual-novel stage, then the root components (AbilityManager, DevGameplayMenu, EventSystem, GameWorld last);
    /// components wake as they are added. Widgets are blank-backed, as scene objects whose engine components are not
    /// listed; objects the game's event groups walk are plain.</summary>
    public static void Level()
    {
        foreach (string widget in Widgets) Blank(widget);
        Blank("UI/PlayerAbility/PlayerAbilityButton/Label").AddComponent<LocaleText>();
        Blank("UI/LastAbilityID").AddComponent<Text>();
        foreach (string label in new[] { "PlayerAbility/PlayerAbilityDescription", "EnemyAbility/EnemyAbilityDescription", "EnemyAbility/EnemyAbilityTurnProgress" })
            Blank("UI/" + label + "/Text").AddComponent<Text>();
        Label("UI/WaveMessage", "WAVE_MESSAGE");
        Label("UI/RoundMessage", "ROUND_MESSAGE");
        Label("UI/EnemyAbility/EnemyAbilityTurnProgress", "ENEMY_ABILITY_TURNS");
        Blank("DevGameplayMenu/LocaleList").GetComponent<Dropdown>().options = new List<Dropdown.OptionData> { new Dropdown.OptionData { text = "en-us" }, new Dropdown.OptionData { text = "fr" } };
        foreach (Type dialog in Dialogs)
        {
            GameObject go = Blank("DialogUI/" + dialog.Name);
            go.AddComponent(dialog);
            foreach (Button button in go.GetComponentsInChildren<Button>(true))
                button.transform.Find("Text").gameObject.AddComponent<Text>();
            go.SetActive(false);
        }
        GameObject ui = Blank("UI");
        Plain(ui, "WaveSuccessCondition");
        Plain(ui, "WaveFailureCondition");
        GameObject world = new GameObject("GameWorld");
        GameObject board = Plain(world, "GemBoard");
        board.AddComponent<RectTransform>().sizeDelta = new Vector2(620, 620);
        foreach (string name in new[] { "GemRoot", "GemPool", "GridRoot", "SummonRoot" }) Plain(board, name).AddComponent<RectTransform>();
        board.AddComponent<CanvasGroup>();
        board.AddComponent<GemBoard>();
        Plain(world, "Wave");
        Plain(world, "Player").AddComponent<GamePlayer>();
        Plain(world, "Enemy").AddComponent<GameEnemy>();
        Stage();
        Blank("AbilityManager").AddComponent<AbilityManager>();
        Blank("DevGameplayMenu").AddComponent<DevGameplayMenu>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        world.AddComponent<GameWorld>();
    }

    /// <summary>The visual-novel stage that NVRunner, AcDialog and the console's play-so look up: SDECanvas/SDERoot
    /// with the stage layers, the dialog box and the speech bubble, OverlayUI's skip button (hidden until a script
    /// runs) and the "NVRunner" object, which looks its text up through an InfinityLocalizer. Blank-backed, so the
    /// components' serialized references are filled as Unity fills empty ones.</summary>
    public static void Stage()
    {
        Transform root = Blank("SDECanvas").transform.Find("SDERoot");
        RectTransform stage = root.Find("stage").GetComponent<RectTransform>();
        stage.sizeDelta = new Vector2(1000, 500);
        foreach (string layer in new[] { "background", "foreground", "overlay", "actor" }) stage.Find(layer);
        Root("global-dialog-box", root.Find("Resources")).AddComponent<GlobalDialogBox>();
        Root("global-speech-bubble", root.Find("Resources")).AddComponent<GlobalSpeechBubble>();
        Blank("OverlayUI/SkipButton").AddComponent<Button>().gameObject.SetActive(false);
        NVRunner runner = Blank("NVRunner").AddComponent<NVRunner>();
        runner.localizer = runner.gameObject.AddComponent<InfinityLocalizer>();
        runner.UseLocalizer = true;
    }

    /// <summary>The visual-novel test scene: the stage, and SDEInfinity's object whose editor-set fields hold the sample
    /// script (its resource path and the resource) and its browser view; no GameWorld.</summary>
    public static void VisualNovel()
    {
        Stage();
        SDEInfinity infinity = new GameObject("SDEInfinity").AddComponent<SDEInfinity>();
        infinity.testConvoPath = "Data/InGameSDE/conversations/story_pack_001/sample";
        infinity.testConvo = Resources.Load<GameObject>(infinity.testConvoPath);
        Set(infinity, "browserView", Plain(infinity.gameObject, "browserView"));
    }

    /// <summary>The home view: FE_Manager's object with what the editor joins in it, then the EventSystem. The scroll
    /// snap on m_ScrollParent pages m_ScrollContent (the covers), carries FE_StoryPacks and calls selectStory on a page
    /// change; the level-select page has three level rows, each pressed through its button; the download modal holds
    /// the debug buttons it hides; the detail view's achievement template has its description text and status image.
    /// FE_Manager wakes once this is joined.</summary>
    public static void HomeView()
    {
        GameObject home = Blank("FE_Manager");
        home.SetActive(false);
        FE_Manager manager = home.AddComponent<FE_Manager>();
        GameObject scroll = home.transform.Find("m_ScrollParent").gameObject;
        scroll.GetComponent<ScrollRect>().content = (RectTransform)home.transform.Find("m_ScrollContent");
        HorizontalScrollSnap snap = scroll.GetComponent<HorizontalScrollSnap>();
        snap.OnSelectionPageChangedEvent.AddListener(manager.selectStory);
        scroll.AddComponent<FE_StoryPacks>();
        Set(manager, "m_ScrollSnapScript", snap);
        Transform page = home.transform.Find("m_LevelSelsetPage");
        List<AchievementLevelItem> rows = new List<AchievementLevelItem>();
        for (int i = 1; i <= 3; i++)
        {
            AchievementLevelItem row = page.Find("LevelItem" + i).gameObject.AddComponent<AchievementLevelItem>();
            row.GetComponent<Button>().onClick.AddListener(row.OnLevelItemClick);
            rows.Add(row);
        }
        Set(page.GetComponent<LevelAchievementManager>(), "m_LevelItemList", rows);
        AchievementItem template = page.Find("m_AchievementDetailView/m_AchievementItemTemplate").GetComponent<AchievementItem>();
        Set(template, "m_AchievementDesText", template.transform.Find("m_AchievementDesText").gameObject.AddComponent<Text>());
        Set(template, "m_AchievementImage", template.transform.Find("m_AchievementImage").gameObject.AddComponent<Image>());
        Transform modal = home.transform.Find("m_DownloadModal");
        modal.gameObject.AddComponent<FE_DownloadModal>();
        modal.Find("FE_ButtonCancel");
        modal.Find("Debug");
        home.SetActive(true);
        Blank("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>A label whose LocaleText has its locale id before it wakes, as set in the editor.</summary>
    static void Label(string path, string localeID)
    {
        GameObject go = Blank(path);
        go.SetActive(false);
        go.AddComponent<LocaleText>().localeID = localeID;
        go.SetActive(true);
    }

    /// <summary>A value set in the editor's inspector.</summary>
    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    static GameObject Plain(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>A new blank-backed object, as a scene object whose engine components are not listed.</summary>
    static GameObject Root(string name, Transform parent = null)
    {
        GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(name));
        go.name = name;
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A blank-backed object at the path from a root of the scene being built (missing ones made).</summary>
    static GameObject Blank(string path)
    {
        string[] parts = path.Split(new[] { '/' }, 2);
        GameObject root = Array.Find(SceneManager.GetActiveScene().GetRootGameObjects(), g => g.name == parts[0]) ?? Root(parts[0]);
        return parts.Length == 1 ? root : root.transform.Find(parts[1]).gameObject;
    }
}
