/*
 * Exercises the novel engine from script text to screen. Ksc and KscParser turn script text into
 * command strings, names, attributes and macro expansions, and those are checked without any
 * scene. Playback tests build the message window with NovelTestScene, start a script through
 * ExampleNovelEventer.LoadNovel and drive frames and Z presses, reading the label text, the page
 * indicator and the eventer's recorded shows and end flag. Markup tests call the presenter
 * directly, running its show update before each frame, and check the stripped text and which
 * letters get a per-letter offset. Each test that plays a script calls MakeGlobal first.
 */
using System.Collections.Generic;
using System.Linq;
using CharTween;
using DG.Tweening;
using Soldanex.Core.NovelEngine;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>The message window as a game's scene holds it, built in code and baked as the editor does.</summary>
public static class NovelTestScene
{
    /// <summary>
    /// An inactive window object (the presenter's Init activates it) with a KuiComponent, the TMP view, its label at
    /// Fill/Label (fontSize 20 in a 400 wide rect: 40 letters a line) and a page indicator; the wave tag registered.
    /// </summary>
    public static SoldanexTMPNovelMessageView BuildView()
    {
        var view = ExampleScene.BuildMessageWindow(null);
        // The wave handler is registered on each built view, so <wave> markup in messages moves
        // its letters, which the tween tests read through per-letter offsets.
        view.RegisterCharTweenTagHandler(new WaveTagHandler());
        return view;
    }

    /// <summary>
    /// Finds the label by its path under the window root; the tests read its text to see how much
    /// has been revealed so far.
    /// </summary>
    public static TMP_Text Label(SoldanexTMPNovelMessageView view) => view.transform.Find("Fill/Label").GetComponent<TMP_Text>();

    public static ISoldanexNovelMessagePresenter NewPresenter(SoldanexTMPNovelMessageView view)
    {
        // Each call gives a fresh default presenter bound to one view; the fork test adds a second
        // view afterwards with SetViews.
        ISoldanexNovelMessagePresenter presenter = new SoldanexDefaultNovelMessagePresenter();
        presenter.SetView(view);
        return presenter;
    }
}

public class NovelTests : WorldTest
{
    /// <summary>
    /// Reads only the attributes of one command, passing it through UnSymbolCommand first as the
    /// parser test does before CalcCommandNameAndAttributes.
    /// </summary>
    static Dictionary<string, string> Attrs(string command)
    {
        Ksc.CalcCommandNameAndAttributes(out _, out var attr, Ksc.UnSymbolCommand(command));
        return attr;
    }

    // ---- script parsing ----

    [Fact]
    public void KscParser_SplitsScriptIntoMessagesAndCommandsWithNamesAttributesAndMacros()
    {
        // The leading ';' line is left out of the list, the consecutive text lines World and
        // second line join into one message with their newline, and the '@' line is one command up
        // to its line end. Blanks around '=' and the quotes around a.png are dropped from
        // attributes, and %name in a macro body takes the value of the name key.
        var commands = new KscParser("; title\n[bg file = \"a.png\" layer=1]\nHello[l]World\nsecond line\n@show name=Alice\n[msg label=intro]\n", "s").MakeCommandList();

        Assert.Equal(new[] { "[bg file = \"a.png\" layer=1]", "Hello", "[l]", "World\nsecond line", "@show name=Alice", "[msg label=intro]" }, commands);
        Ksc.CalcCommandNameAndAttributes(out var name, out var attr, Ksc.UnSymbolCommand(commands[0]));
        Assert.Equal("bg", name);
        Assert.Equal(new Dictionary<string, string> { { "file", "a.png" }, { "layer", "1" } }, attr);
        Ksc.CalcCommandName(out name, commands[4]);
        Assert.Equal("show", name);
        Assert.Equal("intro", Ksc.CalcMessageLabel(commands[5]));
        Assert.Equal("[chara text=Alice]", Ksc.ExpandCommmandInMacro("[chara text=%name]", new Dictionary<string, string> { { "name", "Alice" } }));
    }

