/*
 * Node of the settings tree: an ID, title and type with child nodes, where Add links a child and
 * sets its depth one below the parent's, with the root at 0.
 */
using UnityEngine;
using System;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Collections.Generic;
using Ookii.Dialogs;

public class TreeItem
{
    public int depth;
    public string ID;
    public string Title;
    public string Type;
    public List<TreeItem> childs = new List<TreeItem>();

    public TreeItem(string ID, string Title, string Type)
    {
        this.ID = ID;
        this.Title = Title;
        this.Type = Type;
        depth = 0;
    }

    public void Add(TreeItem child)
    {
        childs.Add(child);
        // Depth is set only here, so children added to a node before that node was attached keep
        // their old depth.
        child.depth = depth + 1;
    }
}
