// The host's part of the example: what the Unity editor would hold (prefabs, tables, the first scene) built in code
// and baked as the editor does, and the example's data files registered as assets. The tests use it too.
using System;
using System.IO;
using System.Linq;
using Soldanex.Core.NovelEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class ExampleScene
{
    public const string cFirstScene = "Title";

    public static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>What the editor does on save: InitCache on every IUseCacheField of the prefab.</summary>
    public static GameObject Bake(GameObject prefab)
    {
        foreach (var c in prefab.GetComponentsInChildren<IUseCacheField>(true)) c.InitCache();
        return prefab;
    }

    /// <summary>The localization table and the novel script under data/, and the table list that names them.</summary>
    public static void RegisterData(string data_dir)
    {
        Host.RegisterText(MyLocalize.MessageToResourcePath("MainMessage"), File.ReadAllText(Path.Combine(data_dir, "MainMessage.csv")));
        var db = ScriptableObject.CreateInstance<LocalizeFileDb>();
        db.mFilePathes.Add("MainMessage");
        Host.RegisterAsset("Localization/LocalizeFileDb", db);
        Host.RegisterText("NovelScript/intro", File.ReadAllText(Path.Combine(data_dir, "intro.ks")));
    }

    /// <summary>The AudioManager prefab with 2D and 3D SE players, the SE table (blank clips) and an empty BGM table.</summary>
    public static void RegisterAudioManager()
    {
        var names = Enum.GetValues<SeList>().Distinct().Select(v => v.ToString()).ToArray(); // one clip per value
        foreach (var n in names) Host.RegisterAsset("Audio/Se/" + n, Host.CreateAudioClip(n, 0.1f));
        var table = ScriptableObject.CreateInstance<SeTable>();
        Host.SetField(table, "mSeTable", Array.ConvertAll(names, n => "Audio/Se/" + n));
        Host.RegisterAsset("Table/SeTable", table);
        Host.RegisterAsset("Table/BgmTable", ScriptableObject.CreateInstance<BgmTable>());
        var se2d = Host.NewPrefab("Se2d", typeof(AudioSource), typeof(Se2d));
        var se3d = Host.NewPrefab("Se3d", typeof(AudioSource), typeof(Se3d));
        var prefab = Host.NewPrefab("AudioManager", typeof(AudioManager));
        var manager = prefab.GetComponent<AudioManager>();
        manager.mMixer = new UnityEngine.Audio.AudioMixer();
        Host.SetField(manager, "mSe2dPrefab", Bake(se2d));
        Host.SetField(manager, "mSe3dPrefab", Bake(se3d));
        Host.RegisterAsset("Prefab/Audio/AudioManager", Bake(prefab));
    }

    /// <summary>
    /// The message window: a KuiComponent with the TMP view, its label at Fill/Label (fontSize 20 in a 400 wide rect:
    /// 40 letters a line), a page indicator and the game's wave tag. Inactive: the presenter's Init activates it.
    /// </summary>
    public static SoldanexTMPNovelMessageView BuildMessageWindow(Transform parent)
    {
        var go = Node("MessageWindow", parent, typeof(RectTransform));
        go.SetActive(false);
        var window = go.AddComponent<KuiComponent>();
        var view = go.AddComponent<SoldanexTMPNovelMessageView>();
        var fill = Node("Fill", go.transform, typeof(RectTransform));
        var label = Node("Label", fill.transform, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        label.fontSize = 20f;
        label.rectTransform.sizeDelta = new Vector2(400f, 100f);
        var indicator = Node("PageIndicator", go.transform);
        Host.SetField(view, "<Window>k__BackingField", window);
        Host.SetField(view, "<PageIndicator>k__BackingField", indicator.transform);
        window.InitCache();
        view.InitCache();
        return view;
    }

    /// <summary>"Prefab/Ui/Canvas/CanvasGlobal": the novel panel with its message window, the fading transition and the UI camera.</summary>
    public static void RegisterCanvasGlobal()
    {
        var canvas = Host.NewPrefab("CanvasGlobal");
        BuildMessageWindow(Node("NovelPanel", canvas.transform).transform);
        var transition = Node("TransitionPanel", canvas.transform, typeof(CanvasGroup), typeof(FadeTransitionPanel));
        Node("Back", transition.transform, typeof(Image)).GetComponent<Image>().color = new Color(0, 0, 0, 0);
        Node("2dCamera", canvas.transform, typeof(Camera));
        Host.RegisterAsset("Prefab/Ui/Canvas/CanvasGlobal", Bake(canvas));
    }

    /// <summary>The first scene: the game's global object with TimeManager and GlobalUi, kept across scenes, and input.</summary>
    public static void BuildFirstScene()
    {
        var go = new GameObject("Global");
        go.AddComponent<TimeManager>();
        go.AddComponent<ExampleGlobal>();
        go.AddComponent<GlobalUi>();
        go.AddComponent<ExampleNovelEventer>();
        UnityEngine.Object.DontDestroyOnLoad(go);
        MyInput.gi().InitInputSystemControls<ExampleInputActions>(ExampleInputActions.cMap);
        MyLocalize.InitAndLoadAll();
    }
}
