/*
 * Shows one input/output sub-tab through the base ActivePage and lights only the matching button
 * background. Start opens sub-tab 0 when there are any tabs.
 */
using UnityEngine;
using UnityEngine.UI;

/*
 * 入出力設定下位タブ用のクラス
 */
public class InputOutputTabController : TabController
{
    // 下位タブ切り替えボタンの背景イメージ
    public GameObject[] tabChangeButtonBGs;

    private void Start()
    {
        if (tabs.Length > 0)
            ActiveIOSetSubTab(0);
    }

    /*
     * 下位タブ対応
     * index番目のタブをアクティブにし、ボタンの背景イメージを切り替える
     */
    public void ActiveIOSetSubTab(int index)
    {
        ActivePage(index);

        for (int i = 0; i < tabChangeButtonBGs.Length; ++i)
        {
            // Every background is switched off first, so only the one at index stays lit; an index
            // outside the array leaves them all off.
            tabChangeButtonBGs[i].SetActive(false);
            if (i == index)
                tabChangeButtonBGs[i].SetActive(true);
        }
    }
}
