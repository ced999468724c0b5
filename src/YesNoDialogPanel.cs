/*
 * A dialog that shows a message with yes and no labels and waits for an answer. The StartDialog
 * overloads set an optional context and labels, using localized defaults when none are given. The
 * wait places the cursor on Yes, shows the panel and waits until mIsYield is cleared. Yes or No
 * presses clear it, and so do the Cancel button or the context's cancel button, which count as No.
 * Callers read IsYes after the await.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

/// <summary>
/// Yesボタンか、Noボタンを押したら終了する
/// </summary>
public class YesNoDialogPanel : KuiPanelControl
{
	bool mIsYield;
	bool mIsAnswerYes;

	[SerializeField][Child("MessageLabel", true)] Text mLabelMessage;

	[SerializeField][Child("Yes/Label", true)] Text mLabelYes;
	[SerializeField][Child("No/Label", true)] Text mLabelNo;
	[SerializeField][Child("Yes", true)] OnPressCaller mYesButton;
	DialogContext mContext;

	public bool IsYes()
	{
		return mIsAnswerYes;
	}

	public virtual UniTask StartDialog(DialogContext context, string message)
	{
		mContext = context;
		return StartDialogImpl(message);
	}
	public virtual UniTask StartDialog(string message)
	{
		mContext = null;
		return StartDialogImpl(message);
	}
	public virtual UniTask StartDialog(string message, string labelYes, string labelNo)
	{
		mContext = null;
		return StartDialogImpl(message, labelYes, labelNo);
	}
	protected UniTask StartDialogImpl(string message)
	{
		return StartDialogImpl(message, MyLocalize.Get("MainMessage", "Common/Yes"), MyLocalize.Get("MainMessage", "Common/No"));
	}
	protected async UniTask StartDialogImpl(string message, string labelYes, string labelNo)
	{
		mLabelMessage.text = message;
		mLabelNo.text = labelNo;
		mLabelYes.text = labelYes;
		await StartDialogImpl();
	}
	protected async UniTask StartDialogImpl()
	{
		kuiPanelManager.SetCursorStartButton(mYesButton);
		Show();

		//入力待ち
		mIsYield = true;
		await UniTask.WaitWhile(()=>mIsYield);
	}

	public override void OnPress (GameObject button, bool isPress)
	{
		// Only presses, not releases, count, and only while the panel manager is visible; buttons
		// are told apart by GameObject name.
		if(isPress && kuiPanelManager.IsVisible()){
			if(button.name == "Yes"){
				mIsAnswerYes = true;
				mIsYield = false;
			}
			else if(button.name == "No"){
				mIsAnswerYes = false;
				mIsYield = false;
			}
		}
	}
	void Update()
	{
		// Cancel buttons are read only while the dialog is waiting and visible and stable.
		if(IsVisibleAndStable() && mIsYield){
			if(MyInput.gi().GetButtonDown("Cancel")){
				mIsAnswerYes = false;
				mIsYield = false;
			}
			else if(mContext!=null && MyInput.gi().GetButtonDown(mContext.mCancelButton)){
				mIsAnswerYes = false;
				mIsYield = false;
			}
		}
	}
}
