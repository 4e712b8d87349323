/*
 * Checks three small value helpers with worked numbers: a closed range that wraps values by its
 * width, a hue, saturation and brightness to RGBA conversion, and corner, interpolation and
 * clamping on a Rect.
 */
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void RangeContainsItsEndsAndWrapsByItsWidth()
    {
        var range = new Range(-4.5f, 4.5f);
        Assert.True(range.Contains(-4.5f) && range.Contains(4.5f));
        Assert.False(range.Contains(4.6f) || range.Contains(-4.6f));
        // The width is 9, so 5.5 wraps to 5.5 - 9 = -3.5 and -5.5 to 3.5; the upper end itself
        // maps to the lower end, and 19 loses two widths to land on 1.
        Assert.Equal(-3.5f, range.Wrap(5.5f), 4);
        Assert.Equal(3.5f, range.Wrap(-5.5f), 4);
        Assert.Equal(-4.5f, range.Wrap(4.5f), 4);
        Assert.Equal(1f, range.Wrap(19f), 4);
    }

    [Fact]
    public void HSBColorFollowsTheHueSectorsAndGivesGreyWithoutSaturation()
    {
        // With zero saturation the hue is ignored and all three channels equal the brightness.
        Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 0.5f), HSBColor.ToColor(0.7f, 0f, 0.3f, 0.5f));
        Assert.Equal(new Color(1f, 0f, 0f, 1f), HSBColor.ToColor(0f, 1f, 1f, 1f));
        Assert.Equal(new Color(1f, 1f, 0f, 1f), HSBColor.ToColor(1f / 6f, 1f, 1f, 1f));
        Assert.Equal(new Color(0f, 1f, 0f, 1f), HSBColor.ToColor(1f / 3f, 1f, 1f, 1f));
        Assert.Equal(new Color(0.5f, 1f, 1f, 1f), HSBColor.ToColor(0.5f, 0.5f, 1f, 1f));
        Assert.Equal(new Color(0f, 0f, 1f, 1f), HSBColor.ToColor(2f / 3f, 1f, 1f, 1f));
        Assert.Equal(new Color(1f, 0f, 1f, 1f), HSBColor.ToColor(5f / 6f, 1f, 1f, 1f));
        Assert.Equal(new Color(0f, 0f, 0f, 1f), HSBColor.ToColor(1.5f, 1f, 1f, 1f));
    }

    [Fact]
    public void RectVertexWrapsAnyCornerAndLerpAndClampStayInside()
    {
        // With x 1, y 2, width 4 and height 6, the corners run counter-clockwise from (1,2) and
        // indices wrap modulo 4, so 5 acts as 1 and -2 as 2.
        var rect = new Rect(1, 2, 4, 6);
        Assert.Equal(new Vector2(1, 2), rect.Vertex(0));
        Assert.Equal(new Vector2(5, 2), rect.Vertex(5));
        Assert.Equal(new Vector2(5, 8), rect.Vertex(-2));
        Assert.Equal(new Vector2(1, 8), rect.Vertex(-1));
        Assert.Equal(new Vector2(3, 5), rect.Lerp(0.5f, 0.5f));
        Assert.Equal(new Vector2(5, 2), rect.Lerp(3f, -1f));
        Assert.Equal(new Vector2(1, 8), rect.Clamp(new Vector2(-7, 9)));
        Assert.Equal(new Vector2(2, 3), rect.Clamp(new Vector2(2, 3)));
    }
}
