/*
 * Deactivates its own object in Awake; while the object is active, each frame the debug U key
 * toggles the version label between active and inactive.
 */
using UnityEngine;
using UnityEngine.UI;
public class DevOverPanel : CacheBehaviour
{
  [SerializeField, Child("VersionLabel")]
  private Text mVersionLabel;
  public MetaInfoDev mApplicationInfoDev;

  void Awake()
  {
    gameObject.SetActive(false);
  }

  void Update()
  {
    if (MyInput.gi().GetDebugKeyDown(UnityEngine.InputSystem.Key.U))
    {
      if (mVersionLabel.gameObject.activeSelf)
      {
        SoldanexGo.Deactivate(mVersionLabel);
      }
      else
      {
        SoldanexGo.Activate(mVersionLabel);
      }
    }
  }
}
