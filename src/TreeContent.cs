/*
 * Handles one row of the tree list. It shows the item's title and marks the row selectable only
 * when its ID has at most four characters. On click it colours itself as selected, resets the
 * colour of every other row in the shared list, builds its OptionItem on first use and shows it in
 * the option popup. Drag and scroll events on the row's text are passed to the parent so the list
 * still scrolls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Collections.Generic;
using Ookii.Dialogs;

/// <summary>
/// TreeList 内の ScrollView Content 内の 1つの単位（行）
/// </summary>
public class TreeContent : MonoBehaviour
{
    public TreeItem treeItem;
    public OptionItem optionItem;
    readonly Color DEFAULT_COLOR = new Color(1, 1, 1, 0.5f);
    readonly Color NOT_SELECTABLE_COLOR = new Color(0.3f, 0.3f, 0.3f, 0.3f);

    /// <summary>
    /// The list MyTreeview fills with every row, this one included, and Focus recolours all of them
    /// through it.
    /// </summary>
    List<TreeContent> treeContentGroup;
    bool isSelectable;

    public void SetOption(
        TreeItem treeItem,
        List<TreeContent> treeContentGroup)
    {
        this.treeItem = treeItem;
        this.treeContentGroup = treeContentGroup;

        transform.Find("Text").GetComponent<Text>().text = treeItem.Title;

        isSelectable = treeItem.ID.Length <= 4;
        SetBackgroundColor(isSelectable ? DEFAULT_COLOR : NOT_SELECTABLE_COLOR);
    }

    public void OnTextClick(BaseEventData e)
    {
        Focus();
    }

    public void OnTextDrag(BaseEventData e)
    {
        // ExecuteHierarchy starts at the parent and calls the first object up the chain that has a
        // handler for the event.
        ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, e, ExecuteEvents.dragHandler);
    }

    public void OnTextScroll(BaseEventData e)
    {
        ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, e, ExecuteEvents.scrollHandler);
    }

    public void OnTextBeginDrag(BaseEventData e)
    {
        ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, e, ExecuteEvents.beginDragHandler);
    }

    public void OnTextEndDrag(BaseEventData e)
    {
        ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, e, ExecuteEvents.endDragHandler);
    }

    public void Focus()
    {
        // Rows with IDs longer than four characters ignore clicks entirely.
        if (!isSelectable)
            return;

        foreach (var treeContent in treeContentGroup)
        {
            Color color = treeContent.isSelectable ? DEFAULT_COLOR : NOT_SELECTABLE_COLOR;
            if (treeContent == this)
                color = new Color(0.3f, 0.7f, 1, 0.9f);
            treeContent.SetBackgroundColor(color);
        }

        // optionItem は初期化時ではない　必要になったときに作る
        if (optionItem == null)
            optionItem = MyDatabase.GetInstance().CreateOptionItem(treeItem.ID);

        HevOptionPopup.GetInstance().ShowTreeContent(this);
    }

    public void FocusReset()
    {
        var color = isSelectable ? DEFAULT_COLOR : NOT_SELECTABLE_COLOR;
        SetBackgroundColor(color);
    }

    void SetBackgroundColor(Color color)
    {
        transform.Find("Background").GetComponent<Image>().color = color;
    }
}
