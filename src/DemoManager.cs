/*
 * Tracks nested demo requests as a stack of hosts and fires listener callbacks when the first
 * request arrives and when the last one ends. Init must run before any other call, because it
 * creates the lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class DemoManager : CacheBehaviour {
    List<IUseStartDemo> mDemoHostStack = null;

    List<DemoCallback> mOnDemoStart = null;
    List<DemoCallback> mOnDemoEnd = null;

	public bool mIsPrintStackDetail = false;//他スクリプトから変更を加えないこと.中身を全部見るのはデバッグ時に面倒なのでオブジェクトを1つ減らす

    public void Init() {
        mDemoHostStack = new List<IUseStartDemo>();

        mOnDemoStart = new List<DemoCallback>();
        mOnDemoEnd = new List<DemoCallback>();
    }

    /// <summary>
    /// デモ開始スタックに命令を積む.チュートリアル制御などに使う.同じものが複数いてもよい.
    /// </summary>
    public bool StartDemo(IUseStartDemo host) {
        bool result = false;

        // Start callbacks run only when the stack goes from empty to non-empty, and they run
        // before the host is pushed; true tells the caller that its call began the demo.
        if (mDemoHostStack.Count == 0) {
            foreach(var callback in mOnDemoStart) {
                callback();
            }
            result = true;
        }

        mDemoHostStack.Add(host);

        return result;
    }
    /// <summary>
    /// デモ開始スタックから命令を取り除く.チュートリアル制御などに使う.
    /// </summary>
    public bool EndDemo(IUseStartDemo host) {
        // An empty stack returns true without firing end callbacks.
        if (mDemoHostStack.Count <= 0) {
            return true;
        }

        // Only the top host can pop: with A then B pushed, EndDemo(A) returns false and changes
        // nothing. A host pushed twice must end twice.
        if (mDemoHostStack[mDemoHostStack.Count - 1] != host) {
            return false;
        }

        mDemoHostStack.RemoveAt(mDemoHostStack.Count - 1);

        if (mDemoHostStack.Count == 0) {
            foreach (var callback in mOnDemoEnd) {
                callback();
            }
            return true;
        }

        return false;
    }

    public void ListenDemoStart(DemoCallback callback) {
        mOnDemoStart.Add(callback);
    }

    public void ListenDemoEnd(DemoCallback callback) {
        mOnDemoEnd.Add(callback);
    }
}
