/*
 * Array of BgmInfo loaded from Resources and looked up by BgmList value.
 */
using UnityEngine;

public class BgmTable : ScriptableObject
{
    const string cTablePath = "Table/BgmTable";

    [SerializeField]
    BgmInfo[] mBgmNameTable;

    public static BgmTable LoadInstance()
    {
        return SoldanexResource.LoadSafe<BgmTable>(cTablePath);
    }

    public BgmInfo GetBgmInfo(BgmList bgm)
    {
        // Indexes by the enum's integer value, so the array order must match BgmList.
        return mBgmNameTable[(int)bgm];
    }
}
