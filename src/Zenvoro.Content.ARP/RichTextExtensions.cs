using UnityEngine;

namespace Zenvoro.Content.ARP
{
  public static class RichTextExtensions {
    // The string in the given colour, as Unity's console shows rich text.
    public static string InRichColor(this string str, Color color) {
      // Each channel is clamped to 0..1, scaled and truncated to two hex digits; 0.5 gives 127,
      // written 7F.
      return string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>{4}</color>",
        (int)(Mathf.Clamp01(color.r) * 255f),
        (int)(Mathf.Clamp01(color.g) * 255f),
        (int)(Mathf.Clamp01(color.b) * 255f),
        (int)(Mathf.Clamp01(color.a) * 255f),
        str);
    }
  }
}
