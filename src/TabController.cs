/*
 * Base for the tab controllers: ActivePage shows only tabs[pageNumber] and hides every other page,
 * or all pages for an out-of-range number. It then calls MainManager.ChangeLabelColor.
 */
using UnityEngine;

public class TabController : MonoBehaviour
{
    public GameObject[] tabs;

    private void Start()
    {
    }

    public virtual void ActivePage(int pageNumber)
    {
        for (int i = 0; i < tabs.Length; ++i)
        {
            if (i == pageNumber)
            {
                tabs[i].SetActive(true);
            }
            else
            {
                tabs[i].SetActive(false);
            }
        }

        MainManager.ChangeLabelColor();
    }
}
