/*
 * A panel opened as a coroutine that shows the panel manager and finishes once EndPanel clears
 * mIsYield. A press on a button named CloseButton calls EndPanel. The flag is checked at the end
 * of each frame.
 */
using System.Collections;
using UnityEngine;

public class YieldPanel : KuiPanelControl
{
	bool mIsYield = false;
	protected Coroutine StartPanel()
	{
		return StartCoroutine(StartPanel_Ie());
	}
	protected IEnumerator StartPanel_Ie()
	{
		mIsYield = true;
        kuiPanelManager.Show();

        //入力待ち
        while (mIsYield)
        {
            yield return new WaitForEndOfFrame();
        }
		mIsYield = false;
	}
	protected void EndPanel()
	{
		mIsYield = false;
	}
	public override void OnPress (GameObject button, bool isPress)
	{
		if(isPress && button.name == "CloseButton"){
			EndPanel();
		}
	}
}
