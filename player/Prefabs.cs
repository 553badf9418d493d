using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The three prefabs that the scripts load with Resources.Load, each with the children its script
/// finds. Each root is built inactive, then registered (taken out of the scene).
/// </summary>
public static class Prefabs
{
    public static void Register()
    {
        Host.RegisterPrefab("Prefab/PatternTemplate", PatternTemplate());
        Host.RegisterPrefab("Prefab/SequenceColumnTemplate", SequenceColumnTemplate());
        Host.RegisterPrefab("Prefab/HevSequencer", SceneUtil.Root("HevSequencer").AddComponent<HevSequencer>().gameObject);
    }

    /// <summary>A row of the sequence popup's pattern list: SequenceSetManager fills the three texts.</summary>
    static GameObject PatternTemplate()
    {
        var root = SceneUtil.Root("PatternTemplate");
        root.AddComponent<Button>();
        root.AddComponent<PatternObjectScript>();
        SceneUtil.Child<Text>(root.transform, "IndexDiv");
        SceneUtil.Child<Text>(root.transform, "NumDiv");
        SceneUtil.Child<Text>(root.transform, "DurDiv");
        return root;
    }

    /// <summary>A row of the sequence list: SequenceObjectScript.Awake finds these children.</summary>
    static GameObject SequenceColumnTemplate()
    {
        var root = SceneUtil.Root("SequenceColumnTemplate");
        root.AddComponent<Button>();
        root.AddComponent<SequenceObjectScript>();
        SceneUtil.Child<Image>(root.transform, "CursorBg").gameObject.SetActive(false);
        var isActiveDiv = SceneUtil.Child(root.transform, "IsActiveDiv");
        SceneUtil.Child<Image>(isActiveDiv.transform, "IsActiveBg").gameObject.SetActive(false);
        SceneUtil.Child<Text>(isActiveDiv.transform, "Text").text = "無効";
        foreach (string div in new[] { "NumberDiv", "TitleDiv", "ScheduleDiv", "IsRepeatDiv", "DurationDiv" })
        {
            SceneUtil.Child<Text>(SceneUtil.Child(root.transform, div).transform, "Text");
        }
        return root;
    }
}
