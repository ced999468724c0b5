// The example: plays Unity's part. It builds the first scene and its prefabs in code, registers the example's data
// files, plays a short novel script in the message window and presses Submit to turn each page, printing what the
// window shows until the script ends.
using System;
using System.IO;
using Soldanex.Core.NovelEngine;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

Host.logToConsole = false;
ExampleScene.RegisterData(Path.Combine(AppContext.BaseDirectory, "data"));
ExampleScene.RegisterAudioManager();
ExampleScene.RegisterCanvasGlobal();
Host.RegisterScene(ExampleScene.cFirstScene, ExampleScene.BuildFirstScene);
Host.LoadScene(ExampleScene.cFirstScene);
Host.Step();

Console.WriteLine($"[{UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}] {MyLocalize.Get("MainMessage", "Title/Start")}");
var view = GlobalUi.gi().GetNovelPanel().Find("MessageWindow").GetComponent<SoldanexTMPNovelMessageView>();
view.RegisterCharTweenTagHandler(new WaveTagHandler());
var label = view.transform.Find("Fill/Label").GetComponent<TMP_Text>();
var eventer = UnityEngine.Object.FindObjectOfType<ExampleNovelEventer>();
ISoldanexNovelMessagePresenter presenter = new SoldanexDefaultNovelMessagePresenter();
presenter.SetView(view);
eventer.LoadNovel(SoldanexNovel.LoadScript("intro"), presenter);

for (int frame = 0; frame < 2000 && !eventer.mIsEnded; ++frame)
{
    Host.Step();
    if (frame % 20 == 0 && label.text.Length > 0)
    {
        Console.WriteLine($"  window: {label.text.Replace("\n", " / ")}");
    }
    if (view.PageIndicator.gameObject.activeSelf)
    {
        Console.WriteLine($"  window: {label.text.Replace("\n", " / ")}  (page shown: Submit)");
        Host.PressKey(Key.Z);
        Host.Step();
        Host.ReleaseKey(Key.Z);
    }
}
foreach (var name in eventer.mShown) Console.WriteLine($"  the game showed: {name}");
var problems = Host.logs.FindAll(l => l.type != LogType.Log);
foreach (var (type, message) in problems) Console.WriteLine($"{type}: {message}");
Console.WriteLine(eventer.mIsEnded ? "The script has ended." : "The script did not end.");
return eventer.mIsEnded && problems.Count == 0 ? 0 : 1;
