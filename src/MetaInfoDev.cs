/*
 * Asset holding an internal version string kept for development reference.
 */
using UnityEngine;

/// <summary>
/// ここでは開発のために見ておくべきデータを補助的に定義している。
/// </summary>
public class MetaInfoDev : ScriptableObject
{
    public string mInnerVersion; 
}
