// Replacement for 2D Toolkit (tk2d): a text label holding text, colours, scale and anchor; bounds are estimated from the text.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
    // Placeholder font metrics in font units (there is no font art): every glyph is this wide, every line this high.
    private const float CharWidth = 16f;
    private const float LineHeight = 32f;

    [SerializeField]
    private string _text = "";
    [SerializeField]
    private Color _color = Color.white;
    [SerializeField]
    private Color _color2 = Color.white;
    [SerializeField]
    private Vector3 _scale = Vector3.one;
    [SerializeField]
    private TextAnchor _anchor = TextAnchor.LowerLeft;
    [SerializeField]
    private int _wordWrapWidth;

    public string text
    {
        get { return _text; }
        set { _text = value; }
    }

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public Color color2
    {
        get { return _color2; }
        set { _color2 = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; }
    }

    public TextAnchor anchor
    {
        get { return _anchor; }
        set { _anchor = value; }
    }

    public int wordWrapWidth
    {
        get { return _wordWrapWidth; }
        set { _wordWrapWidth = value; }
    }

    // Builds the mesh in tk2d; nothing is drawn here.
    public void Commit()
    {
    }

    // Local bounds the string would have on this label: visible characters (inline style codes skipped),
    // lines (and word wrap), scale and anchor.
    public Bounds GetEstimatedMeshBoundsForString(string str)
    {
        List<string> lines = WrapLines(StripStyles(str));
        int longest = 0;
        foreach (string line in lines)
        {
            longest = Mathf.Max(longest, line.Length);
        }

        var size = new Vector2(longest * CharWidth * Mathf.Abs(_scale.x), lines.Count * LineHeight * Mathf.Abs(_scale.y));
        return new Bounds(tk2dBaseSprite.AnchoredCenter(_anchor.ToString(), size), size);
    }

    // Drops tk2d inline styling: ^cRGBA, ^CRRGGBBAA, ^gRGBARGBA, ^GRRGGBBAARRGGBBAA, other ^X codes (^B, ^D); ^^ is a caret.
    private static string StripStyles(string str)
    {
        var result = new StringBuilder();
        for (int i = 0; str != null && i < str.Length; i++)
        {
            if (str[i] != '^' || i + 1 == str.Length)
            {
                result.Append(str[i]);
                continue;
            }

            char code = str[++i];
            if (code == '^')
            {
                result.Append('^');
            }
            else
            {
                i += code == 'c' ? 4 : code == 'C' || code == 'g' ? 8 : code == 'G' ? 16 : 0;
            }
        }

        return result.ToString();
    }

    private List<string> WrapLines(string str)
    {
        var lines = new List<string>();
        foreach (string line in str.Split('\n'))
        {
            string current = null;
            foreach (string word in line.Split(' '))
            {
                string next = current == null ? word : current + " " + word;
                if (current != null && _wordWrapWidth > 0 && next.Length * CharWidth > _wordWrapWidth)
                {
                    lines.Add(current);
                    next = word;
                }

                current = next;
            }

            lines.Add(current);
        }

        return lines;
    }
}
