namespace Constant
{
    /// <summary>Sound effects; SeTable's clip list is indexed by these values. 0 is the silent dummy (Non: no sound).</summary>
    public enum SeList
    {
        DUMMY_2D = 0,
        Non = DUMMY_2D,
        PLAYER_ATK1 = 1,
        SE_UI_SUBMIT = 2,
        SE_UI_CANCEL = 3,
        SE_UI_SELECT = 4,
        SE_DISABLE = 5,
    }

    /// <summary>Music; BgmTable's list is indexed by these values. NONE (0) means no music.</summary>
    public enum BgmList
    {
        NONE = 0,
    }

    /// <summary>Effects; EffectTable's list is indexed by these values.</summary>
    public enum EffectList
    {
        Generic = 0,
    }
}
