using UnityEngine;

public static class SoldanexColor
{
    /// <summary>rgb's colour with alpha_from's alpha.</summary>
    public static Color ColorWithAlpha(Color rgb, Color alpha_from)
    {
        return new Color(rgb.r, rgb.g, rgb.b, alpha_from.a);
    }

    /// <summary>A colour from 0xRRGGBBAA.</summary>
    public static Color32 GetFromHex32(uint rgba)
    {
        return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
    }
}
