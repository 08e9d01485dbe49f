using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syranex.Core.Entities.Questions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds a question's visual hint under QuestionPanel/QuestionVisualPanel/VisualHintTarget/VisualHintPanel
/// from a visual-hint template: {"elements":[...]}, each element a child of the panel in list order.
/// Sizes and positions are numbers or SyranexParser formulas of the question's variables.
/// </summary>
public class SyranexVisualHintCreator : MonoBehaviour
{
    // The colour grid's plain and coloured fields, the two colours the maths panel toggles between.
    static readonly Color ColorgridStandard = new Color(0.53f, 0.79f, 0.97f);
    static readonly Color ColorgridColoured = new Color(0.22f, 0.50f, 0.90f);
    static readonly Color LineColor = new Color(0.2f, 0.2f, 0.2f);

    GameObject _visualHintPanel;
    Question _question;
    readonly Dictionary<string, SyranexVisualHintGrid> _grids = new Dictionary<string, SyranexVisualHintGrid>();

    public GameObject GetVisualHintPanel()
    {
        if (_visualHintPanel == null)
        {
            _visualHintPanel = transform.Find("QuestionPanel").Find("QuestionVisualPanel").Find("VisualHintTarget").Find("VisualHintPanel").gameObject;
        }
        return _visualHintPanel;
    }

    /// <summary>
    /// Replaces the panel's hint by the one the template describes for this question. The entity
    /// lists, which the caller has cleared, are filled from the template's "entities" (state, substate, name, image).
    /// </summary>
    public void SetupQuestionVisual(Hashtable template, Question question, SyranexSettings settings,
        List<SyranexSettings.QuestionEntity> characters, List<SyranexSettings.QuestionEntity> charactersHeight,
        List<SyranexSettings.QuestionEntity> powerUps,
        List<SyranexSettings.QuestionEntity> obstacles, List<SyranexSettings.QuestionEntity> obstaclesHeight,
        List<SyranexSettings.QuestionEntity> pathways, List<SyranexSettings.QuestionEntity> locations)
    {
        ResetPanel();
        _question = question;

        if (template.Contains("entities"))
        {
            foreach (Hashtable entity in (ArrayList)template["entities"])
            {
                var state = (SyranexSettings.QuestionEntityState)Enum.Parse(typeof(SyranexSettings.QuestionEntityState), (string)entity["state"]);
                bool height = entity.Contains("substate") && (string)entity["substate"] == SyranexSettings.SubQuestionEntityState.Height.ToString();
                List<SyranexSettings.QuestionEntity> list = null;
                switch (state)
                {
                    case SyranexSettings.QuestionEntityState.Character: list = height ? charactersHeight : characters; break;
                    case SyranexSettings.QuestionEntityState.Powerup: list = powerUps; break;
                    case SyranexSettings.QuestionEntityState.Obstacle: list = height ? obstaclesHeight : obstacles; break;
                    case SyranexSettings.QuestionEntityState.Pathway: list = pathways; break;
                    case SyranexSettings.QuestionEntityState.Location: list = locations; break;
                }
                if (list != null)
                {
                    var questionEntity = new SyranexSettings.QuestionEntity((string)entity["name"], (string)entity["image"]);
                    questionEntity.Image = Resources.Load<Sprite>(questionEntity.ImagePath);
                    list.Add(questionEntity);
                }
            }
        }

        Transform panel = GetVisualHintPanel().transform;
        foreach (Hashtable element in (ArrayList)template["elements"])
        {
            string name = (string)element["name"];
            switch ((string)element["type"])
            {
                case "grid":
                    BuildGrid(element, name, panel);
                    break;
                case "image":
                    if (element.Contains("count"))
                    {
                        // Repeated images share one holder; each gets its index for the formulas.
                        RectTransform holder = SyranexVisualHintManager.CreateRect(name, panel, new Rect(0, 0, 0, 0), 0);
                        int count = (int)Value(element, "count", 0, 0);
                        for (int i = 0; i < count; i++)
                        {
                            BuildImage(element, name + i, holder, i);
                        }
                    }
                    else
                    {
                        BuildImage(element, name, panel, 0);
                    }
                    break;
                case "line":
                    var line = SyranexVisualHintManager.CreateRect(name, panel, ElementRect(element, 0), 0).gameObject.AddComponent<Image>();
                    line.color = LineColor;
                    break;
                case "text":
                    var label = SyranexVisualHintManager.CreateRect(name, panel, ElementRect(element, 0), 0).gameObject.AddComponent<TextMeshProUGUI>();
                    label.text = element["text"] is Hashtable
                        ? SyranexParser.GetStringFromHashtable((Hashtable)element["text"], question, 0)
                        : SyranexParser.ParseQuestionText(this, (string)element["text"], question, settings, characters, charactersHeight, powerUps, obstacles, obstaclesHeight, locations);
                    break;
                default:
                    Debug.LogWarning("SyranexVisualHintCreator: unknown element type " + element["type"] + " of " + name);
                    break;
            }
        }
    }

    /// <summary>
    /// Removes the hint: everything built on the panel, and the objects placed on it since (arrows,
    /// markers, obstacles), including the character when it was moved away.
    /// </summary>
    public void ResetPanel()
    {
        Transform panel = GetVisualHintPanel().transform;
        SyranexVisualHintManager.Panel = panel.gameObject;
        SyranexVisualHintManager.DestroyCreated();
        for (int i = panel.childCount - 1; i >= 0; i--)
        {
            GameObject child = panel.GetChild(i).gameObject;
            child.transform.SetParent(null, false);
            Destroy(child);
        }
        _grids.Clear();
    }

    public void SetColorgridFieldColor(Image img, Color col)
    {
        img.color = col;
    }

