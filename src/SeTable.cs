/*
 * Table loaded from Resources that maps each SeList value, by its integer index, to a clip path
 * that is loaded on request.
 */
using UnityEngine;

public class SeTable : ScriptableObject
{
    const string cTablePath = "Table/SeTable";

    [SerializeField]
    string[] mSeTable;

    public static SeTable LoadInstance()
    {
        return SoldanexResource.LoadSafe<SeTable>(cTablePath);
    }

    public AudioClip GetClip(SeList se)
    {
        return SoldanexResource.TryLoad<AudioClip>(mSeTable[(int)se]);
    }

    public AudioClip FindClip( string se_name )
    {
        SeList se = SoldanexEnum.Parse<SeList>(se_name);
        // DUMMY_2D yields null instead of a clip.
        if( se == SeList.DUMMY_2D) {
            return null;
        }
        return GetClip(se);
    }
}