    [Fact]
    public void KscParser_CrlfBlankLinesJoinMessagesButStayPerLineAndCursorIsShared()
    {
        // Traced: the blank CRLF line between A and B is dropped, so the message is A, CR, LF, B,
        // CR with each line's CR kept, then [l]. The per-line list instead keeps the blank line as
        // a lone CR, puts [l] and its CR on one line, and ends with an empty line for what follows
        // the last LF.
        const string text = "A\r\n\r\nB\r\n[l]\r\n";
        var parser = new KscParser(text, "s");
        Assert.Equal(new[] { "A\r\nB\r", "[l]" }, parser.MakeCommandList());
        // A second MakeCommandList on the same parser finds nothing, because the list methods
        // advance one shared read position; each further list needs a new parser.
        Assert.Empty(parser.MakeCommandList());

        var nested = new KscParser(text, "s").MakeLineNestedCommandsList();
        Assert.Equal(new[] { new[] { "A\r" }, new[] { "\r" }, new[] { "B\r" }, new[] { "[l]", "\r" }, new string[0] }, nested.Select(l => l.ToArray()));

        // MakeCommandListOnlyMessage keeps the msg label command and the text but drops other
        // commands such as [l].
        Assert.Equal(new[] { "[msg label=a]", "Hi" }, new KscParser("[msg label=a]\nHi\n[l]", "s").MakeCommandListOnlyMessage());
        // an unclosed '[' stays text; an '@' line is one command even with tags in it
        Assert.Equal(new[] { "a[b", "@x [y]" }, new KscParser("a[b\n@x [y]", "s").MakeCommandList());
        // A parser made from a null TextAsset reports itself invalid.
        Assert.False(new KscParser((TextAsset)null).IsValid());
    }

    [Fact]
    public void CalcCommandNameAndAttributes_TrimsBlanksQuotesAndCrAndSkipsBareTokens()
    {
        // Traced: the bare token flag gets no entry, the mixed quotes around x and the trailing CR
        // after 2 are trimmed, and blanks around '=' are ignored.
        Ksc.CalcCommandNameAndAttributes(out var name, out var attr, "bg file = 'x\" flag b=2\r");
        Assert.Equal("bg", name);
        Assert.Equal(new Dictionary<string, string> { { "file", "x" }, { "b", "2" } }, attr);

        // A label is only read from a msg command with a label attribute; plain text and a msg
        // with another attribute both give an empty string. Two errors are logged across this
        // test's calls.
        Assert.Equal("", Ksc.CalcMessageLabel("plain text"));
        Assert.Equal("", Ksc.CalcMessageLabel("[msg name=a]"));
        Assert.Equal(2, Host.logs.Count(l => l.type == LogType.Error));
    }

    [Fact]
    public void ExpandCommmandInMacro_TakesLongestKeyDropsUnknownPercentAndMergesStar()
    {
        var macro = new Dictionary<string, string> { { "na", "X" }, { "name", "Alice" }, { "file", "a" } };
        // With keys na and name, %name becomes Alice rather than X followed by me, so the longest
        // matching key wins; %zz matches no key and only its percent sign is removed. A '*' is
        // replaced by every macro attribute, written with blanks around '=', and the macro's
        // file=a replaces the call's own file=b.
        Assert.Equal("[t v=Alice w=zz]", Ksc.ExpandCommmandInMacro("[t v=%name w=%zz]", macro));
        Assert.Equal("[bg file = a layer = 1]", Ksc.ExpandCommmandInMacro("[bg file=b *]", new Dictionary<string, string> { { "file", "a" }, { "layer", "1" } }));
        Assert.Equal("@bg file = a", Ksc.ExpandCommmandInMacro("@bg *", new Dictionary<string, string> { { "file", "a" } }));
    }

    [Fact]
    public void CalcCommandNameAndAttributes_DoubleSpaceParsesAsOneAndEmptyTagDoesNotThrow()
    {
        // Two blanks after the command name still give one attribute, and an empty tag gives an
        // empty dictionary instead of throwing.
        Assert.Equal(new Dictionary<string, string> { { "file", "a" } }, Attrs("[bg  file=a]"));
        Assert.Empty(Attrs("[]"));
    }

    [Fact]
    public void ExpandCommmandInMacro_StarKeepsPercentExpansionBeforeIt()
    {
        // %name is expanded before '*' adds the macro's attributes, so both text and name end up
        // as Alice.
        Assert.Equal("[chara text = Alice name = Alice]", Ksc.ExpandCommmandInMacro("[chara text=%name *]", new Dictionary<string, string> { { "name", "Alice" } }));
    }

