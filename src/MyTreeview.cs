/*
 * Lays out a TreeItem hierarchy as a scrollable list of rows cloned from a hidden template, keeps
 * the row components in one list that every row also holds, and can focus and scroll to a row by
 * ID. Apply must run before IsHaveID or SetFocus, which read that list.
 */
using UnityEngine;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Ookii.Dialogs;

public class MyTreeview : MonoBehaviour
{
    List<TreeContent> treeContents;

    public void Apply(TreeItem rootTreeItem)
    {
        // The rows of an earlier Apply are removed first.
        if (treeContents != null)
        {
            foreach (var treeContent in treeContents)
                Destroy(treeContent.gameObject);
        }
        treeContents = new List<TreeContent>();

        var parentGameObject = transform.Find("Scroll View/Viewport/Content").gameObject;
        var baseGameObject = transform.Find("BaseContent").gameObject;
        // The root itself gets no row, only its descendants.
        int rows = _Apply(parentGameObject, baseGameObject, rootTreeItem, 0);

        var rect = parentGameObject.GetComponent<RectTransform>();
        // Each row is 18 units tall, plus 14 units of margin, so 3 rows make the content 68 high.
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, rows * 18 + 14);

        GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Adds one row per child in depth-first order, each row followed directly by its own
    /// children's rows, and returns the running row count after the subtree.
    /// </summary>
    int _Apply(GameObject content, GameObject baseContent, TreeItem targetTreeItem, int rowCount)
    {
        foreach (var treeItem in targetTreeItem.childs)
        {
            GameObject g = Instantiate(baseContent, content.transform);
            g.SetActive(true);

            g.name = "Scroll content " + treeItem.ID;
            // A depth-1 item in the third row sits at x 105 and y -47, and each deeper level moves
            // 10 units to the right.
            g.transform.localPosition = new Vector3(5 + (treeItem.depth - 1) * 10 + 100, -rowCount * 18 - 11, 0);

            var treeContent = g.GetComponent<TreeContent>();
            treeContent.SetOption(treeItem, treeContents);
            treeContents.Add(treeContent);

            rowCount = _Apply(content, baseContent, treeItem, rowCount + 1);
        }

        return rowCount;
    }

    public bool IsHaveID(string id)
    {
        return treeContents.Where(treeContent => HevData.CompareSameID(treeContent.treeItem.ID, id)).ToArray().Length > 0;
    }

    public void SetFocus(string id)
    {
        var scroller = GetComponentInChildren<ScrollRect>();

        if (id == null)
        {
            foreach (var treeContent in treeContents)
                treeContent.FocusReset();
            scroller.verticalNormalizedPosition = 1;
            return;
        }

        var tcs = treeContents.Where(treeContent => HevData.CompareSameID(treeContent.treeItem.ID, id)).ToArray();
        if (tcs.Length > 0)
        {
            var treeContent = tcs[0];
            treeContent.Focus();

            var contentRect = transform.Find("Scroll View/Viewport/Content").GetComponent<RectTransform>();
            // Scrolls by how far down the row sits compared with the content height less 50: a row
            // at y -47 in content 500 high gives 1 - 47 / 450, about 0.90.
            scroller.verticalNormalizedPosition = 1 - -treeContent.transform.localPosition.y / (contentRect.sizeDelta.y - 50);
        }
    }
}
