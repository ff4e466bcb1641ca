/*
 * Draws a row of page dots, with the active page's dot at full size and the others at 0.6. Init
 * clones the prefab once into a fixed row. Show reveals the first count dots, centres them on the
 * camera and sets the page at once. A non-immediate page change animates the old dot shrinking and
 * the new one growing on the UI input tick.
 */
using UnityEngine;

public class PageDots : CachedBehaviour
{
    private static readonly Vector3 _activePageDotScale = new Vector3(1, 1, 1);
    private static readonly Vector3 _inactivePageDotScale = new Vector3(0.6f, 0.6f, 1);

    public tk2dSprite Prefab;

    private tk2dSprite[] _dots;
    private int _prevIndex;
    private int _nextIndex;
    private bool _isInitialized;
    [System.NonSerialized]
    private static int _pageDotWidth = 0;
    [System.NonSerialized]
    private static int _pageDotOffsetX = 0;
    private float _changeSpeed;
    private float _lerp = 1;

    public void Init(int maxCount, float changeSpeed)
    {
        if (_isInitialized)
        {
            return;
        }

        _changeSpeed = changeSpeed;

        if (_pageDotWidth == 0)
        {
            _pageDotWidth = Prefab.GetWidth();
            _pageDotOffsetX = (int)(16 * Consts.UI.Scale) + _pageDotWidth;
        }

        _dots = new tk2dSprite[maxCount];
        for (int i = 0; i < maxCount; i++)
        {
            var instance = (tk2dSprite)Instantiate(Prefab);
            instance.transform.parent = transform;
            instance.transform.ReplaceXYLocal(i * _pageDotOffsetX, 0);
            _dots[i] = instance;
        }

        _isInitialized = true;
    }

    public void Show(int count, int activePage)
    {
        // The pool holds five dots, and speed 2 makes a transition take about half a second.
        Init(5, 2);
        gameObject.SetActive(true);
        for (int i = 0; i < _dots.Length; i++)
        {
            _dots[i].gameObject.SetActive(i < count);
        }
        // Integer maths: with 3 dots and an offset of 40, the row shifts left by 40, so the middle
        // dot sits at the camera centre.
        transform.ReplaceXLocal(UICamera.Center.x - ((count - 1) * _pageDotOffsetX) / 2);
        UpdatePageIndex(activePage, true);
    }

    public void UpdatePageIndex(int index, bool immediate)
    {
        // An unfinished transition is snapped to its end so that a new one starts from settled
        // scales.
        if (_lerp < 1)
        {
            _lerp = 1;
            _dots[_prevIndex].scale = _inactivePageDotScale;
            _dots[_nextIndex].scale = _activePageDotScale;
        }

        for (int i = 0; i < _dots.Length; i++)
        {
            if (immediate)
            {
                if (i == index)
                {
                    _dots[i].scale = _activePageDotScale;
                }
                else
                {
                    _dots[i].scale = _inactivePageDotScale;
                }
            }
            else if (i != index && _dots[i].scale != _inactivePageDotScale)
            {
                // This is the first dot other than the target that is not at the small scale; it
                // becomes the shrinking dot. If there is no such dot, nothing animates.
                _prevIndex = i;
                _nextIndex = index;
                _lerp = 0;
                break;
            }
        }

        if (immediate == false)
        {
            tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
            tk2dUIManager.Instance.OnInputUpdate += tk2dUIManager_OnInputUpdate;
        }
    }

    private void tk2dUIManager_OnInputUpdate()
    {
        if (_lerp < 1)
        {
            _lerp += tk2dUITime.deltaTime * _changeSpeed;
            _dots[_prevIndex].scale = Vector3.Lerp(_activePageDotScale, _inactivePageDotScale, _lerp);
            _dots[_nextIndex].scale = Vector3.Lerp(_inactivePageDotScale, _activePageDotScale, _lerp);

            if (_lerp >= 1)
            {
                tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
            }
        }
    }
}
