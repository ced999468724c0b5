/*
 * Classifies and parses lines of a bracket-tag novel script. KscParser splits raw text on '\n' and
 * turns each line into commands. Lines starting with '@' are kept whole and ';' lines are dropped.
 * Each '[...]' tag is cut out in turn, and the text around the tags becomes raw message commands;
 * text on consecutive lines is merged with a newline. Ksc then sorts these command strings into
 * comment, delimiter, tag or '@' command, and message. It splits a command into a name and a
 * name=value attribute dictionary after stripping the symbols and the extra blanks.
 * ExpandCommmandInMacro fills %key placeholders from a macro's attributes and can re-emit a
 * command with those attributes merged in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class Ksc
{
    /// <summary>
    /// Root folder under Resources for novel scripts; NovelToResourcePath prepends it with a '/'
    /// separator and ResourceToNovelPath passes it with a trailing '/' to SoldanexStr.GetSuffix.
    /// </summary>
    public static string cNovelRootResourcePath = "NovelScript";

    public static bool IsCommandComment(string command) { return command[0] == ';'; }
    /// <summary>
    /// A lone carriage return counts as a delimiter; this is what a blank CRLF line becomes after
    /// KscParser splits on '\n'.
    /// </summary>
    public static bool IsCommandDelimeter(string command) { return command == "\r"; }
    /// <summary>
    /// Normal commands are '@' line commands, or tags that both start with '[' and end with ']'.
    /// </summary>
    public static bool IsCommandNormal(string command) { return IsCommandNormalLine(command) || IsCommandNormalTag(command); }
    /// <summary>
    /// Compares only the parsed name, so '[wait time=1]' matches 'wait' and its attributes are
    /// ignored.
    /// </summary>
    public static bool IsCommandNormalAndName(string command, string check_command_name) { if (!IsCommandNormal(command)) return false; CalcCommandName(out string name, command); return check_command_name == name; }
    static bool IsCommandNormalLine(string command) { return command[0] == '@'; }
    static bool IsCommandNormalTag(string command) { return command[0] == '[' && command[command.Length - 1] == ']'; }

    public static bool IsCommandMessage(string command) { return IsCommandMessageLabel(command) || IsCommandMessageRaw(command); } //バージョン73でlabel商法が追加されたため
    public static bool IsCommandMessageLabel(string command) { if (!IsCommandNormal(command)) return false; CalcCommandName(out string name, command); return name == "msg"; }
    /// <summary>
    /// Raw text is anything that is not a normal command, comment or delimiter; e.g. 'Hello' is raw
    /// while '[msg label=a]' is a label message.
    /// </summary>
    public static bool IsCommandMessageRaw(string command) { return !IsCommandNormal(command) && !IsCommandComment(command) && !IsCommandDelimeter(command); }

    public static string UnSymbolCommand(string command)
    {
        if (IsCommandNormalLine(command)) return command.Substring(1, command.Length - 1);
        if (IsCommandNormalTag(command)) return command.Substring(1, command.Length - 2);
        Debug.LogError("Unreachable Code.");
        return null;
    }
    /// <summary>
    /// Returns the label value with its quotes already removed, e.g. '[msg label="a1"]' gives 'a1';
    /// for a non-label command or a missing attribute it logs and returns an empty string.
    /// </summary>
    public static string CalcMessageLabel(string command)
    {
        if (!IsCommandMessageLabel(command)) { Debug.LogErrorFormat("command: [{0}] is not label message command.", command); return ""; }

        CalcCommandNameAndAttributes(out string name, out Dictionary<string, string> attributes, Ksc.UnSymbolCommand(command));
        if (!attributes.ContainsKey("label")) { Debug.LogErrorFormat("command: [{0}] has no label attribute.", command); return ""; }

        return attributes["label"];
    }

    /// <summary>
    /// Only the name is kept; the attribute dictionary is parsed and then discarded.
    /// </summary>
    public static void CalcCommandName(out string command_name, string command)
    {
        string command_no_sym = UnSymbolCommand(command);
        CalcCommandNameAndAttributes(out command_name, out Dictionary<string, string> attributes, command_no_sym);
    }

    /// <summary>
    /// Expects a command without its '@' or brackets. Blanks around '=' are removed first so that
    /// each attribute is one space-free token, then the text is split at spaces. E.g. 'bg file =
    /// "a"' becomes 'bg file="a"', which gives tokens 'bg' and 'file="a"', so the name is 'bg' and
    /// the attributes are {file: a}.
    /// </summary>
    public static void CalcCommandNameAndAttributes(out string command_name, out Dictionary<string, string> attributes, string command_no_sym)
    {
        command_no_sym = eraseNoMeanBlank(command_no_sym);
        if (command_no_sym.Length > 0 && command_no_sym[command_no_sym.Length - 1] == '\r') // ドラッグ・アンド・ドロップで発生する末尾改行コードを除去
        {
            command_no_sym = command_no_sym.Remove(command_no_sym.Length - 1, 1);
        }

        // index stays -1 when there is no space, so the whole string becomes the name; otherwise
        // the first token starts at 0.
        int index = -1;
        int next_index = command_no_sym.IndexOf(" ", 0); // アトリビュートの改行のために空白に限定
        if (next_index != -1)
        {
            index = 0;
        }

        ArrayList array_list = new ArrayList(0);

        string command;
        while (next_index != -1)
        {
            // Later tokens start on the preceding space itself, which eraseNoMeanBlank then trims
            // off.
            command = command_no_sym.Substring(index, next_index - index);
            command = eraseNoMeanBlank(command);
            array_list.Add(command);

            index = next_index;
            next_index = command_no_sym.IndexOf(" ", index + 1);
        }
        if (next_index == -1)  // 残りの部分
        {
            if (index == -1) //コマンドがタブすらない場合
            {
                command = command_no_sym;
            }
            else
            {
                command = command_no_sym.Substring(index + 1, command_no_sym.Length - index - 1); //次の名前はタブの先に始まるもの
                command = eraseNoMeanBlank(command);
            }
            array_list.Add(command);
        }

        string com_name = "";
        Dictionary<string, string> attr = new Dictionary<string, string>();
        if (array_list.Count != 0)
        {
            com_name = (string)array_list[0];
            array_list.RemoveAt(0);
            int eq_ind = 0;
            string attr_name;
            string attr_value;
            for (int i = 0; i < array_list.Count; ++i)
            {
                string cmnd = (string)array_list[i];
                eq_ind = cmnd.IndexOf('=', 0);
                // Tokens without '=' are skipped. The split is at the first '=', so 'a=b=c' gives
                // name 'a' and value 'b=c'. A duplicate attribute name makes Dictionary.Add throw.
                if (eq_ind != -1)
                {
                    attr_name = cmnd.Substring(0, eq_ind);
                    attr_value = cmnd.Substring(eq_ind + 1, cmnd.Length - (eq_ind + 1));
                    attr_value = eraseValueQuatation(attr_value);
                    attr.Add(attr_name, attr_value);
                }
            }
            command_name = com_name;
            attributes = attr;
        }
        else
        {
            SoldanexNovel.LogError("Cannot parse command:{0}", command_no_sym);
            command_name = null;
            attributes = null;
        }
    }

    /// <summary>
    /// Trims spaces (not tabs) from both ends and deletes every space directly before or after each
    /// '=', e.g. ' x = 1 ' becomes 'x=1'.
    /// </summary>
    static string eraseNoMeanBlank(string source)
    {
        string dest_str = source;
        while (dest_str.Length > 0 && dest_str[0] == ' ') // 最初の空白を排除
        {
            dest_str = dest_str.Remove(0, 1);
        }
        while (dest_str.Length > 0 && dest_str[dest_str.Length - 1] == ' ') // 文末の空白を削除
        {
            dest_str = dest_str.Remove(dest_str.Length - 1, 1);
        }

        int index = dest_str.IndexOf("=", 0);
        while (index != -1)
        {
            // Deleting a space before '=' shifts the '=' left, so index is decremented to keep
            // pointing at it.
            while (index != 0 && dest_str[index - 1] == ' ') { dest_str = dest_str.Remove(index - 1, 1); index--; }
            while (index != dest_str.Length - 1 && dest_str[index + 1] == ' ') { dest_str = dest_str.Remove(index + 1, 1); }
            index = dest_str.IndexOf("=", index + 1);
        }

        return dest_str;
    }

    /// <summary>
    /// Strips every leading and trailing single or double quote, in any mix, while inner quotes
    /// stay; e.g. "'a'" becomes a.
    /// </summary>
    static string eraseValueQuatation(string value_str) // Java互換実装
    {
        string result_str = (string)value_str.Clone();
        while (result_str.Length > 0 && isQuotation(result_str[0])) { result_str = result_str.Remove(0, 1); }
        while (result_str.Length > 0 && isQuotation(result_str[result_str.Length - 1])) { result_str = result_str.Remove(result_str.Length - 1, 1); }
        return result_str;
    }

    static bool isQuotation(char character) { return character == '\"' || character == '\''; }

    /// <summary>
    /// Copies the macro body character by character. At '%' the longest matching key wins, because
    /// candidate keys shrink from the end of the command: '%name]' tries 'name]' before 'name'. An
    /// unmatched '%' is dropped and the text after it is copied as is.
    /// </summary>
    public static string ExpandCommmandInMacro(string command, Dictionary<string, string> macro_attr) // macro_attrをcommandに置き換える。
    {
        string expanded = "";

        for (int i = 0; i < command.Length; i++)
        {
            if (command[i] == '%')
            {
                for (int j = command.Length - 1; j > i; j--)
                {
                    string key = command.Substring(i + 1, j - i);
                    if (macro_attr.ContainsKey(key))
                    {
                        expanded += macro_attr[key];
                        i = j;
                        break;
                    }
                }
            }
            else
            {
                // A standalone '*' triggers re-emitting the whole command with every macro
                // attribute added. It must be preceded by a space and followed by ']', a space, or
                // the end of the text.
                if (i > 0 && command[i - 1] == ' ' && command[i] == '*' && //空白で分離された[*]か@*自体であること
                    (i == command.Length - 1 || (i + 1 < command.Length && (command[i + 1] == ']' || command[i + 1] == ' ')))) // Unifyまでの末尾に付く*を別物と分別したいが、Unify前はこの制約を満たさないんだ。
                {
                    string work_command = command;
                    int b_ptr = i;
                    int f_ptr = i;
                    // b_ptr backs up over the spaces before '*', stopping at index 1; f_ptr skips
                    // the spaces after it.
                    while (b_ptr > 1 && command[b_ptr - 1] == ' ') { --b_ptr; }
                    ++f_ptr;
                    while (f_ptr < command.Length && command[f_ptr] == ' ') { ++f_ptr; }

                    // The '*' and the spaces around it are cut out, and the text expanded so far
                    // with the rest of the command is reparsed.
                    work_command = expanded.Substring(0, expanded.Length - (i - b_ptr));
                    if (f_ptr < command.Length)
                    {
                        // Cutting i - b_ptr characters from expanded drops the spaces copied just
                        // before '*'. A single space is re-inserted unless the rest starts with
                        // ']', so the tokens stay separated.
                        if (command[f_ptr] != ']') { work_command = work_command + " "; }
                        work_command = work_command + command.Substring(f_ptr, command.Length - f_ptr);
                    }

                    string prefix = "";
                    string suffix = "";
                    if (work_command.Length > 0 && work_command[0] == '[' && work_command[work_command.Length - 1] == ']') //[*]
                    {
                        work_command = work_command.Substring(1, work_command.Length - 2);
                        prefix = "[";
                        suffix = "]";
                    }
                    else if (work_command.Length > 0 && work_command[0] == '@') //@*
                    {
                        work_command = work_command.Substring(1);
                        prefix = "@";
                    }

                    // Example: '[show name=%n *]' with {n: A, pos: 1} reaches '*' having built
                    // '[show name=A ', and is rebuilt as '[show name=A]'. Parsing gives name
                    // 'show' with {name: A}, and merging the macro attributes yields '[show name =
                    // A n = A pos = 1]', in dictionary enumeration order.
                    CalcCommandNameAndAttributes(out string cmd_name, out Dictionary<string, string> attributes, work_command);
                    expanded = prefix + cmd_name;
                    // Macro attributes overwrite same-named attributes in the command; values are
                    // written back without quotes.
                    foreach (var pair in macro_attr) { attributes[pair.Key] = macro_attr[pair.Key]; }
                    foreach (var key in attributes.Keys) { expanded = expanded + " " + key + " = " + attributes[key]; }
                    expanded += suffix;
                    // The remainder of the command is already folded into work_command, so the
                    // scan stops here.
                    break;
                }
                else
                {
                    expanded += command[i];
                }
            }
        }
        return expanded;
    }

    // Path Convert
    public static string NovelToResourcePath(string novel_path)
    {
        // E.g. 'ch1/start' becomes 'NovelScript/ch1/start'.
        return cNovelRootResourcePath + "/" + novel_path;
    }
    public static string ResourceToNovelPath(string resource_path)
    {
        return SoldanexStr.GetSuffix(resource_path, cNovelRootResourcePath + "/");
    }
}

// Ksc Parser //
public class KscParser
{
    /// <summary>
    /// A null asset from SoldanexNovel.LoadScript gives a parser whose IsValid is false.
    /// </summary>
    public static KscParser Load(string novel_path)
    {
        return new KscParser(SoldanexNovel.LoadScript(novel_path));
    }

    public KscParser(TextAsset novel_script) : this(novel_script ? novel_script.text : null, null)
    {
    }

    /// <summary>
    /// Splitting on '\n' alone leaves a trailing '\r' on each line of CRLF text, and a blank CRLF
    /// line becomes the lone '\r' that Ksc treats as a delimiter.
    /// </summary>
    public KscParser(string text, string scriptName)
    {
        mLineIdx = 0;
        mText = text;

        // A null text leaves mLines null, so GetNextLine returns null at once and every command
        // list comes out empty.
        SoldanexNovel.Assert(mText != null, $"NovelScript was null");
        if (mText != null)
        {
            string[] wLines = mText.Split('\n');
            mLines = new List<string>(wLines);
        }
    }

    public bool IsValid()
    {
        return mText != null;
    }

    /// <summary>
    /// The cursor is shared and never rewound, so a second Make* call on the same parser sees only
    /// the lines not yet read.
    /// </summary>
    public string GetNextLine()
    {
        if (mLines == null || mLineIdx >= mLines.Count) return null;
        return mLines[mLineIdx++];
    }
    public string GetNovelScrName()
    {
        return "INVALID_AT_RELEASE";
    }

    string mText;
    int mLineIdx;
    List<string> mLines;

    /// <summary>
    /// Builds one flat list for all lines. Lone '\r' delimiters are skipped, so raw text on
    /// consecutive lines merges: lines 'Hello' and 'World' give the single command 'Hello\nWorld',
    /// while a tag between them keeps them apart.
    /// </summary>
    public List<string> MakeCommandList()
    {
        List<string> commands = new List<string>();

        string line = GetNextLine();
        while (line != null)
        {
            checkPushCommand(commands, line, true);
            line = GetNextLine();
        }
        return commands;
    }

    /// <summary>
    /// Builds one inner list per line, with text merged only within that line. An empty line gives
    /// an empty list, and delimiters are kept, so a blank CRLF line yields ['\r'].
    /// </summary>
    public List<List<string>> MakeLineNestedCommandsList()
    {
        List<List<string>> nested_commands = new List<List<string>>();

        string line = GetNextLine();
        while (line != null)
        {
            List<string> commands = new List<string>();
            checkPushCommand(commands, line, false); //改行するため
            nested_commands.Add(commands);
            line = GetNextLine();
        }
        return nested_commands;
    }

    #region version173で追加したメッセージのみを読み込む機能
    // ラベル名抽出のためだけの使用で、メッセージ文字列を必要としない用途向け。
    public List<string> MakeCommandListOnlyMessage()
    {
        // Reads every remaining line, so the same parser cannot be reused afterwards.
        var commands = MakeCommandList();
        // Keeps raw text and label messages ([msg label=x]); every other tag is removed.
        commands.RemoveAll(x => !Ksc.IsCommandMessage(x));
        return commands;
    }
    #endregion

    /// <summary>
    /// Text before a tag and text left after the last tag both go through AddNonTagLine. E.g.
    /// 'Hi[l]there[r]' gives 'Hi', '[l]', 'there', '[r]', and the empty remainder adds nothing.
    /// </summary>
    static void checkPushCommand(List<string> commands, string line, bool skip_delimeter)
    {
        if (line.Length == 0)
        {
            return;
        }

        if (line[0] == '@') // 実験的なブロック構文。
        {
            commands.Add(line);
            return;
        }

        if (line[0] == ';')
        {
            return;
        }

        int index = 0;
        int tag_start = 0;
        int tag_end = 0;

        tag_start = line.IndexOf("[", index);
        while (tag_start != -1)
        {
            tag_end = line.IndexOf("]", tag_start + 1);
            if (tag_end != -1)
            {
                if (tag_start != 0)
                {
                    // 1回目の[の前に文字列がある場合その文字列を取り出して先に追加する。Unify前のKSCなどで出現する。
                    string not_tag_line = line.Substring(0, tag_start);
                    AddNonTagLine(commands, not_tag_line, skip_delimeter);
                }

                string tag_line = line.Substring(tag_start, tag_end - tag_start + 1);

                commands.Add(tag_line);
                // The consumed prefix is removed, so the search restarts at 0 on the shortened
                // line.
                line = line.Remove(0, tag_end + 1);

                index = 0;
            }
            else
            {
                // An unclosed '[' is stepped past one position at a time until the search moves
                // beyond it, so it stays in the trailing text.
                index++;
            }
            tag_start = line.IndexOf("[", index);
        }
        // 文字列が残った場合の処理
        AddNonTagLine(commands, line, skip_delimeter);
    }

    /// <summary>
    /// Returns true when text was added or merged, and false for an empty string or a skipped
    /// delimiter.
    /// </summary>
    static bool AddNonTagLine(List<string> commands, string line, bool skip_delimeter)
    {
        if (skip_delimeter && Ksc.IsCommandDelimeter(line)) return false; // delimeterを無視する指定をすることで、通常メッセージにおける改行を意図。

        if (line.Length != 0) // 改行によって別々のメッセージコマンドが常に誕生しないように工夫。
        {
            if (commands.Count > 0 && Ksc.IsCommandMessageRaw(commands[commands.Count - 1]))
            {
                commands[commands.Count - 1] += "\n"; // 直前の行の末尾に\nが入る。
                commands[commands.Count - 1] += line;
            }
            else
            {
                commands.Add(line);
            }
            return true;
        }
        return false;
    }
}
