/*
 * Shows comets from a fixed pool at random intervals, driven by the UI input update tick. Start
 * creates UniqueRandom pickers over the comet and color index ranges and hides every comet. Each
 * tick counts down a delay. When the delay expires, a new one between 1 and 2.5 seconds is drawn,
 * and the first picked comet that is inactive is shown with a picked color and a scale between 0.6
 * and 1.
 */
using UnityEngine;

public class CometContainer : CachedBehaviour
{
    private static readonly Range<float> CometDelayRange = new Range<float>(1, 2.5f);
    private static readonly Range<float> ScaleRange = new Range<float>(0.6f, 1.0f);

    public Comet[] Comets;
    public Color[] Colors;

    [System.NonSerialized]
    private UniqueRandom _cometRand;
    [System.NonSerialized]
    private UniqueRandom _colorRand;
    [System.NonSerialized]
    private float _cometDelay = CometDelayRange.Min;

    private void Start()
    {
        _cometRand = new UniqueRandom(0, Comets.Length);
        _colorRand = new UniqueRandom(0, Colors.Length);

        foreach (var comet in Comets)
        {
            comet.gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        // Removing before adding keeps a single subscription if OnEnable runs more than once.
        tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
        tk2dUIManager.Instance.OnInputUpdate += tk2dUIManager_OnInputUpdate;
    }

    private void OnDisable()
    {
        tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
    }

    private void tk2dUIManager_OnInputUpdate()
    {
        _cometDelay -= tk2dUITime.deltaTime;
        if (_cometDelay <= 0)
        {
            _cometDelay = UnityEngine.Random.Range(CometDelayRange.Min, CometDelayRange.Max);
            // At most Comets.Length picks are tried. If every picked comet is still active,
            // nothing is shown, but the delay has already been reset.
            for (int i = 0; i < Comets.Length; i++)
            {
                var comet = Comets[_cometRand.GetNext()];
                if (comet.gameObject.activeSelf == false)
                {
                    comet.Show(Colors[_colorRand.GetNext()], UnityEngine.Random.Range(ScaleRange.Min, ScaleRange.Max));
                    break;
                }
            }
        }
    }
}
