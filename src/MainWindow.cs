/*
 * Runs the title screen. On the first Show the logo drops from above the screen past its rest
 * position and rises back, the tap-to-play label pulses continuously, and tapping the background
 * moves on to LocationSelectWindow. Init sizes the logo and background once. The logo animation is
 * driven by the input-update event while input is blocked, and it ends by showing the comet
 * effect.
 */
using UnityEngine;

public class MainWindow : WindowSingletonBehaviour<MainWindow>
{
    private static readonly Vector3 TapToPlayStartScale = Vector3.one;
    private static readonly Vector3 TapToPlayEndScale = new Vector3(0.97f, 0.97f, 0.97f);
    /// <summary>
    /// Logo phase speeds: the drop (logoLerp 0 to 1) takes 0.8 s and the return (1 to 2) takes 0.3
    /// s.
    /// </summary>
    private const float LogoSpeedMiddle = 1.25f;
    private const float LogoSpeedEnd = 10f / 3;

    public tk2dUIUpDownButton SettingsButton;
    public tk2dSprite Background;
    public tk2dSprite Logo;
    public GameObject CometContainer;
    public tk2dSprite TapToPlayItem;

    float logoLerp;
    int logoStartY;
    int logoMiddleY;
    int logoEndY;

    float tapToPlayLerp = 0;

    void Start()
    {
        Init();
    }

    public void Show()
    {
        Init();
        gameObject.SetActive(true);

        World.Levels = Consts.Levels.List;
        Game.Hide(true, true, true);

        SettingsWindow.Instance.Hide(true);
        
        // logoLerp reaches 2 only when the drop finishes, so the animation plays once and later
        // Shows skip it.
        if (logoLerp < 2)
        {
            tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnLogoPosUpdate;
            tk2dUIManager.Instance.OnInputUpdate += tk2dUIManager_OnLogoPosUpdate;
            UI.Instance.InputBlocker.gameObject.SetActive(true);
            UpdateLogoPos(0);
        }
    }

    #region WindowSingletonBehaviour implementation

    public override void OnExchangeComplete()
    {
        base.OnExchangeComplete();
        UI.Instance.SettingsButton.gameObject.SetActive(true);
    }

    public override void OnBackClick()
    {
        Application.Quit();
    }

    #endregion

    void Update()
    {
        // At 1.5 per second the label shrinks to 0.97 over about 0.67 s, grows back over the same
        // time, then resets at 2.
        tapToPlayLerp += Time.deltaTime * 1.5f;

        if (tapToPlayLerp < 1)
        {
            TapToPlayItem.scale = Vector3.Lerp(TapToPlayStartScale, TapToPlayEndScale, Mathf.SmoothStep(0, 1, tapToPlayLerp));
        }
        else if (tapToPlayLerp < 2)
        {
            TapToPlayItem.scale = Vector3.Lerp(TapToPlayEndScale, TapToPlayStartScale, Mathf.SmoothStep(0, 1, tapToPlayLerp - 1));
        }
        else
        {
            tapToPlayLerp = 0;
        }
    }

    void Init()
    {
        // logoStartY doubles as the initialized flag; it is zero until this method sets it.
        if (logoStartY != 0)
        {
            return;
        }

        float logoScale = 1 / UICamera.Zoom;
        Logo.scale = new Vector3(logoScale, logoScale, 1);
        CometContainer.SetActive(false);

        Vector2Int scaledPosition = (Vector2Int)Logo.transform.localPosition.MulitplyXY(logoScale);
        Logo.transform.ReplaceXYLocal(scaledPosition);

        // The start is the screen height plus the logo height, above the top edge.
        logoStartY = UICamera.Height + (int)Logo.GetBounds().size.y;
        logoEndY = scaledPosition.y;

        // The middle point sits 20 × scale below the rest position, so the logo overshoots and
        // then rises back.
        logoMiddleY = logoEndY - (int)(20 * Consts.UI.Scale);

        Logo.transform.ReplaceYLocal(logoStartY);

        Vector3 backgroundSize = Background.GetSize();
        // Cover scaling, where the larger ratio fills both dimensions; for example, a 1024 × 768
        // background on 1280 × 720 gets max(1.25, 0.94) = 1.25 and is cropped vertically.
        float backgroundScale = Mathf.Max(UICamera.Width / backgroundSize.x, UICamera.Height / backgroundSize.y);
        Background.scale = new Vector3(backgroundScale, backgroundScale, 1);

        UI.Instance.SettingsButton.gameObject.SetActive(true);
        Background.GetComponent<tk2dUIItem>().OnClick += Background_OnClick;
    }

    void UpdateLogoPos(float deltaTime)
    {
        if (logoLerp < 1)
        {
            logoLerp += deltaTime * LogoSpeedMiddle;
            Logo.transform.ReplaceYLocal(Mathf.SmoothStep(logoStartY, logoMiddleY, logoLerp));
        }
        else
        {
            logoLerp += deltaTime * LogoSpeedEnd;
            Logo.transform.ReplaceYLocal(Mathf.SmoothStep(logoMiddleY, logoEndY, logoLerp - 1));
            if (logoLerp >= 2)
            {
                tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnLogoPosUpdate;
                UI.Instance.InputBlocker.gameObject.SetActive(false);
                CometContainer.SetActive(true);
            }
        }
    }

    void Background_OnClick()
    {
        SoundManager.Instance.PlayLocationIn();
        UI.Instance.SettingsButton.gameObject.SetActive(false);
        SettingsWindow.Instance.Hide(true);
        // LocationSelectWindow is shown before the exchange, so its layout and pivot are set when
        // the transition starts.
        LocationSelectWindow.Instance.Show(Settings.LocationIndex);
        UI.ExchangeWindows(LocationSelectWindow.Instance, this, true);
    }

    void tk2dUIManager_OnLogoPosUpdate()
    {
        UpdateLogoPos(tk2dUITime.deltaTime);
    }
}
