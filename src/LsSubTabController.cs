/*
 * On start, calls LsLayoutButtonAction on the component of the object named LayoutSetManager, then
 * opens sub-tab 0.
 */
using UnityEngine;
using UnityEngine.UI;

/*
 * レイアウトセット下位タブ用のクラス
 */
public class LsSubTabController : TabController
{
    private void Start()
    {
        GameObject.Find("LayoutSetManager").GetComponent<LayoutSetManager>().LsLayoutButtonAction();
        if (tabs.Length > 0)
            ActivePage(0);
    }
}
