/// <summary>
/// Languages, in the column order of the localization tables; the default (0) is the developer
/// language. Cons.cLangCode holds their codes in the same order.
/// </summary>
public enum eLanguage
{
    English = 0,
    Japanese = 1,
}
