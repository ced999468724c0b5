/*
 * Field attributes that hold data for code that reads them elsewhere. EnumString and Restrict are
 * Unity PropertyAttributes that each carry a Type. The Child family stores a path string and a
 * Need flag, and Brother, Me and Parent differ only in how they build that path. IdxChilds stores
 * a path format, a count and a start index.
 */
using UnityEngine;


/// <summary>
/// Inspectorに表示されるStringを、あらかじめ用意されているEnumの文字列から選択するAttribute
/// ScriptでstringにアサインするだけでInspectorからは文字列が変更できるようになる
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class EnumStringAttribute : PropertyAttribute
{
    /// <summary>
    /// The enum type whose names the Inspector offers for the string field.
    /// </summary>
    System.Type _type;
    public System.Type type { get { return _type; } }

    public EnumStringAttribute(System.Type type)
    {
        _type = type;
    }
}

//宣言したフィールドで有効なRestrictAttribute拡張クラス定義
//Restrictは限定するという意味
[System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class RestrictAttribute : PropertyAttribute
{
    public System.Type type;

    public RestrictAttribute(System.Type type)
    {
        this.type = type;
    }
}


//子のTransform
[System.AttributeUsage(System.AttributeTargets.Field)]
public class ChildAttribute : System.Attribute
{
    public string Path { get; private set; }
    /// <summary>
    /// Need defaults to true in every constructor of the Child family.
    /// </summary>
    public bool Need { get; private set; }

    public ChildAttribute(string path, bool need = true)
    {
        Path = path;
        Need = need;
    }
}

//この自分の兄弟のTransform
[System.AttributeUsage(System.AttributeTargets.Field)]
public class BrotherAttribute : ChildAttribute
{
    /// <summary>
    /// Brother("Arm") stores the Path "../Arm".
    /// </summary>
    public BrotherAttribute(string path, bool need = true) : base($"../{path}", need)
    {

    }
}

//この自分のTransform
[System.AttributeUsage(System.AttributeTargets.Field)]
public class MeAttribute : ChildAttribute
{
    /// <summary>
    /// Stores an empty Path.
    /// </summary>
    public MeAttribute(bool need = true) : base("", need)
    {

    }
}


//この自分の一つ上の階層
[System.AttributeUsage(System.AttributeTargets.Field)]
public class ParentAttribute : ChildAttribute
{
    /// <summary>
    /// Stores "../" as the Path, with no name after it.
    /// </summary>
    public ParentAttribute(bool need = true) : base($"../", need)
    {

    }
}

//嘘番号から子供を探す



public class IdxChildsAttribute : System.Attribute
{
    /// <summary>
    /// PathFormat keeps the raw format string as given; Num defaults to -1 and StartIdx to 0.
    /// </summary>
    public string PathFormat { get; private set; }
    public bool Need { get; private set; }
    public int Num { get; private set; }
    public int StartIdx { get; private set; }

    /// <summary>
    /// 0埋めとかあるのでフォーマットは"0001"とか指定する
    /// (注意)""は指定できないので{0}とか入れて
    /// </summary>
    public IdxChildsAttribute(string path, int num = -1, bool need = true, int start_idx = 0)
    {
        PathFormat = path;
        Num = num;
        Need = need;
        StartIdx = start_idx;
    }
}