    [Fact]
    public void ExpandCommmandInMacro_ExpandsSingleLetterKey()
    {
        // A one-letter key such as a is matched like a longer one.
        Assert.Equal("[t v=X]", Ksc.ExpandCommmandInMacro("[t v=%a]", new Dictionary<string, string> { { "a", "X" } }));
    }

    // ---- playback ----

    [Fact]
    public void LoadNovel_RevealsPagesWaitsForSubmitRunsCallbackAndEnds()
    {
        // The script is registered under NovelScript/ and paced by [delay speed=60]. The first
        // page appears letter by letter and then waits on Z with the page indicator up; [show]
        // then calls the eventer before the next page starts. The final Z ends the script, which
        // clears the main engine instance and logs nothing above plain logs.
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var label = NovelTestScene.Label(view);
        var eventer = new GameObject("Eventer").AddComponent<ExampleNovelEventer>();
        var script = Host.RegisterText("NovelScript/j2", "[delay speed=60]\nHello there\n[show name=Alice]\nSecond page\n");

        var engine = eventer.LoadNovel(script, NovelTestScene.NewPresenter(view));
        Assert.Same(engine, NovelEngine.GetMainInstance());
        Frames(10);
        // After ten frames only a leading part of Hello there is shown, between one and ten
        // letters.
        Assert.StartsWith(label.text, "Hello there");
        Assert.InRange(label.text.Length, 1, 10);
        Frames(30);
        Assert.Equal("Hello there", label.text);
        Assert.True(view.PageIndicator.gameObject.activeSelf);
        Assert.Empty(eventer.mShown);

        // Right after the press the show callback has already run, but Second page has not yet
        // appeared.
        Press(Key.Z);
        Assert.Equal(new[] { "Alice" }, eventer.mShown);
        Assert.DoesNotContain("Second", label.text);
        Frames(40);
        Assert.Equal("Second page", label.text);
        Assert.False(eventer.mIsEnded);
        Press(Key.Z);
        Frames(2);
        Assert.True(eventer.mIsEnded);
        Assert.Null(NovelEngine.GetMainInstance());
        Assert.DoesNotContain(Host.logs, l => l.type != LogType.Log);
    }

    [Fact]
    public void Playback_SubmitMidPageShowsAllWithoutTurningAndNowaitShowsAtOnce()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var label = NovelTestScene.Label(view);
        var eventer = new GameObject("Eventer").AddComponent<ExampleNovelEventer>();
        // With no delay command the default reveal speed applies; after five frames the first page
        // is still partial and the indicator hidden.
        eventer.LoadNovel(new TextAsset("A long first page\n[nowait]\nSecond page\n"), NovelTestScene.NewPresenter(view));
        Frames(5);
        Assert.True(label.text.Length < "A long first page".Length);
        Assert.False(view.PageIndicator.gameObject.activeSelf);

        // A press during the reveal only completes the page, which stays up until a second press.
        Press(Key.Z);
        Assert.Equal("A long first page", label.text);
        Frames(5);
        Assert.Equal("A long first page", label.text);
        Assert.True(view.PageIndicator.gameObject.activeSelf);

