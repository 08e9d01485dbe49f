/*
 * Runs a grid programming puzzle. Command buttons built by SetupCommandUI call AddCommand, which
 * stores the pressed button once per unit step in _consoleList, adds a numbered console line, and
 * has DrawArrowCommands replay the list from path[0], drawing arrows and recording in
 * _commandNumberHittingObs the first command that leaves the path. ExecuteButton counts an attempt
 * and starts MoveChar, which animates the character up to that command and calls CheckForWin. A
 * miss goes to ShowErrorPanel, which costs a life until the third attempt ends the question. While
 * _executing is set, edits are ignored, and in tutorial mode PlaceTutorialHandOnCommand guides one
 * allowed button per step.
 */
using Syranex.Core;
using Syranex.Core.TutorialIds;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Syranex.Sdk.Interface;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Needs a SyranexVisualHintCreator component on the same object and a child named QuestionPanel
/// with the sub-objects Start looks up by name; a renamed child makes Start throw on the missing
/// lookup.
/// </summary>
public class SyranexProgrammingCommandPanel : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later instances remove their own component, so other
    /// scripts reach the panel through this field.
    /// </summary>
    public static SyranexProgrammingCommandPanel INSTANCE;
    /// <summary>
    /// Holds the goal tile registered by GetCheckpointCoords; SetCheckpoints restores element 0
    /// after CheckpointReachedByChar has hidden it. ResetQuestionPanel replaces the list for each
    /// question.
    /// </summary>
    public List<GameObject> CheckpointChild { get; private set; }
    /// <summary>
    /// Supplies the panel that holds the pathgrid, cpgrid and movechar children every grid lookup
    /// in this class goes through.
    /// </summary>
    SyranexVisualHintCreator _visualHintCreator;

    public GameObject _progPanel { get; private set; }

    GameObject _errorPanel;
    GameObject _tutorialPanel;
    GameObject _commandPanel;
    GameObject _commandButtonsPanel;
    GameObject _console;
    GameObject _previousSelected;
    GameObject _hittingWall;
    GameObject _pathTile;
    GameObject _direction;
    GameObject _tutorialHand;
    GameObject _lastArrow;
    GameObject _coverUp;
    GameObject _deleteButton;

    Button _cancelButton;

    /// <summary>
    /// _consoleList holds the command button objects in program order, one entry per unit step, so
    /// a "right(3)" line in index mode contributes three references to the same button; their names
    /// drive every move. _gridArrowList holds the arrows DrawArrowCommands drew and is emptied at
    /// the start of each redraw.
    /// </summary>
    List<GameObject> _consoleList, _gridArrowList;

    /// <summary>
    /// Assigned in AddCommand; ExecuteButton only runs with a non-empty _consoleList, and entries
    /// are only added after this assignment, so a run always has the character set.
    /// </summary>
    RectTransform _movechar;

    Sprite _consoleSprite;
    Sprite _destinationSprite;
    
    Transform _liveHolder;

    /// <summary>
    /// Holds the x and y of the goal cell as strings, e.g. ["3","4"], filled by GetCheckpointCoords
    /// and compared as text in CheckForWin.
    /// </summary>
    string[] _lastCheckpointCoord;
    string _questionPopupImage, _questionPopupCommand;

    Vector3 _startScale;
    /// <summary>
    /// _startPos and _endPos are the anchored positions of the current step during a run;
    /// _posBuffer keeps the position before the run so a retry or refresh can put the character
    /// back.
    /// </summary>
    Vector2 _startPos, _posBuffer, _endPos;

    /// <summary>
    /// Increased by one in ExecuteButton before each run, so ShowErrorPanel and ShowLives see 1 on
    /// the first failure; reaching 3 ends the question.
    /// </summary>
    public int Attempts { get; private set; }
    /// <summary>
    /// Copies Attempts when the player leaves for a tutorial; ResetQuestionPanel restores it once
    /// for the next non-tutorial question, and ResetLives leaves that many hearts grey.
    /// </summary>
    public int BufferAttempts { get; set; }
    public int CheckpointsTaken { get; private set; }
    public bool CorrectAnswer { get; private set; }

    /// <summary>
    /// _commandNumberHittingObs is the _consoleList index of the first command whose cell is off
    /// the path, or the list length if none is. _selectedConLine is the sibling index of the
    /// highlighted console line. _countOfTurns counts turn commands in the last redraw and is
    /// subtracted from the limit check in AddCommand.
    /// </summary>
    int _currentRow, _currentColumn, _commandNumberHittingObs, _selectedConLine, _countOfTurns;
    /// <summary>
    /// _setMoveIndexValue is the count chosen in the index panel, with -1 meaning none; AddCommand
    /// reads it once and resets it. _tutorialStepCount is the step of the current tutorial script
    /// and grows by one on each PlaceTutorialHandOnCommand call. _childIndexOfCommands is the
    /// sibling index the command panel returns to when the error panel closes.
    /// </summary>
    int _setMoveIndexValue, _lastMoveIndexValue, _amountOfLives, _tutorialStepCount, _childIndexOfCommands;


    /// <summary>
    /// _executing blocks edits while a run is active. _startShrink keeps every MakeObjectBounce
    /// loop going. _blinkActive keeps the wall marker blinking. _blinkRed keeps BlinkRed going.
    /// _startLerping allows MoveChar to move. _selected marks a highlighted console line.
    /// _startAnimation is set during the win and life animations. _swapToHybrid and _swapToText
    /// make new console lines use the hybrid or text prefab in the swap tutorials.
    /// </summary>
    bool _executing, _startShrink, _blinkActive, _blinkRed, _startLerping, _selected, _startAnimation, _swapToHybrid, _swapToText;
    /// <summary>
    /// Static, so it is shared by every instance; DrawArrowCommands clears it before each replay
    /// and HittingAnObstacle sets it at the first off-path cell, and ShowErrorPanel reads it to
    /// choose between the wall marker and the bouncing path.
    /// </summary>
    static bool _hittingObstacle;

    /// <summary>
    /// _gridCellsizeAndSpacing is the distance between the centres of neighbouring cells, set in
    /// AddCommand from the path grid. _startZrot is the facing of the direction arrow at the start,
    /// set by Setup3forwardTurns, and is restored before each replay and run.
    /// </summary>
    float _gridCellsizeAndSpacing, _startZrot;
    public bool TutorialButtonPressed { get; set; }
    public bool EndingTutorial { get; set; }

    [Header("Console Lines")]
    public GameObject PictureConsoleLine;
    public GameObject PictureCom;
    public GameObject HybridConsoleLine;
    public GameObject HybridCom;
    public GameObject TextConsoleLine;
    public GameObject TextCom;
    public GameObject IndexCom;
    public GameObject IndexPanel;
    public GameObject TotuHandPrefab;

    [Header("Sprites")]
    public Sprite GridArrowSprite;
    public Sprite GridTurnArrowSprite;
    public Sprite HittingAWallSprite;
    public Sprite CloseDownToturial;
    public Sprite TooManyCommandsSPrite;

    /// <summary>
    /// Keeps a single instance in INSTANCE. Destroy(this) removes only this component, leaving its
    /// GameObject in place.
    /// </summary>
    void Awake()
    {
        if (INSTANCE == null)
            INSTANCE = this;
        else
        {
            Debug.LogWarning("Multiple instances of SyranexShop detected. Removing this one.");
            Destroy(this);
        }
    }

    /// <summary>
    /// Looks up the panel parts by name, so the prefab must keep these child names. LocalisePanel
    /// runs last because it reads the tutorial and error panels found here.
    /// </summary>
    void Start()
    {
        _progPanel = gameObject.transform.Find("QuestionPanel").gameObject;
        _liveHolder = _progPanel.transform.Find("LiveHolder").transform;
        _tutorialPanel = _progPanel.transform.Find("TutorialPanel").gameObject;
        _commandPanel = _progPanel.transform.Find("CommandPanel").gameObject;
        _deleteButton = _commandPanel.transform.Find("ProgDeleteButton").gameObject;
        _errorPanel = _progPanel.transform.Find("ErrorPanel").gameObject;
        _commandButtonsPanel = _commandPanel.transform.Find("CommandButtonsPanel").gameObject;
        _coverUp = _commandPanel.transform.Find("CoverUp").gameObject;
        // Three GetChild(0) steps down from ConsoleView reach the object whose children are the
        // console lines; every console index in this class refers to children of this object.
        _console = _commandPanel.transform.Find("ConsoleView").GetChild(0).
            GetChild(0).GetChild(0).gameObject;
        _cancelButton = _progPanel.transform.Find("InfoPanel").transform.Find("CancelButton").GetComponent<Button>();

        // CheckpointReachedByChar compares tile sprites with this one to tell the goal tile from
        // the other checkpoints, and SetCheckpoints puts it back on the goal.
        _destinationSprite = Resources.Load<Sprite>("Syranex/VisualHints/Images/CodingMarker");
        _gridArrowList = new List<GameObject>();
        _consoleList = new List<GameObject>();
        CheckpointChild = new List<GameObject>();

        _visualHintCreator = GetComponent<SyranexVisualHintCreator>();
        // The normal console background, kept so TooManyCommands(false) can restore it after
        // showing the over-limit sprite.
        _consoleSprite = _commandPanel.transform.Find("ConsoleView").transform.GetComponent<Image>().sprite;
        // Stored here and read again in ShowErrorPanel so CloseErrorPanel can put the command
        // panel back at the same place among its siblings.
        _childIndexOfCommands = _commandPanel.transform.GetSiblingIndex();

        LocalisePanel();
    }
    /// <summary>
    /// Plays one run of the program. For each console line it moves the character one cell per unit
    /// step, 0.2 seconds each, up to _commandNumberHittingObs, fades the finished line, starts the
    /// checkpoint check, and tests for a win. The win test runs after each step in index mode and
    /// after the last entry otherwise. It ends in ShowErrorPanel on a wall, on a failed last step
    /// or on the last attempt, and on a fourth attempt or more it also opens the end screen.
    /// </summary>
    IEnumerator MoveChar()
    {
        float time = 0.2f;

        // Lerp progress per second: 1 / 0.2 = 5, so the loop below reaches 1 in about 0.2 seconds
        // per cell.
        float rate = 1f / time;
        int moveCounter = 0;
        bool skipOneStep = false;
        // Set when an index-mode line runs into the wall, so the end-of-list checks below do not
        // open the error panel a second time.
        bool indexHittingWall = false;
        // Number of _consoleList entries beyond the first that earlier multi-step lines used; i -
        // skippedSteps turns a list index back into a console line index.
        int skippedSteps = 0;
        string instruction;

        CheckpointsTaken = 0;

        int lastStep = 0;
        // ExecuteButton sets _startLerping just before starting this coroutine; RefreshButton and
        // the error and win paths clear it, which ends the outer loop's moves.
        if (_startLerping)
        {
            for (int i = 0; i < _consoleList.Count; i++)
            {
                // This statement is for when we have to stop making the character move when an obstacle is hit.
                Vector3 currentRot = Vector3.zero;
                // The facing is read once per console line, before any of its steps, and the arrow
                // is hidden so the moving character replaces it.
                if (_direction != null)
                {
                    currentRot = _direction.transform.eulerAngles;
                    _direction.SetActive(false);
                }
                // Number of unit steps this console line stands for; it stays 1 outside index
                // mode.
                int multistep = 1;
                // Entries at or after _commandNumberHittingObs are off the path, so they are not
                // animated; the end-of-list check further down still runs for them.
                if(_consoleList[i] != null && _startLerping == true && i < _commandNumberHittingObs)
                {
                    if (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directionsIndex")
                    {
                        // The console line text is built as name + "(n);", so the character three
                        // from the end is n; e.g. "moveright(3);" gives 3. Only single-digit
                        // counts fit this parse.
                        string moveVal = _console.transform.GetChild(i - skippedSteps).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text.ToString();
                        int num = Int32.Parse(moveVal.Substring(moveVal.Length - 3, 1));
                        if (num != 1)
                        {
                            multistep = num;
                            skipOneStep = true;
                        }
                    }

                    // The !_startAnimation condition stops the remaining steps of a line once
                    // CheckForWin has started the win animation.
                    for(int j = 0; j < multistep && !_startAnimation; j++)
                    {
                        // Example: _commandNumberHittingObs = 4 and a "right(3)" line at i = 2.
                        // Steps j = 0 and 1 reach indexes 2 and 3; at j = 2, 2 + 2 = 4, so the run
                        // stops there and the wall is shown.
                        if(i + j >= _commandNumberHittingObs)
                        {
                            _startLerping = false;
                            indexHittingWall = true;
                            ShowErrorPanel(moveCounter,i);
                            break;
                        } 

                        // White marks the console line being played; it is set back to transparent
                        // once its step finishes.
                        _console.transform.GetChild(i - skippedSteps).GetComponent<Image>().color = Color.white;
                        
                        // Every entry a multi-step line added is the same button, so reading index
                        // i for each j gives the same command.
                        instruction = _consoleList[i].name;

                        // Screen y grows upward, so "up" adds to y, while the grid rows used by
                        // DrawArrowCommands grow downward.
                        switch (instruction)
                        {
                            case "right":
                                _endPos = new Vector2(_startPos.x + _gridCellsizeAndSpacing, _startPos.y);
                                break;
                            case "up":
                                _endPos = new Vector2(_startPos.x, _startPos.y + _gridCellsizeAndSpacing);
                                break;
                            case "down":
                                _endPos = new Vector2(_startPos.x, _startPos.y - _gridCellsizeAndSpacing);
                                break;
                            case "left":
                                _endPos = new Vector2(_startPos.x - _gridCellsizeAndSpacing, _startPos.y);
                                break;
                            // Exact angles are compared. Unity returns eulerAngles in the range 0
                            // to 360, so a turn set to -90 reads back here as 270.
                            case "forward":
                                if (currentRot.z == 0)
                                    _endPos = new Vector2(_startPos.x + _gridCellsizeAndSpacing, _startPos.y);
                                else if (currentRot.z == 90)
                                    _endPos = new Vector2(_startPos.x, _startPos.y + _gridCellsizeAndSpacing);
                                else if (currentRot.z == 180)
                                    _endPos = new Vector2(_startPos.x - _gridCellsizeAndSpacing, _startPos.y);
                                else if (currentRot.z == 270)
                                    _endPos = new Vector2(_startPos.x, _startPos.y - _gridCellsizeAndSpacing);
                                break;
                            // A left turn from 270 wraps to 0 so the angle stays among the four
                            // values "forward" tests for.
                            case "turnleft":
                                if (currentRot.z == 270)
                                    _direction.transform.eulerAngles = Vector3.zero;
                                else
                                    _direction.transform.eulerAngles = new Vector3(0, 0, currentRot.z + 90);
                                break;
                            // From 0 this stores -90, which reads back as 270 on the next command.
                            case "turnright":
                                _direction.transform.eulerAngles = new Vector3(0, 0, currentRot.z - 90);
                                break;
                        }

                        if (!_consoleList[i].name.Contains("turn"))
                        {
                            // moveCounter is the index into the path of the cell the character now
                            // stands on, whichever way along the path the step went (up on screen
                            // is a smaller row). Turns stay on the same cell, so only moves can
                            // collect a checkpoint.
                            var path = _visualHintCreator.GetVisualHintPanel().transform.Find("pathgrid").GetComponent<SyranexVisualHintGrid>().path;
                            var step = (_endPos - _startPos) / _gridCellsizeAndSpacing;
                            // Example: one cell is 100 units apart and the step went up, so
                            // (_endPos - _startPos) / 100 = (0, 1) and the cell is
                            // path[moveCounter] + (0, -1), the row above.
                            var cell = path[moveCounter] + new Vector2(Mathf.Round(step.x), -Mathf.Round(step.y));
                            // FindIndex returns the first path cell equal to the new one. Moves
                            // only run for commands DrawArrowCommands found on the path, and a
                            // turn never gets here.
                            moveCounter = Array.FindIndex(path, c => c == cell);
                            // Started without waiting, so the tile disappears during the move
                            // rather than after it.
                            StartCoroutine(CheckpointReachedByChar(moveCounter, time));
                        }

                        float timeLerping = 0; 
                        // Vector3.Lerp clamps its factor to 1, so the last frame lands on _endPos
                        // even when timeLerping passes 1.
                        while (timeLerping < 1)
                        {
                            timeLerping += Time.deltaTime * rate;
                            _movechar.anchoredPosition = Vector3.Lerp(_startPos, _endPos, timeLerping); ;
                            yield return null;
                        }

                        // The finished target becomes the next start, so each step is measured
                        // from where the previous one ended.
                        _startPos = _endPos;
                        // Turns console line transparent when completed.
                        Color col = _console.transform.GetChild(i-skippedSteps).GetComponent<Image>().color;
                        col.a = 0f;
                        _console.transform.GetChild(i-skippedSteps).GetComponent<Image>().color = col;

                        // Once a win has begun, no further win checks run, so WinAnimation is not
                        // started twice.
                        if (_startAnimation == false)
                        {
                            // Index mode checks after each step because the goal may be reached
                            // partway through a multi-step line; the other modes only check after
                            // the last entry of the list.
                            if(SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directionsIndex")
                            {
                                Debug.Log(" Index");
                                CheckForWin(moveCounter);
                            }
                            else if(i + 1 == _consoleList.Count)
                            {
                                Debug.Log("Not Index");
                                CheckForWin(moveCounter);
                            }
                        }
                    }

                }
                // True when this console line's steps run to the end of the list, e.g. i = 3 with
                // multistep 2 and a list of 5 entries.
                if(i + multistep - 1 == _consoleList.Count - 1)
                {
                    // A non-tutorial run that ended off the goal costs a life here. The third
                    // attempt is handled after the loop instead, and a win or a wall already
                    // reported is excluded.
                    if (Attempts < 3 && CorrectAnswer == false && SyranexQuestionsBase.Instance.IsTutorial == false && _startAnimation == false && indexHittingWall == false)
                    {
                        _startLerping = false;
                        ShowErrorPanel(moveCounter, i);
                    }
                }
                if(skipOneStep == true)
                {
                    skippedSteps += multistep - 1;
                    // Jumps past the extra list entries this line used, so the next pass starts at
                    // the following console line.
                    i += multistep - 1;
                    skipOneStep = false;
                }
                lastStep = i;
            }
            // On the third attempt a miss goes straight to ShowErrorPanel, which ends the question
            // because Attempts is no longer below 3.
            if (Attempts == 3 && CorrectAnswer == false && _startAnimation == false && indexHittingWall == false)
            {
                ShowErrorPanel(moveCounter, lastStep);
            }
            else if(Attempts > 3 && _startAnimation == false && indexHittingWall == false)
            {
                if (CorrectAnswer == false)
                {
                    ShowErrorPanel(moveCounter, lastStep);
                }
                else
                {
                    _executing = false;
                    _cancelButton.interactable = true;
                    _blinkRed = false;
                    _startLerping = false;
                }
                (SyranexRewardSystem.INSTANCE as SyranexRewardSystemProg).OpenProgEndScreen();
            }
        }
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Looks up the cell the character stands on and starts WinAnimation when its coordinates match
    /// the goal parsed by GetCheckpointCoords. Nothing happens if the panel has no pathgrid.
    /// </summary>
    void CheckForWin(int moveCounter)
    {
        Transform path = _visualHintCreator.GetVisualHintPanel().transform.Find("pathgrid");
        if(path != null)
        {
            SyranexVisualHintGrid pathGrid = path.GetComponent<SyranexVisualHintGrid>();
            Debug.Log(_lastCheckpointCoord[0] + " " + _lastCheckpointCoord[1] + " " + pathGrid.path[moveCounter].x + pathGrid.path[moveCounter].y);
            // Compares as text: a path cell (3, 4) gives "3" and "4" through float.ToString,
            // matching the strings parsed from cpcoords.
            if (_lastCheckpointCoord[0] == pathGrid.path[moveCounter].x.ToString() && _lastCheckpointCoord[1] == pathGrid.path[moveCounter].y.ToString())
            {
                _startAnimation = true;
                StartCoroutine(WinAnimation());
            }
        }
    }
    /// <summary>
    /// Waits 0.15 seconds, then either shows the tutorial completion panel or marks the question
    /// correct, refills hearts and reports the answer. It clears _startAnimation at the end, which
    /// releases CloseErrorPanel and the win checks.
    /// </summary>
    IEnumerator WinAnimation()
    {
        yield return new WaitForSeconds(0.15f);
        // In a tutorial the cancel button stays disabled and the flow continues through
        // OpenTutorialPanel instead of the end screen.
        if(SyranexQuestionsBase.Instance.IsTutorial)
        {
            OpenTutorialPanel();
            _startLerping = false;
            _blinkRed = false;
            _executing = false;
            _cancelButton.interactable = false;
        }
        else
        {
            CorrectAnswer = true;
            StartCoroutine(ResetLives());
            _cancelButton.interactable = true;
            EndScreenForQuestion(CorrectAnswer);
        }
        _startAnimation = false;
    }

    /// <summary>
    /// Ends the run state and hands the result to SyranexQuestionsProg.ProgQuestAnswer, which
    /// WinAnimation and ShowErrorPanel both go through.
    /// </summary>
    void EndScreenForQuestion(bool win)
    {
        _startLerping = false;
        _blinkRed = false;
        _executing = false;
        _cancelButton.interactable = true;
        StartCoroutine((SyranexQuestionsBase.Instance as SyranexQuestionsProg).ProgQuestAnswer(win));
    }
    //////////////////////////////////////////////////////////////////////////////////////////////////////
    ///                                     BUTTONS                                                     //
    public void ResetQuestionPanel()
    {
        // Starts a new question: new lists, no index value, no selection, no console lines or
        // command buttons, and lives taken from BufferAttempts or zero. SetupCommandUI then has to
        // build the buttons again.
        _gridArrowList = new List<GameObject>();
        _consoleList = new List<GameObject>();
        CheckpointChild = new List<GameObject>();
        _setMoveIndexValue = -1;
        // The old question's console lines go, and a selection among them with them.
        _selected = false;

        // Destroy is deferred to the end of the frame, which is why the children are destroyed
        // while iterating rather than collected first.
        foreach (Transform child in _console.transform)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in _commandButtonsPanel.transform)
        {
            Destroy(child.gameObject);
        }

        // A nonzero BufferAttempts keeps the lives used before a tutorial detour for the question
        // after the tutorial, once. The tutorial and any other question start at zero.
        if(BufferAttempts != 0 && !SyranexQuestionsBase.Instance.IsTutorial)
        {
            Attempts = BufferAttempts;
            BufferAttempts = 0;
        }
        else
        {
            Attempts = 0;
        }
        CheckpointsTaken = 0;
        CorrectAnswer = false;
        // Restores the normal console sprite and re-enables the buttons the limit may have
        // disabled on the previous question.
        TooManyCommands(false);
    }

    /// <summary>
    /// Hides the checkpoint tile under path cell step shortly before the character arrives, playing
    /// a coin sound if that tile shows the goal sprite. Does nothing if either grid is missing.
    /// </summary>
    IEnumerator CheckpointReachedByChar(int step, float time)
    {
        Transform cp = _visualHintCreator.GetVisualHintPanel().transform.Find("cpgrid");
        Transform path = _visualHintCreator.GetVisualHintPanel().transform.Find("pathgrid");
        if (cp != null &&path != null)
        {
            SyranexVisualHintGrid cpGrid = cp.GetComponent<SyranexVisualHintGrid>();
            SyranexVisualHintGrid pathGrid = path.GetComponent<SyranexVisualHintGrid>();

            int cpc = 0;
            // The checkpoint grid is treated as square and row-major: with 36 tiles the side is 6,
            // so cell (2, 3) is tile 2 + 3 * 6 = 20.
            cpc = (int)pathGrid.path[step].x + (int)pathGrid.path[step].y * (int)Mathf.Sqrt(cpGrid.transform.childCount);
            // Waits three quarters of a step, 0.15 seconds for the 0.2-second step, so the tile
            // vanishes as the move nearly finishes.
            yield return new WaitForSeconds(time - (time / 4));
            if(cpGrid.transform.GetChild(cpc).GetComponent<Image>().sprite == _destinationSprite)
            {
                SyranexAudioManager.Instance.Play("coin_collect");
            }
            cpGrid.transform.GetChild(cpc).GetComponent<Image>().enabled = false;
        }
    }

    /// <summary>
    /// Starts a run when the character exists, no run is active and at least one command is queued;
    /// other presses only play the button sound. It saves the start position, counts the attempt
    /// and locks the cancel button before MoveChar starts.
    /// </summary>
    public void ExecuteButton(GameObject go)
    {
        SyranexAudioManager.Instance.Play("playbutton");
        
        if (_visualHintCreator.GetVisualHintPanel().transform.Find("movechar") != null && _executing == false && _consoleList.Count > 0)
        {
             // Moving the character to the last sibling draws it above the arrows and tiles it
             // walks over.
             _visualHintCreator.GetVisualHintPanel().transform.Find("movechar").SetAsLastSibling();
            _startPos = _movechar.anchoredPosition;
            _endPos = _movechar.anchoredPosition;
            // Kept so RefreshButton, CloseErrorPanel and ShowLives can put the character back at
            // the start of this run.
            _posBuffer = _startPos;

            _startLerping = true;
            Attempts += 1;

            _executing = true;
            _cancelButton.interactable = false;

            if (_direction != null)
            {
                // A previous run may have turned the direction arrow, so the replay starts from
                // the question's initial facing.
                _direction.transform.eulerAngles = new Vector3(0, 0, _startZrot);
            }
            StartCoroutine(MoveChar());
        }
    }

    /// <summary>
    /// Clears the program while no run is active: puts the character back, removes every console
    /// line and command, redraws an empty set of arrows, shows the goal tile again and disables
    /// Play and Refresh until a command is added.
    /// </summary>
    public void RefreshButton()
    {
        if (_executing == false)
        {
            SyranexAudioManager.Instance.Play("refreshbutton");
            _startLerping = false;
            _executing = false;
            _cancelButton.interactable = true;
            // _posBuffer is only set by ExecuteButton, so the character is moved back only if a
            // run has happened on this question.
            if (Attempts > 0)
            {
                _movechar.anchoredPosition = _posBuffer;
            }
            var path = _visualHintCreator.GetVisualHintPanel().transform.Find("pathgrid");
            var pathGrid = path.GetComponent<SyranexVisualHintGrid>();

            // Removing the children from _consoleList first and clearing afterwards empties the
            // list whether or not its entries match the console children.
            foreach (Transform child in _console.transform)
            {
                _consoleList.Remove(child.gameObject);
                Destroy(child.gameObject);
            }
            _consoleList.Clear();
            _selected = false;

            // With an empty list the redraw removes all arrows and shows the direction arrow's
            // inner image again.
            DrawArrowCommands(pathGrid);
            SetCheckpoints();

            TooManyCommands(false);

            (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton((SyranexQuestionsBase.Instance as SyranexQuestionsProg).PlayButton,false);
            (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton((SyranexQuestionsBase.Instance as SyranexQuestionsProg).RefreshButton,false);
        }
    }

    /// <summary>
    /// Adds the pressed command unless a run is active. It refuses and shows the over-limit state
    /// when the program is full; otherwise it inserts the command indexValue times, after the
    /// selected line or at the end, redraws the arrows and adds one console line.
    /// </summary>
    public void AddCommand(GameObject go)
    {
        if (!_executing)
        {
            SyranexAudioManager.Instance.Play("commandclick");
            // Taken here because the character is only needed once a command exists; ExecuteButton
            // relies on this assignment.
            _movechar = _visualHintCreator.GetVisualHintPanel().transform.Find("movechar").GetComponent<RectTransform>();
            // Outside a tutorial the first command enables Play and Refresh; in a tutorial the
            // hand moves to the next step instead, and those buttons stay under tutorial control.
            if (SyranexQuestionsBase.Instance.IsTutorial == false)
            {
                (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton((SyranexQuestionsBase.Instance as SyranexQuestionsProg).PlayButton, true);
                (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton((SyranexQuestionsBase.Instance as SyranexQuestionsProg).RefreshButton, true);
            }
            else
            {
                PlaceTutorialHandOnCommand((SyranexQuestionsBase.Instance as SyranexQuestionsProg).CurrentTutorialId, _tutorialStepCount);
            }

            var path = _visualHintCreator.GetVisualHintPanel().transform.Find("pathgrid");
            // Commands can't be added while the character is moving.
            if (path != null && !_startLerping)
            {
                var pathGrid = path.GetComponent<SyranexVisualHintGrid>();
                // Cell size plus spacing is the step between cell centres, used by MoveChar and
                // ShowErrorPanel to move by one cell.
                _gridCellsizeAndSpacing = pathGrid.cellSize + pathGrid.spacing;

                // This part checks whether the maximum amount of commands are used or not.
                // In some case (type4 commands - index) the turns command has a different behavoir.
                // Turns are possible anywhere. Therefore turns keep their values from question.
                // But the "move(1)" command is now "move(x)". x can be between 1-4. So if _consoleList.Count == path.path.Lenght
                // it is not necessary that all maze fields have been reached.
                if ((SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directionsIndex" &&
                    _console.transform.childCount >= Int32.Parse(SyranexQuestionsBase.Instance.CurrentQuestion.varVals["turns"]) + 2)
                    ||
                    (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "3forwardTurns" &&
                    _consoleList.Count >= pathGrid.path.Length + Int32.Parse(SyranexQuestionsBase.Instance.CurrentQuestion.varVals["turns"]) + 1)
                    ||
                    (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] != "4directionsIndex" &&
                    _consoleList.Count - _countOfTurns > pathGrid.path.Length))
                {
                    // Reached when the program is already at its limit. With a path of 5 cells in
                    // "4directions", a press is refused once 6 commands exist; in "3forwardTurns"
                    // with 2 turns it is refused at 5 + 2 + 1 = 8 entries, or earlier once
                    // non-turn entries exceed 5. In index mode the limit counts console lines:
                    // turns + 2.
                    TooManyCommands(true);
                }
                else
                {
                    // Outside index mode, or when no count was chosen, one entry is added.
                    int indexValue;
                    if(SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directionsIndex" && _setMoveIndexValue != -1)
                    {
                        indexValue = _setMoveIndexValue;
                    }
                    else
                    {
                        indexValue = 1;
                    }
                    // Entries up to and including the selected line give the insert position, so
                    // the new command lands right after it.
                    int numberOfCommandsUpToSelectedConLine = 0;
                    if (_selected)
                    {
                        numberOfCommandsUpToSelectedConLine = GetNumberOfCommandsUpToSelectedConLine();
                    }
                    for (int i = 0; i < indexValue; i++)
                    {
                        if (_selected)
                        {
                            // Each insert goes to the same position, so indexValue copies end up
                            // next to each other after the selected line.
                            _consoleList.Insert(numberOfCommandsUpToSelectedConLine, go);
                        }
                        else
                        {
                            _consoleList.Add(go);
                        }
                        // The redraw rebuilds everything from _consoleList, so only the pass after
                        // the last insert decides the final arrows and _commandNumberHittingObs.
                        DrawArrowCommands(pathGrid);
                    }
                    
                    // One console line stands for all indexValue entries, which is what the "(n)"
                    // parse in MoveChar and DeleteConsoleLine relies on.
                    CreateArrowInVisualCommandList(go,indexValue);
                }
            }
            // Resetting here keeps a count chosen for one button press from being reused by the
            // next.
            _setMoveIndexValue = -1;
        }
    }

    /// <summary>
    /// With true, swaps the console background to the over-limit sprite, disables every command
    /// button and hides the information and Play buttons; with false, restores all of them.
    /// </summary>
    void TooManyCommands(bool tooManyCommands)
    {
        if (tooManyCommands)
        {
            _commandPanel.transform.Find("ConsoleView").transform.GetComponent<Image>().sprite = TooManyCommandsSPrite;
            // Passing 0 means no button is exempt, so every command button is disabled.
            DisableOtherCommands(0);
            (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton(_progPanel.transform.Find("InformationButton").gameObject, !tooManyCommands);
            (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton(_progPanel.transform.Find("MenuPanel").Find("PlayButton").gameObject, !tooManyCommands);
        }
        else
        {
            _commandPanel.transform.Find("ConsoleView").transform.GetComponent<Image>().sprite = _consoleSprite;
            EnableCommands();
            (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton(_progPanel.transform.Find("InformationButton").gameObject, !tooManyCommands);
            (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton(_progPanel.transform.Find("MenuPanel").Find("PlayButton").gameObject, !tooManyCommands);
        }

    }

    int GetNumberOfCommandsUpToSelectedConLine()
    {
        int numberOfCommandsUpToSelectedConLine = 0;
        int numOfCom = 0;
        for (int i = 0; i <= _selectedConLine; i++)
        {
            if (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directionsIndex")
            {
                // Same third-from-last character parse as MoveChar; the line text must end in
                // "(n);".
                string moveVal = _console.transform.GetChild(i).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text.ToString();
                numOfCom = Int32.Parse(moveVal.Substring(moveVal.Length - 3, 1));
            }
            else
            {
                numOfCom = 1;
            }
            numberOfCommandsUpToSelectedConLine += numOfCom;
        }
        return numberOfCommandsUpToSelectedConLine;
    }

    /// <summary>
    /// Rebuilds the arrow overlay by replaying _consoleList from path[0]. Each command moves the
    /// tracked cell and draws an arrow half a cell ahead; the first move onto a cell not in the
    /// path sets _hittingObstacle, and from then on _commandNumberHittingObs stops counting.
    /// MoveChar and ShowErrorPanel both read the values this leaves behind.
    /// </summary>
    void DrawArrowCommands(SyranexVisualHintGrid grid)
    {
        // Removes the previous overlay so the replay draws every arrow afresh.
        if (_lastArrow != null)
        {
            StopCoroutine(MakeObjectBlink(_lastArrow));
            Destroy(_lastArrow);
        }
        foreach (GameObject go in _gridArrowList)
        {
            Destroy(go);
        }
        _gridArrowList.Clear();

        // Semi-transparent black used for arrows that stay on the path; red marks the arrows from
        // the first wrong move on.
        Color col = new Color(0, 0, 0, 0.6f);
        _commandNumberHittingObs = 0;
        // Column and row of the start cell; rows grow downward, so "up" subtracts one from the
        // row.
        _currentColumn = (int)grid.path[0].x;
        _currentRow = (int)grid.path[0].y;
        _hittingObstacle = false;

        // This Vector3 is for knowing which direction the char turned towards when using forward+turn commands.
        Vector3 turnRot = Vector3.zero;

        // The direction arrow is reset to the starting facing, and its inner image is hidden once
        // commands exist, since the arrows then show the route.
        if (_direction != null)
        {
            _direction.transform.eulerAngles = new Vector3(0, 0, _startZrot);
            turnRot = _direction.transform.eulerAngles;
            if (_consoleList.Count > 0)
            {
                _direction.transform.GetChild(0).GetComponent<Image>().enabled = false;

            }
            else
            {
                _direction.transform.GetChild(0).GetComponent<Image>().enabled = true;
            }
        }

        // Counts forward commands and is passed as the step argument to HittingAnObstacle in
        // "3forwardTurns".
        int numOfTurnArrows = 0;
        _countOfTurns = 0;
        for (int i = 0; i < _consoleList.Count; i++)
        {
            if (_consoleList[i] != null)
            {
                // The replay stops at the first command whose start cell lies outside columns and
                // rows 0 to 5.
                if (_currentColumn > 5 || _currentColumn < 0 || _currentRow > 5 || _currentRow < 0)
                {
                    break;
                }
                // The rect starts centred on the current cell; the moves below shift it half a
                // cell toward the next one, so each arrow sits between the two cells.
                Rect rect = SyranexVisualHintManager.GetRectOfCurrentCommand(_currentColumn, _currentRow);
                GameObject arrowGO = null;
                // Example "up" from cell (2, 3): the row becomes 2, the rect moves half a cell up
                // and the arrow is rotated 90 degrees.
                if (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directions")
                {
                    rect.width = grid.cellSize / 3;
                    rect.height = grid.cellSize / 3;
                    float rot = 0;
                    switch (_consoleList[i].name)
                    {
                        case "right":
                            _currentColumn += 1;
                            rect.x += HittingAnObstacle(i, grid, _currentRow, _currentColumn);
                            break;
                        case "up":
                            _currentRow -= 1;
                            rect.y += HittingAnObstacle(i, grid, _currentRow, _currentColumn);
                            rot = 90;
                            break;
                        case "left":
                            _currentColumn -= 1;
                            rect.x -= HittingAnObstacle(i, grid, _currentRow, _currentColumn);
                            rot = 180;
                            break;
                        case "down":
                            _currentRow += 1;
                            rect.y -= HittingAnObstacle(i, grid, _currentRow, _currentColumn);
                            rot = 270;
                            break;
                    }
                    arrowGO = SyranexVisualHintManager.CreateImageObject(_consoleList[i].name, GridArrowSprite, rect, rot);
                }
                else if (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "3forwardTurns")
                {
                    // turnRot carries the facing from one command to the next; turns only change
                    // it and keep the tracked cell, so they can't leave the path.
                    Vector3 turnDir = turnRot;
                    switch (_consoleList[i].name)
                    {
                        case "forward":
                            rect.width = grid.cellSize / 3;
                            rect.height = grid.cellSize / 3;
                            // The facing chooses the direction: 0 right, 90 up, 180 left, 270
                            // down, with -180 and -90 accepted for values stored by the turns.
                            if (turnDir.z == 0)
                            {
                                _currentColumn += 1;
                                rect.x += HittingAnObstacle(numOfTurnArrows, grid, _currentRow, _currentColumn);
                            }
                            else if (turnDir.z == 90)
                            {
                                _currentRow -= 1;
                                rect.y += HittingAnObstacle(numOfTurnArrows, grid, _currentRow, _currentColumn);
                            }
                            else if (turnDir.z == 180 || turnDir.z == -180)
                            {
                                _currentColumn -= 1;
                                rect.x -= HittingAnObstacle(numOfTurnArrows, grid, _currentRow, _currentColumn);
                            }
                            else if (turnDir.z == 270 || turnDir.z == -90)
                            {
                                _currentRow += 1;
                                rect.y -= HittingAnObstacle(numOfTurnArrows, grid, _currentRow, _currentColumn);
                            }
                            // The arrow takes the facing's angle so it points the way the
                            // character goes.
                            numOfTurnArrows++;
                            arrowGO = SyranexVisualHintManager.CreateImageObject(_consoleList[i].name, GridArrowSprite, rect, turnDir.z);
                            break;
                        case "turnleft":
                            rect.width = grid.cellSize / 3;
                            rect.height = grid.cellSize / 3;

                            // Counted so AddCommand can leave turns out of its non-index limit.
                            _countOfTurns += 1;

                            // Left turns add 90 and wrap from 270 to 0; right turns subtract 90
                            // and wrap from 0 to 270, keeping the facing at 0, 90, 180 or 270.
                            if (turnDir.z == 270)
                            {
                                turnRot = Vector3.zero;
                            }
                            else
                                turnRot = new Vector3(0, 0, turnDir.z + 90);
                            arrowGO = SyranexVisualHintManager.CreateImageObject(_consoleList[i].name, GridTurnArrowSprite, rect, 0);
                            // The turn arrow's orientation depends on the facing before the turn,
                            // which is why turnDir is read here rather than the new turnRot.
                            arrowGO.transform.eulerAngles = RotateTurnArrow(turnDir.z, _consoleList[i].name);
                            break;
                        case "turnright":
                            rect.width = grid.cellSize / 3;
                            rect.height = grid.cellSize / 3;

                            _countOfTurns += 1;

                            if (turnDir.z == 0)
                                turnRot = new Vector3(0, 0, 270);
                            else
                                turnRot = new Vector3(0, 0, turnDir.z - 90);
                            arrowGO = SyranexVisualHintManager.CreateImageObject(_consoleList[i].name, GridTurnArrowSprite, rect, 0);
                            arrowGO.transform.eulerAngles = RotateTurnArrow(turnDir.z, _consoleList[i].name);
                            break;
                    }
                }
                else if (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directionsIndex")
                {
                    // Same as "4directions", but each unit entry of a multi-step line draws its
                    // own arrow, so "right(3)" yields three arrows.
                    rect.width = grid.cellSize / 3;
                    rect.height = grid.cellSize / 3;
                    float rot = 0;
                    switch (_consoleList[i].name)
                    {
                        case "right":
                            _currentColumn += 1;
                            rect.x += HittingAnObstacle(i, grid, _currentRow, _currentColumn);
                            break;
                        case "up":
                            _currentRow -= 1;
                            rect.y += HittingAnObstacle(i, grid, _currentRow, _currentColumn);
                            rot = 90;
                            break;
                        case "left":
                            _currentColumn -= 1;
                            rect.x -= HittingAnObstacle(i, grid, _currentRow, _currentColumn);
                            rot = 180;
                            break;
                        case "down":
                            _currentRow += 1;
                            rect.y -= HittingAnObstacle(i, grid, _currentRow, _currentColumn);
                            rot = 270;
                            break;
                    }
                    arrowGO = SyranexVisualHintManager.CreateImageObject(_consoleList[i].name, GridArrowSprite, rect, rot);
                }
                _gridArrowList.Add(arrowGO);
                // Every arrow starts red and is set to the dark colour below only while no
                // off-path move has happened, so the first wrong arrow and all after it stay red.
                arrowGO.transform.GetChild(0).GetComponent<Image>().color = Color.red;
                if (_hittingObstacle==false)
                {
                    _commandNumberHittingObs++;
                    arrowGO.transform.GetChild(0).GetComponent<Image>().color = col;
                }
            }
        }

        // The player's subtopic level decides how much of the overlay is shown; below 7 the last
        // arrow also marks success or failure.
        int subtopicLevel = MonoInterface<PlayerInterface>.GetInstance().GetPlayerSubtopic().level;
        if (_gridArrowList.Count > 0)
        {
            if (subtopicLevel < 7)
            {
                // Green if the whole program stays on the path, red if any move left it.
                _lastArrow = _gridArrowList[_gridArrowList.Count - 1].gameObject;
                if (_hittingObstacle)
                {
                    _lastArrow.transform.GetChild(0).GetComponent<Image>().color = Color.red;
                }
                else
                {
                    _lastArrow.transform.GetChild(0).GetComponent<Image>().color = Color.green;
                }
            }
            else
            {
                for (int i = 0; i < _gridArrowList.Count; i++)
                {
                    // At these levels the arrows' inner images are hidden; at the other levels
                    // from 7 up every arrow keeps the dark colour, including any that went off the
                    // path.
                    if (subtopicLevel == 7 || subtopicLevel == 8 || subtopicLevel == 13 || subtopicLevel == 16 || subtopicLevel == 19 || subtopicLevel == 20)
                    {
                        _gridArrowList[i].transform.GetChild(0).GetComponent<Image>().enabled = false;
                    }
                    else
                    {
                        _gridArrowList[i].transform.GetChild(0).GetComponent<Image>().color = col;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the rotation for a turn arrow drawn on a character facing z. Right turns flip the
    /// sprite with a 180-degree turn on X or Y to mirror the left-turn picture. Any z other than 0,
    /// 90 or 180 takes the last branch, the one for 270.
    /// </summary>
    Vector3 RotateTurnArrow(float z, string turn)
    {
        Vector3 angle;
        if (z == 0)
        {
            if (turn.Contains("right"))
                angle = new Vector3(0, 180, 90);
            else
                angle = new Vector3(0, 0, 270);
        }
        else if (z == 90)
        {
            if (turn.Contains("right"))
                angle = new Vector3(0, 180, 0);
            else
                angle = Vector3.zero;
        }
        else if (z == 180)
        {
            if (turn.Contains("right"))
                angle = new Vector3(180, 0, 90);
            else
                angle = new Vector3(0, 0, 90);
        }
        else
        {
            if (turn.Contains("right"))
                angle = new Vector3(180, 0, 0);
            else
                angle = new Vector3(0, 0, 180);
        }
        return angle;
    }

    /// <summary>
    /// Returns half the distance between cell centres for the caller to shift an arrow onto the
    /// border between cells. Its one varying effect is setting _hittingObstacle when the cell at
    /// currentColumn, currentRow is not in the path; it never clears it.
    /// </summary>
    float HittingAnObstacle(int step, SyranexVisualHintGrid grid, int currentRow, int currentColumn)
    {
        float offset = (grid.cellSize + grid.spacing) / 2;

        bool newPath = false;
        // Linear search over the path cells; the path is short, and a match anywhere, not only the
        // next cell, counts as on the path.
        for (int i = 0; i < grid.path.Length; i++)
        {
            if (grid.path[i].x == currentColumn && grid.path[i].y == currentRow)
            {
                newPath = true;
                break;
            }
        }
        if (newPath)
        {
            offset = (grid.cellSize + grid.spacing) / 2;
        }
        else
        {
            _hittingObstacle = true;
            offset = (grid.cellSize + grid.spacing) / 2;
        }

        return offset;
    }

    /// <summary>
    /// Builds one console line for the pressed button and places it under the console, after the
    /// selected line or at the end. Picture lines copy the button's arrow rotation, hybrid lines
    /// add its code text, and text lines carry the code, ending in "(n);" in index mode, which
    /// other methods parse.
    /// </summary>
    void CreateArrowInVisualCommandList(GameObject go, int indexValue)
    {
        GameObject visualLine = null;
        // During the hybrid swap tutorial the picture prefab is skipped so new lines match the
        // swapped buttons.
        if (SyranexQuestionsBase.Instance.CurrentQuestion.tag == "picture" && _swapToHybrid == false)
        {
            visualLine = Instantiate(PictureConsoleLine);
            visualLine.transform.GetChild(1).transform.GetChild(0).
                Rotate(0, 0, go.transform.Find("Picture").GetComponent<RectTransform>().eulerAngles.z);
        }
        else if (SyranexQuestionsBase.Instance.CurrentQuestion.tag == "hybrid" && _swapToText == false || _swapToHybrid == true)
        {
            // && binds tighter than ||, so this branch is taken for a hybrid question without the
            // text swap, or whenever _swapToHybrid is set.
            visualLine = Instantiate(HybridConsoleLine);

            visualLine.transform.GetChild(1).transform.GetChild(0).
                Rotate(0, 0, go.transform.Find("Picture").GetComponent<RectTransform>().eulerAngles.z);

            // The hybrid label is copied from the last _consoleList entry; after an append that is
            // the pressed button.
            visualLine.transform.GetChild(1).transform.GetChild(1).GetComponent<TextMeshProUGUI>().text =
                _consoleList[_consoleList.Count - 1].transform.GetChild(3).GetComponent<TextMeshProUGUI>().text;

            if (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "3forwardTurns")
            {
                visualLine.transform.GetChild(1).transform.GetChild(1).GetComponent<TextMeshProUGUI>().fontSize = 30;
            }
        }
        else if (SyranexQuestionsBase.Instance.CurrentQuestion.tag == "text" || _swapToText == true)
        {
            // Reached for text questions or while _swapToText is set.
            visualLine = Instantiate(TextConsoleLine);

            if (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "3forwardTurns")
            {
                visualLine.transform.GetChild(1).transform.GetChild(0).GetComponent<TextMeshProUGUI>().text =
                    _consoleList[_consoleList.Count - 1].transform.GetChild(2).GetComponent<TextMeshProUGUI>().text;
            }
            else if(SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directions")
            {
                visualLine.transform.GetChild(1).transform.GetChild(0).GetComponent<TextMeshProUGUI>().text =
                     go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text;
            }
            else
            {
                // Index-mode text gets the chosen count appended, e.g. "moveright(3);", which
                // MoveChar, GetNumberOfCommandsUpToSelectedConLine and DeleteConsoleLine read back
                // from the third-last character.
                if (indexValue == 0)
                {
                    visualLine.transform.GetChild(1).transform.GetChild(0).GetComponent<TextMeshProUGUI>().text =
                    go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text + "(0);";
                }
                else
                {
                    visualLine.transform.GetChild(1).transform.GetChild(0).GetComponent<TextMeshProUGUI>().text =
                    go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text + "(" + indexValue + ");";
                }
            }
        }
        visualLine.transform.SetParent(_console.transform, false);
        // Outside a tutorial clicking a line selects it; tutorial steps add such listeners
        // themselves where needed.
        if (!SyranexQuestionsBase.Instance.IsTutorial) visualLine.GetComponent<Button>().onClick.AddListener(() => HighlightCommandInConsole(visualLine));
        // An inserted line goes right below the selected one, takes that number, gets its label
        // from the button's Text child, and becomes the new selection; UpdateLineNumber then
        // renumbers every line.
        if (_selected)
        {
            int indexOfNewConLine = _selectedConLine + 1;
            visualLine.transform.SetSiblingIndex(indexOfNewConLine);
            visualLine.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = indexOfNewConLine.ToString();
            visualLine.transform.GetChild(1).Find("Text").GetComponent<TextMeshProUGUI>().text =
                go.transform.Find("Text").GetComponent<TextMeshProUGUI>().text;
            StartCoroutine(UpdateLineNumber());
            HighlightCommandInConsole(visualLine);
        }
        else
        {
            // The new line is already parented, so the child count is its 1-based number.
            visualLine.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = _console.transform.childCount.ToString();
        }

        // Forcing the layout update first lets the scroll view know the new content height before
        // it is scrolled; 0 is the bottom, where the newest line appears.
        Canvas.ForceUpdateCanvases();
        _commandPanel.transform.Find("ConsoleView").GetComponent<ScrollRect>().verticalNormalizedPosition = 0f;
    }

    /// <summary>
    /// Toggles the selection of a console line unless a run is active. Alpha 1 on the line's image
    /// marks it as selected. Clicking the selected line clears the selection; clicking another line
    /// moves the selection there.
    /// </summary>
    void HighlightCommandInConsole(GameObject conLine)
    {
        if (!_executing)
        {
            SyranexAudioManager.Instance.Play("commandclick");
            if (SyranexQuestionsBase.Instance.IsTutorial)
            {
                PlaceTutorialHandOnCommand((SyranexQuestionsBase.Instance as SyranexQuestionsProg).CurrentTutorialId, _tutorialStepCount);
            }

            Color col = conLine.GetComponent<Image>().color;
            // No selection yet: this line becomes selected and its sibling index is stored for
            // inserts and deletes.
            if (_selected == false)
            {
                col.a = 1;
                conLine.GetComponent<Image>().color = col;
                _selected = true;
                _selectedConLine = conLine.transform.GetSiblingIndex();
                _previousSelected = conLine;
            }
            else
            {
                if (_selected == true)
                {
                    // An opaque background means this line is already the selected one, so the
                    // click deselects it.
                    if (col.a == 1)
                    {
                        col.a = 0;
                        conLine.GetComponent<Image>().color = col;
                        _selected = false;
                        _previousSelected = null;
                    }
                    else
                    {
                        // Another line was selected; it is made transparent before this one takes
                        // over.
                        Color col2 = _previousSelected.GetComponent<Image>().color;
                        col2.a = 0;
                        _previousSelected.GetComponent<Image>().color = col2;

                        col.a = 1;
                        conLine.GetComponent<Image>().color = col;

                        _selectedConLine = conLine.transform.GetSiblingIndex();
                        _previousSelected = conLine;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deletes the selected console line, or the last one if none is selected, together with its
    /// _consoleList entries, then renumbers and redraws. It does nothing while a run is active or
    /// when the console is empty.
    /// </summary>
    public void DeleteConsoleLine()
    {
        if (!_executing)
        {
            SyranexAudioManager.Instance.Play("deletebutton");
            
            Transform child = null;

            if (SyranexQuestionsBase.Instance.IsTutorial)
            {
                PlaceTutorialHandOnCommand((SyranexQuestionsBase.Instance as SyranexQuestionsProg).CurrentTutorialId, _tutorialStepCount);
            }
            else
            {
                TooManyCommands(false);
            }

            var path = _visualHintCreator.GetVisualHintPanel().transform.Find("pathgrid");
            var pathGrid = path.GetComponent<SyranexVisualHintGrid>();

            // Deleting the last remaining line leaves an empty program, so Play and Refresh are
            // disabled first.
            if(_console.transform.childCount == 1)
            {
            (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton((SyranexQuestionsBase.Instance as SyranexQuestionsProg).PlayButton, false);
            (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton((SyranexQuestionsBase.Instance as SyranexQuestionsProg).RefreshButton, false);
            }

            if (_console.transform.childCount == 0)
            {
                return;
            }

            if(_selected)
            {
                child = _console.transform.GetChild(_selectedConLine);
            }
            else
            {
                child = _console.transform.GetChild(_console.transform.childCount - 1);
            }

            // In index mode a line stands for n entries, read from its "(n);" ending, and all n
            // are removed.
            if(SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directionsIndex")
            {
                string moveVal = child.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text.ToString();
                int num = Int32.Parse(moveVal.Substring(moveVal.Length - 3, 1));
                // Position just after the selected line's entries; subtracting n gives where those
                // entries begin.
                int numberOfCommandsUpToSelectedConLine = _selected ? GetNumberOfCommandsUpToSelectedConLine() : 0;
                for(int i = 0; i<num;i++)
                {
                    if (_selected)
                    {
                        _consoleList.RemoveAt(numberOfCommandsUpToSelectedConLine - num);
                    }
                    else
                    {
                        _consoleList.RemoveAt(_consoleList.Count - 1);
                    }
                }
            }
            else
            {
                if (_selected)
                {
                    // Outside index mode console lines and list entries match one to one, so the
                    // line index is also the list index.
                    _consoleList.RemoveAt(_selectedConLine);
                }
                else
                {
                    _consoleList.RemoveAt(_console.transform.childCount - 1);
                }
            }

            child.GetComponent<Button>().onClick.RemoveAllListeners();
            Destroy(child.gameObject);

            // Destroy only takes effect after the current frame's updates, so the renumbering
            // coroutine waits until the end of the frame before counting children.
            StartCoroutine(UpdateLineNumber());
            _selected = false;
            // The selection is cleared because the stored line index may no longer point at the
            // same line.
            DrawArrowCommands(pathGrid);
        }
    }

    /// <summary>
    /// Writes 1-based numbers into every console line after the frame ends, once deleted lines have
    /// gone and inserted ones are in place.
    /// </summary>
    IEnumerator UpdateLineNumber()
    {
        yield return new WaitForEndOfFrame();
        for (int i = 0; i <= (_console.transform.childCount - 1); i++)
        {
            if ( _console.transform.GetChild(i) == null)
            {
                yield return null;
            }
            else
            {
                _console.transform.GetChild(i).GetChild(0).GetComponent<TextMeshProUGUI>().text = (i + 1).ToString();
            }
        }
    }

    /// <summary>
    /// After one frame, so the checkpoint grid has been built, it parses the last checkpoint from
    /// the question's cpcoords, turns that tile into the goal marker and registers it in
    /// CheckpointChild, then hides every other visible checkpoint tile. Without a cpgrid or a
    /// cpcoords entry it does nothing.
    /// </summary>
    public IEnumerator GetCheckpointCoords()
    {
        yield return new WaitForEndOfFrame();
        var cp = _visualHintCreator.GetVisualHintPanel().transform.Find("cpgrid");
        if (cp != null)
        {
            if (SyranexQuestionsBase.Instance.CurrentQuestion.varVals.ContainsKey("cpcoords"))
            {
                string cpcoords = SyranexQuestionsBase.Instance.CurrentQuestion.varVals["cpcoords"];
                // Takes the last three characters and splits them at the comma, so a value ending
                // in "3,4" gives x "3" and y "4"; this assumes single-digit coordinates.
                string cpc = cpcoords.Substring(cpcoords.Length - 3);
                _lastCheckpointCoord = cpc.Split(',');
                Debug.Log("Last checkpoint is" + _lastCheckpointCoord[0] + "and" + _lastCheckpointCoord[1]);

                SyranexVisualHintGrid checkpoint = cp.GetComponent<SyranexVisualHintGrid>();
                // Row-major index in a square grid, e.g. (3, 4) in a 6 x 6 grid is 3 + 4 * 6 = 27.
                int i = int.Parse(_lastCheckpointCoord[0]) + int.Parse(_lastCheckpointCoord[1]) * (int)Mathf.Sqrt(checkpoint.transform.childCount);
                // Tiles with zero alpha are empty cells; only a visible tile becomes the goal.
                if (cp.GetChild(i).GetComponent<Image>().color.a != 0)
                {
                    CheckpointChild.Add(cp.GetChild(i).gameObject);
                    cp.GetChild(i).GetComponent<Image>().sprite = Resources.Load<Sprite>("Syranex/VisualHints/Images/CodingMarker");
                    cp.GetChild(i).GetComponent<Image>().preserveAspect = true;
                    cp.GetChild(i).GetComponent<Image>().type = Image.Type.Simple;
                    cp.GetChild(i).GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(-40, -40);
                }

                // Only the goal stays shown; the other visible checkpoints are disabled.
                for (int j = 0; j < cp.childCount; j++)
                {
                    if (cp.GetChild(j).GetComponent<Image>().color.a != 0)
                    {
                        if (j != i)
                        {
                            cp.GetChild(j).GetComponent<Image>().enabled = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Re-enables the goal tile registered by GetCheckpointCoords and reapplies its sprite, undoing
    /// what CheckpointReachedByChar did during a run; used after a refresh and when the error panel
    /// closes.
    /// </summary>
    void SetCheckpoints()
    {
        for (int i = 0; i < CheckpointChild.Count; i++)
        {
            if (CheckpointChild[i].gameObject != null)
            {
                if (i == 0)
                {
                    CheckpointChild[i].GetComponent<Image>().enabled = true;
                    CheckpointChild[i].GetComponent<Image>().sprite = _destinationSprite;
                    CheckpointChild[i].GetComponent<Image>().preserveAspect = true;
                    CheckpointChild[i].GetComponent<Image>().type = Image.Type.Simple;
                }
            }
        }
    }

    /// <summary>
    /// Shows the result of a failed run. Below three attempts it animates the loss of a life;
    /// otherwise it greys the first heart and reports a wrong answer. It then shows the failure on
    /// the grid: a blinking wall marker half a cell beyond path[step] when a move left the path, or
    /// bouncing tiles for the unreached part of the path.
    /// </summary>
    void ShowErrorPanel(int step, int index)
    {
        _childIndexOfCommands = _commandPanel.transform.GetSiblingIndex();
        _errorPanel.SetActive(true);
        // Keeps every bounce loop started below running until CloseErrorPanel clears it.
        _startShrink = true;

        // Attempts 1 and 2 lose a life through ShowLives; from 3 the question ends here.
        if (Attempts < 3)
        {
            StartCoroutine(ShowLives(true));
        }
        else
        {
            // Child 0 is the last heart remaining after ShowLives has greyed children 2 and 1.
            _liveHolder.GetChild(0).GetComponent<Image>().color = new Color(0, 0, 0, 0.4f);
            CorrectAnswer = false;
            EndScreenForQuestion(CorrectAnswer);
        }

        var path = _visualHintCreator.GetVisualHintPanel().transform.Find("pathgrid");
        if(path != null)
        {
            SyranexVisualHintGrid pathGrid = path.GetComponent<SyranexVisualHintGrid>();

            if (_hittingObstacle)
            {
                SyranexAudioManager.Instance.Play("hittingwall");
                // only looking at the last command 
                // If a wall is hit the last command before said wall hit too.
                Rect rect = SyranexVisualHintManager.GetRectOfCurrentCommand((int)pathGrid.path[step].x, (int)pathGrid.path[step].y);
                // The marker has a fixed size and starts centred on path[step], the last cell the
                // character reached, before being pushed toward the wall below.
                rect.width = 61;
                rect.height = 182;
                string angle = "";
                // A forward button's picture does not turn with the character: forward/turns read the facing arrow.
                if(SyranexQuestionsBase.Instance.CurrentQuestion.tag == "text" || SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "3forwardTurns")
                {
                    if (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "3forwardTurns")
                    {
                        // In forward/turns mode the facing arrow gives the direction in which the
                        // wall was hit.
                        angle = _direction.transform.eulerAngles.z.ToString();
                    }
                    else
                    {
                        // _commandNumberHittingObs is the list index of the command that hit the wall.
                        switch(_consoleList[_commandNumberHittingObs].name)
                        {
                            case "right": angle = "0"; break;
                            case "up": angle = "90"; break;
                            case "left": angle = "180"; break;
                            case "down": angle = "270"; break;
                        }
                        
                    }
                }
                else
                {
                    // For picture and hybrid buttons the arrow rotation set in SetupCommandUI
                    // gives the angle, e.g. 90 for the "up" button.
                    angle = _consoleList[_commandNumberHittingObs].transform.Find("Picture").GetComponent<RectTransform>().eulerAngles.z.ToString();

                }


                // The marker is pushed half a cell from path[step] in that direction, onto the
                // border the move tried to cross.
                switch (angle)
                {
                    case "0":
                        rect.x += _gridCellsizeAndSpacing / 2;
                        break;
                    case "90":
                        rect.y += _gridCellsizeAndSpacing / 2;
                        break;
                    case "180":
                        rect.x -= _gridCellsizeAndSpacing / 2;
                        break;
                    case "270":
                        rect.y -= _gridCellsizeAndSpacing / 2;
                        break;
                }
                Debug.Log("Angle To Convert is" + angle);
                // The marker is rotated by the same angle so it faces the move, and blinks until
                // CloseErrorPanel clears _blinkActive.
                _hittingWall = SyranexVisualHintManager.CreateImageObject("HittingAWall", HittingAWallSprite, rect, float.Parse(angle));
                _hittingWall.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                StartCoroutine(MakeObjectBlink(_hittingWall));

            }
            else
            {
                // Bounces the path tiles after step, the path cell the character reached.
                for (int j = step + 1; j < pathGrid.path.Length; j++)
                {
                    // Same row-major index as the checkpoint grid: cell (x, y) is tile x + y *
                    // side.
                    int i = (int)pathGrid.path[j].x + (int)pathGrid.path[j].y *
                       (int)Mathf.Sqrt(pathGrid.transform.childCount);
                    _pathTile = pathGrid.transform.GetChild(i).gameObject;
                    _startScale = _pathTile.GetComponent<RectTransform>().localScale;
                    // Each remaining tile bounces between its scale and 90 percent until
                    // _startShrink is cleared.
                    StartCoroutine(MakeObjectBounce(_pathTile, _startScale, new Vector3(0.9f, 0.9f, 1f)));
                }
            }
        }
    }


    /// <summary>
    /// Gives every heart the life sprite; it does not change colours, so hearts already greyed stay
    /// grey.
    /// </summary>
    void InitializeLives()
    {
        for (int i = 0; i < _liveHolder.childCount; i++)
        {
            _liveHolder.GetChild(i).GetComponent<Image>().sprite = Resources.Load<Sprite>("Syranex/VisualHints/Images/CodingLife");
            _liveHolder.GetChild(i).GetComponent<Image>().preserveAspect = true;
        }
    }

    /// <summary>
    /// Animates losing a life: the character slides into heart 3 - Attempts, the heart shrinks to
    /// nothing, turns grey and gets its scale back, and the character returns to the start unless
    /// the wall marker is blinking. _startAnimation is set during this so CloseErrorPanel waits.
    /// </summary>
    IEnumerator ShowLives(bool removeLive)
    {
        InitializeLives();
        // Hearts are used from the last child back: the first attempt takes child 2, the second
        // child 1; the third is greyed directly in ShowErrorPanel.
        int child = 3 - Attempts;

        yield return new WaitForSeconds(0.5f);

        if (Attempts < 3)
        {
            SyranexAudioManager.Instance.Play("loosinglife");
            _startAnimation = true;
            Vector3 fade = Vector3.zero;
            Vector3 start = _liveHolder.GetChild(child).GetComponent<RectTransform>().localScale;
            // Parenting the character to the heart makes Vector2.zero below mean the heart's
            // position, so the lerp moves it into the heart over 0.8 seconds.
            _movechar.gameObject.transform.SetParent(_liveHolder.transform.GetChild(child).transform);
            Vector2 startpos = _movechar.anchoredPosition;
            float lerp = 0;
            float time = 0.8f;
            while(lerp < 1)
            {
                lerp += Time.deltaTime * (1 / time);
                _movechar.anchoredPosition = Vector3.Lerp(startpos, Vector2.zero, lerp);
                yield return new WaitForEndOfFrame();
            }
            // The character goes back under the hint panel, hidden, so the heart can shrink
            // without it.
            _movechar.gameObject.transform.SetParent(_visualHintCreator.GetVisualHintPanel().transform);
            _movechar.gameObject.SetActive(false);
            // Runs at most once, because removeLive is cleared inside, and not at all when the
            // heart is already grey.
            while (removeLive && _liveHolder.GetChild(child).GetComponent<Image>().color != new Color(0,0,0,0.4f))
            {
                lerp = 0;
                time = 0.4f;
                while (lerp < 1)
                {
                    lerp += Time.deltaTime * (1 / time);
                    _liveHolder.GetChild(child).GetComponent<RectTransform>().localScale = Vector3.Lerp(start, fade, lerp);
                    yield return new WaitForEndOfFrame();
                }
                removeLive = false;
                _liveHolder.GetChild(child).GetComponent<Image>().color = new Color(0, 0, 0, 0.4f);
            }
            _liveHolder.GetChild(child).GetComponent<RectTransform>().localScale = start;
        }

        yield return new WaitForEndOfFrame();
        // With a wall marker blinking, the character stays hidden until CloseErrorPanel brings it
        // back.
        if (_blinkActive == false)
        {
            _movechar.anchoredPosition = _posBuffer;
            _movechar.gameObject.SetActive(true);
        }
        Vector3 finalScale = _errorPanel.transform.Find("TryAgainButton").GetComponent<RectTransform>().localScale;
        _startAnimation = false;
    }

    /// <summary>
    /// Scales pt from start to shrink and back, 0.4 seconds each way, for as long as _startShrink
    /// stays set; a destroyed object ends the inner loops. Clearing _startShrink stops every bounce
    /// at once, the path tiles and the tutorial hand alike.
    /// </summary>
    IEnumerator MakeObjectBounce(GameObject pt, Vector3 start, Vector3 shrink)
    {
        float time = 0.4f;
        float rate = 1f / time;

        while (_startShrink)
        {
            float i = 0;
            while (i < 1 && pt != null)
            {
                i += Time.deltaTime * rate;
                pt.GetComponent<RectTransform>().localScale = Vector3.Lerp(start, shrink, i);
                yield return new WaitForEndOfFrame();
            }
            i = 0;
            while (i < 1 && pt != null)
            {
                i += Time.deltaTime * rate;
                pt.GetComponent<RectTransform>().localScale = Vector3.Lerp(shrink, start, i);
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Switches the object's inner image between transparent and opaque every 0.2 seconds while
    /// _blinkActive is set and the object exists, then destroys the wall marker if it still exists.
    /// </summary>
    IEnumerator MakeObjectBlink(GameObject go)
    {

        float time = 0.2f;
        _blinkActive = true;

        Color col = go.transform.GetChild(0).GetComponent<Image>().color;
        while (go != null && _blinkActive == true)
        {
            col.a = 0;
            if (go != null)
            {
                go.transform.GetChild(0).GetComponent<Image>().color = col;
                yield return new WaitForSeconds(time);
            }
            col.a = 1;
            if (go != null)
            {
                go.transform.GetChild(0).GetComponent<Image>().color = col;
                yield return new WaitForSeconds(time);
            }
        }
        if (_hittingWall != null)
        {
            Destroy(_hittingWall);
        }
    }

    /// <summary>
    /// Closes the error panel unless a life animation is running. It restores the command panel's
    /// sibling order, brings the character back to the start, resets the facing, unlocks editing
    /// and stops the blink and bounce loops through their flags.
    /// </summary>
    public void CloseErrorPanel()
    {
        if (!_startAnimation)
        {
            SyranexAudioManager.Instance.Play("commandclick");
            // Puts the command panel back at the sibling index ShowErrorPanel stored.
            _commandPanel.transform.SetSiblingIndex(_childIndexOfCommands);
            _errorPanel.transform.SetAsLastSibling();
            _errorPanel.SetActive(false);

           _startLerping = false;
           // Either flag means ShowErrorPanel ran, which may have left the character hidden or
           // away from the start.
           if (_blinkActive || _startShrink)
          {
                _movechar.anchoredPosition = _posBuffer;
                _movechar.gameObject.SetActive(true);
          }
          if (_direction != null)
          {
              _direction.transform.eulerAngles = new Vector3(0, 0, _startZrot);
          }

          _executing = false;
          _cancelButton.interactable = true;

          _blinkActive = false;
          _startShrink = false;


          if (_hittingWall != null)
          {
              StopCoroutine(MakeObjectBlink(_hittingWall));
              Destroy(_hittingWall);
          }
          // The goal tile hidden during the run is shown again for the next try.
          SetCheckpoints();
        }
    }

    public IEnumerator ResetLives()
    {
        // The hearts lost before a tutorial detour stay grey for the question after it.
        for (int i = BufferAttempts; i < _liveHolder.transform.childCount; i++)
        {
            // Example with 3 hearts and BufferAttempts 1: i runs 1 and 2, whitening children 1 and
            // 0, and child 2, the heart lost before the tutorial, stays grey. One heart changes
            // per frame.
            _liveHolder.GetChild(_liveHolder.transform.childCount - 1 - i).GetComponent<Image>().color = Color.white;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// After one frame, once the path grid exists, it derives the starting facing from the first
    /// two path cells, creates the direction arrow half a cell toward the second cell and starts
    /// its blinking. The path needs at least two cells.
    /// </summary>
    public IEnumerator Setup3forwardTurns()
    {
        yield return new WaitForEndOfFrame();

        _countOfTurns = 0;

        var path = _visualHintCreator.GetVisualHintPanel().transform.Find("pathgrid");
        var pathGrid = path.GetComponent<SyranexVisualHintGrid>();

        int currentColumn = (int)pathGrid.path[0].x;
        int currentRow = (int)pathGrid.path[0].y;

        int nextColumn = (int)pathGrid.path[1].x;
        int nextRow = (int)pathGrid.path[1].y;

        Rect rect = SyranexVisualHintManager.GetRectOfCurrentCommand(currentColumn, currentRow);
        float offset = (pathGrid.cellSize + pathGrid.spacing) / 2;
        rect.width = pathGrid.cellSize / 3;
        rect.height = pathGrid.cellSize / 3;
        
        // The first path step sets the facing: a column increase is 0 (right), a decrease 180
        // (left).
        if(currentColumn + 1 == nextColumn)
        {
            _startZrot = 0;
            rect.x += offset;
        }
        else if (currentColumn - 1 == nextColumn)
        {
            _startZrot = 180;
            rect.x -= offset;
        }
        else if (currentRow + 1 == nextRow)
        {
            // Rows grow downward, so a row increase faces 270 (down) and a decrease faces 90 (up).
            _startZrot = 270;
            rect.y -= offset;
        }
        else if (currentRow - 1 == nextRow)
        {
            _startZrot = 90;
            rect.y += offset;
        }
        // _direction is read by DrawArrowCommands, MoveChar and ShowErrorPanel as the character's
        // facing.
        _direction = SyranexVisualHintManager.CreateImageObject("direction", GridArrowSprite, rect, _startZrot);
        _direction.transform.GetChild(0).GetComponent<Image>().color = new Color(0.71f, 0.71f, 0.71f, 0.6f);
        _blinkRed = true;
        StartCoroutine(BlinkRed());
    }

    /// <summary>
    /// Switches the direction arrow between its starting grey and a dark colour every 0.2 seconds
    /// while _blinkRed is set and the arrow exists.
    /// </summary>
    IEnumerator BlinkRed()
    {
        Color col = _direction.transform.GetChild(0).GetComponent<Image>().color;
        float time = 0.2f;
        while (_direction != null && _blinkRed == true)
        {
            if (_direction != null)
            {
                _direction.transform.GetChild(0).GetComponent<Image>().color = col;
                yield return new WaitForSeconds(time);
            }
            if (_direction != null)
            {
                _direction.transform.GetChild(0).GetComponent<Image>().color = new Color(0, 0, 0, 0.6f);
                yield return new WaitForSeconds(time);
            }
        }
    }

    /// <summary>
    /// Builds the command buttons for a question: lays out the grid, instantiates one prefab per
    /// command for the tag and type, sets labels and rotations, names each button with the command
    /// MoveChar and DrawArrowCommands switch on, and wires index buttons to OpenIndexPanel and the
    /// rest to AddCommand.
    /// </summary>
    public void SetupCommandUI(string tag, string type)
    {
        InitializeLives();
        // The type starts with its command count: "4directions" and "4directionsIndex" give 4,
        // "3forwardTurns" gives 3.
        int numOfComs = int.Parse(type.Substring(0, 1));
        Vector2 gridsize = _commandButtonsPanel.GetComponent<RectTransform>().rect.size;
        _commandButtonsPanel.GetComponent<GridLayoutGroup>().spacing = new Vector2(20, 20);
        // Portrait stacks buttons in rows of the full width, except picture buttons, which use two
        // square columns; landscape uses two columns 80 units high.
        if (SyranexSetupController.Instance.IsPortraitMode == true)
        {
            if(type == "3forwardTurns")
            {
                _commandButtonsPanel.GetComponent<GridLayoutGroup>().cellSize = new Vector2(gridsize.x, gridsize.y / numOfComs - 20);
            }
            else
            {
                if (tag == "picture")
                {
                    _commandButtonsPanel.GetComponent<GridLayoutGroup>().cellSize = new Vector2(gridsize.x / 2 - 20, gridsize.x / 2 - 20);
                }
                else
                {
                    _commandButtonsPanel.GetComponent<GridLayoutGroup>().cellSize = new Vector2(gridsize.x, gridsize.y / numOfComs - 20);
                }
            }

        }     
        else if (SyranexSetupController.Instance.IsPortraitMode == false)
        {
            _commandButtonsPanel.GetComponent<GridLayoutGroup>().spacing = new Vector2(20, 40);
            _commandButtonsPanel.GetComponent<GridLayoutGroup>().cellSize = new Vector2(gridsize.x / 2 - 20, 80);
        }
        else
        {
            _commandButtonsPanel.GetComponent<GridLayoutGroup>().cellSize = new Vector2((gridsize.x - 20), (gridsize.y / numOfComs - 20));
        }

        // Creation of Commands
        for (int i = 0; i < numOfComs; i++)
        {
            // Button order is fixed: index 0 right, 1 up, 2 left, 3 down, or forward, turn left,
            // turn right. The picture rotation 90 * i then matches the angles ShowErrorPanel
            // reads.
            GameObject go = null;
            if (tag == "picture")
            {
                go = Instantiate(PictureCom);
                go.transform.GetChild(2).GetComponent<RectTransform>().Rotate(0, 0, 90f * i);
            }
            else if (tag == "hybrid")
            {
                go = Instantiate(HybridCom);
                if (type == "4directions")
                {
                    go.transform.GetChild(2).GetComponent<RectTransform>().Rotate(0f, 0f, 90f * i);
                    if(i == 0)
                    {
                        go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveright"] + "();";
                    }
                    else if(i == 1)
                    {
                        go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveup"] + "();";
                    }
                    else if (i == 2)
                    {
                        go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveleft"] + "();";
                    }
                    else
                    {
                        go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["movedown"] + "();";

                    }
                }
                else if (type == "3forwardTurns")
                {
                    if(i == 0)
                    {
                        go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveforward"] + "();";
                        go.transform.GetChild(2).GetComponent<RectTransform>().Rotate(0, 0, 90f);
                    }    
                    else if (i == 1)
                    {
                        go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["turnleft"] + "();";
                        go.transform.GetChild(2).GetComponent<Image>().sprite = GridTurnArrowSprite;
                    }
                    else if (i == 2)
                    {
                        go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["turnright"] + "();";
                        go.transform.GetChild(2).GetComponent<Image>().sprite = GridTurnArrowSprite;
                        go.transform.GetChild(2).GetComponent<RectTransform>().Rotate(0, 180, 0);
                    }
                }
            }
            else if(tag == "text")
            {
                if (type == "3forwardTurns")
                {
                    go = Instantiate(TextCom);
                    if (i == 0)
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveforward"] + "(1);";
                    }
                    else if (i == 1)
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["turnleft"] + "(1);";
                    }
                    else if (i == 2)
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["turnright"] + "(1);";
                    }
                }
                else if (type == "4directions")
                {
                    go = Instantiate(TextCom);
                    if (i == 0)
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveright"] + "(1);";
                    }
                    else if (i == 1)
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveup"] + "(1);";
                    }
                    else if (i == 2)
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveleft"] + "(1);";
                    }
                    else
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["movedown"] + "(1);";

                    }
                }
                else if (type == "4directionsIndex")
                {
                    // Index buttons show only the command name; the "(n);" part is added to the
                    // console line once a count is chosen.
                    go = Instantiate(IndexCom);
                    if (i == 0)
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveright"];
                    }
                    else if (i == 1)
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveup"];
                    }
                    else if (i == 2)
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveleft"];
                    }
                    else
                    {
                        go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["movedown"];
                    }
                    _setMoveIndexValue = -1;
                }
            }
            
            // Parented with worldPositionStays false so the GridLayoutGroup places the button.
            go.transform.SetParent(_commandButtonsPanel.transform, false);
            
            // naming commands for readability in the UI AS WELL as setting the logic function of each button.
            if(type == "4directions" || type == "4directionsIndex")
            {
                // The names are what every command switch in this class matches, so they must stay
                // in step with the order above.
                if (i == 0)
                {
                    go.name = "right";
                }
                else if (i == 1)
                {
                    go.name = "up";
                }
                else if (i == 2)
                {
                    go.name = "left";
                }
                else
                {
                    go.name = "down";
                }
            }
            else if (type == "3forwardTurns")
            {
                if (i == 0)
                {
                    go.name = "forward";
                }
                else if (i == 1)
                {
                    go.name = "turnleft";
                }
                else if (i == 2)
                {
                    go.name = "turnright";
                }
            }
            // Index buttons open the count panel first; GetIndexValue then calls AddCommand with
            // the chosen count.
            if (type == "4directionsIndex")
            {
                go.transform.GetComponent<Button>().onClick.AddListener(() => { OpenIndexPanel(go); });
            }
            else
            {
                go.GetComponent<Button>().onClick.AddListener(() => { AddCommand(go); });
            }
        }
    }

    /// <summary>
    /// After one frame, switches the command labels to auto-size with a zero size delta and forces
    /// the canvas layout, so the swapped tutorial buttons lay out their text again.
    /// </summary>
    IEnumerator SetSameFontSizeInCommands(int numOfComs)
    {
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < numOfComs; i++)
        {
            _commandButtonsPanel.transform.GetChild(i).Find("Text").GetComponent<TextMeshProUGUI>().autoSizeTextContainer = true;
            _commandButtonsPanel.transform.GetChild(i).Find("Text").GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            Canvas.ForceUpdateCanvases();
        }

        for (int i = 0; i < numOfComs; i++)
        {
            Canvas.ForceUpdateCanvases();
        }
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Opens the count panel for an index command, covering the rest of the panel with _coverUp,
    /// and wires each of its buttons to GetIndexValue with the pressed command.
    /// </summary>
    void OpenIndexPanel(GameObject com)
    {
        GameObject go = Instantiate(IndexPanel);
        _coverUp.SetActive(true);
        Vector2 vec = go.GetComponent<RectTransform>().anchoredPosition;
        float y = 358f;
        if (SyranexSetupController.Instance.IsPortraitMode == true)
        {
            y = 358f;
        }
        else
        {
            y = 256f;
            vec.x = -14f;
        }
        vec.y = y;
        go.GetComponent<RectTransform>().anchoredPosition = vec;
        // Parented first to the command button without keeping world position, so the offset above
        // is relative to that button, then moved under the command panel keeping its screen
        // position.
        go.transform.SetParent(com.transform, false);
        go.transform.SetParent(_commandPanel.transform, true);
        foreach (Transform child in go.transform)
        {
            child.GetComponent<Button>().onClick.AddListener(() => { GetIndexValue(child.gameObject, go, com); }); 
        }

        if (SyranexQuestionsBase.Instance.IsTutorial)
        {
            PlaceTutorialHandOnCommand((SyranexQuestionsBase.Instance as SyranexQuestionsProg).CurrentTutorialId, _tutorialStepCount);
        }
    }

    /// <summary>
    /// Handles a press in the count panel. A button named with Delete just closes the panel; any
    /// other button sets _setMoveIndexValue from its label, shows the count on the command button,
    /// adds the command and closes the panel. The cover is removed either way.
    /// </summary>
    void GetIndexValue(GameObject go, GameObject panel, GameObject com)
    {
        SyranexAudioManager.Instance.Play("commandclick");
        if (go.name.Contains("Delete"))
        {
            Destroy(panel.gameObject);
        }
        else
        {
            _setMoveIndexValue = int.Parse(go.transform.GetChild(0).GetComponent<Text>().text);
            // An int plus a string concatenates, so a count of 3 shows as "03".
            com.transform.GetChild(6).GetComponent<Text>().text = 0 + _setMoveIndexValue.ToString();
            AddCommand(com);
             
            Destroy(panel.gameObject);
        }
        _coverUp.SetActive(false);
    }

    /// <summary>
    /// Creates the pointing hand for a tutorial, restarts the step script at 0, places the hand for
    /// step 0 and starts its bounce.
    /// </summary>
    public void InstantiateTutoHandPrefab()
    {
        if (SyranexQuestionsBase.Instance.IsTutorial)
        {
            _tutorialHand = Instantiate(TotuHandPrefab);
            if(SyranexSetupController.Instance.IsPortraitMode == false)
            {
                _tutorialHand.GetComponent<RectTransform>().anchoredPosition = new Vector2(112f, -40f);
                _tutorialHand.GetComponent<RectTransform>().eulerAngles = new Vector3(0f, 0f, 45f);
            }
            else
            {
                _tutorialHand.GetComponent<RectTransform>().anchoredPosition = new Vector2(70f, -100f);
            }
            _tutorialStepCount = 0;
            PlaceTutorialHandOnCommand((SyranexQuestionsBase.Instance as SyranexQuestionsProg).CurrentTutorialId, _tutorialStepCount);
            _tutorialHand.transform.localScale = Vector3.one;

            _startShrink = true;
            StartCoroutine(MakeObjectBounce(_tutorialHand, Vector3.one, new Vector3(0.8f, 0.8f, 1)));
        }
    }

    /// <summary>
    /// Enables only the command button at 1-based position number and disables the others; 0
    /// disables all of them. Index buttons are switched through Button.enabled, others through
    /// ToggleButton.
    /// </summary>
    void DisableOtherCommands(int number)
    {
        for (int i = 0; i < _commandButtonsPanel.transform.childCount; i++)
        {
            if (number - 1 == i && number > 0)
            {
                (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton(_commandButtonsPanel.transform.GetChild(i).gameObject, true);
            }
            else if(SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directionsIndex")
            {
                _commandButtonsPanel.transform.GetChild(i).GetComponent<Button>().enabled = false;
            }
            else
            {
                (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton(_commandButtonsPanel.transform.GetChild(i).gameObject, false);

            }
        }
    }

    /// <summary>
    /// Re-enables every command button, undoing DisableOtherCommands, with the same split between
    /// index buttons and the rest.
    /// </summary>
    void EnableCommands()
    {
        for (int i = 0; i < _commandButtonsPanel.transform.childCount; i++)
        {
            if (SyranexQuestionsBase.Instance.CurrentQuestion.varVals["typeOfCommands"] == "4directionsIndex")
            {
                _commandButtonsPanel.transform.GetChild(i).GetComponent<Button>().enabled = true;
            }
            else
            {
                (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton(_commandButtonsPanel.transform.GetChild(i).gameObject, true);
            }
        }
    }

    /// <summary>
    /// With both anchors on one point, anchoredPosition becomes an offset from that point of the
    /// parent.
    /// </summary>
    void SetAnchorsForHand(Vector2 placement)
    {
        _tutorialHand.GetComponent<RectTransform>().anchorMax = placement;
        _tutorialHand.GetComponent<RectTransform>().anchorMin = placement;
    }

    /// <summary>
    /// Points the hand at the Play button and makes Play the only enabled control. The hand is
    /// positioned while parented to the button, then moved under the question panel; SetParent
    /// keeps its world position, so it stays beside the button.
    /// </summary>
    void SetHandOnPlaybutton()
    {
        GameObject button = (SyranexQuestionsBase.Instance as SyranexQuestionsProg).PlayButton;
        Vector2 offset;
        if (SyranexSetupController.Instance.IsPortraitMode == false)
        {
            offset = (new Vector2(105f, -40f));
            _tutorialHand.GetComponent<RectTransform>().eulerAngles = new Vector3(0f, 0f, 45f);
        }
        else
        {
            offset = (new Vector2(50f, -65f));
        }
        Vector2 placement = new Vector2(0.5f, 0.5f);

        _tutorialHand.transform.SetParent(button.transform);
        SetAnchorsForHand(placement);
        _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset;
        DisableOtherCommands(0);
        (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ToggleButton((SyranexQuestionsBase.Instance as SyranexQuestionsProg).PlayButton, true);
        _tutorialHand.transform.SetParent(_progPanel.transform);
    }

    /// <summary>
    /// Runs one step of a tutorial script: for tutorial id and stepCount it places the hand and
    /// enables only the button that step expects. Each call advances _tutorialStepCount by one, so
    /// each allowed press moves to the next step, and the final branch parks the hand on the
    /// tutorial panel. The command panel needs at least three buttons.
    /// </summary>
    void PlaceTutorialHandOnCommand(TutorialId id, int stepCount)
    {
        // Just vectors for easy setting of hand in a stepCount;
        Vector2 placement = new Vector2(0.12f, 0.75f);
        if (SyranexSetupController.Instance.IsPortraitMode == false)
        {
            placement = new Vector2(0.12f, 0.4f);
        }
        Vector2 offsetDown;
        if (SyranexSetupController.Instance.IsPortraitMode)
        {
            offsetDown = new Vector2(150f, -370);
        }
        else
        {
            offsetDown = new Vector2(210f, -343);
        }
        // Hand positions are the command buttons' own anchored positions; offset4 stays zero when
        // there are only three buttons.
        Vector2 offset1 = _commandButtonsPanel.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition; //1st Command (move/forward)
        Vector2 offset2 = _commandButtonsPanel.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition; //2nd Command (turnLeft);
        Vector2 offset3 = _commandButtonsPanel.transform.GetChild(2).GetComponent<RectTransform>().anchoredPosition; //3rd Command (turnRight);
        Vector2 offset4 = Vector2.zero;
        if(_commandButtonsPanel.transform.childCount > 3)
        {
            offset4 = _commandButtonsPanel.transform.GetChild(3).GetComponent<RectTransform>().anchoredPosition; //4th Command (moveDown);
        }

        // The cancel button stays locked for the whole tutorial; StopTutorial unlocks it.
        _cancelButton.interactable = false;

        switch (id)
        {
            case TutorialId.PART_07:
                _deleteButton.SetActive(false);
                if (stepCount == 0)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset4;
                    DisableOtherCommands(4);
                }
                else if(stepCount == 1)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset3;
                    DisableOtherCommands(3);
                }
                else if(stepCount == 2)
                {
                    // Step 2 of this script brings in the delete button and moves the hand onto
                    // it.
                    StartCoroutine(ShowDeleteButton());
                }
                else if (stepCount == 3)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().eulerAngles = new Vector3(0, 0, 45f);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                    _deleteButton.SetActive(true);
                    _deleteButton.GetComponent<Button>().interactable = false;

                }
                else if (stepCount == 4)
                {
                    SetHandOnPlaybutton();
                    _deleteButton.SetActive(true);
                    _deleteButton.GetComponent<Button>().interactable = false;
                }
                else
                {
                    _tutorialHand.transform.SetParent(_tutorialPanel.transform);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offsetDown;
                    _deleteButton.SetActive(true);
                    _deleteButton.GetComponent<Button>().interactable = false;
                }
                break;
            case TutorialId.PART_01:
                if (stepCount == 0)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset4;
                    DisableOtherCommands(4);
                }
                else if (stepCount == 1)
                {
                    SetHandOnPlaybutton();
                }
                else
                {
                    _tutorialHand.transform.SetParent(_tutorialPanel.transform);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offsetDown;
                }
                break;
            case TutorialId.PART_02:
                if (stepCount == 0)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset4;
                    DisableOtherCommands(4);
                }
                else if (stepCount == 1)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 2)
                {
                    SetHandOnPlaybutton();
                }
                else
                {
                    _tutorialHand.transform.SetParent(_tutorialPanel.transform);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offsetDown;
                }
                break;
            case TutorialId.PART_03:
                // On a first-time tutorial step 0 swaps the buttons to hybrid ones, and
                // SwapCommandsButtons calls back with step 1 when done. Otherwise step 0 adds an
                // extra step here so the next call goes straight to step 2, as it does after the
                // swap.
                if (MonoInterface<QuestionInterface>.GetInstance().FirstTimeTutorial() == true && stepCount == 0)
                {
                    _swapToHybrid = true;
                    StartCoroutine(SwapCommandsButtons(TutorialId.PART_03));
                }
                else if (stepCount == 0 || stepCount == 1)
                {
                    _swapToHybrid = true;
                    if (stepCount == 0)
                    {
                        _tutorialStepCount += 1;
                    }
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 2)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset2;
                    DisableOtherCommands(2);
                }
                else if (stepCount == 3)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 4)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = (offset1 - new Vector2(-20, 0));
                }
                else if (stepCount == 5)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset4;
                    DisableOtherCommands(4);
                }
                else if (stepCount == 6)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 7)
                {
                    SetHandOnPlaybutton();
                }
                else
                {
                    _tutorialHand.transform.SetParent(_tutorialPanel.transform);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offsetDown;
                    // Leaving the script turns the hybrid swap off, so later console lines follow
                    // the question tag again.
                    _swapToHybrid = false;
                }
                break;
            case TutorialId.PART_06:
                if (MonoInterface<QuestionInterface>.GetInstance().FirstTimeTutorial() == true && stepCount == 0)
                {
                    // Same first-time swap as PART_03, but to text buttons.
                    _swapToText = true;
                    StartCoroutine(SwapCommandsButtons(TutorialId.PART_06));
                }
                else if (stepCount == 0 || stepCount == 1)
                {
                    _swapToText = true;
                    if (stepCount == 0)
                    {
                        _tutorialStepCount += 1;
                    }
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset3;
                    DisableOtherCommands(3);

                }
                else if (stepCount == 2)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset4;
                    DisableOtherCommands(4);
                }
                else if (stepCount == 3)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = (offset4 - new Vector2(-20, 0));
                    DisableOtherCommands(4);
                }
                else if(stepCount == 4)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 5)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = (offset1 - new Vector2(-20, 0));
                    DisableOtherCommands(1);
                }
                else if (stepCount == 6)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset4;
                    DisableOtherCommands(4);
                }
                else if (stepCount == 7)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = (offset4 - new Vector2(-20, 0));
                    DisableOtherCommands(4);
                }
                else if (stepCount == 8)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset4;
                    DisableOtherCommands(4);
                }
                else if (stepCount == 9)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 10)
                {
                    SetHandOnPlaybutton();
                }
                else
                {
                    _tutorialHand.transform.SetParent(_tutorialPanel.transform);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offsetDown;
                    _swapToText = false;
                }
                break;
            case TutorialId.PART_04:
                if (stepCount == 0)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 1)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset3;
                    DisableOtherCommands(3);
                }
                else if (stepCount == 2)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 3)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset2;
                    DisableOtherCommands(2);
                }
                else if (stepCount == 4)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 5)
                {
                    SetHandOnPlaybutton();
                }
                else
                {
                    _tutorialHand.transform.SetParent(_tutorialPanel.transform);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offsetDown;
                }
                break;
            case TutorialId.PART_08:
                if (stepCount == 0)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 1)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset3;
                    DisableOtherCommands(3);
                }
                else if (stepCount == 2)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 3)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset2;
                    DisableOtherCommands(2);
                }
                else if (stepCount == 4)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset1;
                    DisableOtherCommands(1);
                }
                else if (stepCount == 5)
                {
                    SetHandOnPlaybutton();
                }
                else
                {
                    _tutorialHand.transform.SetParent(_tutorialPanel.transform);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offsetDown;
                }
                break;
            // This is the 3 forward/turns question
            case TutorialId.PART_05:
                if (stepCount == 0)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset4;
                    DisableOtherCommands(4);
                }
                else if (stepCount == 1)
                {
                    // The hand goes under the command panel's last child and is made its last
                    // sibling, so the loop below, which stops one child short, leaves the hand out
                    // while disabling every button except index 2.
                    _tutorialHand.transform.SetParent(_commandPanel.transform.GetChild(_commandPanel.transform.childCount - 1), false);
                    _tutorialHand.transform.SetAsLastSibling();
                    for (int i = 0; i < _commandPanel.transform.GetChild(_commandPanel.transform.childCount - 1).childCount - 1; i++)
                    {
                        if (i != 2)
                        {
                            _commandPanel.transform.GetChild(_commandPanel.transform.childCount - 1).GetChild(i).GetComponent<Button>().enabled = false;
                        }
                    }
                    if (SyranexSetupController.Instance.IsPortraitMode)
                    {
                        _tutorialHand.GetComponent<RectTransform>().anchoredPosition = new Vector2(280, 32);
                    }
                    else
                    {
                        _tutorialHand.GetComponent<RectTransform>().anchoredPosition = new Vector2(280, 139);
                        _tutorialHand.GetComponent<RectTransform>().eulerAngles = Vector3.zero;

                    }
                    DisableOtherCommands(0);
                }
                else if (stepCount == 2)
                {
                    SetHandOnPlaybutton();
                }
                else
                {
                    _tutorialHand.transform.SetParent(_tutorialPanel.transform);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offsetDown;
                }
                break;
            case TutorialId.PART_09:

                if (stepCount == 0)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    SetAnchorsForHand(placement);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset3;
                    DisableOtherCommands(3);
                }
                else if (stepCount == 1)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset2;
                    DisableOtherCommands(2);
                }
                else if (stepCount == 2)
                {
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offset3;
                    DisableOtherCommands(3);
                }
                else if (stepCount == 3)
                {
                    GameObject conLine = _console.transform.GetChild(1).transform.gameObject;

                    conLine.GetComponent<Button>().onClick.AddListener(() => { HighlightCommandInConsole(conLine); });

                    _tutorialHand.transform.SetParent(_console.transform.GetChild(1).transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = new Vector2(130, -120);
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = new Vector2(-139, -267);
                    DisableOtherCommands(0);
                }
                else if (stepCount == 4)
                {
                    _console.transform.GetChild(1).transform.GetComponent<Button>().onClick.RemoveAllListeners();
                    _tutorialHand.transform.SetParent(_commandPanel.transform, false);
                    Vector2 vec = _deleteButton.transform.localPosition;
                    if (SyranexSetupController.Instance.IsPortraitMode)
                    {
                        vec += new Vector2(50, -100);
                    }
                    else
                    {
                        vec += new Vector2(110, -60);
                    }
                    _tutorialHand.transform.localPosition = vec;
                    DisableOtherCommands(0);
                    _deleteButton.GetComponent<Button>().interactable = true;
                }
                else if (stepCount == 5)
                {
                    SetHandOnPlaybutton();
                }
                else
                {
                    _tutorialHand.transform.SetParent(_tutorialPanel.transform);
                    _tutorialHand.GetComponent<RectTransform>().anchoredPosition = offsetDown;
                }
                break;
        }
        // Every branch ends here, so each call moves the script one step forward.
        _tutorialStepCount += 1;
    }

    /// <summary>
    /// Shows the delete button growing from 10 percent to full size over 0.8 seconds while the hand
    /// slides onto it, and makes delete the only enabled control.
    /// </summary>
    IEnumerator ShowDeleteButton()
    {
        _deleteButton.SetActive(true);
        Vector2 start = _tutorialHand.GetComponent<RectTransform>().anchoredPosition;
        Vector2 end = _deleteButton.transform.localPosition;
        if (SyranexSetupController.Instance.IsPortraitMode)
        {
            end += new Vector2(50, -395);
        }
        else
        {
            end += new Vector2(45, -550);
            _tutorialHand.GetComponent<RectTransform>().eulerAngles = Vector3.zero;
        }
        Vector2 placement = new Vector2(0.5f, 0.5f);
        SetAnchorsForHand(placement);
        DisableOtherCommands(0);
        _deleteButton.GetComponent<Button>().interactable = true;
        float time = 0.8f;
        float rate = 1f / time;
        float i = 0;
        while (i < 1)
        {
            i += Time.deltaTime * rate;
            _deleteButton.transform.localScale = Vector2.Lerp(new Vector2(0.1f, 0.1f), Vector2.one, i);
            _tutorialHand.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(start, end, i);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Replaces the command buttons one by one with hybrid (PART_03) or text (PART_06) buttons in
    /// the same positions, 0.5 seconds apart, keeping them disabled, then refits their labels,
    /// re-enables them and continues the tutorial script.
    /// </summary>
    IEnumerator SwapCommandsButtons(TutorialId tutoId)
    {
        ToggleCommandButtons(false);
        yield return new WaitForSeconds(0.6f);
        int siblingIndex = 0;
        Vector2 gridsize = _commandButtonsPanel.GetComponent<RectTransform>().rect.size;

        for (int i = 0; i < _commandButtonsPanel.transform.childCount; i++)
        {
            siblingIndex = _commandButtonsPanel.transform.GetChild(i).GetSiblingIndex();
            // Destroy is deferred, so the old button still counts as child i here; the 0.5-second
            // wait below lets it go before the next index is read.
            Destroy(_commandButtonsPanel.transform.GetChild(i).gameObject);
            GameObject go = null;
            if (tutoId == TutorialId.PART_03)
            {
                go = Instantiate(HybridCom);
                if (SyranexSetupController.Instance.IsPortraitMode)
                {
                    _commandButtonsPanel.GetComponent<GridLayoutGroup>().cellSize = new Vector2(gridsize.x, gridsize.y / 4 - 20);
                }
                go.transform.GetChild(2).GetComponent<RectTransform>().Rotate(0, 0, 90f * i);
                if (i == 0)
                {
                    go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveright"] + "();";
                    go.name = "right";
                }
                else if (i == 1)
                {
                    go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveup"] + "();";
                    go.name = "up";
                }
                else if (i == 2)
                {
                    go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveleft"] + "();";
                    go.name = "left";
                }
                else
                {
                    go.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["movedown"] + "();";
                    go.name = "down";
                }
            }
            else if (tutoId == TutorialId.PART_06)
            {
                go = Instantiate(TextCom);
                if (i == 0)
                {
                    go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveright"] + "(1);";
                    go.name = "right";
                }
                else if (i == 1)
                {
                    go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveup"] + "(1);";
                    go.name = "up";
                }
                else if (i == 2)
                {
                    go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["moveleft"] + "(1);";
                    go.name = "left";
                }
                else
                {
                    go.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["movedown"] + "(1);";
                    go.name = "down";
                }
            }
            go.transform.SetParent(_commandButtonsPanel.transform, false);
            // The new button takes the old one's place; the old one moves one index down until it
            // is gone.
            go.transform.SetSiblingIndex(siblingIndex);
            go.transform.GetComponent<Button>().enabled = false;
            go.GetComponent<Button>().onClick.AddListener(() => { AddCommand(go); });
            yield return new WaitForSeconds(0.5f);
        }
        StartCoroutine(SetSameFontSizeInCommands(_commandButtonsPanel.transform.childCount));
        Canvas.ForceUpdateCanvases();
        ToggleCommandButtons(true);
        // Continues the script at the step count the swap started from, plus the one
        // PlaceTutorialHandOnCommand added.
        PlaceTutorialHandOnCommand((SyranexQuestionsBase.Instance as SyranexQuestionsProg).CurrentTutorialId, _tutorialStepCount);
    }

    /// <summary>
    /// Enables or disables every command button through Button.enabled only.
    /// </summary>
    void ToggleCommandButtons(bool show)
    {
        for (int i = 0; i < _commandButtonsPanel.transform.childCount; i++)
        {
            _commandButtonsPanel.transform.GetChild(i).GetComponent<Button>().enabled = show;
        }
    }

    /// <summary>
    /// Runs the next tutorial step and then waits for the end of the frame.
    /// </summary>
    IEnumerator SkipAStep()
    {
        PlaceTutorialHandOnCommand((SyranexQuestionsBase.Instance as SyranexQuestionsProg).CurrentTutorialId, _tutorialStepCount);
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Leaves a question for its subtopic tutorial unless a tutorial or a run is active: it stores
    /// the question and the lives used so far, marks tutorial mode, closes any open count panel and
    /// resets for the tutorial question.
    /// </summary>
    public void ShowToturialForSubtopic()
    {
        if (!SyranexQuestionsBase.Instance.IsTutorial && _executing == false)
        {
            SyranexAudioManager.Instance.Play("tutorialbutton");
            _cancelButton.gameObject.SetActive(false);
            SyranexQuestionsBase.Instance.PreviousQuestion = (SyranexQuestionsBase.Instance as SyranexQuestionsProg).CurrentQuestion;
            // Restored by ResetQuestionPanel for the next question after the tutorial, so leaving
            // does not give back lost lives.
            BufferAttempts = Attempts;
            SyranexQuestionsBase.Instance.IsTutorial = true;
            TutorialButtonPressed = true;
            DestroyIndexPanel();
            (SyranexQuestionsBase.Instance as SyranexQuestionsProg).WaitForQuestionPanelReset = true;

            StartCoroutine((SyranexQuestionsBase.Instance as SyranexQuestionsProg).ResetForNextProgQuestion());
        }
    }

    /// <summary>
    /// Ends a tutorial unless a run is active: removes the hand, stops its bounce through
    /// _startShrink, unlocks the buttons and sets the player's subtopic before loading the next
    /// question.
    /// </summary>
    public void StopTutorial()
    {
        if (_executing == false)
        {
            SyranexAudioManager.Instance.Play("tutorialbutton");
            (SyranexQuestionsBase.Instance as SyranexQuestionsProg).ResetAfterTutorial();

            _startShrink = false;
            if (_tutorialHand != null)
            {
                Destroy(_tutorialHand.gameObject);
            }
            DestroyIndexPanel();
            EnableCommands();
            _cancelButton.interactable = true;
            _cancelButton.gameObject.SetActive(true);
            _deleteButton.GetComponent<Button>().interactable = true;
            EndingTutorial = true;
            // Reports the subtopic of the finished tutorial for this device, with
            // SyranexErrorHandler receiving the success or error result.
            StartCoroutine(MonoInterface<PlayerInterface>.GetInstance().SetPlayerSubtopic(MonoInterface<QuestionInterface>.GetInstance().SubtopicIdFromTutorial(), SyranexSetupController.Instance.DeviceId(), SyranexSetupController.Instance.PushNotificationToken(), Syranex.Core.Subject.SubjectType.PROGRAMMING, new Action<string>(SyranexErrorHandler.OnSetPlayerSubtopicInfo), new Action<string, System.Object>(SyranexErrorHandler.OnSetPlayerSubtopicError)));
            StartCoroutine((SyranexQuestionsBase.Instance as SyranexQuestionsProg).ResetForNextProgQuestion());

            if (_tutorialPanel.activeSelf == true)
            {
                _tutorialPanel.SetActive(false);
            }
        }
    }



    /// <summary>
    /// Shows the tutorial completion panel with the player's saved avatar and a localised message,
    /// then runs the next script step, which parks the hand on this panel.
    /// </summary>
    public void OpenTutorialPanel()
    {
        var avatarImage = _tutorialPanel.transform.Find("AvatarImage").GetComponent<Image>();

        if (SyranexSetupController.Instance.IsPortraitMode == true)
        {
            avatarImage.rectTransform.anchoredPosition = new Vector2(-14, 194);
        }
        else
        {
            avatarImage.rectTransform.anchoredPosition = new Vector2(-14, 18);
        }
        // The avatar index is stored per player id; 0 is used when none was saved.
        var avatarIndex = PlayerPrefs.GetInt("skidosavatar_" + MonoInterface<PlayerInterface>.GetInstance().GetPlayerId(), 0);
        SyranexPlayerCreator.Instance.ShowAvatarWithIndex(avatarIndex, avatarImage, SyranexSettings.AvatarPose.Happy);
        _tutorialPanel.SetActive(true);
        _tutorialPanel.transform.SetAsLastSibling();
        SyranexAudioManager.Instance.Play("highscore_win");
        _tutorialPanel.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = SyranexLocalisation.Instance.ProgPanelTexts["Tutorial completed!"];
        PlaceTutorialHandOnCommand((SyranexQuestionsBase.Instance as SyranexQuestionsProg).CurrentTutorialId, _tutorialStepCount);
    }
    /// <summary>
    /// Unity names instantiated copies with a "(Clone)" suffix, so this finds a count panel opened
    /// by OpenIndexPanel and removes it together with the cover.
    /// </summary>
    void DestroyIndexPanel()
    {
        if(_commandPanel.transform.Find("IndexPanel(Clone)") != null)
        {
            Destroy(_commandPanel.transform.Find("IndexPanel(Clone)").gameObject);
            _coverUp.SetActive(false);
        }
    }


    /// <summary>
    /// Hands the completion and try-again button labels to SyranexLocalisation for the programming
    /// panel.
    /// </summary>
    void LocalisePanel()
    {
        List<TextMeshProUGUI> UIText = new List<TextMeshProUGUI>();

        UIText.Add(_tutorialPanel.transform.Find("Background").Find("CompleteButton").Find("Text").GetComponent<TextMeshProUGUI>());
        UIText.Add(_errorPanel.transform.Find("TryAgainButton").Find("Text").GetComponent<TextMeshProUGUI>());

        SyranexLocalisation.Instance.LocaliseUIPanel(UIText.ToArray(), SyranexLocalisation.LocalisePanelTypes.ProgPanel, null);
    }
}
