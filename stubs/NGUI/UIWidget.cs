// Stand-in for NGUI's (3.x) widgets: UIWidget (colour, alpha, size, depth), UISprite (sprite name),
// UITexture (texture, fill), UILabel (text, font size, alignment, printed size worked out plainly from the
// text and font size). Widgets keep their values; nothing is drawn.
using System;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight
	}

	public Color m_Color = Color.white;
	public int m_Width = 100;
	public int m_Height = 100;
	public int m_Depth;

	public Color color
	{
		get { return m_Color; }
		set { m_Color = value; }
	}

	public float alpha
	{
		get { return m_Color.a; }
		set { m_Color.a = value; }
	}

	public int width
	{
		get { return m_Width; }
		set { m_Width = value; }
	}

	public int height
	{
		get { return m_Height; }
		set { m_Height = value; }
	}

	public int depth
	{
		get { return m_Depth; }
		set { m_Depth = value; }
	}

	// The size of the art: there is no art here, so the size stays.
	public void MakePixelPerfect()
	{
	}
}

public class UISprite : UIWidget
{
	public string m_SpriteName;

	public string spriteName
	{
		get { return m_SpriteName; }
		set { m_SpriteName = value; }
	}
}

public class UITexture : UIWidget
{
	public Texture m_MainTexture;
	public float m_FillAmount = 1f;

	public Texture mainTexture
	{
		get { return m_MainTexture; }
		set { m_MainTexture = value; }
	}

	public float fillAmount
	{
		get { return m_FillAmount; }
		set { m_FillAmount = Math.Max(0f, Math.Min(1f, value)); }
	}
}

public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified
	}
}

public class UILabel : UIWidget
{
	public string m_Text = "";
	public int m_FontSize = 16;
	public NGUIText.Alignment m_Alignment = NGUIText.Alignment.Automatic;

	public string text
	{
		get { return m_Text; }
		set { m_Text = value ?? ""; }
	}

	public int fontSize
	{
		get { return m_FontSize; }
		set { m_FontSize = value; }
	}

	public NGUIText.Alignment alignment
	{
		get { return m_Alignment; }
		set { m_Alignment = value; }
	}

	// Each character as wide as the font size; lines wrap at the label's width.
	public Vector2 printedSize
	{
		get
		{
			int lines = 0;
			int widest = 0;
			foreach (string line in m_Text.Split('\n'))
			{
				int lineWidth = line.Length * m_FontSize;
				int wrapped = m_Width > 0 && lineWidth > m_Width ? (lineWidth + m_Width - 1) / m_Width : 1;
				lines += wrapped;
				widest = Math.Max(widest, wrapped > 1 ? m_Width : lineWidth);
			}
			return new Vector2(widest, lines * m_FontSize);
		}
	}
}
