/*
 * Asset listing the message file paths that MyLocalize.InitAndLoadAll loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizeFileDb : ScriptableObject
{
    public List<string> mFilePathes = new List<string>();

    public List<string> GetPathes() { return mFilePathes; }
}
