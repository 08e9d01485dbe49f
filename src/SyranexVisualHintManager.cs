using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Places objects on the live visual hint panel. Rects are in the panel's units: x and y are the
/// centre of the object, as the anchored positions of the panel's children (the moving character
/// among them), and y falls as the grid row grows.
/// </summary>
public static class SyranexVisualHintManager
{
    // Set by SyranexVisualHintCreator when it builds a hint: the panel and the grid whose cells the
    // commands walk (the one with a path, else the last grid built).
    public static GameObject Panel { get; set; }
    public static SyranexVisualHintGrid Grid { get; set; }

    // The objects placed straight on the panel, so that the creator's reset removes them even when
    // they were moved elsewhere (the character walks into a heart when a life is lost).
    static readonly List<GameObject> _created = new List<GameObject>();

    /// <summary>
    /// The rect of a grid cell: its centre in panel units and the cell size.
    /// </summary>
    public static Rect GetRectOfCurrentCommand(int column, int row)
    {
        Vector2 pos = Grid.GetComponent<RectTransform>().anchoredPosition + Grid.GetCellPosition(column, row);
        return new Rect(pos.x, pos.y, Grid.cellSize, Grid.cellSize);
    }

    /// <summary>
    /// An object on the panel at rect, turned by zRotation degrees, whose child 0 is an Image
    /// filling it. A missing sprite is taken from the question's obstacles, the only caller that
    /// passes none.
    /// </summary>
    public static GameObject CreateImageObject(string name, Sprite sprite, Rect rect, float zRotation)
    {
        if (sprite == null && SyranexQuestionsBase.Instance is SyranexQuestionsProg)
        {
            var obstacles = (SyranexQuestionsBase.Instance as SyranexQuestionsProg).GetObstacleEntities();
            if (obstacles.Count > 0)
            {
                sprite = obstacles[0].Image;
            }
        }

        return CreateImage(name, Panel.transform, sprite, rect, zRotation);
    }

    /// <summary>
    /// An object under parent at rect, turned by zRotation degrees, whose child 0 is an Image
    /// filling it.
    /// </summary>
    public static GameObject CreateImage(string name, Transform parent, Sprite sprite, Rect rect, float zRotation)
    {
        RectTransform root = CreateRect(name, parent, rect, zRotation);
        Image image = CreateRect("Image", root, new Rect(0, 0, 0, 0), 0).gameObject.AddComponent<Image>();
        Stretch(image.rectTransform);
        image.sprite = sprite;
        image.preserveAspect = true;
        return root.gameObject;
    }

    /// <summary>
    /// A new object under parent, centred at rect's x and y with rect's size.
    /// </summary>
    public static RectTransform CreateRect(string name, Transform parent, Rect rect, float zRotation)
    {
        var go = new GameObject(name);
        if (Panel != null && parent == Panel.transform)
        {
            _created.Add(go);
        }
        var rt = go.GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchoredPosition = new Vector2(rect.x, rect.y);
        rt.sizeDelta = new Vector2(rect.width, rect.height);
        rt.localScale = Vector3.one;
        rt.localEulerAngles = new Vector3(0, 0, zRotation);
        return rt;
    }

    /// <summary>
    /// Makes a child fill its parent.
    /// </summary>
    public static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Removes every object placed since the last reset. They leave their parents at once, so a hint
    /// built in the same frame finds only its own objects.
    /// </summary>
    public static void DestroyCreated()
    {
        foreach (var go in _created)
        {
            if (go != null)
            {
                go.transform.SetParent(null, false);
                Object.Destroy(go);
            }
        }
        _created.Clear();
        Grid = null;
    }
}