        // [nowait] makes the next page appear whole within two frames, with no reveal.
        Press(Key.Z);
        Frames(2);
        Assert.Equal("Second page", label.text);
    }

    [Fact]
    public void Playback_SubmitDuringAnInMessageWaitLeavesNoWaitForTheNextPage()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var eventer = new GameObject("Eventer").AddComponent<ExampleNovelEventer>();
        // |w| pauses the reveal for the time set by [inmessagewait]. The first Z lands during that
        // pause and shows the page whole, and the second turns it. The next page must start within
        // ten frames, so the interrupted wait is not carried over to it.
        eventer.LoadNovel(new TextAsset("[delay speed=60]\n[inmessagewait tag=w time=3]\nAb|w|cd\n[show name=A]\nNext page\n"), NovelTestScene.NewPresenter(view));
        Frames(10);
        Press(Key.Z);
        Frames(5);
        Press(Key.Z);
        Frames(10);
        Assert.StartsWith("Next", NovelTestScene.Label(view).text);
    }

    [Fact]
    public void Playback_CallbackGetsMainProcessIdUnknownCommandLogsAndWindowCommandsApply()
    {
        // The script has no text page: [hide_window] hides the window, the unknown [nosuch] is
        // logged as an error and skipped, [show_window] brings the window back and [show] reaches
        // the eventer before the end. IsNovelPlaying is true while it runs and false after.
        var global = MakeGlobal();
        var view = NovelTestScene.BuildView();
        var eventer = new GameObject("Eventer").AddComponent<ExampleNovelEventer>();
        eventer.LoadNovel(new TextAsset("[hide_window]\n[nosuch a=1]\n[show_window]\n[show name=Bob]\n"), NovelTestScene.NewPresenter(view));
        Frames(2);
        Assert.True(global.IsNovelPlaying());
        Assert.False(view.Window.IsVisible());
        Frames(30);
        Assert.True(view.Window.IsVisible());
        Assert.Equal(new[] { "Bob" }, eventer.mShown);
        Assert.True(eventer.mIsEnded);
        Assert.False(global.IsNovelPlaying());
        Assert.Contains(Host.logs, l => l.type == LogType.Error && l.message.Contains("Unknown command [nosuch]"));
    }

    [Fact]
    public void Playback_UnknownReplaceTagLogsWithTheMessageAndGoesOn()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var eventer = new GameObject("Eventer").AddComponent<ExampleNovelEventer>();
        // {who} has no registered replacement; the error names the whole message in brackets, and
        // playback still reaches the following [show].
        eventer.LoadNovel(new TextAsset("Hi {who}\n[show name=Bob]\n"), NovelTestScene.NewPresenter(view));
        Frames(40);
        Press(Key.Z);
        Assert.Equal(new[] { "Bob" }, eventer.mShown);
        Assert.Contains(Host.logs, l => l.type == LogType.Error && l.message.Contains("[Hi {who}]"));
    }

    [Fact]
    public void Playback_MacroCallRunsItsBodyWithTheCallsAttributes()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var eventer = new GameObject("Eventer").AddComponent<ExampleNovelEventer>();
        // [macro] through [endmacro] only defines greet; the later [greet who=Leo] runs the body,
        // replacing %who in both the command and the text line.
        eventer.LoadNovel(new TextAsset("[macro name=greet]\n[show name=%who]\nHi %who\n[endmacro]\n[greet who=Leo]\n"), NovelTestScene.NewPresenter(view));
        Frames(40);
        Assert.Equal(new[] { "Leo" }, eventer.mShown);
        Assert.Equal("Hi Leo", NovelTestScene.Label(view).text);
        Assert.DoesNotContain(Host.logs, l => l.type != LogType.Log);
    }

    [Fact]
    public void Fork_ChildEndingInItsFirstFramePutsAwayOnlyItsWindow()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var side = NovelTestScene.BuildView();
        var presenter = NovelTestScene.NewPresenter(view);
        presenter.SetViews(new ISoldanexNovelMessageView[] { view, side });
        var eventer = new GameObject("Eventer").AddComponent<ExampleNovelEventer>();
        // The fork's storage is not registered, so the child process kid ends in its first frame.
        // Only its view 1, the side window, is deactivated, while the main window stays active and
        // shows Main page.
        eventer.LoadNovel(new TextAsset("[fork storage=nosuch processid=kid view=1]\nMain page\n"), presenter);
        Frames(40);
        Assert.True(view.gameObject.activeSelf);
        Assert.False(side.gameObject.activeSelf);
        Assert.Equal("Main page", NovelTestScene.Label(view).text);
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Exception);
    }

    [Fact]
    public void LoadNovel_NewScriptReplacesThePlayingOne()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var presenter = NovelTestScene.NewPresenter(view);
        var eventer = new GameObject("Eventer").AddComponent<ExampleNovelEventer>();
        // Loading a second script while the first waits on its page replaces it: only New is
        // recorded by show, and the first engine compares equal to null afterwards.
        var old = eventer.LoadNovel(new TextAsset("Old page\n[show name=Old]\nOld end\n"), presenter);
        Frames(20);
        eventer.LoadNovel(new TextAsset("New page\n[show name=New]\n"), presenter);
        Frames(20);
        Press(Key.Z);
        Frames(40);
        Assert.Equal(new[] { "New" }, eventer.mShown);
        Assert.Equal("New page", NovelTestScene.Label(view).text);
        Assert.True(eventer.mIsEnded && old == null);
    }

    // ---- markup and letter tweens ----

    /// <summary>What NovelMessage does each frame while shown: the presenter's show update, then the frame.</summary>
    static void ShowFrames(ISoldanexNovelMessagePresenter presenter, int count)
    {
        for (int i = 0; i < count; ++i) { presenter.OnShowUpdate(out _); Host.Step(); }
    }

    static ISoldanexNovelMessagePresenter ShownPresenter(SoldanexTMPNovelMessageView view)
    {
        var presenter = NovelTestScene.NewPresenter(view);
        // Init activates the window that BuildView left inactive; one frame passes before any
        // message is appended.
        presenter.Init();
        presenter.Reset();
        presenter.LogSpeed = 60f;
        Frames(1);
        return presenter;
    }

    [Fact]
    public void Presenter_StripsTagsAndTweensOnlyTaggedLetters()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var label = NovelTestScene.Label(view);
        var presenter = ShownPresenter(view);

        // Stripping the wave tag leaves abcdef with the tag on letters 2 and 3, c and d; only
        // those get an offset above 0.01 after twenty frames.
        presenter.AppendMessage("ab<wave r=2>cd</wave>ef");
        ShowFrames(presenter, 20);

        Assert.Equal("abcdef", label.text);
        Assert.True(presenter.IsLogFullShown);
        for (int i = 0; i < 6; ++i)
            Assert.Equal(i == 2 || i == 3, label.GetCharOffset(i).magnitude > 0.01f);
        Assert.DoesNotContain(Host.logs, l => l.type != LogType.Log);
    }

    [Fact]
    public void Presenter_InMessageWaitPausesRevealAndReplaceTagsApply()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var label = NovelTestScene.Label(view);
        var presenter = ShownPresenter(view);
        // Traced with a 0.5 s wait: twenty frames reveal Alice, from {who}, and stop at |w|. Forty
        // more frames pass the wait and show the rest, where the unregistered {none} stays literal
        // and logs an error naming it. ShowAll skips a pending wait, giving xy at once.
        presenter.RegisterInlineWaitCommand("w", 0.5f);
        presenter.RegisterReplaceTag("who", "Alice");

        presenter.AppendMessage("{who}|w|! {none}");
        ShowFrames(presenter, 20);
        Assert.Equal("Alice", label.text);
        ShowFrames(presenter, 40);
        Assert.Equal("Alice! {none}", label.text);
        Assert.Contains(Host.logs, l => l.type == LogType.Error && l.message.Contains("none"));

        presenter.ClearMessage();
        presenter.AppendMessage("x|w|y");
        presenter.ShowAll();
        Assert.Equal("xy", label.text);
        Assert.True(presenter.IsLogFullShown);
    }

    [Fact]
    public void Presenter_UnregisteredCommandAndKeyLogWhenNoneIsRegistered()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var presenter = ShownPresenter(view);
        // With nothing registered, the unknown key {x} stays in the text and the unknown command
        // |w| is removed; each logs one error.
        presenter.AppendMessage("{x}|w|y");
        ShowFrames(presenter, 20);
        Assert.Equal("{x}y", NovelTestScene.Label(view).text);
        Assert.Equal(2, Host.logs.Count(l => l.type == LogType.Error));
    }

    [Fact]
    public void Presenter_AutoLineBreakShiftsTagsToTheirLetters()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var label = NovelTestScene.Label(view);
        label.rectTransform.sizeDelta = new Vector2(100f, 100f); // 10 letters a line
        var presenter = ShownPresenter(view);

        // Traced: aaaa bbbb plus its space fills ten letters, so a break is inserted at index 10.
        // The wave tag, on stripped indices 10 and 11, moves one letter on to the c letters at 11
        // and 12, and d stays still.
        presenter.AppendMessage("aaaa bbbb <wave>cc</wave>d");
        ShowFrames(presenter, 30);

        Assert.Equal("aaaa bbbb \nccd", label.text);
        for (int i = 0; i < label.text.Length; ++i)
            Assert.Equal(label.text[i] == 'c', label.GetCharOffset(i).magnitude > 0.01f);
    }

    [Fact]
    public void Presenter_ShowAllOnWrappedTextShowsEveryLetter()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var label = NovelTestScene.Label(view);
        label.rectTransform.sizeDelta = new Vector2(100f, 100f);
        var presenter = ShownPresenter(view);
        presenter.AppendMessage("aaaa bbbb cc");
        // ShowAll applies the same wrap as the reveal, so the full text already holds the inserted
        // break and every letter counts as shown.
        presenter.ShowAll();
        Assert.Equal("aaaa bbbb \ncc", label.text);
        Assert.True(presenter.IsLogFullShown);
    }

    [Fact]
    public void InsertReturn_CountsAGivenLineBreakAndKeepsEmptyText()
    {
        // Traced with a width of 3: ab ends at its own break, which starts a new count; cde fills
        // a line and gets a break, and fgh does too, which leaves a trailing break. Empty input
        // stays empty.
        Assert.Equal("ab\ncde\nfgh\n", SoldanexNovelMessageHelper.InsertReturn("ab\ncdefgh", 3));
        Assert.Equal("", SoldanexNovelMessageHelper.InsertReturn("", 3));
    }

    [Fact]
    public void ParseText_NestsSelfClosesReadsQuotedAttrsAndRejectsUnmatchedTags()
    {
        // Traced: the plain text is adeg; b spans stripped index 1 up to 2, that is d; the
        // self-closing c and the never-closed f get EndIndex -1, and c has null Attrs. A quoted
        // value keeps its blank. A close with no open, an unfinished '<' and an attribute with no
        // value all throw ArgumentException.
        var (text, tags) = SoldanexNovelTextMarkUpTag.ParseText("a<b x=\"1 2\" y=3><c/>d</b>e<f>g");
        Assert.Equal("adeg", text);
        Assert.Equal(new[] { ("b", 1, 2), ("c", 1, -1), ("f", 3, -1) }, tags.Select(t => (t.Name, t.StartIndex, t.EndIndex)));
        Assert.Equal(new[] { new KeyValuePair<string, string>("x", "1 2"), new KeyValuePair<string, string>("y", "3") }, tags[0].Attrs);
        Assert.Null(tags[1].Attrs);

        Assert.Throws<System.ArgumentException>(() => SoldanexNovelTextMarkUpTag.ParseText("a</b>"));
        Assert.Throws<System.ArgumentException>(() => SoldanexNovelTextMarkUpTag.ParseText("a<b"));
        Assert.Throws<System.ArgumentException>(() => SoldanexNovelTextMarkUpTag.ParseText("<b x>c</b>"));
    }

    [Fact]
    public void CharTweenExampleSimple_AnimatesEveryLetterOfItsText()
    {
        // No MakeGlobal here: the example component works on a bare TextMeshProUGUI, setting its
        // text and moving and tinting every letter within ten frames.
        var text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        text.color = Color.white;
        text.gameObject.AddComponent<CharTween.Examples.CharTweenExampleSimple>();
        Frames(10);

        Assert.Equal("DETERMINATION", text.text);
        for (int i = 0; i < text.text.Length; ++i)
        {
            Assert.True(text.GetCharOffset(i).magnitude > 0f);
            Assert.True(text.GetCharColor(i).b < 1f);
        }
    }

    [Fact]
    public void Presenter_TagsAroundAnInMessageCommandTweenTheirOwnLetters()
    {
        MakeGlobal();
        var view = NovelTestScene.BuildView();
        var label = NovelTestScene.Label(view);
        var presenter = ShownPresenter(view);
        presenter.RegisterInlineWaitCommand("w", 0.1f);

        // a tag ending right at the command, and one after it
        presenter.AppendMessage("<wave>ab|w|</wave>cd <wave>ef</wave>!");
        // The first wave ends exactly at |w| and the second starts after it; each must still cover
        // its own letters, ab at 0 and 1 and ef at 5 and 6 of abcd ef!.
        ShowFrames(presenter, 40);

        Assert.Equal("abcd ef!", label.text);
        for (int i = 0; i < label.text.Length; ++i)
            Assert.Equal(i < 2 || i == 5 || i == 6, label.GetCharOffset(i).magnitude > 0.01f);
    }
}