    void BuildImage(Hashtable element, string name, Transform parent, int index)
    {
        Rect rect = ElementRect(element, index);
        if (element.Contains("start"))
        {
            // Stands on the first cell of the named grid's path, as the maze character does.
            SyranexVisualHintGrid grid = _grids[(string)element["start"]];
            Vector2 pos = grid.GetComponent<RectTransform>().anchoredPosition + grid.GetCellPosition((int)grid.path[0].x, (int)grid.path[0].y);
            rect.x = pos.x;
            rect.y = pos.y;
        }
        Sprite sprite = element.Contains("sprite") ? Resources.Load<Sprite>((string)element["sprite"]) : null;
        SyranexVisualHintManager.CreateImage(name, parent, sprite, rect, 0);
    }

    /// <summary>
    /// A grid of cells. The marked cells are the "path" (kept as the grid's path; it is the grid
    /// the commands walk), the "checkpoints", or the mirror of a colour grid's "solution"; cells of
    /// an image grid show "sprite" when marked and "empty" (or nothing) otherwise.
    /// </summary>
    void BuildGrid(Hashtable element, string name, Transform panel)
    {
        int columns = (int)Value(element, "columns", 1, 0);
        int rows = (int)Value(element, "rows", 1, 0);
        float cellSize = Value(element, "cellsize", 100, 0);
        float spacing = Value(element, "spacing", 0, 0);
        var rect = new Rect(Value(element, "x", 0, 0), Value(element, "y", 0, 0), columns * (cellSize + spacing) - spacing, rows * (cellSize + spacing) - spacing);
        RectTransform gridRect = SyranexVisualHintManager.CreateRect(name, panel, rect, 0);

        var layout = gridRect.gameObject.AddComponent<GridLayoutGroup>();
        layout.cellSize = new Vector2(cellSize, cellSize);
        layout.spacing = new Vector2(spacing, spacing);

        var grid = gridRect.gameObject.AddComponent<SyranexVisualHintGrid>();
        grid.columns = columns;
        grid.rows = rows;
        grid.cellSize = cellSize;
        grid.spacing = spacing;
        _grids[name] = grid;
        if (SyranexVisualHintManager.Grid == null || element.Contains("path"))
        {
            SyranexVisualHintManager.Grid = grid;
        }

        Vector2[] marked = null;
        bool colorgrid = element.Contains("solution");
        if (element.Contains("path"))
        {
            grid.path = Coords(element["path"]);
            marked = grid.path;
        }
        else if (element.Contains("checkpoints"))
        {
            marked = Coords(element["checkpoints"]);
        }
        else if (colorgrid)
        {
            // The given half mirrors the cells the player has to colour.
            bool vertical = Text(element["mirror"]) == "vertical";
            marked = Coords(element["solution"]).Select(c => vertical ? new Vector2(columns - 1 - c.x, c.y) : new Vector2(c.x, rows - 1 - c.y)).ToArray();
        }

        bool buttons = (string)element["cell"] == "button";
        Material material = element.Contains("material") ? Resources.Load<Material>((string)element["material"]) : null;
        Sprite sprite = element.Contains("sprite") ? Resources.Load<Sprite>((string)element["sprite"]) : null;
        Sprite empty = element.Contains("empty") ? Resources.Load<Sprite>((string)element["empty"]) : null;

        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                Vector2 pos = grid.GetCellPosition(column, row);
                RectTransform cell = SyranexVisualHintManager.CreateRect(name + "Cell" + (column + row * columns), gridRect, new Rect(pos.x, pos.y, cellSize, cellSize), 0);
                Image image = cell.gameObject.AddComponent<Image>();
                bool isMarked = marked == null || marked.Contains(new Vector2(column, row));

                if (colorgrid)
                {
                    SetColorgridFieldColor(image, isMarked ? ColorgridColoured : ColorgridStandard);
                }
                else if (isMarked)
                {
                    image.sprite = sprite;
                }
                else if (empty != null)
                {
                    image.sprite = empty;
                }
                else
                {
                    image.color = Color.clear;
                }

                if (buttons)
                {
                    cell.gameObject.AddComponent<Button>();
                    if (material != null)
                    {
                        image.material = material;
                    }
                }

                // Child 0 is the cell's label (the option of a button grid).
                var label = SyranexVisualHintManager.CreateRect("Text", cell, new Rect(0, 0, 0, 0), 0).gameObject.AddComponent<TextMeshProUGUI>();
                SyranexVisualHintManager.Stretch(label.rectTransform);

                if (material != null)
                {
                    // The frame shown round a right answer the player missed.
                    var blueLayout = SyranexVisualHintManager.CreateRect("BlueLayout", cell, new Rect(0, 0, cellSize, cellSize), 0).gameObject;
                    blueLayout.AddComponent<Image>();
                    blueLayout.SetActive(false);
                }
            }
        }
    }

    Rect ElementRect(Hashtable element, int index)
    {
        return new Rect(Value(element, "x", 0, index), Value(element, "y", 0, index), Value(element, "width", 100, index), Value(element, "height", 100, index));
    }

    /// <summary>
    /// A field's number: a literal, a question variable or keyword, or a formula.
    /// </summary>
    float Value(Hashtable element, string key, float fallback, int index)
    {
        return element.Contains(key) ? SyranexParser.GetFloatValue(element[key], _question, index) : fallback;
    }

    string Text(object value)
    {
        return value is Hashtable ? SyranexParser.GetStringFromHashtable((Hashtable)value, _question, 0) : (string)value;
    }

    /// <summary>
    /// "x,y;x,y" as cells (x the column, y the row).
    /// </summary>
    Vector2[] Coords(object value)
    {
        return Text(value).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split(','))
            .Select(xy => new Vector2(float.Parse(xy[0]), float.Parse(xy[1])))
            .ToArray();
    }
}
