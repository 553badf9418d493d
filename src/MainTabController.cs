/*
 * Drives the top-level tabs. A tab press goes through ActiveMainTab, which may first ask for
 * confirmation. MainTabChangeProcess then shows the page, lights its button background and, for
 * pages 1 and 3, asks HevConnect for the last input or pattern. targetIndex carries the requested
 * page to TabChangeConfirmResult while the panel is open. Start shows the main UI and two canvas
 * children, and the first Update opens tab 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainTabController : TabController
{

    // 最初のフレームかどうか
    private bool firstFlag = true;

    // メインの管理をしているメインマネージャ
    public MainManager mainManager;

    // トップのUI
    public GameObject mainUI;

    // タブ変更ボタンの背景(タブを一気に押された時に、前のタブボタンがオンの状態になってしまうのを防ぐ)
    public GameObject[] tabChangeButtonBGs;

    // 背景のイメージ
    private GameObject bgObject;

    // 移動先のタブ
    private int targetIndex;

    // タブの移動確認を促すパネル
    public GameObject tabChangeConfirmPanel;

    // 確認したかどうかのフラグ
    private bool tabChangeConfirmOnceFlag;

    public LayoutSetManager layoutSetManager;

    public LiveOperationManager liveOperationManager;

    public Button[] tabButtons;
    public bool tabButtonsActive = true;

    private void Start()
    {
        bgObject = GameObject.Find("BackGround");

        mainUI.SetActive(true);

        // 表示レイアウトの設定
        GameObject.Find("Canvas").transform.Find("LayoutUIControl").gameObject.SetActive(true);

        // プログレスバーを表示する
        GameObject.Find("Canvas").transform.Find("ProgressFrame").gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        // Runs once, on the first frame, after the Start methods of the objects active at load
        // have run; firstFlag keeps it from repeating.
        if (firstFlag)
        {
            // テストパターンコントローラ初期化
            GameObject.Find("TestUIControl").gameObject.GetComponent<TestUIControl>().ResetPattern(1);

            // 最初はレイアウトタブ
            if (tabs.Length >= 1)
                MainTabChangeProcess(0);

            firstFlag = false;
        }
    }

    /*
     * 　メインのタブを切り替える
     * 　前処理
     */
    public void ActiveMainTab(int pageNumber)
    {
        // 移動先のタブ番号を控えておく
        targetIndex = pageNumber;

        // レイアウトが組まれていない状態で移動しようとしたら
        if (!mainManager.isPatternLoaded && !tabChangeConfirmOnceFlag && pageNumber > 0
            && pageNumber != 5 && pageNumber != 4)
        {
            // Shown only when no pattern is loaded, no change has been confirmed yet, and the
            // target is not 0, 4 or 5. For example, pressing tab 2 before loading stores 2 and
            // waits for TabChangeConfirmResult.
            tabChangeConfirmPanel.SetActive(true);
        }
        else
        {
            MainTabChangeProcess(pageNumber);
        }
    }

    /*
     * 　メインのタブを切り替える
     * 　本処理
     */
    public void MainTabChangeProcess(int pageNumber)
    {
        tabChangeConfirmPanel.SetActive(false);

        ActivePage(pageNumber);

        // DODのときだけ、メインUIを非アクティブにしておく
        if (pageNumber == 5)
        {
            mainUI.SetActive(false);
            // The early return skips the main UI reactivation and the button background loop, so
            // the previous tab's background stays lit.
            return;
        }
        // レイアウトセットタブ(RP)なら、今選択されているレイアウトをアクティブにする
        else if (pageNumber == 1)
        {
            // Pages 1 and 3 query HevConnect only while connected, and their highlights come from
            // the IDs passed to the callbacks. When there is no connection, the previous
            // highlights stay.
            if (HevConnect.GetInstance().IsConnect)
            {
                HevConnect.GetInstance().RequestLastPattern((int patternID) => {
                    layoutSetManager.ChangePatternButtonBg(patternID);
                });
            }
        }
        // ライブオペレーションタブ(LO)なら、今選択されている入力・パターンをアクティブにする
        else if(pageNumber == 3)
        {
            if (HevConnect.GetInstance().IsConnect)
            {
                HevConnect.GetInstance().RequestLastInput((int inputID) => {
                    liveOperationManager.ChangeInputButtonBg(inputID);
                });

                HevConnect.GetInstance().RequestLastPattern((int patternID) => {
                    liveOperationManager.ChangePatternButtonBg(patternID);
                });
            }
        }
        // SW情報タブならスタビライザーを離す
        else if(pageNumber == 4)
        {
            // Resets the scale of page 4 to one each time it is opened.
            tabs[4].transform.localScale = Vector3.one;
        }

        // DOD以外の場合はメインUIをアクティブにしておく
        // SW情報(SI)からの切り替え時も呼ばれる
        mainUI.SetActive(true);

        for (int i = 0; i < tabChangeButtonBGs.Length; ++i)
        {
            if (i == pageNumber)
            {
                tabChangeButtonBGs[i].SetActive(true);
            }
            else
            {
                tabChangeButtonBGs[i].SetActive(false);
            }
        }
    }

    public void BackToLayoutSetTab()
    {
        // Goes straight to page 1. It skips both the confirmation check and the pattern request
        // that MainTabChangeProcess makes for that page.
        ActivePage(1);
        mainUI.SetActive(true);
        for (int i = 0; i < tabChangeButtonBGs.Length; ++i)
        {
            if (i == 1)
            {
                tabChangeButtonBGs[i].SetActive(true);
            }
            else
            {
                tabChangeButtonBGs[i].SetActive(false);
            }
        }
    }

    public void TabChangeConfirmResult(bool result)
    {
        // 移動してよい場合
        if(result)
        {
            // Once confirmed, later tab changes skip the panel; nothing here clears the flag
            // again.
            tabChangeConfirmOnceFlag = true;
            MainTabChangeProcess(targetIndex);
        }
        // 中止する場合
        else
        {
            tabChangeConfirmPanel.SetActive(false);
        }
    }

    /*
     * タブを操作不能状態にする。
     */
    public void TabButtonsActivate(bool isActive)
    {
        tabButtonsActive = isActive;

        for (int i = 0; i < tabButtons.Length; ++i)
        {
            // Only interactable changes; the buttons stay visible, and tabButtonsActive records
            // the last value set.
            tabButtons[i].interactable = tabButtonsActive;
        }
    }
}
