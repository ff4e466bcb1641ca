/*
 * Drives the on-screen task badge, made of an icon and a remaining-count label, along with a
 * sliding detail panel, all in response to player events. Init places the badge at the score
 * label's height, maps every TaskType to an icon sprite id, and subscribes to player and game
 * events. Showing and hiding both replay one appearance animation. Its event frame swaps the icon
 * in or out and refreshes the count, and its end deactivates the animation and, when hiding, the
 * whole badge. Task changes, progress and completion update the badge and the panel, while a
 * restart or the player dying hides only the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TaskContainer : SingletonBehaviour<TaskContainer>
{
    public tk2dSprite Icon;
    public PopupLabel CompleteCountLabel;
    public tk2dSpriteAnimator AppearanceAnimation;
    public TaskDetail Detail;

    [System.NonSerialized]
    private bool _isHiding;
    [System.NonSerialized]
    private bool _isInitialized;
    [System.NonSerialized]
    private Dictionary<TaskType, int> _taskIconIndexes = new Dictionary<TaskType, int>();

    public void Init()
    {
        if (_isInitialized)
        {
            return;
        }

        transform.ReplaceXYLocal(
            UICamera.Width - GameUI.Instance.PauseButton.transform.localPosition.x,
            GameUI.Instance.ScoreLabel.transform.localPosition.y);

        CompleteCountLabel.ScaleRange = new Range<float>(1.1f, 1.1f);

        CompleteCountLabel.transform.ReplaceXLocal((int)(Icon.GetWidth() + 10f * Consts.UI.Scale));

        Detail.transform.ReplaceXYLocal(
            x: 0,
            y: (int)(Icon.transform.localPosition.y - Icon.GetBounds().extents.y - 10 * Consts.UI.Scale));

        // Show sizes the panel's background for the first level's task and remembers that task,
        // and Hide(true) then deactivates the panel at once with no slide.
        Detail.Init();
        Detail.Show(Consts.Levels.List[0].Task);
        Detail.Hide(true);

        foreach (TaskType type in Enum.GetValues(typeof(TaskType)))
        {
            TaskType iconType;
            switch (type)
            {
                case TaskType.CollectBlowingOutPointsConsecutive:
                    iconType = TaskType.CollectBlowingOutPoints;
                    break;
                case TaskType.CollectColdPointsConsecutive:
                    iconType = TaskType.CollectColdPoints;
                    break;
                case TaskType.CollectWarmPointsConsecutive:
                    iconType = TaskType.CollectWarmPoints;
                    break;
                case TaskType.CollectPlateauPoints:
                    iconType = TaskType.CollectPoints;
                    break;
                default:
                    iconType = type;
                    break;
            }

            // Sprite names are "Task" plus the icon type's enum name, so
            // CollectColdPointsConsecutive resolves to "TaskCollectColdPoints".
            var name = "Task" + iconType;
            _taskIconIndexes.Add(type, Icon.GetSpriteIdByName(name));
        }

        AppearanceAnimation.AnimationCompleted += AppearanceAnimation_AnimationCompleted;
        AppearanceAnimation.AnimationEventTriggered += AppearanceAnimation_AnimationEventTriggered;
        Game.Player.StateChanged += Player_StateChanged;
        Game.Player.TaskChanged += Player_TaskChanged;
        Game.Player.TaskProgress += Player_TaskProgress;
        Game.Player.TaskCompleted += Player_TaskCompleted;
        Game.Player.PlateauReached += Player_PlateauReached;
        Game.Player.LevelCompleted += Player_LevelCompleted;
        Game.Instance.BeforeRestart += Game_BeforeRestart;

        _isInitialized = true;
    }

    /// <summary>
    /// Does nothing while already inactive. Otherwise, marking _isHiding makes the animation's
    /// event frame remove the icon and its completion deactivate the badge.
    /// </summary>
    private void Hide(bool immediate)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (immediate)
        {
            gameObject.SetActive(false);
        }
        else
        {
            _isHiding = true;
            AppearanceAnimation.gameObject.SetActive(true);
            AppearanceAnimation.Stop();
            AppearanceAnimation.Play();
        }
    }

    private void Show()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // Clearing _isHiding matters when a show interrupts a hide in progress, so the completion
        // callback does not deactivate the badge.
        _isHiding = false;
        AppearanceAnimation.gameObject.SetActive(true);
        AppearanceAnimation.Stop();
        AppearanceAnimation.Play();

        // Indexing requires a non-null current task. The icon stays off until the animation's
        // event frame turns it on, so the new sprite appears in step with the animation.
        Icon.SetSprite(_taskIconIndexes[Game.Player.Task.Type]);
        Icon.gameObject.SetActive(false);
    }

    void Start()
    {
        Init();
    }

    private void UpdateTask()
    {
        var player = Game.Player;
        // Remaining count is the target minus the completed amount, clamped to the range from zero
        // to the target. A target of 10 with 12 done shows 0, and 3 done shows 7.
        int count = Mathf.Clamp(player.Task.Count - player.TaskCompleteCount, 0, player.Task.Count);
        string str;

        // Score tasks use score formatting, consecutive tasks get a prefix such as "x 3", and all
        // others show the plain number.
        if (player.Task.Type == TaskType.CollectScore)
        {
            str = UI.GetFormattedScore(count);
        }
        else if (player.Task.IsConsecutive)
        {
            str = "x " + count;
        }
        else
        {
            str = count.ToString();
        }

        CompleteCountLabel.Label.SetText(str);
    }

    /// <summary>
    /// Runs at the end of both show and hide plays. The animation object always turns off, but the
    /// badge turns off only for a hide.
    /// </summary>
    void AppearanceAnimation_AnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        AppearanceAnimation.gameObject.SetActive(false);

        if (_isHiding)
        {
            gameObject.SetActive(false);
        }
    }

    void AppearanceAnimation_AnimationEventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)
    {
        if (_isHiding)
        {
            Icon.gameObject.SetActive(false);
        }
        else
        {
            Icon.gameObject.SetActive(true);
            UpdateTask();
        }
    }

    private void Player_TaskChanged(Player player, System.EventArgs e)
    {
        // A null task means the player currently has none, so the badge and the panel both slide
        // away.
        if (player.Task == null)
        {
            Hide(false);
            Detail.Hide(false);
        }
        else
        {
            Show();
            UpdateTask();
            Detail.Show(player.Task);
        }
    }

    private void Player_PlateauReached(Player player, System.EventArgs e)
    {
        TaskStatus.Instance.Show(TaskStatus.Status.BonusStage);
    }

    private void Player_TaskProgress(Player player, System.EventArgs e)
    {
        CompleteCountLabel.Show(1f);
        UpdateTask();
    }

    /// <summary>
    /// On completion a sound plays, TaskStatus shows the Completed banner, and the badge and panel
    /// animate out.
    /// </summary>
    private void Player_TaskCompleted(Player player, System.EventArgs e)
    {
        SoundManager.Instance.PlayTaskCompleted();
        TaskStatus.Instance.Show(TaskStatus.Status.Completed);
        Hide(false);
        Detail.Hide(false);
    }

    void Player_LevelCompleted(Player player, LevelCompletedEventArgs e)
    {
    }

    private void Game_BeforeRestart(bool isInGame)
    {
        // An immediate hide, so no slide-out is still running when the new round begins.
        Detail.Hide(true);
    }

    private void Player_StateChanged(Player sender, StateChangedEventArgs<PlayerState> e)
    {
        if (e.State == PlayerState.Dying)
        {
            Detail.Hide(false);
        }
    }
}
