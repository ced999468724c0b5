/// <summary>
/// Data handed to the next scene through GlobalBase.MyLoadLevel; the scene reads it back with
/// TryGetSceneInitInfo.
/// </summary>
public interface ISceneInitInfo
{
}
